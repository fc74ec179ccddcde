/*
 * Orders tree nodes by module display order. A module node uses its own displayOrder, and any
 * other node uses the lowest displayOrder found anywhere beneath it. Ties are broken by node text.
 */
using System.Collections;
using System.Windows.Forms;

namespace OBNOVO
{
    public class NodeSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            JsonModuleTreeNode tx = x as JsonModuleTreeNode;
            JsonModuleTreeNode ty = y as JsonModuleTreeNode;

            int tx_min = 0, ty_min = 0;

            if (tx == null) tx_min = GetLowestDisplayOrder(x as TreeNode);
            else tx_min = tx.Module.displayOrder;

            if (ty == null) ty_min = GetLowestDisplayOrder(y as TreeNode);
            else ty_min = ty.Module.displayOrder;

            // Equal orders fall back to a text comparison, so ordering stays deterministic.
            if (tx_min == ty_min)
            {
                // If two modules have the same display order, then compare by name, even if the names are not the same.
                return (x as TreeNode).Text.CompareTo((y as TreeNode).Text);
            }

            return tx_min.CompareTo(ty_min);
        }

        /// <summary>
        /// Recursive minimum over the node and all its descendants, e.g. a group whose children
        /// have orders 5 and 2 sorts at 2. A subtree with no module nodes yields int.MaxValue and
        /// sorts last.
        /// </summary>
        public int GetLowestDisplayOrder(TreeNode node)
        {
            int min = int.MaxValue;
            foreach (TreeNode child in node.Nodes)
            {
                int x = GetLowestDisplayOrder(child);
                if (x < min) min = x;
            }
            if (node is JsonModuleTreeNode)
            {
                int x = (node as JsonModuleTreeNode).Module.displayOrder;
                if (x < min) min = x;
            }
            return min;
        }
    }

}
