using System;
using System.Collections.Generic;
using System.Linq;

namespace RentaRel.Collections.Tree
{
    /// <summary>Asked before each step of a walk; false stops the walk.</summary>
    public delegate bool OnContinueRecursion<T>(TreeNode<T> node);

    public enum RecursionMethod
    {
        /// <summary>Each node, then its children, one branch after the other.</summary>
        DepthFirst,
        /// <summary>Level by level.</summary>
        BreadthFirst,
        /// <summary>Depth first below the node, without the node itself.</summary>
        childrenOnly
    }

    public enum VisitorDirection
    {
        /// <summary>From the node down to its children.</summary>
        Forward,
        /// <summary>Along the node's ancestors, from the root down to the node.</summary>
        Backward
    }

    /// <summary>A node of a tree holding one value, with ordered children.</summary>
    public class TreeNode<T>
    {
        private readonly List<TreeNode<T>> _children = new List<TreeNode<T>>();

        public TreeNode(T data)
        {
            Data = data;
        }

        public T Data { get; set; }

        public TreeNode<T> Parent { get; private set; }

        public IList<TreeNode<T>> Children => _children;

        public bool IsRoot()
        {
            return Parent == null;
        }

        public bool HasChildren()
        {
            return _children.Count > 0;
        }

        public int ChildrenCount()
        {
            return _children.Count;
        }

        public TreeNode<T> AddChild(TreeNode<T> child)
        {
            child.Parent = this;
            _children.Add(child);
            return child;
        }

        public void SortChildren(Comparison<TreeNode<T>> comparison)
        {
            // A stable sort keeps equal names in the order they were added.
            var indexed = _children.Select((node, index) => Tuple.Create(node, index)).ToList();
            indexed.Sort((a, b) => comparison(a.Item1, b.Item1) != 0 ? comparison(a.Item1, b.Item1) : a.Item2.CompareTo(b.Item2));
            _children.Clear();
            _children.AddRange(indexed.Select(x => x.Item1));
        }

        public bool Accept(TreeVisitor<T> visitor)
        {
            return Accept(visitor, RecursionMethod.DepthFirst, VisitorDirection.Forward);
        }

        public bool Accept(TreeVisitor<T> visitor, RecursionMethod method)
        {
            return Accept(visitor, method, VisitorDirection.Forward);
        }

        public bool Accept(TreeVisitorDelegate<T>.OnVisit onVisit)
        {
            return Accept(new TreeVisitorDelegate<T>(onVisit));
        }

        public bool Accept(TreeVisitorDelegate<T>.OnVisit onVisit, RecursionMethod method, VisitorDirection direction)
        {
            return Accept(new TreeVisitorDelegate<T>(onVisit), method, direction);
        }

        /// <summary>Walks the tree with the visitor; false when the visitor stopped the walk.</summary>
        public bool Accept(TreeVisitor<T> visitor, RecursionMethod method, VisitorDirection direction)
        {
            if (direction == VisitorDirection.Backward)
            {
                var path = new List<TreeNode<T>>();
                for (var node = this; node != null; node = node.Parent)
                    path.Insert(0, node);
                foreach (var node in path)
                {
                    if (!visitor.Continue(node) || !visitor.Visit(node, out _))
                        return false;
                }
                return true;
            }

            switch (method)
            {
                case RecursionMethod.BreadthFirst:
                    var queue = new Queue<TreeNode<T>>();
                    queue.Enqueue(this);
                    while (queue.Count > 0)
                    {
                        var node = queue.Dequeue();
                        if (!visitor.Continue(node) || !visitor.Visit(node, out var children))
                            return false;
                        if (children)
                            foreach (var child in node._children.ToList())
                                queue.Enqueue(child);
                    }
                    return true;
                case RecursionMethod.childrenOnly:
                    return _children.ToList().All(child => child.DepthFirst(visitor));
                default:
                    return DepthFirst(visitor);
            }
        }

        private bool DepthFirst(TreeVisitor<T> visitor)
        {
            if (!visitor.Continue(this) || !visitor.Enter(this))
                return false;
            if (!visitor.Visit(this, out var children))
                return false;
            // A copy, so a visitor may add children (orphans) while it walks.
            if (children && !_children.ToList().All(child => child.DepthFirst(visitor)))
                return false;
            return visitor.Leave(this);
        }

        /// <summary>Adds the folders of a path ("a/b/c") below this node, reusing those already there.</summary>
        public TreeNode<T> AddPath(string path)
        {
            var node = this;
            foreach (var part in path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var value = (T)(object)part;
                node = node._children.FirstOrDefault(c => Equals(c.Data, value)) ?? node.AddChild(new TreeNode<T>(value));
            }
            return node;
        }

        /// <summary>The values from the root down to this node, joined with the separator.</summary>
        public string NodePath(char separator)
        {
            if (IsRoot())
                return Convert.ToString(Data);
            var parent = Parent.NodePath(separator);
            return (parent.EndsWith(separator.ToString()) ? parent : parent + separator) + Data;
        }
    }

    /// <summary>Visits the nodes of a tree; Enter and Leave bracket each node's children.</summary>
    public abstract class TreeVisitor<T>
    {
        protected TreeVisitor(OnContinueRecursion<T> onContinueRecursion)
        {
            ContinueRecursion = onContinueRecursion;
        }

        public OnContinueRecursion<T> ContinueRecursion { get; }

        public bool Continue(TreeNode<T> node)
        {
            return ContinueRecursion == null || ContinueRecursion(node);
        }

        public virtual bool Enter(TreeNode<T> node)
        {
            return true;
        }

        public abstract bool Visit(TreeNode<T> node, out bool callChildren);

        public virtual bool Leave(TreeNode<T> node)
        {
            return true;
        }
    }

    /// <summary>A visitor made of delegates.</summary>
    public class TreeVisitorDelegate<T> : TreeVisitor<T>
    {
        public delegate bool OnVisit(TreeNode<T> node, out bool children);

        public delegate bool OnNode(TreeNode<T> node);

        private readonly OnVisit _onVisit;
        private readonly OnNode _onEnter;
        private readonly OnNode _onLeave;

        public TreeVisitorDelegate(OnVisit onVisit, OnContinueRecursion<T> onContinueRecursion = null, OnNode onEnter = null, OnNode onLeave = null)
            : base(onContinueRecursion)
        {
            _onVisit = onVisit;
            _onEnter = onEnter;
            _onLeave = onLeave;
        }

        public override bool Enter(TreeNode<T> node)
        {
            return _onEnter == null || _onEnter(node);
        }

        public override bool Visit(TreeNode<T> node, out bool callChildren)
        {
            return _onVisit(node, out callChildren);
        }

        public override bool Leave(TreeNode<T> node)
        {
            return _onLeave == null || _onLeave(node);
        }
    }
}
