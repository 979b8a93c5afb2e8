/*
 * Reports one remote file's size and can save it to a variable. The lookup is the same as the date
 * action's. The folder and name split from RemoteFile give a listing, only plain-file entries are
 * kept, and exactly one is required. The size is wrapped in a SizeItem, and RawFileSize chooses
 * between its RawSize and its own string form.
 */
using System;
using SBSimpleFTPS;
using System.Collections.Generic;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS;
using RentaRel.FTPS.Utilities;
using System.IO;

namespace RentaRel.FTPS.Actions
{
	internal sealed class FtpsGetFileSizeAction : FtpsBaseAction
	{
		private string RemoteFile
		{
			get { return ExpandProperty(PropertyRemoteFile); }
		}

		private string OutputVariable
		{
			get { return GetString(PropertyOutputVariable); }
		}

		private  bool RawFileSize
		{
			get { return (bool)GetProperty(PropertyRawFileSize); }
		}

		public override string ActionName
		{
			get { return "FTPS Get File Size"; }
		}

		public override bool OnExecute(FTPSObject connectionObject)
		{
			if (String.IsNullOrEmpty(RemoteFile))
			{
				SendMessage("Remote file value is empty", MessageType.Error);
				return false;
			}

			// A new list on each run ensures that the count check below only sees this lookup.
			_fileInfoList = new List<TSBFTPFileInfo>();

			SendMessage("Getting file size for '{0}'...", RemoteFile);

			try
			{
				GetFileInfo(connectionObject);
			}
			catch (EElFTPSUnacceptedReplyError)
			{
				SendMessage(String.Format("Failed to get file information for remote file '{0}'. {1}", RemoteFile, 
					connectionObject.GetLastReply()), MessageType.Error);
				return false;
			}
			catch (Exception ex)
			{
				SendMessage(String.Format("Failed to get file information for remote file '{0}'. {1}", RemoteFile, 
					ex.Message), MessageType.Error);
				return false;
			}

			if (_fileInfoList.Count != 1)
			{
				if (_fileInfoList.Count == 0)
				{
					SendMessage(String.Format("No file information found for remote file {0}", RemoteFile), MessageType.Error);
				}
				else
				{
					SendMessage("Multiple matches returned. Ensure you have specified a valid file name.", MessageType.Error);
				}

				return false;
			}
			
			SizeItem fileSize = new SizeItem(_fileInfoList[0].FileSize);
			// The same text is both logged and saved, so the variable always holds what the log
			// shows.
			string fileSizeOutput = (RawFileSize) ? fileSize.RawSize.ToString() : fileSize.ToString();
			
			SendMessage("File size for '{0}' is {1}", RemoteFile, fileSizeOutput);

			// The size is always logged. Saving it is optional, and a failure to save turns the
			// whole action into a failure.
			if (String.IsNullOrEmpty(OutputVariable) == false)
			{
				try
				{
					Context.SetVariable(OutputVariable, fileSizeOutput);
					SendMessage("Saved file size to variable '{0}'", OutputVariable);
				}
				catch (Exception ex)
				{
					SendMessage(String.Format("Unable to save file size to variable. {0}", ex.Message), MessageType.Error);
					return false;
				}
			}

			SendMessage("File size retreived successfully", MessageType.Success);

			return true;
		}

		public override void OnValidate(ICustomActionValidateContext validationContext)
		{
			if (String.IsNullOrEmpty(GetString(PropertyRemoteFile)))
			{
				SendValidationError("Remote File", "No remote file specified");
			}
		}

		/// <summary>
		///  Gets the file information for a specific file
		/// </summary> 
		private void GetFileInfo(FTPSObject connectionObject)
		{
			string file = Path.GetFileName(RemoteFile);
			string folder = Path.GetDirectoryName(RemoteFile);

			// SBSimpleFtp call to get the file information
			TSBFTPFileInfo[] fileInfoResult = connectionObject.GetDirectoryListing_SBFTP(folder, file).ToArray();

			// add file results to list
			foreach (TSBFTPFileInfo item in fileInfoResult)
			{
				if (item.FileType == (int)FtpsFileInfoType.File)
				{
					_fileInfoList.Add(item);
				}
			}

		}

	}
}
