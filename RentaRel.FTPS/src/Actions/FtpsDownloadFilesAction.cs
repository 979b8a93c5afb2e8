/*
 * Downloads every plain file in one remote directory into a local directory. OnExecute first
 * resets its counters and runs RuntimeValidation, which makes sure the local directory exists.
 * GetDownloadList then parses the remote listing into _fileList and sums the sizes into
 * _totalDownloadSize. Each entry that ExcludeItem keeps is checked against the local directory,
 * checked for an existing file, and streamed to disk. While a transfer runs, OnProgressChanged
 * turns the shared counters into a speed, size and percentage message no more than every half
 * second.
 */
using System;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using SBSimpleFTPS;
using System.Collections.Generic;
using RentaRel.FTPS;
using RentaRel.FTPS.Events;
using RentaRel.FTPS.Utilities;
using System.IO;
using System.Text.RegularExpressions;

namespace RentaRel.FTPS.Actions
{
	internal sealed partial class FtpsDownloadFilesAction : FtpsBaseAction
	{
		// holds details of each file to be downloaded
		private struct DownloadItem
		{
			/// <summary>
			/// The ": this()" call lets a struct constructor assign through the auto-property
			/// setters, because it first sets every backing field to its default.
			/// </summary>
			public DownloadItem(string filename, long filesize)
				: this()
			{
				Name = filename;
				Size = filesize;
			}

			public string Name { get; private set; }

			public long Size { get; private set; }
		}

		/// <summary>
		/// Each getter reads its property again on every access, so LocalDir and FileSpec are
		/// expanded afresh on each pass of the download loop.
		/// </summary>
		private string RemoteDir
		{
			get { return ExpandProperty(PropertyRemoteDir); }
		}

		private string FileSpec
		{
			get { return ExpandProperty(PropertyFileSpec); }
		}

		private bool RegexFileSpec
		{
			get { return (bool)GetProperty(PropertyRegexFileSpec); }
		}

		private string LocalDir
		{
			get { return ExpandProperty(PropertyLocalDir); }
		}

		private bool CreateIfMissing
		{
			get { return (bool)GetProperty(PropertyCreateIfMissing); }
		}

		private bool IgnoreFailures
		{
			get { return (bool)GetProperty(PropertyIgnoreFailures); }
		}

		private bool OverwriteExisting
		{
			get { return (bool)GetProperty(PropertyOverwriteExisting); }
		}

		private bool FailIfZeroFiles
		{
			get { return (bool)GetProperty(PropertyFailIfZeroFiles); }
		}

		public override string ActionName
		{
			get { return "FTPS Download Files"; }
		}

