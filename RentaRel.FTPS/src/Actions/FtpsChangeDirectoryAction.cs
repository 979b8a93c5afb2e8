/*
 * Changes the remote working directory of the connected FTPS object to the expanded Directory
 * property, and reports success or the failure reason.
 */
using System;
using RentaRel.CustomActionApi;
using RentaRel.FTPS.Extensions;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.FTPS.Actions {
    internal sealed partial class FtpsChangeDirectoryAction : FtpsBaseAction {
        private string Directory {
            get {
                return ExpandProperty(this.PropertyDirectory);
            }
        }

        public override string ActionName {
            get { return "FTPS Change Directory"; }
        }

        public override bool OnExecute(FTPSObject connectionObject) {
            // The expanded value is checked here because OnValidate only checks the stored
            // property value.
            if (String.IsNullOrEmpty(this.Directory)) {
                SendError("Directory value is empty.");
                return false;
            }

            try {
                // Backslashes become forward slashes, so a value such as data\in is sent as
                // data/in.
                var dir = this.Directory.Replace('\\', '/');
                SendMessage("Changing remote directory to '{0}'...", dir);
                connectionObject.ChangeDirectory(dir);
                Success("Changed directory successfully.");
                return true;
            }
            catch (SBSimpleFTPS.EElFTPSUnacceptedReplyError) {
                SendError(String.Concat("Directory change failed. ", connectionObject.GetLastReply()));
                return false;
            }
            catch (Exception e) {
                SendError(String.Concat("Directory change failed. ", e.Message));
                return false;
            }
        }

        /// <summary>
        /// An empty stored directory is reported against the directory property. Base Validate
        /// checks the connection name separately.
        /// </summary>
        public override void OnValidate(ICustomActionValidateContext validationContext) {
            if (String.IsNullOrEmpty(GetString(PropertyDirectory))) {
                SendValidationError(PropertyDirectory, "You must specify a directory to change to.");
            }
        }
    }
}
