/*
 * Holds the property key names and the shared per-run state of the FTPS actions. A derived action
 * gets the connection through OnExecute and keeps upload counters in the protected fields.
 * ProgressFormatString takes its six arguments in pairs: 1.2, MB/s, 3, MB, 10, MB gives
 * "Transferring at 1.2 MB/s: 3 MB of 10 MB".
 */
using System;
using System.Collections.Generic;
using SBSimpleFTPS;

// ReSharper disable once CheckNamespace
namespace RentaRel.FTPS.Actions {
    public abstract partial class FtpsBaseAction {

        #region Property names

        /// <summary>
        /// Each key's value is its constant name without the Property prefix.
        /// </summary>
        protected const string PropertyConnectionName = "ConnectionName";
        protected const string PropertyTryReconnect = "TryReconnect";
        protected const string PropertyDetailedLogging = "DetailedLogging";
        protected const string PropertyLogNonFatalSsl = "LogNonFatalSsl";
        protected const string PropertyReconnect = "Reconnect";
        protected const string PropertyDirectory = "Directory";
        protected const string PropertyNoFailIfDirExists = "NoFailIfDirExists";
        protected const string PropertyRemoteFile = "RemoteFile";
        protected const string PropertyOutputVariable = "OutputVariable";
        protected const string PropertyOutputFormat = "OutputFormat";
        protected const string PropertyRawFileSize = "RawFileSize";
        protected const string PropertyChecksumMethod = "ChecksumMethod";
        protected const string PropertySourceFile = "SourceFile";
        protected const string PropertyDestFile = "DestFile";
        protected const string PropertyCommand = "Command";
        protected const string PropertyAcceptedResponse = "AcceptedResponse";
        protected const string PropertyUploadFiles = "UploadFiles";
        protected const string PropertyFileList = "FileList";
        protected const string PropertyFileSet = "FileSet";
        protected const string PropertyIgnoreFailures = "IgnoreFailures";
        protected const string PropertyFailIfNoUploads = "FailIfNoUploads";

        #endregion

        #region File date output formats

        /// <summary>
        /// Choices, by name, for how a file date is output.
        /// </summary>
        protected const string OutputFormatDateTime = "DateTime";
        protected const string OutputFormatShortDate = "ShortDate";
        protected const string OutputFormatLongDate = "LongDate";
        protected const string OutputFormatShortTime = "ShortTime";
        protected const string OutputFormatLongTime = "LongTime";
        protected const string OutputFormatDateTimeObject = "DateTimeObject";

        #endregion

        /// <summary>Speed, done and total, each as a number and its unit.</summary>
        protected const string ProgressFormatString = "Transferring at {0} {1}: {2} {3} of {4} {5}";

        /// <summary>
        /// Private to this class, so derived actions cannot read it.
        /// </summary>
        private bool _terminated;

        /// <summary>The connection acquired for the current run.</summary>
        protected FTPSObject ConnectionObject { get; private set; }

        protected List<TSBFTPFileInfo> _fileInfoList;

        /// <summary>
        /// Upload counters for files done, bytes expected in total and bytes sent so far.
        /// </summary>
        protected int _filesUploaded;
        protected long _totalUploadSize;
        protected long _totalBytesUploaded;
        protected DateTime _lastProgressEvent;
        protected DateTime _uploadStart;

        /// <summary>
        /// Each concrete action does its work here, using the connection it is given.
        /// </summary>
        public abstract bool OnExecute(FTPSObject connectionObject);
    }
}