		public override bool OnExecute(FTPSObject connectionObject)
		{
			// The counters and the list are reset on every run so that totals left from an earlier
			// execution of this action object do not carry over into progress or FailIfZeroFiles.
			_filesDownloaded = 0;
			_fileList = new List<DownloadItem>();
			_totalDownloadSize = 0;
			_totalBytesDownloaded = 0;

			// This runs before any listing, so a missing local directory stops the action before
			// the server is contacted.
			if (RuntimeValidation() == false)
			{
				return false;
			}

			// if the remote dir is empty use the current remote directory
			var dir = (String.IsNullOrEmpty(RemoteDir))
						   ? connectionObject.GetCurrentDirectory()
						   : RemoteDir;

			dir = FTPSCommon.FormatRemotePath(dir, true);

			try
			{
				SendMessage("Generating file list for '{0}'...", dir);
				// Fills _fileList and adds every listed file's size to _totalDownloadSize, which
				// is the denominator for the progress percentage.
				GetDownloadList(connectionObject, dir);
			}
			catch (EElFTPSUnacceptedReplyError)
			{
				SendMessage(String.Format("Unable to get file list for remote directory '{0}'. {1}", RemoteDir, 
					connectionObject.GetLastReply()), MessageType.Error);
				return false;
			}
			catch (Exception ex)
			{
				SendMessage(String.Format("Unable to get file list for remote directory '{0}'. {1}", RemoteDir, 
					ex.Message), MessageType.Error);
				return false;
			}

			// An empty list fails the step below only when FailIfZeroFiles is on.
			if (_fileList.Count == 0)
			{
				SendMessage("No files to download", MessageType.Debug);
			}

			// Both timestamps are the baselines that OnProgressChanged uses for its half-second
			// throttle and for the average speed.
			_lastProgressEvent = DateTime.Now;
			_downloadStart = DateTime.Now;

			//download the files we have in our list
			foreach (DownloadItem item in _fileList)
			{
				// This call sits outside the per-file try, so the FtpsOperationException that
				// ExcludeItem throws for a bad regex leaves OnExecute instead of being ignored as
				// a file failure.
				if (ExcludeItem(item.Name) == false)
				{
					// The remote path is dir joined directly to the entry name, with no separator
					// added here.
					string remoteFile = dir + item.Name;
					string localFile = Path.Combine(LocalDir, item.Name);

					// A listed name such as "..\x.txt", or a rooted name, which Path.Combine
					// returns unchanged, can resolve outside LocalDir. Such a file is skipped or
					// stops the run, depending on IgnoreFailures.
					if (IsInsideDirectory(LocalDir, localFile) == false)
					{
						if (IgnoreFailures)
						{
							SendMessage(String.Format("Failed to download file '{0}'. Local path is outside the local directory", 
								item.Name), MessageType.Warning);
							// Removing the skipped file's size keeps the progress percentage based
							// only on files that will actually be transferred.
							_totalDownloadSize -= item.Size;
							continue;
						}
						else
						{
							SendMessage(String.Format("Failed to download file '{0}'. Local path is outside the local directory", 
								item.Name), MessageType.Error);
							return false;
						}
					}

					// An existing file without OverwriteExisting stops the whole run even when
					// IgnoreFailures is set.
					if (File.Exists(localFile))
					{
						if (OverwriteExisting)
						{
							SendMessage(String.Format("File '{0}' already exists and will be overwritten", localFile), MessageType.Warning);
						}
						else
						{
							SendMessage(String.Format("File '{0}' already exists", localFile), MessageType.Error);
							return false;
						}
					}

					// FileMode.Create truncates any existing file, and it does so before the
					// download starts, so a failed transfer still leaves an empty or partial local
					// file. A local file that cannot be opened fails like a failed transfer.
					try
					{
						using (FileStream fstream = new FileStream(localFile, FileMode.Create, FileAccess.Write))
						{
							SendMessage("Downloading '{0}'...", item.Name);
							connectionObject.DownloadFile(remoteFile, fstream);
							// The counters change only after DownloadFile returns.
							// _totalBytesDownloaded then becomes the base to which
							// OnProgressChanged adds the current file's partial count.
							_filesDownloaded ++;
							_totalBytesDownloaded += item.Size;
						}
					}
					catch (EElFTPSUnacceptedReplyError)
					{
						if (IgnoreFailures)
						{
							SendMessage(String.Format("Failed to download file '{0}'. {1}", item.Name, 
								connectionObject.GetLastReply()), MessageType.Warning);
							_totalDownloadSize -= item.Size;
						}
						else
						{
							SendMessage(String.Format("Failed to download file '{0}'. {1}", item.Name, 
								connectionObject.GetLastReply()), MessageType.Error);
							return false;
						}
					}
					catch (Exception ex)
					{
						if (IgnoreFailures)
						{
							SendMessage(String.Format("Failed to download file '{0}'. {1}", item.Name, 
								ex.Message), MessageType.Warning);
							_totalDownloadSize -= item.Size;
						}
						else
						{
							SendMessage(String.Format("Failed to download file '{0}'. {1}", item.Name, 
								ex.Message), MessageType.Error);
							return false;
						}
					}
				}
			}

			// Only successful downloads count, so a run in which every file was excluded or failed
			// under IgnoreFailures also fails here.
			if (FailIfZeroFiles && _filesDownloaded == 0)
			{
				SendMessage("Zero files downloaded", MessageType.Error);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Design-time check only, because RuntimeValidation repeats it and also checks that the
		/// directory exists.
		/// </summary>
		public override void OnValidate(ICustomActionValidateContext validationContext)
		{
			if (String.IsNullOrEmpty(LocalDir))
			{
				SendValidationError("Local Directory", "No local directory specified");
			}
		}

		protected override void OnProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			base.OnProgressChanged(sender, e);

			// calculate time since last progress event
			TimeSpan timeSinceProgressEvent = DateTime.Now - _lastProgressEvent;

			// Events that arrive within 0.5 seconds of the last message are dropped.
			// _lastProgressEvent is updated only after a message is actually sent.
			if (timeSinceProgressEvent.TotalSeconds < 0.5)
			{
				return;
			}

			// With 1000 bytes from finished files and e.Current at 500, bytesTransferred is 1500.
			// After 3 seconds the speed is 1500 / 3 = 500 bytes per second.
			long bytesTransferred = _totalBytesDownloaded + e.Current;

			TimeSpan totalDownloadTime = DateTime.Now - _downloadStart;
			double transferSpeed = bytesTransferred / totalDownloadTime.TotalSeconds;

			// Empty files, or sizes removed for skipped files, leave nothing to take a percentage of.
			if (_totalDownloadSize == 0)
				return;

			// For 1500 bytes of a 2000-byte total, this gives 1500 / 2000 * 100 = 75. A value of
			// 74.5 would round away from zero to 75.
			int totalProgressPercentage =
				Convert.ToInt32(Math.Round(
					(double)bytesTransferred / _totalDownloadSize * 100d, MidpointRounding.AwayFromZero));

			SpeedItem speedInfo = new SpeedItem(transferSpeed);
			SizeItem bytesDownloadedInfo = new SizeItem(bytesTransferred);
			SizeItem totalBytesDownload = new SizeItem(_totalDownloadSize);

			string downloadProgress =
				String.Format(ProgressFormatString,
				              speedInfo.Speed,
				              speedInfo.UnitAsString,
				              bytesDownloadedInfo.Size,
				              bytesDownloadedInfo.UnitAsString,
				              totalBytesDownload.Size,
				              totalBytesDownload.UnitAsString);

			Context.SendProgressMessage(downloadProgress, totalProgressPercentage);

			// set last progress event time 
			_lastProgressEvent = DateTime.Now;
		}

		/// <summary>
		/// Returns false after logging an error if LocalDir is empty, or if it is missing and
		/// either CreateIfMissing is off or creating it throws.
		/// </summary>
		private bool RuntimeValidation()
		{
			if (String.IsNullOrEmpty(LocalDir))
			{
				SendMessage("Local directory value is empty", MessageType.Error);
				return false;
			}

			if (Directory.Exists(LocalDir) == false)
			{
				if (CreateIfMissing)
				{
					try
					{
						Directory.CreateDirectory(LocalDir);
						SendMessage("Created directory '{0}'", LocalDir);
					}
					catch (Exception ex)
					{
						SendMessage(String.Format("Unable to create local directory '{0}'. {1}",
						                          LocalDir, ex.Message), MessageType.Error);
						return false;
					}
				}
				else
				{
					SendMessage(String.Format("Local directory '{0}' does not exist", LocalDir), MessageType.Error);
					return false;
				}
			}

			return true;
		}

		private void GetDownloadList(FTPSObject connectionObject, string remoteDir)
		{
			// get the current remote directory file listing
			List<string> directoryListing = connectionObject.GetFileList(remoteDir);

			foreach (string listItem in directoryListing)
			{
				TSBFTPFileInfo item = new TSBFTPFileInfo();
				// ParseFileListEntry fills item from the raw listing line, including its type,
				// name and size.
				TElSimpleFTPSClient.ParseFileListEntry(listItem, ref item);

				if (DetailedLogging)
				{
					SendMessage(string.Format("Considering file [{0}] which is of type [{1}]", item.FileName, (FtpsFileInfoType)item.FileType), MessageType.Debug);
				}
				// only add actual files
				if (item.FileType == (int)FtpsFileInfoType.File)
				{
					_fileList.Add(new DownloadItem(item.FileName, item.FileSize));
					_totalDownloadSize += item.FileSize;
				}
			}// foreach
		}

		/// <summary>
		/// The separator is appended so that "C:\data" does not accept "C:\data2\f.txt". With base
		/// "C:\data" and path "C:\data\..\x.txt", the full path "C:\x.txt" fails the prefix test.
		/// The comparison ignores case.
		/// </summary>
		private static bool IsInsideDirectory(string baseDir, string path)
		{
			string fullBase = Path.GetFullPath(baseDir);
			if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				fullBase += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns true when the file should be skipped. An empty FileSpec keeps every file.
		/// Otherwise the name is matched case-insensitively as a regex or as a file mask.
		/// </summary>
		private bool ExcludeItem(string filename)
		{
			if (String.IsNullOrEmpty(FileSpec))
			{
				return false;
			}

			if (RegexFileSpec)
			{
				try
				{
					if (Regex.IsMatch(filename, FileSpec, RegexOptions.IgnoreCase) == false)
					{
						return true;
					}
				}
				catch (ArgumentException)
				{
					// An invalid pattern surfaces as an ArgumentException from Regex.IsMatch and
					// is rethrown with a plain message.
					throw new FtpsOperationException("Invalid regular expression");
				}
			}
			else
			{
				if (FTPSCommon.MatchesFileMask(filename, FileSpec) == false)
				{
					return true;
				}
			}

			return false;
		}

	}
}
