/*
 * Checks whether the FTPS connection is still up and, when the Reconnect setting is on, tries to
 * connect again. OnExecute returns true if the connection is already up or a reconnect succeeds,
 * and false otherwise. It sends an Ok or Error message for each outcome.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using SBSimpleFTPS;

namespace RentaRel.FTPS.Actions
{
    sealed class FtpsCheckIfConnectedAction : FtpsBaseAction
    {
        bool Reconnect { get { return (bool) GetProperty(PropertyReconnect); } }

        # region Public overrides
        public override string ActionName { get { return "FTPS Check If Connected"; } }

        public override bool OnExecute(FTPSObject connectionObject)
        {
            SendMessage("Checking if connected...", MessageType.Debug);
            // An open connection ends the action at once, so Reconnect is read only when the link
            // is down.
            if (connectionObject.CheckIfConnected())
            {
                SendMessage(ConnectionName + " connection is connected", MessageType.Ok);
                return true;
            }

            bool result;
            if (Reconnect)
            {
                try
                {
                    SendMessage("{0} connection is not connected, attempting to re-connect...", ConnectionName);
                    connectionObject.Connect();
                    SendMessage("Successfully reconnected", MessageType.Ok);
                    result = true;
                }
                catch (EElFTPSUnacceptedReplyError)
                {
                    // For an unaccepted reply, the server's last reply text carries the detail, so
                    // it is reported instead of the exception message.
                    SendMessage("Unable to reconnect. " + connectionObject.GetLastReply(), MessageType.Error);
                    result = false;
                }
                catch (System.Exception ex)
                {
                    SendMessage("Unable to reconnect. " + ex.Message, MessageType.Error);
                    result = false;
                }
            } else
            {
                SendMessage(ConnectionName + " connection is not connected", MessageType.Error);
                return false;
            }

            return result;
        }

        public override void OnValidate(ICustomActionValidateContext validationContext) { }
        
        /// <summary>
        /// Returns true without contacting the server, because OnExecute makes its own connection
        /// test and handles the down case itself.
        /// </summary>
        protected override bool CheckIfConnected(FTPSObject connectionObject) { return true; }
        #endregion
    }
}
