/*
 * Event data for a file operation: its kind, remote and local paths, and skip and cancel flags,
 * all fixed when the constructor runs.
 */
using System;
using SBSimpleFTPS;

namespace RentaRel.FTPS
{
    public class FileOperationArgs : EventArgs
    {
        public TSBFtpFileOperation Operation { get; }
        public string RemotePath { get; }
        public string LocalPath { get; }
        /// <summary>
        /// Skip and Cancel are get-only, so an event handler can read these flags but cannot change
        /// them.
        /// </summary>
        public bool Skip { get; }

        public bool Cancel { get; }

        public FileOperationArgs(TSBFtpFileOperation operation, string remotePath, string localPath, bool skip,  bool cancel)
        {
            Operation = operation;
            RemotePath = remotePath;
            LocalPath = localPath;
            Skip = skip;
            Cancel = cancel;
        }
    }
}
