/*
 * Event data for a finished file operation: its kind, remote and local paths, an error code and
 * comment text, all fixed by the constructor except Cancel.
 */
using System;
using SBSimpleFTPS;

namespace RentaRel.FTPS
{
    public  class FileOperationResultArgs : EventArgs
    {
        public TSBFtpFileOperation Operation { get; }

        public string RemotePath { get; }

        public string LocalPath { get; }

        public int ErrorCode { get; }

        public string Comment { get; }

        /// <summary>
        /// This is the only member with a setter, so a handler can change Cancel after the args are
        /// built.
        /// </summary>
        public bool Cancel { get; set; }

        public FileOperationResultArgs(TSBFtpFileOperation operation, string remotePath, string localPath, int errorCode, string comment, bool cancel)
        {
            Operation = operation;
            RemotePath = remotePath;
            LocalPath = localPath;
            ErrorCode = errorCode;
            Comment = comment;
            Cancel = cancel;
        }
    }
}
