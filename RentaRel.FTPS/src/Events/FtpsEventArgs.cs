/*
 * Event argument types for transfer progress, sent and received control lines, log messages, SSL
 * errors and certificate loading. All values are fixed in the constructor and exposed read-only,
 * except ProgressChangedEventArgs.Cancel.
 */
using System;
using RentaRel.CustomActionApi;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Events
{
    /// <summary>Bytes of a transfer done so far; setting Cancel stops it.</summary>
    public class ProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Total comes first, then the bytes done so far; (1000, 250) means a quarter is done.
        /// </summary>
        public ProgressChangedEventArgs(long total, long current)
        {
            Total = total;
            Current = current;
        }

        public long Total { get; }
        public long Current { get; }
        public bool Cancel { get; set; }
    }

    public class MessageSentEventArgs : EventArgs
    {
        public MessageSentEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    /// <summary>A message of the connection for the action's log.</summary>
    public class ConnectionMessageEventArgs : EventArgs
    {
        /// <summary>
        /// A message without a type is logged as Info.
        /// </summary>
        public ConnectionMessageEventArgs(string message)
            : this(message, MessageType.Info)
        {
        }

        public ConnectionMessageEventArgs(string message, MessageType type)
        {
            Message = message;
            Type = type;
        }

        public string Message { get; }
        public MessageType Type { get; }
    }

    public class SslErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Fatal and Remote are independent flags, and ErrorCode is passed through as an int.
        /// </summary>
        public SslErrorEventArgs(int errorCode, bool fatal, bool remote)
        {
            ErrorCode = errorCode;
            Fatal = fatal;
            Remote = remote;
        }

        public int ErrorCode { get; }
        public bool Fatal { get; }
        public bool Remote { get; }
    }

    /// <summary>A command line sent to the server.</summary>
    public class ControlSendEventArgs : EventArgs
    {
        public ControlSendEventArgs(string command)
        {
            Command = command;
        }

        public string Command { get; }
    }

    /// <summary>A reply line received from the server.</summary>
    public class ControlReceiveEventArgs : EventArgs
    {
        /// <summary>
        /// The reply line is stored under the name Command, as in ControlSendEventArgs.
        /// </summary>
        public ControlReceiveEventArgs(string command)
        {
            Command = command;
        }

        public string Command { get; }
    }

    public class CertificateLoadedEventArgs : EventArgs
    {
        public CertificateLoadedEventArgs(bool success, FtpsCertificateType certificateType, string certificateFile, string failureReason)
        {
            Success = success;
            CertificateType = certificateType;
            CertificateFile = certificateFile;
            FailureReason = failureReason;
        }

        public bool Success { get; }
        public FtpsCertificateType CertificateType { get; }
        public string CertificateFile { get; }
        public string FailureReason { get; }
    }
}
