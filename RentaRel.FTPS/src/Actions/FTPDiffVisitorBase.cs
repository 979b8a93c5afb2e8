using System;
using System.Collections.Generic;
using RentaRel.Collections.Tree;
using RentaRel.FTPS.Logging;
using RentaRel.FTPS.Extensions;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Actions
{
    // should be total agnostic of local or remote FTP account details used.
    // going to be visiting a tree and checking if a folder exists. this is called in the Visit function, which is given a node. 
    // if the directory doesn't exist, then we mark the node as changed in FPTDifference and set callChildren to false
    // if it does exist then mark as unchanged in FTPDifference and set callChildren to true. then compare the folder contents and set the difference on whether the files exist
    internal abstract class FTPDiffVisitorBase : TreeVisitor<FTPItem>
    {
        public IFTPSLogging Logger;

        // private fields
        private readonly List<FTPMirrorOption> _mirrorOpts;
        private readonly TimeSpan _serverTimeSkew;

        private readonly string _targetRootDir;

        // targetRootDir is a remote or local destination depending on what FTPDiffVisitorBase is used
        // can create a local and remote version of this if attempting to mirror
        protected FTPDiffVisitorBase(List<FTPMirrorOption> mirrorOpts, TimeSpan serverTimeSkew, string targetRootDir,
            OnContinueRecursion<FTPItem> onContinueRecursion = null) : base(onContinueRecursion)
        {
            _mirrorOpts = mirrorOpts;
            _serverTimeSkew = serverTimeSkew;
            _targetRootDir = targetRootDir;
        }

        // function that checks whether a folder exists (will be local or remote, this is abstract)
        protected abstract bool TargetFolderExists(string parentPath, string directoryName, FTPItem ftpItem);

        // change to a local or remote folder (could help in creating the cache of a local or remote folder)
        protected abstract bool ChangeToFolder(string target);

        // returns a sorted set of a folder contents
        protected abstract List<string> GetSortedFolderContents(string target);

        // creates a node for an item that only exists at the target
        protected abstract TreeNode<FTPItem> CreateOrphanNode(string target, string name);

        protected abstract bool TargetFileExists(string target, string name, FTPItem ftpItem);

        protected abstract string GetTargetFileCRC(string target, string name, FTPItem ftpItem);

        protected abstract long GetTargetSize(string target, string name, FTPItem ftpItem);

        protected abstract DateTime GetTargetDate(string target, string name, FTPItem ftpItem);

        protected abstract string GetDirSep();

        /// <summary>
        /// Marks every node in the subtree, for example a missing folder and all its contents
        /// become Changed.
        /// </summary>
        protected void UpdateDifferenceInTree(TreeNode<FTPItem> node, FTPDifference state)
        {
            node.Accept(new TreeVisitorDelegate<FTPItem>.OnVisit(delegate(TreeNode<FTPItem> treeNode, out bool children)
            {
                children = true;
                // This tests the subtree root, not the visited node, so when called on the tree
                // root nothing at all is updated.
                if (node.IsRoot())
                {
                    return true;
                }
                treeNode.Data.UpdateDifference(state);
                return true;
            }), RecursionMethod.DepthFirst, VisitorDirection.Forward);
        }

        /// <summary>
        /// A missing checksum on either side never counts as a difference, so comparison falls
        /// through to size and date.
        /// </summary>
        protected bool CRCIsDifferent(string sourceCRC, string destCRC)
        {
            if (string.IsNullOrEmpty(sourceCRC) || string.IsNullOrEmpty(destCRC))
            {
                return false;
            }
            return !string.Equals(sourceCRC, destCRC);
        }

        protected bool SizeIsDifferent(long sourceSize, long destSize)
        {
            return sourceSize != destSize;
        }

        /// <summary>
        /// The server skew is applied only when dates are mirrored; milliseconds are dropped from
        /// both sides, so 10:00:00.900 and 10:00:00.100 compare equal while any whole-second gap
        /// counts as different.
        /// </summary>
        protected bool DateIsDifferent(DateTime sourceDate, DateTime destDateTime)
        {
            var sourceTime = sourceDate;
            var destTime = destDateTime;

            if (_mirrorOpts.Contains(FTPMirrorOption.MirrorDateTime))
            {
                destTime += _serverTimeSkew;
            }

            sourceTime = sourceTime.AddMilliseconds(-sourceTime.Millisecond);
            destTime = destTime.AddMilliseconds(-destTime.Millisecond);
            return Math.Floor(Math.Abs((destTime - sourceTime).TotalSeconds)) > 0;
        }

        public override bool Visit(TreeNode<FTPItem> node, out bool callChildren)
        {
            callChildren = true;
            string targetPath = "";
            // The root has no parent path of its own, so the target root itself is checked and its
            // contents compared.
            if (node.IsRoot()) // we want to check the parent folder
            {
                CheckTargetFolder(node, _targetRootDir, "", node.Data, ref callChildren);
                return true;
            }
            var ftpItem = node.Data;

            // Nodes already marked, such as orphans added under a parent or children flagged while
            // comparing that parent, are not compared again.
            if (ftpItem.Difference != FTPDifference.Unknown)
            {
                // this has been marked as an orphan, so could continue to have children marked as orphan, and these shouldn't be visited
                return true;
            }

            // Files are looked up in the target folder matching their parent, for example root
            // "/up" and parent path "a/b/" give "/up/a/b".
            targetPath = (_targetRootDir.EnsureLast(GetDirSep()) + GenerateRelativePath(node.Parent, false, GetDirSep())).EnsureLastNot(GetDirSep());

            try
            {
                var nodeName = ftpItem.Name;
                if (ftpItem.IsFile()) // for local file, check full path of file exists, check parent folder exists and it maintains itself or not
                {
                    if (IsFileDifferent(ftpItem, targetPath, nodeName))
                    {
                        ftpItem.UpdateDifference(FTPDifference.Changed);
                    }
                }
                else
                {
                    var parentPath = _targetRootDir.EnsureLastNot(GetDirSep());
                    if (node.Parent != null)
                    {
                        parentPath = (_targetRootDir.EnsureLast(GetDirSep()) + GenerateRelativePath(node.Parent, false, GetDirSep())).EnsureLastNot(GetDirSep());
                    }
                    if (!CheckTargetFolder(node, parentPath, nodeName, ftpItem, ref callChildren))
                    {
                        return false;
                    }
                }
            }
            finally
            {
                // Whatever path is taken, including an early return or exception, an item still
                // unmarked ends up Unchanged.
                if (ftpItem.Difference == FTPDifference.Unknown)
                {   
                    ftpItem.UpdateDifference(FTPDifference.Unchanged);
                }
            }



            return true;
        }

        private bool CheckTargetFolder(TreeNode<FTPItem> node, string parentPath, string directoryName, FTPItem ftpItem, ref bool callChildren)
        {
            // The root is treated as existing even if the lookup fails, so its contents are always
            // compared.
            if (TargetFolderExists(parentPath, directoryName, ftpItem) || node.IsRoot())
            {
                // for remote desitnation, can also change directory to the destination so that the cache is already built by the time we want to check the folder attributes of the children

                ftpItem.UpdateDifference(FTPDifference.Unchanged);

                var target = (parentPath.EnsureLast(GetDirSep()) + directoryName).EnsureLastNot(GetDirSep());
                    //needs to change directory to the current target, so that the cache is already built. and also need to change to the current folder to check file attributes
                // the cache is destroyed once we change to a different folder, otherwise we keep all the retrieve all the cache of children recursively, which is a lot of cache

                ChangeToFolder(target);
                var orphanAtParent = false;

                // This is a merge walk over two sorted lists, which needs the node children and
                // the target listing in the same order; both are sorted ignoring case, and are
                // compared here the same way.
                var targetList = GetSortedFolderContents(target);

                int targetListIndex = 0;
                int nodeChildIndex = 0;

                var orphanList = new List<TreeNode<FTPItem>>();
                while (targetListIndex < targetList.Count && nodeChildIndex < node.ChildrenCount())
                {
                    var childItem = node.Children[nodeChildIndex].Data;
                    var result = string.Compare(targetList[targetListIndex], childItem.Name, StringComparison.InvariantCultureIgnoreCase);
                    
                    if (result == 0) // the folders match, so just do a next step
                    {
                        targetListIndex++;
                        nodeChildIndex++;
                    }
                    else if (result > 0) // the node child is less than the current child in the target list, mark the node as changed difference, and increment the child index
                    {
                        if (node.Children[nodeChildIndex].HasChildren())
                        {
                            UpdateDifferenceInTree(node.Children[nodeChildIndex], FTPDifference.Changed);
                        }
                        else
                        {
                            node.Children[nodeChildIndex].Data.UpdateDifference(FTPDifference.Changed);
                        }
                        nodeChildIndex++;
                    }
                    else // result < 0
                    {
                        if (_mirrorOpts.Contains(FTPMirrorOption.DeleteOrphans))
                        {
                            var orphan = CreateOrphanNode(target, targetList[targetListIndex]);
                            orphanList.Add(orphan);
                            orphanAtParent = true;
                        }
                        targetListIndex++;
                    }

                    // Stopping recursion part way leaves the remaining children and target entries
                    // unmarked.
                    if (!Continue(node))
                    {
                        return false;
                    }
                }
                
                // Node children left after the target list ends are all missing at the target.
                for (; nodeChildIndex < node.ChildrenCount(); nodeChildIndex++)
                {
                    if (node.Children[nodeChildIndex].HasChildren())
                    {
                        UpdateDifferenceInTree(node.Children[nodeChildIndex], FTPDifference.Changed);
                    }
                    else
                    {
                        node.Children[nodeChildIndex].Data.UpdateDifference(FTPDifference.Changed);
                    }
    
                    if (!Continue(node))
                    {
                        return false;
                    }
                }

                // _targetList is not empty, meaning we have an orphan to delete. 
                if (_mirrorOpts.Contains(FTPMirrorOption.DeleteOrphans))
                {
                    for (; targetListIndex < targetList.Count; targetListIndex++)
                    {
                        var orphan = CreateOrphanNode(target, targetList[targetListIndex]);
                        orphanList.Add(orphan);
                        orphanAtParent = true;
                        if (!Continue(node))
                        {
                            return false;
                        }
                    }
                }

                // Orphans are added only after the walk so the children list is not altered while
                // indexed, then resorted to keep name order.
                if (!orphanAtParent)
                {
                    return true;
                }

                foreach (var orphan in orphanList)
                {
                    node.AddChild(orphan);
                }
                node.SortChildren((node1, node2) => string.Compare(node1.Data.Name, node2.Data.Name, StringComparison.InvariantCultureIgnoreCase));
            }
            else // set the node as all differenced
            {
                // A missing folder makes its whole subtree Changed and its children are not
                // visited, since there is nothing to compare them with.
                UpdateDifferenceInTree(node, FTPDifference.Changed);
                callChildren = false;
            }
            return true;
            
        }

        private bool IsFileDifferent(FTPItem ftpItem, string targetPath, string nodeName)
        {

            if (!TargetFileExists(targetPath, nodeName, ftpItem)) // check if the file exists, means it's hanging around because the parent folder does exist
            {
                return true;
            }

            // A file already marked needs no attribute checks; it only counts as different through
            // absence above.
            if (ftpItem.Difference != FTPDifference.Unknown)
            {
                return false;
            }

            // Checks run CRC, size, date in order and the first difference wins, so later,
            // possibly costly remote calls are skipped.
            if (_mirrorOpts.Contains(FTPMirrorOption.OverwriteCRC))
            {
                var targetCRC = GetTargetFileCRC(targetPath, nodeName, ftpItem);
                if (CRCIsDifferent(ftpItem.CRC, targetCRC))
                {
                    return true;
                }
            }

            if (_mirrorOpts.Contains(FTPMirrorOption.OverwriteSize))
            {
                var targetSize = GetTargetSize(targetPath, nodeName, ftpItem);
                if (SizeIsDifferent(ftpItem.Size, targetSize))
                {
                    return true;
                }
            }

            if (_mirrorOpts.Contains(FTPMirrorOption.OverwriteDate))
            {
                var targetDate = GetTargetDate(targetPath, nodeName, ftpItem);
                if (DateIsDifferent(ftpItem.LastEdited, targetDate))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks from the node up toward the root to build the path of folder names.
        /// </summary>
        private string GenerateRelativePath(TreeNode<FTPItem> node, bool includeRootNode, string folderSep)
        {
            var visitor = new FTPPathVisitor(ContinueRecursion) { Path = "", IncludeRootNode = includeRootNode, FolderSep = folderSep };
            node.Accept(visitor, RecursionMethod.BreadthFirst, VisitorDirection.Backward);
            return visitor.Path;
        }
    }
}
