/*
 * Runs an FTPS action against a named connection object taken from the project's object service,
 * and leaves the actual work to subclasses through OnExecute and OnValidate. Execute acquires the
 * object and subscribes handlers that turn connection events into action messages. It then checks
 * or restores the connection, calls OnExecute, and in a finally block unsubscribes the handlers
 * and releases the object. A terminate flag set by the OnTerminate handler, together with the
 * context's stop signal, decides whether a run counts as stopped by the user.
 */
using System;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Collections;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS.Events;
using RentaRel.FTPS.Utilities;

// ReSharper disable once CheckNamespace
namespace RentaRel.FTPS.Actions {
    public abstract partial class FtpsBaseAction : StandardAction {

        protected string ConnectionName {
            get { return base.ExpandProperty(PropertyConnectionName); }
        }

        protected bool TryReconnect {
            get { return GetProperty<bool>(PropertyTryReconnect); }
        }

        protected bool DetailedLogging {
            get { return GetProperty<bool>(PropertyDetailedLogging); }
        }

        protected bool LogNonFatalSslError {
            get { return GetProperty<bool>(PropertyLogNonFatalSsl); }
        }

        /// <summary>
        /// True once either the host signals a stop or OnTerminate has fired during the current
        /// Execute run.
        /// </summary>
        protected bool ActionStoppedByUser {
            get { return Context.IsStopSignalled || _terminated; }
        }

        /// <summary>
        /// FTPS base action only contains messaging, connection resolution and validation. To add actual usefulness to this package
        /// extend the abstract OnExecute and OnValidate methods.
        /// </summary>
        protected FtpsBaseAction() {
            // Subscribing in the base constructor means every subclass records termination without
            // extra code, and Execute reads it through ActionStoppedByUser.
            OnTerminate += FTPSBaseAction_OnTerminate;
        }

        #region Action Messages

        /// <summary>
        /// Send a message to the action message containing information about the current package run.
        /// </summary>
        /// <param name="msg"> Message to dispatch. </param>
        /// <param name="messageType"> The type of the message. </param>
        public void SendMessage(string msg, MessageType messageType) {
            base.SendMessage(msg, messageType);
        }

        /// <summary>
        /// Send a message to the action message as a progress.
        /// </summary>
        /// <param name="msg"> Message to dispatch. </param>
        /// <param name="progress"> The progress. </param>
        public void SendProgressMessage(string msg, int progress) {
            Context?.SendProgressMessage(msg, progress);
        }

        /// <summary>
        /// Start a message group for nesting messages.
        /// </summary>
        /// <param name="groupName"> The title of the group. </param>
        public void StartMessageGroup(string groupName) {
            Context?.StartMessageGroup(groupName);
        }

        /// <summary>
        /// End the current message group
        /// </summary>
        public void EndMessageGroup() {
            Context?.EndMessageGroup();
        }

        #endregion

        /// <summary>
        /// Executes the current action.
        /// </summary>
        /// <returns> True if successful; Otherwise, false.</returns>
        public sealed override bool Execute() {
            // Reset at the start of each run so a termination from an earlier run does not make
            // this run report itself as stopped.
            _terminated = false;

            var name = ConnectionName;

            var projectObjectService = Context.ProjectObjectService;

            SendMessage("Aquiring connection object...", MessageType.Courier);
            // The as cast yields null when the object is not an FTPSObject, so a missing name and
            // a wrong object type both reach the error below.
            ConnectionObject = projectObjectService.AquireProjectObject(name, "FTPS") as FTPSObject;

            if (ConnectionObject == null) {
                SendError("FTPS Connection not found: " + ConnectionName);
                return false;
            }

            try {

                // Handlers are attached before CheckIfConnected so that messages raised during a
                // reconnect attempt are also forwarded.
                ConnectionObject.ConnectionMessage += OnConnectionMessage;
                ConnectionObject.ControlReceived += OnControlReceived;
                ConnectionObject.ControlSent += OnControlSent;
                ConnectionObject.MessageSent += OnMessageSent;
                ConnectionObject.ProgressChanged += OnProgressChanged;
                ConnectionObject.FileOperation += FileOperation;
                ConnectionObject.FileOperationResult += FileOperationResult;
                ConnectionObject.SslError += OnSslError;
                if (!CheckIfConnected(ConnectionObject)) {
                    return false;
                }
                // If OnExecute returns true but a stop was signalled meanwhile, the run is still
                // reported as failed.
                var ret = OnExecute(ConnectionObject);
                if (ActionStoppedByUser) {
                    SendError(String.Concat(ActionName, " terminated by user"));
                    return false;
                }
                return ret;
            } catch (SBSimpleFTPS.EElFTPSUnacceptedReplyError) {
                SendError(String.Concat(ActionName, " action failed. ", ConnectionObject.GetLastReply()));
                return false;
            } catch (Exception e) {
                SendError(String.Concat(ActionName, " action failed. ", e.Message));
                return false;
            } finally {

                // Runs on every exit after acquisition, including early returns and exceptions. It
                // detaches each handler so later events on the object no longer call into this
                // action.
                ConnectionObject.ConnectionMessage -= OnConnectionMessage;
                ConnectionObject.ControlReceived -= OnControlReceived;
                ConnectionObject.ControlSent -= OnControlSent;
                ConnectionObject.MessageSent -= OnMessageSent;
                ConnectionObject.ProgressChanged -= OnProgressChanged;
                ConnectionObject.FileOperation -= FileOperation;
                ConnectionObject.FileOperationResult -= FileOperationResult;
                ConnectionObject.SslError -= OnSslError;


                // The field is cleared after release so it never refers to an object this action
                // no longer holds.
                projectObjectService.ReleaseObject(ConnectionObject);
                ConnectionObject = null;
            }

        }

