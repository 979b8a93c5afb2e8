/*
 * Passes log text to the action given at construction, replacing a placeholder with the action's
 * name, and prints a diff tree as nested message groups. Without an action, LogMessage drops text,
 * while group calls reach the action directly.
 */
using RentaRel.Collections.Tree;
using RentaRel.CustomActionApi;
using RentaRel.FTPS.Actions;
using RentaRel.FTPS.Utilities;


namespace RentaRel.FTPS.Logging
{
    public partial class FTPSLogging : IFTPSLogging
    {
        /// <summary>
        /// Text is dropped when there is no action; every placeholder is replaced, so
        /// "%__ActionName__% started" becomes the action name plus " started".
        /// </summary>
        public void LogMessage(string message, MessageType type)
        {
            if (_action == null) return;

            var m = message.Replace(FTPLoggingActionName, ActionName);
            _action.SendMessage(m, type);
        }

        public const string FTPLoggingActionName = "%__ActionName__%";

        public FTPSLogging(FtpsBaseAction action)
        {
            _action = action;
        }

        public FTPSLogging()
            : this(null)
        { }

        /// <summary>
        /// Needs an action: unlike LogMessage, there is no null check here.
        /// </summary>
        public void LogStartMessageGroup(string groupName)
        {
            _action.StartMessageGroup(groupName);
        }
        public void LogEndMessageGroup()
        {
            _action.EndMessageGroup();
        }

        public string ActionName => _action?.ActionName;

        public IFTPSLoggingOptions LoggingOptions { get; set; }

        /// <summary>
        /// Each folder opens a group on enter and closes it on leave, so the log nests like the
        /// tree; files log on visit, e.g. "index.html [Changed]". includeChangeStatus is not read
        /// here.
        /// </summary>
        public void LogTree(TreeNode<FTPItem> mirrorDifferences, bool includeChangeStatus, OnContinueRecursion<FTPItem> onContinueRecursion)
        {
            var visitor = new TreeVisitorDelegate<FTPItem>(OnVisitNode, onContinueRecursion, OnEnterNode, OnLeaveNode);
            mirrorDifferences.Accept(visitor, RecursionMethod.DepthFirst, VisitorDirection.Forward);
        }

        /// <summary>
        /// Unknown gives "", so such a file logs as its name and a space; other values throw.
        /// </summary>
        private string NodeMessage(FTPDifference difference)
        {
            switch (difference)
            {
                case FTPDifference.Unknown:
                    return "";
                case FTPDifference.Orphaned:
                    return "[Orphan]";
                case FTPDifference.Changed:
                    return "[Changed]";
                case FTPDifference.Unchanged:
                    return "[Unchanged]";
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(difference), difference, null);
            }
        }

        private bool OnEnterNode(TreeNode<FTPItem> node)
        {
            if (!node.Data.IsFile())
            {
                LogStartMessageGroup(node.Data.Name);
            }
            return true;
        }

        private bool OnVisitNode(TreeNode<FTPItem> node, out bool children)
        {
            children = true;
            var ftpItem = node.Data;
            if (!ftpItem.IsFile())
            {
                return true;
            }

            LogMessage(ftpItem.Name + " " + NodeMessage(ftpItem.Difference), MessageType.Info);
            return true;
        }

        private bool OnLeaveNode(TreeNode<FTPItem> node)
        {
            if (!node.Data.IsFile())
            {
                LogEndMessageGroup();
            }
            return true;
        }
    }
}
