/*
 * Checks whether a local directory tree and a remote FTPS directory differ, without transferring
 * any files. OnExecute resets its run flags, validates, then points the connection's logger at
 * this action's logger. It moves into the configured remote directory and asks the connection to
 * build a tree of differences. It then walks that tree to report whether any item differs. The
 * remote working directory is put back afterwards, even when the comparison throws.
 */
using System;
using System.Collections.Generic;
using RentaRel.CustomActionApi;
using RentaRel.Collections.Tree;
using SBUtils;
using SBPortKnock;
using RentaRel.FTPS.Extensions;
using RentaRel.FTPS.Logging;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Actions
{
    internal class FTPSDiffAction : FtpsDifferenceActionBase
    {
        #region ICalamariCustomAction impl
        public override string ActionName
        {
            get { return "FTPS Diff"; }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Performs an FTPS difference method with the current condiguration.
        /// </summary>
        /// <returns></returns>
        public override bool OnExecute(FTPSObject connectionObject)
        {
            #region Set up

            // These inherited fields are reset here so that values set by an earlier run of the
            // same instance do not carry over.
            _suppressOutput = false;
            _supportsCRC = false;

            _ifNOOPAndAbortFlagged = false;

            // Validation failure returns false before the connection or its logger is touched.
            if (!RuntimeValidate())
            {
                return false;
            }

            string originalLocalDir = LocalDirectory;
            Logger.LoggingOptions = GetLoggingOptions();
            connectionObject.Logger = Logger;

            #endregion

            bool functionResult;
            try
            {
                List<FTPMirrorOption> mirrorOptions = GetMirrorOptions(connectionObject);

                // Saved before any directory change so the finally block can return the shared
                // connection to where it started.
                _originalRemoteDir = connectionObject.GetCurrentDirectory();

                try
                {
                    if (!UseCurrentRemoteDir)
                    {
                        connectionObject.ChangeDirectory(RemoteDirectory);
                    }
                    // The directory is read back from the server rather than taken from
                    // RemoteDirectory, so the base is the server's own form of the path, including
                    // when UseCurrentRemoteDir skips the change.
                    _remoteBaseDir = connectionObject.GetCurrentDirectory();

                    _excludeList = GenerateExcludeList();

                    // A zero adjustment is passed, so timestamps are compared without any offset.
                    TimeSpan totalTimeAdjustment = TimeSpan.Zero;

                    // The root node is named after the source side: the local directory for
                    // LocalToRemote, otherwise the remote base directory.
                    var mirrorDifferences = new TreeNode<FTPItem>(new FTPItem((MirrorOperation == MirrorOperationType.LocalToRemote)
                                                    ? originalLocalDir
                                                    : _remoteBaseDir));
                    functionResult = connectionObject.CreateFTPDifferencesTree(MirrorOperation, mirrorOptions, originalLocalDir, _remoteBaseDir, totalTimeAdjustment,
                            mirrorDifferences, CheckNOOPAndAbort, ExcludeItem);

                    if (functionResult)
                    {
                        bool hasDifferences = false;
                        // hasDifferences is overwritten at every visited node, so it ends holding
                        // the state of the last node visited. The lambda asks to go on, and to
                        // descend, only while nodes are Unchanged, so Unknown, Orphaned or Changed
                        // all count as differences.
                        mirrorDifferences.Accept((TreeNode<FTPItem> node, out bool visitChildren) =>
                        {
                            hasDifferences = !(node.Data.Difference == FTPDifference.Unchanged);
                            visitChildren = !hasDifferences;
                            return !hasDifferences;
                        });

                        if (!hasDifferences)
                        {
                            SendMessage("FTPS no differences found.", MessageType.Info);
                        }
                        else
                        {
                            // The method's return value still comes from the tree build, not from
                            // whether differences were found.
                            SendMessage("FTPS differences found.", MessageType.Error);
                        }
                    }
                    else
                    {
                        // A failed tree build is reported with the same message as found
                        // differences.
                        SendMessage("FTPS differences found.", MessageType.Error);
                    }
                }
                finally
                {
                    connectionObject.ChangeDirectory(_originalRemoteDir);
                }
            }
            catch (Exception e)
            {
                // Any exception ends here, including one from GetMirrorOptions or from restoring
                // the directory in the finally block; the message and stack trace are sent as
                // errors and false is returned.
                SendMessage("FTPS Diff failed. " + e.Message, MessageType.Error);
                SendMessage(e.StackTrace, MessageType.Error);
                return false;
            }
            return functionResult;
        }
        #endregion
    }
}
