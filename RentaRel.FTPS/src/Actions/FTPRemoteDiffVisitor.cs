/*
 * Checks a mirror tree against an FTPS server for FTPDiffVisitorBase. _currentVisitorDir follows
 * the folder the traversal is in, growing in Enter and shrinking in Leave. _currentRemoteDir
 * records where the connection really is, and Visit and Leave move the connection to match, but
 * only for folders found on the server. Each folder listing is fetched once, sorted ignoring case
 * and cached by path. Entries found only on the server become orphan subtrees built from fresh
 * recursive listings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SBSimpleFTPS;
using RentaRel.Collections.Tree;
using RentaRel.FTPS.Extensions;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Actions
{
    /// <summary>
    /// Keys the directory cache by exact, case-sensitive path; the string's own hash agrees with
    /// ordinal equality, and a null key throws InvalidOperationException.
    /// </summary>
    class DirectoryCacheComparer : EqualityComparer<string>
    {
        public override bool Equals(string x, string y)
        {
            return string.CompareOrdinal(x, y) == 0;
        }

        public override int GetHashCode(string obj)
        {
            if (obj == null)
            {
                throw new InvalidOperationException();
            }
            return obj.GetHashCode();
        }
    }

    // this should visit a remote tree
    // The idea is that before a folder change, the contents are checked to determine what is modified.
    // the first step is to create a dictionary of all directory contents for a node
    internal class FTPRemoteDiffVisitor : FTPDiffVisitorBase
    {
        /// <summary>
        /// Folder the connection is in, without a trailing "/"; each ChangeToDirectory call writes
        /// the new folder back here through its out argument.
        /// </summary>
        private string _currentRemoteDir;

        /// <summary>
        /// Folder the traversal is in: targetRootDir plus entered folder names, e.g. "/site" then
        /// "/site/img".
        /// </summary>
        private string _currentVisitorDir;
        /// <summary>
        /// Listings by path, added once in RemoteFolderChanged and never removed here, so a
        /// revisited path is served from memory.
        /// </summary>
        private readonly Dictionary<string, List<TElFTPFileInfo>> _directoryCache = new Dictionary<string, List<TElFTPFileInfo>>(new DirectoryCacheComparer());


        private List<string> _currentRemoteDirListing = new List<string>();

        private readonly FTPSObject _ftpsConnection;

        /// <summary>
        /// The connection is asked for its current directory here, so it must already be able to
        /// answer.
        /// </summary>
        public FTPRemoteDiffVisitor(FTPSObject ftpsConnection, List<FTPMirrorOption> mirrorOpts, TimeSpan serverTimeSkew, string targetRootDir,
            OnContinueRecursion<FTPItem> onContinueRecursion = null) : base(mirrorOpts, serverTimeSkew, targetRootDir, onContinueRecursion)
        {
            _ftpsConnection = ftpsConnection;
            _currentVisitorDir = targetRootDir.EnsureLastNot(GetDirSep());
            _currentRemoteDir = _ftpsConnection.GetCurrentDirectory().EnsureLastNot(GetDirSep());
        }

        /// <summary>
        /// The root caches the target root's listing without moving the connection; entering a
        /// folder appends its name to _currentVisitorDir, and files leave it as is.
        /// </summary>
        public override bool Enter(TreeNode<FTPItem> node)
        {
            var result = base.Enter(node);
            if (node.IsRoot())
            {
                RemoteFolderChanged(_currentVisitorDir);
                return result;
            }

            var ftpItem = node.Data;
            if (ftpItem.IsFile())
            {
                return result;
            }

            _currentVisitorDir = (_currentVisitorDir.EnsureLast(GetDirSep()) + ftpItem.Name).EnsureLastNot(GetDirSep());
            return result;
        }

        /// <summary>
        /// Runs the base diff first, then moves the connection into _currentVisitorDir only for the
        /// root or a folder whose children will be visited, that is not current already and that
        /// was found Unchanged; a successful move caches that listing.
        /// </summary>
        public override bool Visit(TreeNode<FTPItem> node, out bool callChildren)
        {
            var result = base.Visit(node, out callChildren);

            if (!callChildren)
            {
                return result; // folder target doesn't exist, don't change directory / to target folder
            }

            if (!node.IsRoot() && node.Data.IsFile())
            {
                return result; // Folder changing occurs in Enter()
            }

            if (String.Equals(_currentRemoteDir, _currentVisitorDir))
            {
                return result;
            }

            if (node.Data.Difference != FTPDifference.Unchanged)
            {
                return result;
            }

            if (_ftpsConnection.ChangeToDirectory(_currentRemoteDir, _currentVisitorDir, true, out _currentRemoteDir))
            {
                RemoteFolderChanged(_currentRemoteDir);
            }
            return result;
        }


        public override bool Leave(TreeNode<FTPItem> node)
        {
            var result = base.Leave(node);
            if (node.IsRoot())
            {
                return result;
            }
            
            var ftpItem = node.Data;

            if (ftpItem.IsFile())
            {
                return result;
            }

            var dirSep = GetDirSep();
            // simplify directories
            var dirLen = ftpItem.Name.EnsureLastNot(dirSep).Length;
            // Trims the folder name off the end: "/site/img" minus "img" (3 characters) gives
            // "/site/", then the trailing "/" is dropped.
            _currentVisitorDir = _currentVisitorDir.Remove(_currentVisitorDir.Length - dirLen, dirLen);
            _currentVisitorDir = _currentVisitorDir.EnsureLastNot(GetDirSep());

            // Visit moved into Unchanged folders only, so only those move the connection back to
            // the parent.
            if (ftpItem.Difference != FTPDifference.Unchanged)
            {
                return result;
            }

            if (!string.Equals(_currentRemoteDir, _currentVisitorDir))
            {
                _ftpsConnection.ChangeToDirectory(_currentRemoteDir, _currentVisitorDir, false, out _currentRemoteDir);
            }
            return result;
        }

        /// <summary>
        /// Exact, case-sensitive name match in the parent's cached listing.
        /// </summary>
        protected override bool TargetFolderExists(string parentPath, string directoryName, FTPItem ftpItem)
        {
            var directoryListing = GetDirectoryListing(parentPath);

            return directoryListing.Any(item => item.Name == directoryName);
        }

        /// <summary>
        /// If the connection isn't at path, ChangeToFolder moves it and caches the listing; a path
        /// still uncached afterwards throws.
        /// </summary>
        private List<TElFTPFileInfo> GetDirectoryListing(string path)
        {
            if (path.Length < 0)
            {
                return new List<TElFTPFileInfo>();
            }
            // we shouldn't ever be changing to a new directory unless the folder already exists

            if (!string.Equals(_currentRemoteDir, path))
            {
                ChangeToFolder(path);
            }

            List<TElFTPFileInfo> fileList;
            if (!_directoryCache.TryGetValue(path, out fileList))
            {
                throw new Exception("Directory listing not found in cache.");
            }
            return fileList;
        }



        /// <summary>
        /// Already there means true with no server call; after a move the path loses any trailing
        /// "/" and its listing is cached.
        /// </summary>
        protected override bool ChangeToFolder(string target)
        {
            if (string.Equals(_currentRemoteDir, target))
            {
                return true;
            }

            if (!_ftpsConnection.ChangeToDirectory(_currentRemoteDir, target, true, out _currentRemoteDir))
            {
                return false;
            }
            _currentRemoteDir = _currentRemoteDir.EnsureLastNot(GetDirSep());

            RemoteFolderChanged(_currentRemoteDir);
            return true;
        }

        /// <summary>
        /// The sort matches the base merge walk and SortChildren, which need both lists in one
        /// order: "b.txt", "A.txt" becomes "A.txt", "b.txt".
        /// </summary>
        private void RemoteFolderChanged(string target)
        {
            if (_directoryCache.ContainsKey(target))
            {
                return;
            }

            var directoryListing = _ftpsConnection.ListDirectory(target, "*");
            directoryListing.Sort((info1, info2) => string.Compare(info1.Name, info2.Name, StringComparison.InvariantCultureIgnoreCase));

            _directoryCache.Add(target, directoryListing);
        }

        protected override List<string> GetSortedFolderContents(string target)
        {
            return GetDirectoryListing(target).Select(item => item.Name).ToList();
        }

        /// <summary>
        /// Lists target afresh, not from the cache, and builds a subtree for a directory or one
        /// node for a file; with several exact matches the last wins. Throws if the move fails or
        /// nothing matches.
        /// </summary>
        protected override TreeNode<FTPItem> CreateOrphanNode(string target, string name)
        {
            TreeNode<FTPItem> node = null;
            if (_currentRemoteDir != target && !_ftpsConnection.ChangeToDirectory(_currentRemoteDir, target, false, out _currentRemoteDir))
            {
                throw new Exception("Unable to change to directory for orphaned directory [" + target + "]");
            }

            // search for name in the directory listing
            foreach (var directoryItem in _ftpsConnection.ListDirectory(_currentRemoteDir, "*"))
            {
                if (directoryItem.Name != name)
                {
                    continue;
                }
                // found the object
                if (directoryItem.FileType == TSBSimpleFTPEntryType.fetDirectory) // found a directory, must create all the files and directories for each entry in the directory
                {
                    // The recursive build moves into each subfolder and not back, so
                    // _currentRemoteDir ends at the last folder listed.
                    var remoteDirPath = (target.EnsureLast(GetDirSep()) + directoryItem.Name).EnsureLastNot(GetDirSep());
                    node = CreateDirectoryOrphanNodes(remoteDirPath, directoryItem.Name);
                }
                else // found a file, can simply create a node
                {
                    node = CreateFileOrphanNode(target, directoryItem.Name);
                }
            }
            if (node == null)
            {
                throw new Exception("Unable to create orphan for [" + name + "] in [" + target + "]");
            }
            return node;
        }

        /// <summary>
        /// Holds only name, type and Orphaned; size, date and CRC stay unset.
        /// </summary>
        protected TreeNode<FTPItem> CreateFileOrphanNode(string target, string name)
        {
            var ftpItem = new FTPItem { Name = name, ItemType = FTPItemType.File };
            ftpItem.UpdateDifference(FTPDifference.Orphaned);

            var node = new TreeNode<FTPItem>(ftpItem);
            return node;
        }

        /// <summary>
        /// Adds a child, depth first, for each listing entry but "." and "..", in listing order.
        /// The folder is marked Orphaned after its children; base Visit skips nodes not Unknown, so
        /// these are never diffed.
        /// </summary>
        protected TreeNode<FTPItem> CreateDirectoryOrphanNodes(string target, string name)
        {
            var ftpItem = new FTPItem { Name = name, ItemType = FTPItemType.Directory };
            var dirNode = new TreeNode<FTPItem>(ftpItem);

            if (_currentRemoteDir != target && !_ftpsConnection.ChangeToDirectory(_currentRemoteDir, target, false, out _currentRemoteDir))
            {
                throw new Exception("Unable to change to directory for orphaned directory [" + target + "]");
            }

            foreach (var directoryItem in _ftpsConnection.ListDirectory(_currentRemoteDir, "*"))
            {
                if (directoryItem.Name == ".") // used for navigation
                {
                    continue;
                }

                if (directoryItem.Name == "..")
                {
                    continue;
                }

                if (directoryItem.FileType == TSBSimpleFTPEntryType.fetDirectory) // found a directory, must create all the files and directories for each entry in the directory
                {
                    var remoteDirPath = (target.EnsureLast(GetDirSep()) + directoryItem.Name).EnsureLastNot(GetDirSep());
                    dirNode.AddChild(CreateDirectoryOrphanNodes(remoteDirPath, directoryItem.Name));
                }
                else // just create remote file
                {
                    dirNode.AddChild(CreateFileOrphanNode(target, directoryItem.Name));
                }
            }

            ftpItem.UpdateDifference(FTPDifference.Orphaned);
            return dirNode;
        }

        /// <summary>
        /// May move the connection to target; IsFileDifferent calls this before the CRC, size and
        /// date queries, which puts the connection where their bare names point.
        /// </summary>
        protected override bool TargetFileExists(string target, string name, FTPItem ftpItem)
        {
            var directoryListing = GetDirectoryListing(target);
            return directoryListing.Any(item => item.Name == name);
        }

        /// <summary>
        /// The checksum is asked by bare name, so it depends on the connection already sitting in
        /// the file's folder.
        /// </summary>
        protected override string GetTargetFileCRC(string target, string name, FTPItem ftpItem)
        {
            return _ftpsConnection.GetRemoteChecksum(name, 0);
        }

        /// <summary>
        /// Bare name, so it relies on the folder move made in TargetFileExists.
        /// </summary>
        protected override long GetTargetSize(string target, string name, FTPItem ftpItem)
        {
            return _ftpsConnection.GetFileSize(name);
        }

        /// <summary>
        /// Bare name as well; DateIsDifferent adds the server skew to this when MirrorDateTime is
        /// set.
        /// </summary>
        protected override DateTime GetTargetDate(string target, string name, FTPItem ftpItem)
        {
            return _ftpsConnection.GetFileTime(name);
        }

        protected override string GetDirSep()
        {
            return "/";
        }
    }
}
