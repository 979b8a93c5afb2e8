/*
 * Answers the base diff visitor's questions about the target side from the local disk, reached
 * only through the IFileSystem abstraction, so every check goes to whichever file system was
 * passed in. Each query joins a folder and a name with the local separator from GetDirSep, then
 * asks for existence, size, last write time or checksum. Only the checksum goes through the FTPS
 * connection. Local entries with no remote counterpart become whole Orphaned subtrees, built
 * recursively from the folder listing.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using RentaRel.Collections.Tree;
using RentaRel.FTPS.Extensions;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Actions
{
    /// <summary>
    /// Marks a remote tree's items against the local folder: missing or different ones Changed,
    /// the others Unchanged, and local-only ones added as Orphaned when orphans are deleted.
    /// </summary>
    internal class FTPLocalDiffVisitor : FTPDiffVisitorBase
    {
        /// <summary>
        /// Used in this class only for GetLocalChecksum.
        /// </summary>
        private readonly FTPSObject _ftpsConnection;
        private readonly IFileSystem _fileSystem;

        public FTPLocalDiffVisitor(FTPSObject ftpsConnection, IFileSystem fileSystem, List<FTPMirrorOption> mirrorOpts, TimeSpan serverTimeSkew,
            string targetRootDir, OnContinueRecursion<FTPItem> onContinueRecursion = null)
            : base(mirrorOpts, serverTimeSkew, targetRootDir, onContinueRecursion)
        {
            _ftpsConnection = ftpsConnection;
            _fileSystem = fileSystem;
        }

        private string Combine(string target, string name)
        {
            // The separator comes from the local file system, so on Windows a folder and name are
            // joined with '\' even when the tree was read from the server.
            return target.EnsureLast(GetDirSep()) + name;
        }

        protected override bool TargetFolderExists(string parentPath, string directoryName, FTPItem ftpItem)
        {
            return _fileSystem.Directory.Exists(Combine(parentPath, directoryName));
        }

        protected override bool ChangeToFolder(string target)
        {
            // Nothing is changed into: the local side only needs the folder to exist, and later
            // calls use the path as given.
            return _fileSystem.Directory.Exists(target);
        }

        protected override List<string> GetSortedFolderContents(string target)
        {
            // Only bare names are returned, sorted case-insensitively with the invariant culture,
            // so entries b.txt and A.txt come back as A.txt, b.txt whatever order the disk listed
            // them in.
            return _fileSystem.Directory.GetFileSystemEntries(target).Select(e => _fileSystem.Path.GetFileName(e))
                .OrderBy(n => n, StringComparer.InvariantCultureIgnoreCase).ToList();
        }

        protected override TreeNode<FTPItem> CreateOrphanNode(string target, string name)
        {
            var path = Combine(target, name);
            // Any path that is not an existing directory is treated as a file.
            var isFolder = _fileSystem.Directory.Exists(path);
            var node = new TreeNode<FTPItem>(new FTPItem { Name = name, ItemType = isFolder ? FTPItemType.Directory : FTPItemType.File, ItemSource = FTPItemSource.Local });
            if (isFolder)
            {
                // Recursion builds the whole local-only subtree, and each child is marked Orphaned
                // in its own call.
                foreach (var child in GetSortedFolderContents(path))
                    node.AddChild(CreateOrphanNode(path, child));
            }
            node.Data.UpdateDifference(FTPDifference.Orphaned);
            return node;
        }

        protected override bool TargetFileExists(string target, string name, FTPItem ftpItem)
        {
            return _fileSystem.File.Exists(Combine(target, name));
        }

        protected override string GetTargetFileCRC(string target, string name, FTPItem ftpItem)
        {
            return _ftpsConnection.GetLocalChecksum(Combine(target, name), 0);
        }

        protected override long GetTargetSize(string target, string name, FTPItem ftpItem)
        {
            return _fileSystem.FileInfo.FromFileName(Combine(target, name)).Length;
        }

        protected override DateTime GetTargetDate(string target, string name, FTPItem ftpItem)
        {
            // Local time as the file system reports it; no skew is applied here.
            return _fileSystem.File.GetLastWriteTime(Combine(target, name));
        }

        protected override string GetDirSep()
        {
            return _fileSystem.Path.DirectorySeparatorChar.ToString();
        }
    }
}
