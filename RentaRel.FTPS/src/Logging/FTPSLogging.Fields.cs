using RentaRel.FTPS.Actions;

namespace RentaRel.FTPS.Logging
{
    public partial class FTPSLogging
    {
        /// <summary>The action whose log receives the messages; null drops them.</summary>
        private readonly FtpsBaseAction _action;
    }
}
