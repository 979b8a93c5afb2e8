/*
 * Holds the settings and shared helpers for actions that compare or mirror a local directory
 * against a remote one. Typed getters read the action's properties, and RuntimeValidate checks
 * them before work. GenerateExcludeList builds the filter list that ExcludeItem applies to each
 * item name, and GetMirrorOptions turns the switches into FTPMirrorOption values, probing the
 * server for XCRC when needed. During a transfer, CheckNOOPAndAbort sends keep-alive NOOPs at a
 * set interval and OnProgressChanged turns file progress events into throttled progress messages.
 * These steps share instance fields such as _excludeList, _totalTransferSize and _mirrorStartTime,
 * which hold the state of the current run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS.Events;
using RentaRel.FTPS.Logging;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Actions
{
    abstract partial class FtpsDifferenceActionBase : FtpsBaseAction
    {
        /// <summary>
        /// Starts the NOOP clock at zero so the first keep-alive check compares uptime against the
        /// interval alone. Also attaches an FTPSLogging instance bound to this action.
        /// </summary>
        protected FtpsDifferenceActionBase()
        {
            _lastNOOPSent = TimeSpan.Zero;
            Logger = new FTPSLogging(this);
        }

        /// <summary>
        /// A stored value of 0 means LocalToRemote; any other value means RemoteToLocal.
        /// </summary>
        protected MirrorOperationType MirrorOperation { get { return (int) GetProperty(PropertyMirrorOperation) == 0 ? MirrorOperationType.LocalToRemote : MirrorOperationType.RemoteToLocal; } }

        #region Public properties from XML

        int NOOPInterval { get { return (int) GetProperty(PropertyNOOPInterval); } }
        protected string LocalDirectory { get { return ExpandProperty(PropertyLocalDirectory); } }
        protected string RemoteDirectory { get { return ExpandProperty(PropertyRemoteDirectory); } }
        protected string IncludeFilter { get { return ExpandProperty(PropertyIncludeFilter); } }
        protected bool UseCurrentRemoteDir { get { return (bool) GetProperty(PropertyUseCurrentRemoteDir); } }
        protected bool UseIncludeFilter { get { return (bool) GetProperty(PropertyUseIncludeFilter); } }
        bool Recursive { get { return (bool) GetProperty(PropertyRecursive); } }
        bool DeleteOrphans { get { return (bool) GetProperty(PropertyDeleteOrphans); } }
        bool LogFiles { get { return (bool) GetProperty(PropertyLogFiles); } }

        bool OverwriteCRC { get { return (bool) GetProperty(PropertyOverwriteCRC); } }

        bool OverwriteSize { get { return (bool) GetProperty(PropertyOverwriteSize); } }

        bool OverwriteDate { get { return (bool) GetProperty(PropertyOverwriteDate); } }

        bool LogExcludedItems { get { return (bool) GetProperty(PropertyLogExcludedItems); } }

        bool MirrorDateTime { get { return (bool) GetProperty(PropertyMirrorDate); } }

        bool MirrorEmptyDirs { get { return (bool) GetProperty(PropertyMirrorEmptyDirs); } }

        bool SendNOOPS { get { return (bool) GetProperty(PropertySendNOOPS); } }
        bool NOOPLogged { get { return (bool) GetProperty(PropertyNOOPLogged); } }

        bool LogDifferences { get { return (bool) GetProperty(PropertyLogDifferences); } }
        bool LogSourceFiles { get { return (bool) GetProperty(PropertyLogSourceFiles); } }
        bool LogExcludedFiles { get { return (bool) GetProperty(PropertyLogExcludedFiles); } }

        int ProgressMilliscondInterval { get { return (int) GetProperty(PropertyProgressMilliscondInterval); } }
        int ProgressPercInterval { get { return (int) GetProperty(PropertyProgressPercInterval); } }
        FileTransferProgressMode ProgressLoggingMode { get { return (FileTransferProgressMode) GetProperty(PropertyProgressLoggingMode); } }
        bool ProgressLoggingEnabled { get { return (bool) GetProperty(PropertyProgressLoggingEnabled); } }

        protected bool SkipCheckSkewTime { get { return (bool) GetProperty(PropertySkipCheckSkewTime); } }

        #endregion Public properties from XML

        /// <summary>
        /// Builds a fresh options object from the current settings on each call, so a changed
        /// property takes effect at the next call. OnProgressChanged calls it for every event that
        /// passes its half-second throttle.
        /// </summary>
        protected IFTPSLoggingOptions GetLoggingOptions()
        {
            var options = new FTPSLoggingOptions
            {
                ProgressLoggingEnabled = ProgressLoggingEnabled,
                ProgressLoggingMode = ProgressLoggingMode,
                ProgressMillisecondInterval = ProgressMilliscondInterval,
                ProgressPercInterval = ProgressPercInterval,
                LogDifferences = LogDifferences,
                LogSourceFiles = LogSourceFiles,
                LogExcludedFiles = LogExcludedFiles,
                LogFiles = LogFiles,
                NOOPLogged = NOOPLogged
            };
            return options;
        }

        /// <summary>
        /// Returns false to stop the walk and true to go on. When SendNOOPS is off it returns true
        /// without touching the server. A false result is latched in _ifNOOPAndAbortFlagged, so
        /// once a check fails every later call returns false at once.
        /// </summary>
        protected bool CheckNOOPAndAbort(Collections.Tree.TreeNode<Utilities.FTPItem> node)
        {
            if (!SendNOOPS)
                return true;

            bool result = false;
            try
            {
                if (_ifNOOPAndAbortFlagged)
                    return false;

                // May send a NOOP. If this throws, result stays false, so the finally block still
                // latches the failure before the exception leaves.
                CheckKeepAlive(ConnectionObject);
                if (_operationAborted)
                    return false;

                result = true;
            }
            finally
            {
                _ifNOOPAndAbortFlagged = !result;
            }

            return true;
        }

        /// <summary>
        /// Reads Windows system uptime from the System Up Time performance counter and uses it as
        /// the clock for NOOP timing. The first NextValue sample is dropped and the second is
        /// returned, because a first sample of such a counter does not yet give the uptime.
        /// </summary>
        TimeSpan UpTime()
        {
            using (var pc = new PerformanceCounter("System", "System Up Time"))
            {
                pc.NextValue();
                return TimeSpan.FromSeconds(pc.NextValue());
            }
        }

        /// <summary>
        /// Sends a NOOP only when the interval has passed since the last one. With NOOPInterval
        /// 30000 and the last NOOP at 100 s of uptime, calls before 130 s return at once, and the
        /// first call at or after 130 s sends a NOOP and stores that time.
        /// </summary>
        void CheckKeepAlive(FTPSObject connectionObject)
        {
            TimeSpan timeSinceStart = UpTime();
            if ((timeSinceStart < (_lastNOOPSent + TimeSpan.FromMilliseconds(NOOPInterval))))
                return;

            connectionObject.SendNOOP();
            _lastNOOPSent = timeSinceStart;
        }

        /// <summary>
        /// Adds one option per enabled switch, in a fixed order. OverwriteCRC is added only when
        /// the server also reports XCRC. Because &amp;&amp; short-circuits, the FEAT probe is sent
        /// only when OverwriteCRC is on.
        /// </summary>
        protected List<FTPMirrorOption> GetMirrorOptions(FTPSObject connectionObject)
        {
            var mirrorOptions = new List<FTPMirrorOption>();

            if (Recursive) mirrorOptions.Add(FTPMirrorOption.Recursive);
            if (MirrorEmptyDirs) mirrorOptions.Add(FTPMirrorOption.MirrorEmptyDirectories);
            if (MirrorDateTime) mirrorOptions.Add(FTPMirrorOption.MirrorDateTime);
            if (DeleteOrphans) mirrorOptions.Add(FTPMirrorOption.DeleteOrphans);
            if (OverwriteCRC && ServerSupportsCRC(connectionObject)) mirrorOptions.Add(FTPMirrorOption.OverwriteCRC);
            if (OverwriteSize) mirrorOptions.Add(FTPMirrorOption.OverwriteSize);
            if (OverwriteDate) mirrorOptions.Add(FTPMirrorOption.OverwriteDate);

            return mirrorOptions;
        }

        /// <summary>
        /// Checks the raw settings at design time. A local directory is always required; a remote
        /// directory is required only when UseCurrentRemoteDir is off.
        /// </summary>
        public override void OnValidate(ICustomActionValidateContext validationContext)
        {
            if (string.IsNullOrEmpty(GetString(PropertyLocalDirectory)))
                SendValidationError("Local Directory", "No local directory specified");

            if (UseCurrentRemoteDir)
                return;

            if (string.IsNullOrEmpty(GetString(PropertyRemoteDirectory)))
                SendValidationError("Remote Directory", "No remote directory specified");
        }

        #region Events

        /// <summary>
        /// Drops messages while _suppressOutput is set, which ServerSupportsCRC does around its
        /// FEAT exchange.
        /// </summary>
        protected override void OnMessageSent(object sender, MessageSentEventArgs e)
        {
            if (!_suppressOutput)
                base.OnMessageSent(sender, e);
        }

        /// <summary>
        /// Tracks progress in two ways: per file from the event, and for the whole run from
        /// _totalTransferCompleted plus the current file. The completion bookkeeping runs before
        /// the half-second throttle, so a file that finishes inside a throttled window is still
        /// added to the total.
        /// </summary>
        protected override void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            base.OnProgressChanged(sender, e);

            TimeSpan timeSinceLastEvent = DateTime.Now - _lastProgressEvent;
            // A zero Current marks the start of a new file, which resets the completion latch and,
            // when progress is per file, the percentage baseline.
            if (e.Current == 0)
            {
                if (ProgressLoggingMode == FileTransferProgressMode.OnFilePercentage)
                    _lastProgressMessageSentAtProgress = 0;
                _singleFileCompleted = false;
            }

            // The latch adds each file's size once, even if several events report it as complete.
            // For example, files of 400 and 600 finishing in turn move _totalTransferCompleted
            // from 0 to 400 to 1000.
            if ((e.Current == e.Total) && !_singleFileCompleted)
            {
                _totalTransferCompleted += e.Total;
                _singleFileCompleted = true;
            }

            if (timeSinceLastEvent.TotalSeconds < 0.5)
                return;

            _lastProgressEvent = DateTime.Now;

            IFTPSLoggingOptions options = GetLoggingOptions();
            long total, current;

            if (options.ProgressLoggingEnabled && (options.ProgressLoggingMode == FileTransferProgressMode.OnFilePercentage))
            {
                total = e.Total;
                current = e.Current;
            }
            else
            {
                // Total mode measures against the size of the whole run rather than the current
                // file.
                total = _totalTransferSize;
                // A finished file is already in the completed total.
                current = _singleFileCompleted ? _totalTransferCompleted : _totalTransferCompleted + e.Current;
            }

            // A zero total gives no meaningful percentage, so nothing is reported for this event.
            if (total == 0)
                return;

            if (!options.ProgressLoggingEnabled) return;

            TimeSpan timeSinceStart = DateTime.Now - _mirrorStartTime;
            // Speed is the average since _mirrorStartTime, not the rate over the last interval.
            double currentSpeed = current/timeSinceStart.TotalSeconds;
            // Rounds half away from zero, so 125 of 1000 gives 12.5, reported as 13.
            int curPercProgress = Convert.ToInt32(Math.Round((current/(double) total)*100, MidpointRounding.AwayFromZero));

            var currentSpeedItem = new SpeedItem(currentSpeed);
            var currentItem = new SizeItem(current);
            var totalItem = new SizeItem(total);
            string progressOutput = string.Format(ProgressFormatString,
                                                  MirrorOperation == MirrorOperationType.LocalToRemote ? "Upload" : "Download",
                                                  currentSpeedItem.Speed, currentSpeedItem.UnitAsString,
                                                  currentItem.Size, currentItem.UnitAsString,
                                                  totalItem.Size, totalItem.UnitAsString);

            bool sendProgress;
            switch (options.ProgressLoggingMode)
            {
                case FileTransferProgressMode.OnTotalPercentage:
                    // A message goes out only when the rounded percentage passes the last sent one
                    // plus ProgressPercInterval strictly. With the last at 20 and an interval of
                    // 10, 30 is held back and 31 is sent.
                    sendProgress = curPercProgress > (_lastProgressMessageSentAtProgress + options.ProgressPercInterval);
                    break;
                case FileTransferProgressMode.OnFilePercentage:
                    sendProgress = curPercProgress > (_lastProgressMessageSentAtProgress + options.ProgressPercInterval);
                    break;
                case FileTransferProgressMode.OnTimeElapsed:
                    // Time mode sends once ProgressMillisecondInterval has passed since the last
                    // message, whatever the percentage.
                    sendProgress = DateTime.Now > (_lastProgressMessageSentAtTime +
                                                   TimeSpan.FromMilliseconds(options.ProgressMillisecondInterval));
                    break;
                default:
                    // A mode other than the three handled ends the event with an exception.
                    throw new ArgumentOutOfRangeException();
            }

            if (!sendProgress)
                return;

            // Both markers are stored after every message, so the next comparison in any mode
            // starts from this one.
            _lastProgressMessageSentAtTime = DateTime.Now;
            _lastProgressMessageSentAtProgress = curPercProgress;
            Context.SendProgressMessage(progressOutput, curPercProgress);
        }

        /// <summary>
        /// Returns true when the item should be skipped. The include filter is applied before the
        /// exclude list, and the first matching exclude entry ends the search.
        /// </summary>
        protected bool ExcludeItem(string itemName)
        {
            // With the include filter on, only items that match it are kept.
            if (UseIncludeFilter && !FTPSCommon.MatchesFileMask(itemName, IncludeFilter)) return true;

            // The list may hold several filters of one kind; any match excludes the item.
            foreach (KeyValuePair<ExcludeType, string> filter in _excludeList)
            {
                // An empty filter value never matches anything.
                if (string.IsNullOrEmpty(filter.Value)) continue;

                switch (filter.Key)
                {
                    case ExcludeType.FileName:
                        // Compares the whole name, ignoring case under the invariant culture, so
                        // README.TXT matches readme.txt.
                        if (string.Compare(itemName, filter.Value, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            if (LogExcludedItems) SendMessage("Excluded: " + itemName, MessageType.Debug);

                            return true;
                        }
                        break;
                    case ExcludeType.FileMask:
                        if (FTPSCommon.MatchesFileMask(itemName, filter.Value))
                        {
                            if (LogExcludedItems) SendMessage("Excluded: " + itemName, MessageType.Debug);

                            return true;
                        }
                        break;
                    case ExcludeType.RegEx:
                        // The pattern is built again for each item tested and is case-sensitive.
                        // It is not anchored, so tmp matches a.tmp.bak. An invalid pattern throws
                        // when it is constructed.
                        var regEx = new Regex(filter.Value);
                        if (regEx.IsMatch(itemName))
                        {
                            if (LogExcludedItems) SendMessage("Excluded: " + itemName, MessageType.Debug);

                            return true;
                        }
                        break;
                }
            }

            return false;
        }

        #endregion Events

        /// <summary>
        /// Reads the ExcludeItems string list and turns each name=value entry into a typed filter.
        /// Both sides go through ExpandExpression. Entries without '=', with an empty expanded
        /// value, or with an unknown name are dropped.
        /// </summary>
        protected List<KeyValuePair<ExcludeType, string>> GenerateExcludeList()
        {
            var excludeList = new List<KeyValuePair<ExcludeType, string>>();
            IStringsObject excludeItems = Properties.get_PropertyAsStrings(PropertyExcludeItems);
            if (excludeItems == null)
                return excludeList;

            for (int i = 0; i < excludeItems.Count; i++)
            {
                if (excludeItems[i].IndexOf('=') != -1)
                {
                    // The name is the text before the first '='. The value comes from the list's
                    // own value lookup for the same index.
                    string exFilter = excludeItems[i].Split('=')[0];
                    exFilter = ExpandExpression(exFilter);

                    string exItem = ExpandExpression(excludeItems.get_ValuesFromIndex(i));
                    if (string.IsNullOrEmpty(exItem))
                        continue;

                    // Names match without regard to case, so 'File Mask' and 'file mask' both
                    // become FILE MASK.
                    switch (exFilter.ToUpper())
                    {
                        case "FILE NAME":
                            excludeList.Add(new KeyValuePair<ExcludeType, string>(ExcludeType.FileName, exItem));
                            break;
                        case "FILE MASK":
                            excludeList.Add(new KeyValuePair<ExcludeType, string>(ExcludeType.FileMask, exItem));
                            break;
                        case "REGEX":
                            excludeList.Add(new KeyValuePair<ExcludeType, string>(ExcludeType.RegEx, exItem));
                            break;
                    }
                }
            }

            return excludeList;
        }

        /// <summary>
        /// Checks the expanded values at run time and reports the first problem as an Error,
        /// returning false. Unlike OnValidate, it also requires the local directory to exist on
        /// disk.
        /// </summary>
        protected bool RuntimeValidate()
        {
            if (string.IsNullOrEmpty(LocalDirectory))
            {
                SendMessage("Local directory value is empty", MessageType.Error);
                return false;
            }

            if (!System.IO.Directory.Exists(LocalDirectory))
            {
                SendMessage("Local directory '" + LocalDirectory + "' does not exist", MessageType.Error);
                return false;
            }

            if (!UseCurrentRemoteDir && string.IsNullOrEmpty(RemoteDirectory))
            {
                SendMessage("Remote directory value is empty", MessageType.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the server for its feature list with FEAT, expecting reply 211, and looks for XCRC
        /// as a whole word in the reply text. Output is suppressed during the exchange, and any
        /// exception counts as no support. The result is stored in _supportsCRC as well as
        /// returned.
        /// </summary>
        bool ServerSupportsCRC(FTPSObject connectionObject)
        {
            _suppressOutput = true;
            try
            {
                connectionObject.SendCommand("FEAT", new short[] { 211 });
                string feats = connectionObject.GetLastReply();
                SendMessage("FEAT " + feats, MessageType.Warning);
                // The word boundaries keep a longer token that merely contains XCRC from counting.
                var regEx = new Regex(@"\bXCRC\b");
                Match match = regEx.Match(feats);
                _supportsCRC = match.Success;
            }
            catch
            {
                _supportsCRC = false;
            }

            if (!_supportsCRC)
                SendMessage("FTPS Server does not support XCRC", MessageType.Warning);

            // Reset after the try/catch; because the catch takes every exception, a failed FEAT
            // still reaches this line.
            _suppressOutput = false;
            return _supportsCRC;
        }
    }
}
