/*
 * Plain settable logging choices of one run, with no checks: the flags start false and the
 * intervals start at zero until a caller sets them.
 */
namespace RentaRel.FTPS.Logging
{
    /// <summary>The logging choices of one FTPS action run.</summary>
    public class FTPSLoggingOptions : IFTPSLoggingOptions
    {
        public bool ProgressLoggingEnabled { get; set; }
        public FileTransferProgressMode ProgressLoggingMode { get; set; }
        public int ProgressMillisecondInterval { get; set; }
        public int ProgressPercInterval { get; set; }
        public bool LogConnectionStatus { get; set; }
        public bool LogDifferences { get; set; }
        public bool LogSourceFiles { get; set; }
        public bool LogExcludedFiles { get; set; }
        public bool LogFiles { get; set; }
        public bool NOOPLogged { get; set; }
    }
}