        public sealed override void Validate() {
            // Checks the stored connection name property for null or empty, without expansion.
            // OnValidate is still called either way, so subclass errors are reported alongside
            // this one.
            if (String.IsNullOrEmpty(GetString(PropertyConnectionName))) {
                SendValidationError("Connection Name", "You must specify a connection name.");
            }

            OnValidate(ValidateContext);
        }

        #region Events

        protected virtual void OnConnectionMessage(object sender, ConnectionMessageEventArgs e) {
            SendMessage(e.Message, e.Type);
        }

        /// <summary>
        /// Raw control channel traffic is only logged when DetailedLogging is enabled. The same
        /// gate applies to the file operation handlers below.
        /// </summary>
        protected virtual void OnControlReceived(object sender, ControlReceiveEventArgs e) {
            if(DetailedLogging)
                SendMessage($"RECEIVE: {e.Command}", MessageType.Courier);
        }

        protected virtual void OnControlSent(object sender, ControlSendEventArgs e) {
            if (DetailedLogging)
                SendMessage($"SEND: {e.Command}", MessageType.Courier);
        }

        private void FileOperationResult(object sender, FileOperationResultArgs e) {
            if (DetailedLogging)
                SendMessage($"{e.Operation} {e.Comment}", MessageType.Courier);
        }

        private void FileOperation(object sender, FileOperationArgs e) {
            if (DetailedLogging)
                SendMessage($"{e.Operation}", MessageType.Courier);
        }

        /// <summary>
        /// Unlike connection messages, which keep their own type, these are always sent as Courier
        /// messages.
        /// </summary>
        protected virtual void OnMessageSent(object sender, MessageSentEventArgs e) {
            SendMessage(e.Message, MessageType.Courier);
        }

        /// <summary>
        /// Setting Cancel asks the connection to abort the running operation once the user stops
        /// the action.
        /// </summary>
        protected virtual void OnProgressChanged(object sender, ProgressChangedEventArgs e) {
            if (ActionStoppedByUser)
                e.Cancel = true;
        }

        protected virtual void OnSslError(object sender, SslErrorEventArgs e) {
            // Fatal SSL errors are always reported. Non-fatal ones become warnings only when
            // LogNonFatalSslError is set and are otherwise dropped. e.Remote selects the Server or
            // Client wording.
            if (e.Fatal)
                SendError($"A fatal {(e.Remote ? "Server" : "Client")} side SSL error occured: {FTPSErrorCodeHelper.GetSSLErrorReason(e.ErrorCode)}");
            else if (LogNonFatalSslError)
                SendWarning($"A non-fatal {(e.Remote ? "Server" : "Client")} side SSL error occured: {FTPSErrorCodeHelper.GetSSLErrorReason(e.ErrorCode)}");
        }

        protected virtual void FTPSBaseAction_OnTerminate(object sender, EventArgs e) {
            _terminated = true;
        }

        #endregion

        /// <summary>
        /// Returns true when the object reports itself connected. Otherwise, when TryReconnect is
        /// set, it makes a single Connect attempt and returns false only if that throws. Without
        /// TryReconnect, a lost connection returns false at once.
        /// </summary>
        protected virtual bool CheckIfConnected(FTPSObject connectionObject) {
            if (!connectionObject.CheckIfConnected()) {
                if (TryReconnect) {
                    SendWarning("Connection was lost. Attempting to reconnect...");
                    try {
                        connectionObject.Connect();
                        Success("Reconnection successful");
                    }
                    catch (Exception e) {
                        SendError(string.Concat("Connection to FTPS server was lost and cannot be re-established. ", e.Message));
                        return false;
                    }
                }
                else {
                    SendError("The connection to the FTPS server has been lost.");
                    return false;
                }
            }
            return true;
        }
    }
}
