/*
 * Property keys and per-run state for downloading many server files into a local folder, chosen by
 * a file spec or a regex. The counters track files done, bytes expected and bytes received.
 */
using System;
using System.Collections.Generic;

namespace RentaRel.FTPS.Actions
{
	internal sealed partial class FtpsDownloadFilesAction
	{
        private const string PropertyRemoteDir = "RemoteDir";
        private const string PropertyFileSpec = "FileSpec";
        private const string PropertyRegexFileSpec = "RegexFileSpec";
        private const string PropertyLocalDir = "LocalDir";
        private const string PropertyCreateIfMissing = "CreateIfMissing";
        private const string PropertyOverwriteExisting = "OverwriteExisting";
        private const string PropertyFailIfZeroFiles = "FailIfZeroFiles";

		private List<DownloadItem> _fileList;
		private int _filesDownloaded;
		private long _totalDownloadSize;
		private long _totalBytesDownloaded;
		private DateTime _downloadStart;
	}
}
