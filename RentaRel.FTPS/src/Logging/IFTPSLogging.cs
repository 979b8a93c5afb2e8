/*
 * A custom action logger with paired start and end message groups, logging options, the action's
 * name and printing of a mirror difference tree.
 */
using RentaRel.Collections.Tree;
using RentaRel.CustomActionApi;
using RentaRel.FTPS.Utilities;


namespace RentaRel.FTPS.Logging
{
    public interface IFTPSLogging : ICustomActionLogger
    {
        void LogStartMessageGroup(string groupName);
        void LogEndMessageGroup();

        IFTPSLoggingOptions LoggingOptions { get; set; }

        string ActionName { get; }

        void LogTree(TreeNode<FTPItem> mirrorDifferences, bool includeChangeStatus, OnContinueRecursion<FTPItem> onContinueRecursion);
    }
}
