/*
 * Moves the FTPS connection's remote working directory up one level. When LogAfterChange is set,
 * it logs the resulting current directory.
 */
using System;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS.Extensions;

namespace RentaRel.FTPS.Actions {
    internal sealed partial class FtpsChangeUpDirectoryAction : FtpsBaseAction {

        private bool LogAfterChange {
            get { return GetProperty<bool>(PropertyLogAfterChange); }
        }

        public override string ActionName {
            get { return "FTPS Change Up Directory"; }
        }

        public override bool OnExecute(FTPSObject connectionObject) {
            try {
                // The current directory is only queried after a successful change, so a failure
                // skips the log line and goes straight to the catch blocks.
                connectionObject.ChangeUpDirectory();
                if (LogAfterChange) {
                    SendMessage(connectionObject.GetCurrentDirectory(), MessageType.Courier);
                }
                Success("Changed up directory successfully");
                return true;
            }
            catch (SBSimpleFTPS.EElFTPSUnacceptedReplyError) {
                // Uses the server's last reply rather than the exception text, matching the base
                // action's handling of unaccepted replies.
                SendError("Change up directory failed. " + connectionObject.GetLastReply());
                return false;
            }
            catch (Exception e) {
                SendError(String.Concat("Change up directory failed. ", e.Message));
                return false;
            }
        }

        /// <summary>
        /// Left empty because this action has no properties of its own to check, beyond the
        /// connection name that base Validate covers.
        /// </summary>
        public override void OnValidate(ICustomActionValidateContext validationContext) {
        }
    }
}
