/*
 * Looks up one remote file's date and either stores it in a variable or only logs it. GetFileInfo
 * splits RemoteFile into a folder and a name and asks for a listing of that folder filtered by the
 * name. It keeps plain files only in _fileInfoList, which must end up with exactly one entry. The
 * date is then formatted according to OutputFormat. SetVariableValue both logs and saves the
 * value, while LogFileDate only logs it.
 */
using System;
using SBSimpleFTPS;
using System.Collections.Generic;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS;
using System.IO;
using System.Globalization;

namespace RentaRel.FTPS.Actions
{
	internal sealed class FtpsGetFileDateAction : FtpsBaseAction
	{
		private string RemoteFile
		{
			get { return ExpandProperty(PropertyRemoteFile); }
		}

		private string OutputVariable
		{
			get { return GetString(PropertyOutputVariable); }
		}

		private string OutputFormat
		{
			get { return ExpandProperty(PropertyOutputFormat); }
		}

		public override string ActionName
		{
			get { return "FTPS Get File Date"; }
		}

		public override bool OnExecute(FTPSObject connectionObject)
		{
			// The validation step checks the raw property, but this checks the expanded value,
			// which can still be empty after expansion.
			if (String.IsNullOrEmpty(RemoteFile))
			{
				SendMessage("Remote file value is empty", MessageType.Error);
				return false;
			}

			// A fresh list on each run ensures that the count check below sees only this lookup's
			// results.
			_fileInfoList = new List<TSBFTPFileInfo>();

			SendMessage("Getting file date for '{0}'...", RemoteFile);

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

			// Zero matches and several matches are both treated as failures, so a wildcard name
			// that matches many files fails here.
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

			DateTime fileDate = _fileInfoList[0].FileDate;

			// Without an output variable the date is only written to the log, and the action still
			// reports success.
			if (String.IsNullOrEmpty(OutputVariable) == false)
			{
				// A failure to set the variable is already logged inside SetVariableValue, so this
				// simply ends the run without the success message.
				if (!SetVariableValue(fileDate))
					return false;
			}
			else
			{
				LogFileDate(fileDate);
			}

			SendMessage("File date retrieved successfully", MessageType.Success);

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
			// For a bare name such as "a.txt", Path.GetDirectoryName gives an empty folder string.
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

		/// <summary>
		/// Returns false instead of throwing so that OnExecute can stop cleanly. Every branch logs
		/// the value at debug level before saving it.
		/// </summary>
		private bool SetVariableValue(DateTime fileDate)
		{
			try
			{
				switch (OutputFormat)
				{
					// The DateTime format and the default case both store an invariant-culture
					// string, so the stored text does not depend on the machine's regional
					// settings.
					case OutputFormatDateTime:
						SendMessage("File date time is " + fileDate, MessageType.Debug);
						Context.SetVariable(OutputVariable, fileDate.ToString(CultureInfo.InvariantCulture));
						break;
					case OutputFormatShortDate:
						// The short and long date and time forms use the current culture, so the
						// same date can be stored as different text on differently configured
						// machines.
						SendMessage("File short date is " + fileDate.ToShortDateString(), MessageType.Debug);
						Context.SetVariable(OutputVariable, fileDate.ToShortDateString());
						break;
					case OutputFormatLongDate:
						SendMessage("File long date is " + fileDate.ToLongDateString(), MessageType.Debug);
						Context.SetVariable(OutputVariable, fileDate.ToLongDateString());
						break;
					case OutputFormatShortTime:
						SendMessage("File short time is " + fileDate.ToShortTimeString(), MessageType.Debug);
						Context.SetVariable(OutputVariable, fileDate.ToShortTimeString());
						break;
					case OutputFormatLongTime:
						SendMessage("File long time is " + fileDate.ToLongTimeString(), MessageType.Debug);
						Context.SetVariable(OutputVariable, fileDate.ToLongTimeString());
						break;
					// Stores the OLE Automation date, a double counting days from 30 December
					// 1899, rather than a string.
					case OutputFormatDateTimeObject:
						SendMessage("File date time is " + fileDate, MessageType.Debug);
						Context.SetVariable(OutputVariable, fileDate.ToOADate());
						break;
					default:
						SendMessage("File date time is " + fileDate, MessageType.Debug);
						Context.SetVariable(OutputVariable, fileDate.ToString(CultureInfo.InvariantCulture));
						break;
				}

				SendMessage("File date saved to variable '{0}'", OutputVariable);
				return true;
			}
			catch (Exception ex)
			{
				SendMessage(String.Format("Failed to set output variable. {0}", ex.Message), MessageType.Error);
				return false;
			}
		}

		/// <summary>
		/// Mirrors SetVariableValue's choice of text for each format but only logs it, so the two
		/// switches must stay in step.
		/// </summary>
		private void LogFileDate(DateTime fileDate)
		{
			switch (OutputFormat)
			{
				case OutputFormatDateTime:
					SendMessage("File date time is " + fileDate, MessageType.Debug);
					break;
				case OutputFormatShortDate:
					SendMessage("File short date is " + fileDate.ToShortDateString(), MessageType.Debug);
					break;
				case OutputFormatLongDate:
					SendMessage("File long date is " + fileDate.ToLongDateString(), MessageType.Debug);
					break;
				case OutputFormatShortTime:
					SendMessage("File short time is " + fileDate.ToShortTimeString(), MessageType.Debug);
					break;
				case OutputFormatLongTime:
					SendMessage("File long time is " + fileDate.ToLongTimeString(), MessageType.Debug);
					break;
				case OutputFormatDateTimeObject:
					SendMessage("File date time is " + fileDate, MessageType.Debug);
					break;
				default:
					SendMessage("File date time is " + fileDate, MessageType.Debug);
					break;
			}
		}

	}
}
