using System.Linq;
using RentaRel.CustomActionApi;
using RentaRel.Collections.Tree;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Logging
{
    /// <summary>
    /// Specific logging defintions for FTPS actions, gives us a consistent output
    /// across all the FTPS actions.
    /// </summary>
    public interface IFTPSLogging
    {
        /// <summary>
        /// Writes the given message to the log via ICalamariCustomAction.SendMessage with a prefix of 'ActionName'. 
        /// Also registers a variable with the name ftps.lastmessage we well as updating ftps.lasmessage
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="type">Thepe of message to log.</param>
        void LogMessage(string message, MessageType type);
        /// <summary>
        /// Prefixes start message group with 'Begin:' and the sends it out via ICalamariCustomAction.SendMessage
        /// </summary>
        /// <param name="groupName">Group name to log</param>
        void LogStartMessageGroup(string groupName);
        /// <summary>
        /// Postfixes end message group with ':End' and then sends it out via ICalamariCustomAction.SendMessage
        /// </summary>
        void LogEndMessageGroup();
        /// <summary>
        /// Attempts to take the calamari custom action interface and log the TreeNode via the SendMessage method.
        /// </summary>
        /// <param name="mirrorDifferences">The tree from the action to log.</param>
        /// <param name="includeChangeStatus">Include the change status of the tree to ensure only changed items are logged.</param>
        /// <param name="onContinueRecursion">The callback that will determine when to stop recursing down the tree structure</param>
        void LogTree(TreeNode<FTPItem> mirrorDifferences, bool includeChangeStatus, OnContinueRecursion<FTPItem> onContinueRecursion);

        /// <summary>
        /// Gets the current action name
        /// </summary>
        string ActionName { get; }
        /// <summary>
        /// Get and Set the options to be used durring logging. This will determine what happens during each FTPS 
        /// action. See IFTPSLoggingOptions.
        /// </summary>
        IFTPSLoggingOptions LoggingOptions { get; set; }
    }
}
