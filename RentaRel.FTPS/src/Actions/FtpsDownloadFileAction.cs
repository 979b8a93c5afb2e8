/*
 * Downloads one remote file to a local directory over the FTPS connection, under either its remote
 * name or a configured new name. OnExecute runs RuntimeValidation on the expanded settings and
 * builds the local and remote paths. It refuses an existing local file or warns about it,
 * depending on OverwriteExisting, then streams the download into a new FileStream. Engine messages
 * are dropped, and OnProgressChanged turns transfer progress into progress messages at most about
 * every half second. Failures give an Error message and false.
 */
using System;
using System.IO;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS.Events;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Actions
{
    sealed partial class FtpsDownloadFileAction : FtpsBaseAction
    {
        #region XML properties
        string RemoteFile { get { return ExpandProperty(PropertyRemoteFile); } }
        string DestDirectory { get { return ExpandProperty(PropertyDestDirectory); } }
        bool SpecifyNewName { get { return (bool) GetProperty(PropertySpecifyNewName); } }
        string NewFileName { get { return ExpandProperty(PropertyNewName); } }
        bool OverwriteExisting { get { return (bool) GetProperty(PropertyOverwriteExisting); } }
        #endregion XML properties

        #region Public overrides

        public override string ActionName { get { return "FTPS Download File"; } }

        public override bool OnExecute(FTPSObject connectionObject)
        {
            if (!RuntimeValidation())
                return false;

            // The local name is either NewFileName or the file name part of RemoteFile, joined to
            // DestDirectory. Path.Combine returns NewFileName alone if it is a rooted path.
            string localFilename;
            if (SpecifyNewName)
                localFilename = Path.Combine(DestDirectory, NewFileName);
            else
            {
                localFilename = FTPSCommon.ExtractRemoteFileName(RemoteFile);
                localFilename = Path.Combine(DestDirectory, localFilename);
            }

            try
            {
                // Both timestamps are set before the transfer, so the first progress events are
                // throttled and the speed is measured from this point.
                _lastProgressEvent = DateTime.Now;
                _downloadStart = DateTime.Now;

                // The remote path is rebuilt from the directory part and the file name part
                // extracted from RemoteFile.
                string remoteFilename = FTPSCommon.ExtractRemoteFilePath(RemoteFile, true);
                remoteFilename += FTPSCommon.ExtractRemoteFileName(RemoteFile);
                SendMessage("Downloading '{0}' to '{1}'...", remoteFilename, localFilename);

                // The existence check runs before the stream is opened, because FileMode.Create
                // would otherwise truncate the file.
                if (File.Exists(localFilename))
                {
                    if (OverwriteExisting)
                        SendMessage("File '" + localFilename + "' exists and will be overwritten", MessageType.Warning);
                    else
                    {
                        SendMessage("File '" + localFilename + "' already exists", MessageType.Error);
                        return false;
                    }
                }

                // FileMode.Create creates or truncates the local file, and the using block closes
                // it even when the download throws.
                using (var destFile = new FileStream(localFilename, FileMode.Create, FileAccess.Write))
                {
                    connectionObject.DownloadFile(remoteFilename, destFile);
                }

                SendMessage("Downloaded file successfully", MessageType.Ok);
                return true;
            }
            catch (global::SBSimpleFTPS.EElFTPSUnacceptedReplyError)
            {
                SendMessage("Download file failed. " + connectionObject.GetLastReply(), MessageType.Error);
                return false;
            }
            catch (Exception ex)
            {
                SendMessage("Download file failed. " + ex.Message, MessageType.Error);
                return false;
            }
        }

        /// <summary>
        /// Checks the raw settings at design time. A new name is required only when SpecifyNewName
        /// is on.
        /// </summary>
        public override void OnValidate(ICustomActionValidateContext validationContext)
        {
            if (string.IsNullOrEmpty(GetString(PropertyRemoteFile)))
                SendValidationError("Remote File", "No remote file specified");

            if (string.IsNullOrEmpty(GetString(PropertyDestDirectory)))
                SendValidationError("Destination Directory", "No destination directory specified");

            string newName = GetString(PropertyNewName);
            if (SpecifyNewName && string.IsNullOrEmpty(newName))
                SendValidationError("New File Name", "No new file name specified");
        }

        #endregion Public overrides

        #region Events

        // Suppress messages from FTP engine
        protected override void OnMessageSent(object sender, MessageSentEventArgs e)
        {
        }

        /// <summary>
        /// Reports percentage and average speed for this single file. Events within half a second
        /// of the last reported one are dropped. _lastProgressEvent moves only when a message is
        /// sent, so the next message comes on the first event at least 0.5 s later.
        /// </summary>
        protected override void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            base.OnProgressChanged(sender, e);

            TimeSpan timeSinceLastEvent = DateTime.Now - _lastProgressEvent;
            if (timeSinceLastEvent.TotalSeconds < 0.5)
                return;

            long current = e.Current;
            long total = e.Total;
            if (total == 0)
                return;

            var timeSinceStart = DateTime.Now - _downloadStart;
            // Average speed since _downloadStart. The percentage rounds half away from zero, so
            // 125 of 1000 gives 13.
            double currentSpeed = current/timeSinceStart.TotalSeconds;
            int curPercProgress = Convert.ToInt32(Math.Round((current/(double) total)*100, MidpointRounding.AwayFromZero));

            var currentSpeedItem = new SpeedItem(currentSpeed);
            var currentItem = new SizeItem(current);
            var totalItem = new SizeItem(total);
            // Unlike the mirror actions, this passes no direction word to the format, only speed,
            // current size and total size with their units.
            string progressOutput = string.Format(ProgressFormatString,
                                                  currentSpeedItem.Speed, currentSpeedItem.UnitAsString,
                                                  currentItem.Size, currentItem.UnitAsString,
                                                  totalItem.Size, totalItem.UnitAsString);

            Context.SendProgressMessage(progressOutput, curPercProgress);
            _lastProgressEvent = DateTime.Now;
        }

        #endregion Events

#region Helpers
        /// <summary>
        /// Checks the expanded settings in order and stops with false at the first failure. The
        /// destination directory must already exist, as nothing here creates it. A missing new name
        /// is reported at Debug level rather than Error.
        /// </summary>
        bool RuntimeValidation()
        {
            if (string.IsNullOrEmpty(RemoteFile))
            {
                SendMessage("Remote File value is empty", MessageType.Error);
                return false;
            }

            if (string.IsNullOrEmpty(DestDirectory))
            {
                SendMessage("Destination Directory value is empty", MessageType.Error);
                return false;
            }

            if (!Directory.Exists(DestDirectory))
            {
                SendMessage("Destination Directory '" + DestDirectory + "' does not exist", MessageType.Error);
                return false;
            }

            if (SpecifyNewName && string.IsNullOrEmpty(NewFileName))
            {
                SendMessage("New File Name value is empty", MessageType.Debug);
                return false;
            }

            return true;
        }
#endregion Helpers
    }
}
