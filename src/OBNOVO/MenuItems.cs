using System.Collections.Generic;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>Device-tree menu item that adds a module of the given definition under Target.</summary>
    public class JsonModuleToolStripMenuItem : TreeNodeToolStripMenuItem
    {
        public JSONModule JsonModule { get; set; }
    }

    /// <summary>Menu item that links a producer to a consumer.</summary>
    public class ConnectionToolStripMenuItem : ToolStripMenuItem
    {
        public Config producer { get; set; }
        public Config consumer { get; set; }
    }

    /// <summary>Menu item that moves an input's connections from one module to another.</summary>
    public class SwapToolStripMenuItem : ToolStripMenuItem
    {
        public List<Config> producerFrom { get; set; }
        public Module ModuleFrom { get; set; }
        public Module ModuleTo { get; set; }
    }
}
