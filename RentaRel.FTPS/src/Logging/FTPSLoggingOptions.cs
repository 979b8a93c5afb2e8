using System;
using RentaRel.CustomActionApi;
using RentaRel.FTPS;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Logging
{
    /// <summary>
    /// Defines how progress logging is reported back
    /// </summary>
    public enum FileTransferProgressMode
    {
        /// <summary>
        /// Logs percentage of total transfers each time the percentage number changes i.e 1%, 2%, etc
        /// </summary>
        OnTotalPercentage,
        /// <summary>
        /// Logs percentage of a single current file being transfered each time the percentage number changes i.e 1%, 2%, etc
        /// </summary>
        OnFilePercentage,
        /// <summary>
        /// Logs the amount of time the transfer has been active in seconds
        /// </summary>
        OnTimeElapsed
    }
    /// <summary>
    /// Communicates logging options so each FTPS action can conform 
    /// to a consistent behavior.
    /// </summary>
    public interface IFTPSLoggingOptions
    {
        /// <summary>
        /// Progress logging enabled for FTPS actions
        /// </summary>
        bool ProgressLoggingEnabled { get; set; }
        /// <summary>
        /// Determines how the pogress is logged
        /// </summary>
        FileTransferProgressMode ProgressLoggingMode { get; set; }
        /// <summary>
        /// Determines the millisecond interval in which to log progress 
        /// </summary>
        int ProgressMillisecondInterval { get; set; }
        /// <summary>
        /// Determines the Percentage interval in which the progress is logged
        /// </summary>
        int ProgressPercInterval { get; set; }
        /// <summary>
        /// Logs basic connection status messages
        /// </summary>
        bool LogConnectionStatus { get; set; }
        /// <summary>
        /// Logs all differences found - both files and directories
        /// </summary>
        bool LogDifferences { get; set; }
        /// <summary>
        /// Logs source file information
        /// </summary>
        bool LogSourceFiles { get; set; }
        /// <summary>
        /// Logs excluded files
        /// </summary>
        bool LogExcludedFiles { get; set; }
        /// <summary>
        /// Logs all files deleted, downloaded, uploaded, created, baby proofing, etc - log everything!
        /// Action specific
        /// </summary>
        bool LogFiles { get; set; }
        /// <summary>
        /// Log the FTP keep alive NOOP message
        /// </summary>
        bool NOOPLogged { get; set; }
    }
}
