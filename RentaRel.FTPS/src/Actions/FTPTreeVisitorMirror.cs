/*
 * Applies a difference tree by walking it with a visitor. The base class works out each node's
 * local and server path from the names between it and the root, chooses an action from the node's
 * Difference, and hands the I/O to one of two subclasses. One subclass uploads, creates and
 * deletes on the server through FTPSObject; the other downloads, creates and deletes on disk
 * through IFileSystem. Unchanged items do nothing but still have their children visited. Under
 * TreeNode's depth-first walk a node's Visit runs before its children's, so a folder is made
 * before the files inside it are copied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using RentaRel.Collections.Tree;
using RentaRel.CustomActionApi;
using RentaRel.FTPS.Extensions;
using RentaRel.FTPS.Logging;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Actions
{
    /// <summary>
    /// Carries out a marked difference tree: Changed files are copied to the target, Changed
    /// folders made there (empty ones only when asked), and Orphaned items deleted from the target
    /// when orphans are deleted.
    /// </summary>
    internal abstract class FTPTreeVisitorMirrorBase : TreeVisitor<FTPItem>
    {
        protected readonly FTPSObject Connection;
        protected readonly List<FTPMirrorOption> MirrorOptions;
        /// <summary>
        /// Roots that relative paths are appended to; the tree's root node contributes no name of
        /// its own.
        /// </summary>
        private readonly string _localRootDir;
        private readonly string _remoteRootDir;
        /// <summary>
        /// May be null, and Log then writes nothing.
        /// </summary>
        private readonly IFTPSLogging _logger;

        protected FTPTreeVisitorMirrorBase(FTPSObject connection, string localRootDir, string remoteRootDir, List<FTPMirrorOption> mirrorOptions,
            IFTPSLogging logger, OnContinueRecursion<FTPItem> onContinueRecursion)
            : base(onContinueRecursion)
        {
            Connection = connection;
            _localRootDir = localRootDir;
            _remoteRootDir = remoteRootDir;
            MirrorOptions = mirrorOptions;
            _logger = logger;
        }

        protected abstract void CopyFile(string localPath, string remotePath);
        protected abstract void MakeFolder(string localPath, string remotePath);
        protected abstract void DeleteOrphan(FTPItem item, string localPath, string remotePath);

        protected void Log(string message)
        {
            // Messages go out only when a logger with options exists and LogFiles is on, and
            // always as Info.
            if (_logger?.LoggingOptions != null && _logger.LoggingOptions.LogFiles)
                _logger.LogMessage(message, MessageType.Info);
        }

        private static string RelativePath(TreeNode<FTPItem> node)
        {
            var names = new List<string>();
            // Climbs up to the root, which is left out: a.txt in folder docs under the root gives
            // "docs/a.txt", and the root itself gives an empty string.
            for (var current = node; !current.IsRoot(); current = current.Parent)
                names.Insert(0, current.Data.Name);
            return string.Join("/", names);
        }

        private static bool HasChangedFile(TreeNode<FTPItem> node)
        {
            // Searches every depth: a file counts when Changed, a folder only through its
            // contents, so a Changed folder holding only empty Changed subfolders gives false.
            return node.Children.Any(c => c.Data.IsFile() ? c.Data.Difference == FTPDifference.Changed : HasChangedFile(c));
        }

        public override bool Visit(TreeNode<FTPItem> node, out bool callChildren)
        {
            // Stays true for Unchanged items, which fall through the switch, so their children are
            // still checked.
            callChildren = true;
            var item = node.Data;
            var relative = RelativePath(node);
            // Server paths are always built with '/', whatever the local platform.
            var remotePath = _remoteRootDir.EnsureLastNot('/') + "/" + relative;
            // On Windows, root C:\data and "docs/a.txt" give C:\data\docs\a.txt.
            var localPath = Path.Combine(_localRootDir, relative.Replace('/', Path.DirectorySeparatorChar));

            switch (item.Difference)
            {
                case FTPDifference.Changed:
                    if (item.IsFile())
                    {
                        CopyFile(localPath, remotePath);
                    }
                    else if (MirrorOptions.Contains(FTPMirrorOption.MirrorEmptyDirectories) || HasChangedFile(node))
                    {
                        MakeFolder(localPath, remotePath);
                    }
                    else
                    {
                        callChildren = false;
                    }
                    break;
                case FTPDifference.Orphaned:
                    // Without DeleteOrphans the orphan is left alone. Either way its children are
                    // not visited, since both subclasses delete a folder by passing true.
                    if (MirrorOptions.Contains(FTPMirrorOption.DeleteOrphans))
                        DeleteOrphan(item, localPath, remotePath);
                    callChildren = false;
                    break;
            }
            // Never stops the walk; only the onContinueRecursion callback can end it early.
            return true;
        }
    }

    /// <summary>Mirrors a local tree onto the server.</summary>
    internal class FTPTreeVisitorMirrorToRemote : FTPTreeVisitorMirrorBase
    {
        /// <summary>
        /// Subtracted from local write times before they are set on the server.
        /// </summary>
        private readonly TimeSpan _serverSkewTime;

        public FTPTreeVisitorMirrorToRemote(FTPSObject connection, string localRootDir, string remoteRootDir, List<FTPMirrorOption> mirrorOptions,
            IFTPSLogging logger, OnContinueRecursion<FTPItem> onContinueRecursion, TimeSpan serverSkewTime)
            : base(connection, localRootDir, remoteRootDir, mirrorOptions, logger, onContinueRecursion)
        {
            _serverSkewTime = serverSkewTime;
        }

        protected override void CopyFile(string localPath, string remotePath)
        {
            Log("Uploading " + remotePath);
            // The time is set after the upload, once the file exists on the server.
            Connection.UploadFile(localPath, remotePath);
            // The server's clock runs behind by the skew, so its time for the file is the local one less it.
            if (MirrorOptions.Contains(FTPMirrorOption.MirrorDateTime))
                Connection.SetFileTime(remotePath, File.GetLastWriteTime(localPath) - _serverSkewTime);
        }

        protected override void MakeFolder(string localPath, string remotePath)
        {
            Log("Creating directory " + remotePath);
            Connection.CreateDirectory(remotePath);
        }

        protected override void DeleteOrphan(FTPItem item, string localPath, string remotePath)
        {
            Log("Deleting " + remotePath);
            // The item's type, not a server query, picks between a file delete and a folder
            // removal.
            if (item.IsFile())
                Connection.DeleteFile(remotePath);
            else
                Connection.RemoveDirectory(remotePath, true);
        }
    }

    /// <summary>Mirrors a server tree into a local folder.</summary>
    internal class FTPTreeVisitorMirrorToLocal : FTPTreeVisitorMirrorBase
    {
        private readonly IFileSystem _fileSystem;

        public FTPTreeVisitorMirrorToLocal(FTPSObject connection, string localRootDir, string remoteRootDir, List<FTPMirrorOption> mirrorOptions,
            IFTPSLogging logger, OnContinueRecursion<FTPItem> onContinueRecursion, IFileSystem fileSystem)
            : base(connection, localRootDir, remoteRootDir, mirrorOptions, logger, onContinueRecursion)
        {
            _fileSystem = fileSystem;
        }

        protected override void CopyFile(string localPath, string remotePath)
        {
            Log("Downloading " + remotePath);
            // File.Create replaces any existing file of that name. The using block closes the
            // stream before the write time is set.
            using (var stream = _fileSystem.File.Create(localPath))
                Connection.DownloadFile(remotePath, stream);
            if (MirrorOptions.Contains(FTPMirrorOption.MirrorDateTime))
                _fileSystem.File.SetLastWriteTime(localPath, Connection.GetFileTime(remotePath));
        }

        protected override void MakeFolder(string localPath, string remotePath)
        {
            Log("Creating directory " + localPath);
            _fileSystem.Directory.CreateDirectory(localPath);
        }

        protected override void DeleteOrphan(FTPItem item, string localPath, string remotePath)
        {
            Log("Deleting " + localPath);
            if (item.IsFile())
                _fileSystem.File.Delete(localPath);
            else
                _fileSystem.Directory.Delete(localPath, true);
        }
    }
}
