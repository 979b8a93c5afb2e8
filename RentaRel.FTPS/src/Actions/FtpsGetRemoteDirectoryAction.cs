/*
 * Reads the connection's current remote directory, logs it, and stores it in the output variable
 * when one is named.
 */
using SBSimpleFTPS;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS;

namespace RentaRel.FTPS.Actions
{
	internal sealed class FtpsGetRemoteDirectoryAction : FtpsBaseAction
	{
		private string OutputVariable
		{
			get { return GetString(PropertyOutputVariable); }
		}
		
		public override string ActionName
		{
			get { return "FTPS Get Remote Directory"; }
		}

		public override bool OnExecute(FTPSObject connectionObject)
		{
			try
			{
				SendMessage("Getting remote directory...", MessageType.Debug);

				var remoteDir = connectionObject.GetCurrentDirectory();

				SendMessage(string.Format("Remote directory is '{0}'...", remoteDir), MessageType.Debug);

				// Leaving the variable name empty only logs the directory, and the action still
				// succeeds.
				if (!string.IsNullOrEmpty(OutputVariable))
				{
					Context.SetVariable(OutputVariable, remoteDir);
				}

				SendMessage("Get remote directory completed successfully", MessageType.Success);
			}
			catch (EElFTPSUnacceptedReplyError)
			{
				SendMessage("Get remote directory failed. " + connectionObject.GetLastReply(), MessageType.Error);
				return false;
			}
			catch (System.Exception ex)
			{
				SendMessage("Get remote directory failed. " + ex.Message, MessageType.Error);
				return false;
			}

			return true;
		}

		/// <summary>
		/// There is nothing to validate because the action has no required settings.
		/// </summary>
		public override void OnValidate(ICustomActionValidateContext validationContext)
		{
		}

	}
}
