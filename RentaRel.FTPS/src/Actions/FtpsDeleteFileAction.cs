/*
 * Deletes one remote file over the FTPS connection. The expanded RemoteFile setting is formatted
 * by FTPSCommon.FormatRemotePath and then deleted, and the action returns true. An empty setting
 * or any thrown error gives an Error message and false.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Actions
{
    sealed class FtpsDeleteFileAction : FtpsBaseAction
    {
        #region XML properties

        string RemoteFile { get { return ExpandProperty(PropertyRemoteFile); } }

        #endregion XML properties

        #region Public overrides
        public override string ActionName { get { return "FTPS Delete File"; } }

        public override bool OnExecute(FTPSObject connectionObject)
        {
            if (string.IsNullOrEmpty(RemoteFile))
            {
                SendMessage("Remote file value is empty", MessageType.Error);
                return false;
            }
            try
            {
                var remotePath = FTPSCommon.FormatRemotePath(RemoteFile, false);
                SendMessage("Deleting file '{0}'...", remotePath);
                connectionObject.DeleteFile(remotePath);
                SendMessage("File deleted successfully", MessageType.Ok);
            }
            catch (global::SBSimpleFTPS.EElFTPSUnacceptedReplyError)
            {
                // For an unaccepted reply, the server's last reply text explains the refusal
                // better than the exception, so it is reported instead.
                SendMessage("Delete file failed. " + connectionObject.GetLastReply(), MessageType.Error);
                return false;
            }
            catch (System.Exception ex)
            {
                SendMessage("Delete file failed. " + ex.Message, MessageType.Error);
                return false;
            }

            return true;
        }

        public override void OnValidate(ICustomActionValidateContext validationContext)
        {
            // Checks the unexpanded setting at design time; the expanded value is checked again in
            // OnExecute before any server call.
            if (string.IsNullOrEmpty(GetString(PropertyRemoteFile)))
                SendValidationError("Remote File", "No remote file specified");
        }
        #endregion
    }
}
