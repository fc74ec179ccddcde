using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>A device tree node that stands for a placed module.</summary>
    public class ModuleTreeNode : TreeNode
    {
        public Module Module { get; set; }

        public ModuleTreeNode() { }
        public ModuleTreeNode(string text, int imageIndex, int selectedImageIndex) : base(text, imageIndex, selectedImageIndex) { }
    }

    /// <summary>A palette node that stands for a module definition.</summary>
    public class JsonModuleTreeNode : TreeNode
    {
        public JSONModule Module { get; set; }

        public JsonModuleTreeNode() { }
        public JsonModuleTreeNode(string text) : base(text) { }
        public JsonModuleTreeNode(string text, int imageIndex, int selectedImageIndex) : base(text, imageIndex, selectedImageIndex) { }
    }

    /// <summary>A device tree node for one producer to consumer link.</summary>
    public class ConnectionTreeNode : TreeNode
    {
        public AddressU32 Connection { get; set; }

        public ConnectionTreeNode() { }
        public ConnectionTreeNode(string text) : base(text) { }
    }

    /// <summary>A device tree node for a consumer setting, holding its links.</summary>
    public class ConsumerTreeNode : TreeNode
    {
        public Config Consumer { get; set; }

        public ConsumerTreeNode() { }
        public ConsumerTreeNode(string text) : base(text) { }
    }

    /// <summary>A context menu item that acts on a tree node.</summary>
    public class TreeNodeToolStripMenuItem : ToolStripMenuItem
    {
        public TreeNode Target { get; set; }
    }

    public class TreeViewFast : TreeView
    {
    }
}
