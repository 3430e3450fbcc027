/*
 * Flattens a TreeView's node hierarchy into a depth-first, pre-order list: each node is followed
 * by all of its descendants before its next sibling.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace App.Extensions
{
    internal static class TreeViewExtensions
    {
        public static List<TreeNode> GetAllNodes(this TreeView treeView)
        {
            List<TreeNode> list = new List<TreeNode>();
            foreach (TreeNode n in treeView.Nodes)
            {
                list.Add(n);
                list.AddRange(TreeViewExtensions.GetDescendants(n));
            }
            return list;
        }

        /// <summary>
        /// Recurses once per level, so a node with no children yields an empty list.
        /// </summary>
        public static List<TreeNode> GetDescendants(this TreeNode treeNode)
        {
            List<TreeNode> list = new List<TreeNode>();
            foreach (TreeNode n in treeNode.Nodes)
            {
                list.Add(n);
                list.AddRange(TreeViewExtensions.GetDescendants(n));
            }
            return list;
        }
    }
}
