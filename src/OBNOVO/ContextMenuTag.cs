/*
 * Holds a target tree node together with a module.
 */
using System.Windows.Forms;

namespace OBNOVO
{
    public class ContextMenuTag
    {
        public TreeNode TargetNode { get; set; }
        public Module ModuleToDrop { get; set; }
    }
}
