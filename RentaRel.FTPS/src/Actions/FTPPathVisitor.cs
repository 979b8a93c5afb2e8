/*
 * Builds a path string: each visited non-root node adds its name, and each folder adds FolderSep
 * after it. FTPDiffVisitorBase sets Path to "", runs this with VisitorDirection.Backward from a
 * parent node, then reads Path.
 */
using RentaRel.Collections.Tree;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Actions
{
    internal class FTPPathVisitor : TreeVisitor<FTPItem>
    {
        public string Path { get; set; }

        public bool IncludeRootNode { get; set; }

        public string FolderSep { get; set;  }

        public FTPPathVisitor(OnContinueRecursion<FTPItem> onContinueRecursion) 
            : base(onContinueRecursion)
        {

        }

        /// <summary>
        /// With FolderSep "/", folder "img" adds "img/" and file "a.txt" adds "a.txt"; an included
        /// root has no Parent, so it adds only "/".
        /// </summary>
        public override bool Visit(TreeNode<FTPItem> node, out bool callChildren)
        {
            callChildren = true;
            if (node.IsRoot() && !IncludeRootNode)
            {
                return true;
            }

            if (node.Parent != null)
            {
                Path = Path + node.Data.Name;
            }

            if (!node.Data.IsFile())
            {
                Path = Path + FolderSep;
            }

            return true;
        }
    }
}
