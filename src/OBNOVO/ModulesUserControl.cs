/*
 * Builds a tree of modules under a single "Configuration Options" root and forwards the inner
 * tree's drag events to subscribers of this control. Each module is placed beneath a chain of
 * category nodes made from its pipe-separated moduleTree path, and gets a label from its name and
 * mode name and an icon with a fallback. The public Show methods filter the modules by class name
 * and hand them to ShowModules. ShowModules clears and rebuilds the whole tree, sorts and expands
 * it, then raises ModulesLoaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace OBNOVO
{
    public partial class ModulesUserControl : UserControl
    {
        // Exposed events to handle drag-drop operations
        public event ItemDragEventHandler ItemDrag;
        /// <summary>
        /// These share names with inherited Control events and hide them, so code subscribing
        /// through a ModulesUserControl reference gets the inner tree's events.
        /// </summary>
        public event DragEventHandler DragDrop;
        public event DragEventHandler DragEnter;
        public event DragEventHandler DragOver;
        public event QueryContinueDragEventHandler QueryContinueDrag;
        // New event to notify when module data is loaded
        public event EventHandler ModulesLoaded;

        public ModulesUserControl()
        {
            InitializeComponent();

            // The sorter must be in place before ShowModules calls Sort, which orders nodes with
            // it.
            treeViewFast_modules.TreeViewNodeSorter = new NodeSorter();

            // Pass events to subscribers
            treeViewFast_modules.ItemDrag += Tree_ItemDrag;
            treeViewFast_modules.DragDrop += Tree_DragDrop;
            treeViewFast_modules.DragOver += Tree_DragOver;
            treeViewFast_modules.DragEnter += Tree_DragEnter;
            treeViewFast_modules.QueryContinueDrag += Tree_QueryContinueDrag;
        }

        // Event handlers that pass the treeView events to the subscribers
        private void Tree_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // The sender passed on is the inner tree, not this control.
            ItemDrag?.Invoke(sender, e);
        }

        private void Tree_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            QueryContinueDrag?.Invoke(sender, e);
        }

        private void Tree_DragEnter(object sender, DragEventArgs e)
        {
            DragEnter?.Invoke(sender, e);
        }

        private void Tree_DragOver(object sender, DragEventArgs e)
        {
            DragOver?.Invoke(sender, e);
        }

        private void Tree_DragDrop(object sender, DragEventArgs e)
        {
            DragDrop?.Invoke(sender, e);
        }

        /// <summary>
        /// Falls back to the "defaultModule" icon when the key is missing; if that is also missing,
        /// IndexOfKey gives -1.
        /// </summary>
        private int GetIconIndex(ImageList icons, string iconName)
        {
            int imageIndex = icons.Images.IndexOfKey(iconName);

            if (imageIndex < 0)
            {
                imageIndex = icons.Images.IndexOfKey("defaultModule");
            }

            return imageIndex;
        }

        private TreeNode GetBaseConfigNode(ImageList icons)
        {
            // Get the tree in place
            var cfgNode = new TreeNode("Configuration Options");
            cfgNode.ImageIndex = icons.Images.IndexOfKey("Cog");
            cfgNode.SelectedImageIndex = cfgNode.ImageIndex;
            cfgNode.Name = "OptionsRoot";

            return cfgNode;
        }

        private void AddModuleNode(JSONModule module, ImageList icons)
        {
            string[] treeNodes = module.moduleTree.Split('|');
            // Requires the "OptionsRoot" node to be in the tree already, which ShowModules adds
            // before calling this.
            TreeNode currentParent = treeViewFast_modules.Nodes["OptionsRoot"];

            // Walks the path one segment at a time, reusing an existing child with that name or
            // creating it. For example, "Display|Fonts" puts the module under Root > Display >
            // Fonts, and later modules with the same prefix share those branches.
            foreach (string node in treeNodes)
            {
                TreeNode nextNode = currentParent.Nodes[node];
                if (nextNode == null)
                {
                    nextNode = new TreeNode(node);
                    nextNode.Name = node;
                    // Category icons are looked up by segment text with no fallback, so a missing
                    // key gives -1.
                    nextNode.ImageIndex = icons.Images.IndexOfKey(node);
                    nextNode.SelectedImageIndex = nextNode.ImageIndex;
                    currentParent.Nodes.Add(nextNode);
                    currentParent = nextNode;
                }
                else
                {
                    currentParent = nextNode;
                }
            }

            // Example: name "Fan" and mode "PWM" give "Fan: PWM"; only a name gives "Fan"; only a
            // mode gives "PWM".
            string text = "";
            if (module.moduleName.Length > 0)
                text = module.moduleName;

            if ((text.Length > 0) && (module.moduleModeName.Length > 0))
                text += ": ";

            if (module.moduleModeName.Length > 0)
                text += module.moduleModeName;

            // The node keeps a reference to its module so drag and drop handlers can read it back.
            // Its Name is left unset, so the name lookup in the path walk does not match it.
            var thisNode = new JsonModuleTreeNode(text);
            thisNode.ImageIndex = GetIconIndex(icons, module.moduleIcon);
            thisNode.SelectedImageIndex = thisNode.ImageIndex;
            thisNode.Module = module;
            thisNode.ToolTipText = ToolTipHelper.JSONNodeToolTip(module);

            currentParent.Nodes.Add(thisNode);

        }

        // Generic method to set the tree node based on the module's properties
        public void ShowModules(IEnumerable<JSONModule> modules, ImageList icons)
        {
            // Default image list
            treeViewFast_modules.ImageList = icons;

            // Each call discards the previous tree entirely. Lazy filters from the Show methods
            // are evaluated only later, in the loop below.
            treeViewFast_modules.Nodes.Clear();
            treeViewFast_modules.BeginUpdate();

            // Add the root node
            TreeNode root = GetBaseConfigNode(icons);
            treeViewFast_modules.Nodes.Add(root);

            // Add the module nodes
            foreach (var module in modules)
            {
                AddModuleNode(module, icons);
            }

            // Sorting after all adds orders the category nodes and module nodes together.
            // ExpandAll then opens every branch.
            treeViewFast_modules.Sort();
            treeViewFast_modules.ExpandAll();
            treeViewFast_modules.EndUpdate();

            // Fire the modulesLoaded event when all modules are loaded
            ModulesLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Counts every node, including the root and category nodes, whether collapsed or not.
        /// </summary>
        public int GetVisibleNodeCount()
        {
            int nodeCount = 0;
            CountNodes(treeViewFast_modules.Nodes, ref nodeCount);
            return nodeCount;
        }

        /// <summary>
        /// Depth-first; the ref counter accumulates across the recursive calls.
        /// </summary>
        private void CountNodes(TreeNodeCollection nodes, ref int count)
        {
            foreach (TreeNode node in nodes)
            {
                count++;

                if (node.Nodes.Count > 0)
                {
                    CountNodes(node.Nodes, ref count);
                }
            }
        }

        // Method to show only controller modules
        public void ShowControllers(IEnumerable<JSONModule> modules, ImageList icons)
        {
            // Matches the enum member name as an exact string comparison against moduleClassName.
            var filteredModules = System.Linq.Enumerable.Where(modules, x => x.moduleClassName == ModuleClassEnum.Controllers.ToString());
            ShowModules(filteredModules, icons);
        }

        // Method to show controller modules and additional controllers
        public void ShowControllersAndAdditionalControllers(IEnumerable<JSONModule> modules, ImageList icons)
        {
            var filteredModules = System.Linq.Enumerable.Where(modules, x =>
                x.moduleClassName == ModuleClassEnum.Controllers.ToString() ||
                x.moduleClassName == ModuleClassEnum.AdditionalControllers.ToString()
            );
            ShowModules(filteredModules, icons);
        }

        // Method to show all modules
        public void ShowAll(IEnumerable<JSONModule> modules, ImageList icons)
        {
            // Excludes only ControllerSubModule and Dummy modules; the result is copied to a list
            // before the tree is rebuilt.
            var filteredModules = new List<JSONModule>(
                System.Linq.Enumerable.Where(modules, x => x.moduleClassName != ModuleClassEnum.ControllerSubModule.ToString() && x.moduleClassName != ModuleClassEnum.Dummy.ToString()));
            ShowModules(filteredModules, icons);
        }


    }
}
