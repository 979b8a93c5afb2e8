/*
 * Asks the server for a checksum of one remote file using CRC, MD5 or SHA1 and can store the
 * result in a variable. The method is first checked against the connection's capability flags, so
 * an unsupported algorithm fails with a message before any checksum request is sent.
 */
using SBSimpleFTPS;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS;

namespace RentaRel.FTPS.Actions
{
	internal sealed class FtpsGetRemoteChecksumAction : FtpsBaseAction
	{
		/// <summary>
		/// The numeric values matter because the value is cast to short and passed to
		/// GetRemoteChecksum.
		/// </summary>
		private enum ChecksumMethod
		{
			CRC = 0,
			MD5 = 1,
			SHA1 = 2
		}
		
		private string RemoteFile
		{
			get { return ExpandProperty(PropertyRemoteFile); }
		}

		private ChecksumMethod ChecksumType
		{
			get
			{
				// Matching ignores case, and any unrecognised text falls back to CRC, so this
				// property always yields one of the three enum values.
				switch (ExpandProperty(PropertyChecksumMethod).ToUpper())
				{
					case "CRC": return ChecksumMethod.CRC;
					case "MD5": return ChecksumMethod.MD5;
					case "SHA1": return ChecksumMethod.SHA1;
					default: return ChecksumMethod.CRC;
				}
			}
		}

		private string OutputVariable
		{
			get { return GetString(PropertyOutputVariable); }
		}

		public override string ActionName
		{
			get { return "FTPS Get Remote Checksum"; }
		}

		public override bool OnExecute(FTPSObject connectionObject)
		{
			string checksum;

			try
			{
				// The support check runs first, so an unsupported method fails with a clear
				// message rather than a server error.
				if (ServerSupportsChecksum(connectionObject) == false)
				{
					SendMessage(string.Format("FTPS Server does not support {0} checksums", ChecksumType), MessageType.Error);
					return false;
				}

				SendMessage("Calculating checksum for file '{0}' using {1} method...", RemoteFile, ChecksumType.ToString());

				checksum = connectionObject.GetRemoteChecksum(RemoteFile, (short)ChecksumType);

				SendMessage("Checksum: " + checksum, MessageType.Debug);

				// The inner try gives a variable failure its own message. Without it, the failure
				// would reach the outer catch and be reported as a failed checksum.
				try
				{
					if (string.IsNullOrEmpty(OutputVariable) == false)
					{
						Context.SetVariable(OutputVariable, checksum);
						SendMessage("Checksum saved to variable '{0}'", OutputVariable);
					}
				}
				catch (System.Exception ex)
				{
					SendMessage("Unable to set variable. " + ex.Message, MessageType.Error);
					return false;
				}

				SendMessage("Checksum calculated successfully", MessageType.Success);

			}
			catch (EElFTPSUnacceptedReplyError)
			{
				SendMessage("Calculate checksum failed. " + connectionObject.GetLastReply(), MessageType.Error);
				return false;
			}
			catch (System.Exception ex)
			{
				SendMessage("Calculate checksum failed. " + ex.Message, MessageType.Error);
				return false;
			}

			return true;
		}

		public override void OnValidate(ICustomActionValidateContext validationContext)
		{
			if (string.IsNullOrEmpty(GetString(PropertyRemoteFile)))
			{
				SendValidationError("Remote File", "No remote file specified");
			}

			// Only the raw property is checked for emptiness here. Unknown method names are not
			// rejected and run as CRC.
			if (string.IsNullOrEmpty(GetString(PropertyChecksumMethod)))
			{
				SendValidationError("Checksum Method", "No checksum method specified");
			}
		}

		private bool ServerSupportsChecksum(FTPSObject connectionObject)
		{
			switch (ChecksumType)
			{
				case ChecksumMethod.CRC : return connectionObject.SupportsCRC;
				case ChecksumMethod.MD5 : return connectionObject.SupportsMD5;
				case ChecksumMethod.SHA1 : return connectionObject.SupportsSHA1;
				default: SendMessage("Invalid Checksum Method", MessageType.Debug); return false;
			}
		}

	}
}
