/*
 * Creates a remote directory path over the FTPS connection from the expanded Directory setting.
 * Backslashes are turned into forward slashes before the path goes to CreateCompletePath. A
 * failure gives an Error message and false, except a 550 reply when NoFailIfDirExists is set,
 * which counts as success.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS.Utilities;
using SBSimpleFTPS;

namespace RentaRel.FTPS.Actions
{
    sealed class FtpsCreateDirectoryAction : FtpsBaseAction
    {
        #region XML properties

        string Directory { get { return ExpandProperty(PropertyDirectory); } }

        bool NoFailIfDirExists { get { return (bool) GetProperty(PropertyNoFailIfDirExists); } }

        #endregion XML properties

        #region Public overrides
        public override string ActionName { get { return "FTPS Create Directory"; } }

        public override bool OnExecute(FTPSObject connectionObject)
        {
            if (string.IsNullOrEmpty(Directory))
            {
                SendMessage("Directory value is empty", MessageType.Error);
                return false;
            }
            try
            {
                // Lets Windows-style input such as dir\sub\new reach the server as dir/sub/new.
                var remotePath = Directory.Replace('\\', '/');
                connectionObject.CreateCompletePath(remotePath);
                SendMessage("Directory created successfully", MessageType.Debug);
                return true;
            }
            catch (global::SBSimpleFTPS.EElFTPSUnacceptedReplyError ex)
            {
                // Any 550 reply counts here, since only the reply code is checked and not its
                // text. Without NoFailIfDirExists it falls through to the failure message.
                if ((ex.SupplErrorCode == 550) && NoFailIfDirExists)
                {
                    SendMessage("Directory already exists. ", MessageType.Ok);
                    return true;
                }

                SendMessage("Create directory failed. " + connectionObject.GetLastReply(), MessageType.Error);
                return false;
            }
            catch (System.Exception ex)
            {
                SendMessage("Create directory failed. " + ex.Message, MessageType.Error);
                return false;
            }
        }

        public override void OnValidate(ICustomActionValidateContext validationContext)
        {
            // Checks the raw setting with GetString, while OnExecute checks the expanded value, so
            // a setting that expands to empty passes here and fails at run time.
            if (string.IsNullOrEmpty(GetString(PropertyDirectory)))
                SendValidationError("New Directory", "No value has been specified for New Directory");
        }
        #endregion
    }
}
