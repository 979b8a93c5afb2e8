/*
 * Holds property keys and run state for actions that compare a local and a remote folder. The
 * options cover overwriting by CRC, size or date, orphan deletion, NOOP keep-alives and progress
 * logging, and the fields hold counters for transfer size, progress and timing. Its
 * ProgressFormatString hides the inherited one and adds a verb: with Upload first, "{0}ing"
 * becomes "Uploading at ...". The remaining six arguments are speed, done and total, each with its
 * unit.
 */
using System;
using System.Collections.Generic;
using RentaRel.FTPS.Logging;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Actions
{
    abstract partial class FtpsDifferenceActionBase
    {
        #region Property names

        protected const string PropertyMirrorOperation = "MirrorOperation";
        protected const string PropertyNOOPInterval = "NOOPInterval";
        protected const string PropertyLocalDirectory = "LocalDirectory";
        protected const string PropertyRemoteDirectory = "RemoteDirectory";
        protected const string PropertyIncludeFilter = "IncludeFilter";
        protected const string PropertyUseCurrentRemoteDir = "UseCurrentRemoteDir";
        protected const string PropertyUseIncludeFilter = "UseIncludeFilter";
        protected const string PropertyRecursive = "Recursive";
        protected const string PropertyDeleteOrphans = "DeleteOrphans";
        protected const string PropertyLogFiles = "LogFiles";
        protected const string PropertyOverwriteCRC = "OverwriteCRC";
        protected const string PropertyOverwriteSize = "OverwriteSize";
        protected const string PropertyOverwriteDate = "OverwriteDate";
        protected const string PropertyLogExcludedItems = "LogExcludedItems";
        protected const string PropertyMirrorDate = "MirrorDate";
        protected const string PropertyMirrorEmptyDirs = "MirrorEmptyDirs";
        protected const string PropertySendNOOPS = "SendNOOPS";
        protected const string PropertyNOOPLogged = "NOOPLogged";
        protected const string PropertyLogDifferences = "LogDifferences";
        protected const string PropertyLogSourceFiles = "LogSourceFiles";
        protected const string PropertyLogExcludedFiles = "LogExcludedFiles";
        protected const string PropertyProgressMilliscondInterval = "ProgressMilliscondInterval";
        protected const string PropertyProgressPercInterval = "ProgressPercInterval";
        protected const string PropertyProgressLoggingMode = "ProgressLoggingMode";
        protected const string PropertyProgressLoggingEnabled = "ProgressLoggingEnabled";
        protected const string PropertySkipCheckSkewTime = "SkipCheckSkewTime";
        protected const string PropertyExcludeItems = "ExcludeItems";

        #endregion

        /// <summary>Upload or Download, then speed, done and total, each as a number and its unit.</summary>
        protected new const string ProgressFormatString = "{0}ing at {1} {2}: {3} {4} of {5} {6}";

        protected FTPSLogging Logger;

        protected bool _suppressOutput;
        protected bool _supportsCRC;
        protected bool _ifNOOPAndAbortFlagged;
        protected bool _operationAborted;
        protected string _originalRemoteDir;
        protected string _remoteBaseDir;
        /// <summary>
        /// Starts empty, so it is not null before exclusions are added. Each entry pairs an
        /// ExcludeType with a string.
        /// </summary>
        protected List<KeyValuePair<ExcludeType, string>> _excludeList = new List<KeyValuePair<ExcludeType, string>>();
        private TimeSpan _lastNOOPSent;
        protected long _totalTransferSize;
        protected long _totalTransferCompleted;
        protected bool _singleFileCompleted;
        /// <summary>
        /// Progress messages are tracked both by the percentage and by the time of the last one
        /// sent.
        /// </summary>
        protected int _lastProgressMessageSentAtProgress;
        protected DateTime _lastProgressMessageSentAtTime;
        /// <summary>
        /// Set in local time when the action object is constructed, not when a mirror run begins.
        /// </summary>
        private readonly DateTime _mirrorStartTime = DateTime.Now;
    }
}
