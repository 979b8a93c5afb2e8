/*
 * Sends a single FTP NOOP command with 200 as the expected reply code. A rejected reply is
 * reported using the server's last reply text, and any other exception is reported using its
 * message.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS;
using SBSimpleFTPS;

namespace RentaRel.FTPS.Actions
{
	internal sealed class FtpsNoopAction : FtpsBaseAction
	{
		public override string ActionName
		{
			get { return "FTPS No-op"; }
		}

		public override bool OnExecute(FTPSObject connectionObject)
		{
			try
			{
				connectionObject.SendCommand("NOOP", new short[] { 200 });
				SendMessage("Send No-op successfull", MessageType.Success);
				return true;
			}
			catch (EElFTPSUnacceptedReplyError)
			{
				SendMessage("Send No-op failed. " + connectionObject.GetLastReply(), MessageType.Error);
				return false;
			}
			catch (System.Exception ex)
			{
				SendMessage("Send No-op failed. " + ex.Message, MessageType.Error);
				return false;
			}
		}

		public override void OnValidate(ICustomActionValidateContext validationContext)
		{
		}

	}
}
