/*
 * Handles the device tree's context-menu actions on the configuration form: adding a chosen module
 * under a node with type-specific setup, removing nodes, copying a module subtree to the clipboard
 * as JSON, and pasting such JSON back. Copy flattens the subtree into JSONModule records through
 * the shared copyMods list, each child record carrying its old parent ID. Paste rebuilds the
 * hierarchy by mapping those old IDs to the IDs of newly created modules, placing records over
 * repeated passes. While pasting, it re-applies connections found on modules that still hold the
 * copied IDs to matching configs on the new copies. It also lists controller upgrade options
 * within a controller family.
 */
using ICSharpCode.SharpZipLib.Zip;
using ListViewEx;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using static OBNOVO.frmConfigExtensions;

namespace OBNOVO
{
	public partial class frmConfig : Form
	{
		/// <summary>
		/// Adds the JSON module carried by the clicked menu item under the menu's target node. The
		/// sender must be a JsonModuleToolStripMenuItem whose Target is a ModuleTreeNode, and some
		/// module of type 6 must exist. The steps are: check the limit, run any dialog, insert the
		/// node, then fill settings.
		/// </summary>
		private void ToolStripMenuItem_AddModule_Click(object sender, EventArgs e)
		{
			JsonModuleToolStripMenuItem jsmenuitem = sender as JsonModuleToolStripMenuItem;
			if (jsmenuitem == null)
			{
				return;
			}
            Module parent = (jsmenuitem.Target as ModuleTreeNode).Module;
            JSONModule child = jsmenuitem.JsonModule;
            // Limits are read from the first module in the list whose moduleType is 6. The single
            // rule matching the parent's type and mode and the child's type and mode, if there is
            // one, caps how many such children the parent may hold.
            Module nx_module = modules.FirstOrDefault((Module x) => x.moduleType == 6);			
			var limits = nx_module.moduleLimits;
			ModuleLimits ml = (from i in limits
							   where i.moduleParentType == parent.moduleType && i.moduleParentMode == parent.moduleModeNum && i.moduleChildType == child.moduleType && i.moduleChildMode == child.moduleModeNum
							   select i
							   ).FirstOrDefault();
			// If the rule's max is 2 and the parent already has 2 children with that child type
			// and mode, the add is refused. When no rule matches, there is no cap.
			if (ml != null && parent.Children.Count((Module x) => x.moduleType == ml.moduleChildType && x.moduleModeNum == ml.moduleChildMode) >= ml.max)
			{
				MessageBox.Show("The maximum number of modes has been added to this output", "Cannot add mode", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
            // Type-45 children under a type-44 or type-79 parent need a connection type from a
            // dialog. Choosing Cancel stops the add before anything is inserted.
            if ((parent.moduleType == 44 || parent.moduleType == 79) && child.moduleType == 45)
            {
                frmStandbyT4Page frm = new frmStandbyT4Page(null);
                if (frm.ShowDialog() == DialogResult.Cancel)
                    return;

                JsonModuleTreeNode node = new JsonModuleTreeNode
                {
                    Module = child
                };
                // addNodeToDeviceTree returns the new module. Settings are written only after
                // insertion, so the count below already includes the new child.
                var newmod = addNodeToDeviceTree(node, jsmenuitem.Target); //Adding mode to standby bank list

                // Setting ID 1 receives the number. Under a type-44 parent that now has 3 type-45
                // children, the value is "3". Under a type-79 parent in the same state, it is "2",
                // a zero-based number. SingleOrDefault throws if more than one setting has ID 1.
                var t4Number = newmod.Settings.SingleOrDefault(x => x.ID == 1);
                if (parent.moduleType == 44)
                    t4Number.value = parent.Children.Count(x => x.moduleType == 45).ToString(); //Adding T4 standby bank number
                else
                    t4Number.value = (parent.Children.Count(x => x.moduleType == 45) - 1).ToString(); //Adding T4 standby bypass number
                
                // Setting ID 2, when present, takes the ID of the view type chosen in the dialog.
                var conType = newmod.Settings.SingleOrDefault(x => x.ID == 2);
                if (conType != null)
                    conType.value = frm.ViewType.ID.ToString(); //Adding T4 CON Type
            }

            else if (child.moduleType == 45) //let T4 standby know what bank # it is and what con it will try to connect to
            {
                // For a type-45 child whose parent is neither type 44 nor type 79, this other
                // dialog supplies the connection type. After that, numbering and settings follow
                // the same steps as the branch above.
                frmBRANELOR_TSCPage frm = new frmBRANELOR_TSCPage(null);
                if (frm.ShowDialog() == DialogResult.Cancel)
                    return;

                JsonModuleTreeNode node = new JsonModuleTreeNode
                {
                    Module = child
                };
                var newmod = addNodeToDeviceTree(node, jsmenuitem.Target); //Adding mode to standby bank list
                var t4Number = newmod.Settings.SingleOrDefault(x => x.ID == 1);
                if (parent.moduleType == 44)
                    t4Number.value = parent.Children.Count(x => x.moduleType == 45).ToString(); //Adding T4 standby bank number
                else
                    t4Number.value = (parent.Children.Count(x => x.moduleType == 45) - 1).ToString(); //Adding T4 standby bypass number

                var conType = newmod.Settings.SingleOrDefault(x => x.ID == 2);
                if (conType != null)
                    conType.value = frm.ViewType.ID.ToString(); //Adding T4 CON Type
            }

            else if (child.moduleType == 52 && child.moduleModeNum != 0) //adding IKS valve will set how many valves it has
            {
                JsonModuleTreeNode node = new JsonModuleTreeNode
                {
                    Module = child
                };
                // The node is inserted first, so the count taken afterwards already includes it.
                var newmod = addNodeToDeviceTree(node, jsmenuitem.Target);
                var branelor = newmod.ParentModule;
                // The new module must sit somewhere below a type-79 module, because this walk
                // climbs ParentModule links until it reaches one.
                while (branelor.moduleType != 79)
                {
                    branelor = branelor.ParentModule;
                }
                // All type-52 modules below that ancestor are counted, across every level. The
                // total is written to setting ID 3 of the new module, so adding a third valve
                // stores "3".
                var count = branelor.DescendantCount(x => x.moduleType == 52);
                var conType = newmod.Settings.SingleOrDefault(x => x.ID == 3);
                if (conType != null)
                    conType.value = count.ToString();
            }

            else if (child.moduleType == 51 && child.moduleModeNum != 0) // if adding KSP driver, make sure properties update
            {
                JsonModuleTreeNode node = new JsonModuleTreeNode
                {
                    Module = child
                };
                var newmod = addNodeToDeviceTree(node, jsmenuitem.Target);
                var branelor = newmod.ParentModule;
                while (branelor.moduleType != 79)
                {
                    branelor = branelor.ParentModule;
                }
                // The same climb is done for type-51 modules with a nonzero mode. Their count
                // under the type-79 ancestor goes to setting ID 1.
                var count = branelor.DescendantCount(x => x.moduleType == 51); 
                var conType = newmod.Settings.SingleOrDefault(x => x.ID == 1);
                if (conType != null)
                    conType.value = count.ToString();
            }

            else
            {
                JsonModuleTreeNode node = new JsonModuleTreeNode
                {
                    Module = child
                };
                // Any other module type is inserted with no extra setup.
                addNodeToDeviceTree(node, jsmenuitem.Target);
            }
        }
		/// <summary>
		/// Removes the node the menu was opened on. Module nodes and connection nodes each go to
		/// their own delete routine. Any other node kind only plays a sound.
		/// </summary>
		private void ToolStripMenuItem_Remove_Click(object sender, EventArgs e)
		{
			TreeNode treeNode = (sender as TreeNodeToolStripMenuItem).Target as TreeNode;
			if (treeNode is ModuleTreeNode)
			{
				DeleteModuleNode(treeNode as ModuleTreeNode, false);
				return;
			}
			if (treeNode is ConnectionTreeNode)
			{
				DeleteConnectionNode(treeNode as ConnectionTreeNode);
				return;
			}
			PlaySound();
		}

        private void ToolStripMenuItem_ExportController_Click(object sender, EventArgs e)
        {
            _ = (sender as TreeNodeToolStripMenuItem).Target as ModuleTreeNode;
        }

        /// <summary>
        /// Copies the target node's module subtree to the clipboard. The target's Parent must not
        /// be null, because its Text is read.
        /// </summary>
        private void ToolStripMenuItem_Export_Click(object sender, EventArgs e)
        {
            TreeNode treeNode = (sender as TreeNodeToolStripMenuItem).Target as TreeNode;
            // A node under a parent labelled "Controller" is copied without the type check. Every
            // other node is copied only when it is a ModuleTreeNode.
            if (treeNode.Parent.Text == "Controller")
            {
                CopyModule((treeNode as ModuleTreeNode));
                return;
            }
            if (treeNode is ModuleTreeNode)
            {
                CopyModule((treeNode as ModuleTreeNode));
            }
        }
        /// <summary>
        /// Builds the clipboard payload. First it clears the shared copyMods list and adds the
        /// root's JSON record. Then getModulesToCopy appends every descendant and returns that same
        /// list, which is serialized as indented JSON with reference loops ignored. Any exception
        /// is reported in a message box instead of being thrown.
        /// </summary>
        private void CopyModule(ModuleTreeNode node)
        {
            try
            {
                copyMods.Clear();
                Module module = node.Module;
                Module freshClone = TextAsset.GetModuleByModuleTypeAndMode(module.moduleType, module.moduleModeNum).CloneToModule(modules, false);
                JsonSerializerSettings val = new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };
                JSONModule jsonmodule = module.ToJSONModule();
                copyMods.Add(jsonmodule);
                Clipboard.SetText(JsonConvert.SerializeObject(getModulesToCopy(module), val));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error copying module to clipboard: " + ex.Message, "Copy Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Walks the children depth-first, adding each child before its own children. For a root A
        /// with children B, which holds C, and D, copyMods ends as A, B, C, D. It appends to the
        /// copyMods field rather than a local list, so the values returned by the recursive calls
        /// can be ignored. Paste relies on this order, parents before children, so that a parent is
        /// usually mapped before its children are reached.
        /// </summary>
        private List<JSONModule> getModulesToCopy(Module mod)
        {
            if (mod.Children.Count() >= 0)
            {
                foreach (Module child in mod.Children)
                {
                    JSONModule jsonchildren = child.ToJSONModule();
                    // Each record keeps its parent's current ID. Paste later looks this ID up in
                    // parentMap to find the parent's new copy.
                    jsonchildren.parent = child.ParentModule.ID;
                    copyMods.Add(jsonchildren);
                    if (child.Children.Count() > 0)
                    {
                        getModulesToCopy(child);
                    }
                }
            }
            return copyMods;
        }

        /// <summary>
        /// Recreates the modules from the clipboard JSON under TargetNode. Invalid JSON throws
        /// inside the try and is shown as a paste error. A null or empty list shows the deserialize
        /// failure message instead. An exception part way through leaves the modules already added
        /// in the tree.
        /// </summary>
        private void Paste(TreeNode TargetNode)
        {
            try
            {
                if (!Clipboard.ContainsText())
                {
                    MessageBox.Show("Nothing copied to clipboard.", "Paste Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                string text = Clipboard.GetText();

                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };
                List<JSONModule> pasted = JsonConvert.DeserializeObject<List<JSONModule>>(text, settings);

                if (pasted != null && pasted.Count > 0)
                {
                    oldParentVal = 0;
                    // Maps each ID found in the clipboard records to the ID of the module created
                    // for it in this paste.
                    Dictionary<int, int> parentMap = new Dictionary<int, int>();
                    var childlist = new List<JSONModule>(pasted);
                    // Records are placed in passes until none are left. Each pass walks a snapshot
                    // made by ToList, so records can be removed from childlist during the loop. If
                    // a whole pass places or drops nothing, the paste stops with an exception.
                    while (childlist.Any())
                    {
                        bool change = false;
                        foreach (JSONModule item in childlist.ToList())
                        {
                            var newNode = new JsonModuleTreeNode
                            {
                                Module = item
                            };

                            //If it can be added at root level, add it
                            if (canDrop(newNode, TargetNode))
                            {
                                // When the record's parent has not been mapped, TryGetValue leaves
                                // mappedParentId at 0. The check below treats 0 as having no
                                // mapped parent, and the record then goes under TargetNode.
                                parentMap.TryGetValue(item.parent, out int mappedParentId);

                                var newparentid = modules.Where(x => x.ID == mappedParentId).FirstOrDefault();
                                if (newparentid != null && mappedParentId != 0)
                                {
                                    addNodeToDeviceTree(newNode, newparentid.TreeNode, true);
                                }
                                else
                                {
                                    addNodeToDeviceTree(newNode, TargetNode, true);
                                }

                                // The module just created is taken to be the last module in
                                // modules with the record's type. If there is none, the record is
                                // dropped without any connection or mapping.
                                var lastmod = modules.LastOrDefault(x => x.moduleType == item.moduleType);
                                if (lastmod == null)
                                {
                                    childlist.Remove(item);
                                    change = true;
                                    continue;
                                }
                                // Connections are copied from the module that still has the
                                // record's original ID, if one exists. For each connection, a
                                // config on the new module with the consumer's ID gets the same
                                // producer attached. Connections with no matching config are
                                // skipped.
                                var itemmod = modules.Where(x => x.ID == item.id).FirstOrDefault();
                                if(itemmod != null)
                                {
                                    var conexs = GetModuleConnections(itemmod);
                                    foreach (var conex in conexs)
                                    {
                                        var producer = conex.producer;
                                        var consumer = conex.consumer;

                                        var config = lastmod.Configs?.Where(x => x.ID == consumer.ID).FirstOrDefault();
                                        if (config != null)
                                        {
                                            AddConnectionToConsumer(producer, config, false);
                                        }
                                    }
                                }

                                // The mapping lets later records find their new parent. For
                                // example, if the copied ID 12 became new module 40, any record
                                // whose parent is 12 is placed under module 40.
                                parentMap[item.id] = lastmod.ToJSONModule().id;

                                childlist.Remove(item);
                                change = true;
                                continue;
                            }
                            else if (parentMap.TryGetValue(item.parent, out int newParentId))
                            {
                                var newparentidparent = modules.FirstOrDefault(x => x.ID == newParentId);
                                // If no module has the mapped ID, the record is dropped.
                                if (newparentidparent == null)
                                {
                                    childlist.Remove(item);
                                    change = true;
                                    continue;
                                }
                                else
                                {
                                    // Checking if it is a port type
                                    if (newparentidparent.ioDetails != null && newparentidparent.ioDetails.Count > 0)
                                    {
                                        childlist.Remove(item);
                                        change = true;
                                        continue;
                                    }
                                    TreeNode newparentnode = newparentidparent.TreeNode;
                                    // Under parents of type 76, 84 or 87, type-26 records do not
                                    // create nodes. Instead they overwrite the parent's existing
                                    // children in order.
                                    if (newparentidparent.moduleType == 76 || newparentidparent.moduleType == 84 || newparentidparent.moduleType == 87)
                                    {
                                        // All type-26 records still pending are gathered, whatever
                                        // their parent. If the parent has 4 children and 2 such
                                        // records are pending, the first 2 children take the
                                        // records' settings, and the loop stops when l reaches 2.
                                        var childrenmodsnew = childlist.Where(x => x.moduleType == 26).ToList();
                                        int l = 0;
                                        if (item.moduleType == 26)
                                        {
                                            foreach (var node in newparentidparent.Children.ToList())
                                            {
                                                if (l >= childrenmodsnew.Count)
                                                {
                                                    break;
                                                }
                                                // The clone is built only to supply settings and a
                                                // friendly name to the existing child. The child's
                                                // tree text is then set to a unique name built from
                                                // the clone.
                                                var clone = childrenmodsnew[l].CloneToModule(modules, true);
                                                var itemmodport = modules.Where(x => x.ID == childrenmodsnew[l].id).FirstOrDefault();
                                                if (itemmodport != null)
                                                {
                                                    var conexs = GetModuleConnections(itemmodport);
                                                    foreach (var conex in conexs)
                                                    {
                                                        var producer = conex.producer;
                                                        var consumer = conex.consumer;

                                                        // Connections from the module with the record's
                                                        // original ID are attached to matching configs on
                                                        // the existing child being overwritten.
                                                        var config = node.Configs?.Where(x => x.ID == consumer.ID).FirstOrDefault();
                                                        if (config != null)
                                                        {
                                                            AddConnectionToConsumer(producer, config, false);
                                                        }
                                                    }
                                                }
                                                node.Settings = clone.Settings;
                                                node.FriendlyName = clone.FriendlyName;
                                                node.TreeNode.Text = NamingHelpers.GetUniqueModuleNodeName(clone);
                                                // Overwritten records are removed without a
                                                // parentMap entry, so records naming them as parent
                                                // cannot use the mapping to them.
                                                childlist.Remove(childrenmodsnew[l]);
                                                l++;
                                            }
                                            change = true;
                                            continue;
                                        }
                                        // Records of other types under these parents are added as
                                        // new nodes, just like the general case below.
                                        addNodeToDeviceTree(newNode, newparentnode, true);

                                        var modtoAdd = modules.LastOrDefault(x => x.moduleType == item.moduleType);
                                        if (modtoAdd != null)
                                        {
                                            var itemmod3 = modules.Where(x => x.ID == item.id).FirstOrDefault();
                                            if(itemmod3 != null)
                                            {
                                                var conexs = GetModuleConnections(itemmod3);
                                                foreach (var conex in conexs)
                                                {
                                                    var producer = conex.producer;
                                                    var consumer = conex.consumer;

                                                    var config = modtoAdd.Configs?.Where(x => x.ID == consumer.ID).FirstOrDefault();
                                                    if (config != null)
                                                    {
                                                        AddConnectionToConsumer(producer, config, false);
                                                    }
                                                }
                                            }                                              

                                            //When adding children, this is needed to keep track of parents when ports are mixed
                                            parentMap[item.id] = modtoAdd.ToJSONModule().id;
                                        }

                                        childlist.Remove(item);
                                        change = true;
                                        continue;
                                    }

                                    // General case: the record is inserted under the mapped
                                    // parent's tree node, then connections and the mapping are
                                    // carried over.
                                    addNodeToDeviceTree(newNode, newparentnode, true);

                                    var modtoAddd = modules.LastOrDefault(x => x.moduleType == item.moduleType);
                                    if (modtoAddd != null)
                                    {
                                        var itemmod4 = modules.Where(x => x.ID == item.id).FirstOrDefault();
                                        if(itemmod4 != null)
                                        {
                                            var conexs = GetModuleConnections(itemmod4);
                                            foreach (var conex in conexs)
                                            {
                                                var producer = conex.producer;
                                                var consumer = conex.consumer;

                                                var config = modtoAddd.Configs?.Where(x => x.ID == consumer.ID).FirstOrDefault();
                                                if (config != null)
                                                {
                                                    AddConnectionToConsumer(producer, config, false);
                                                }
                                            }
                                        }  
                                        //When adding children, this is needed to keep track of parents when ports are mixed
                                        parentMap[item.id] = modtoAddd.ToJSONModule().id;
                                    }
                                    childlist.Remove(item);
                                    change = true;
                                    continue;
                                }
                            }
                            else if (canPaste(newNode, TargetNode)) //If moving on module tree
                            {
                                addNodeToDeviceTree(newNode, TargetNode, true);

                                var newestmodd = modules.LastOrDefault(x => x.moduleType == item.moduleType);
                                if (newestmodd != null)
                                {
                                    var itemmod5 = modules.Where(x => x.ID == item.id).FirstOrDefault();
                                    if(itemmod5 != null)
                                    {
                                        var conexs = GetModuleConnections(itemmod5);
                                        foreach (var conex in conexs)
                                        {
                                            var producer = conex.producer;
                                            var consumer = conex.consumer;

                                            var config = newestmodd.Configs?.Where(x => x.ID == consumer.ID).FirstOrDefault();
                                            if (config != null)
                                            {
                                                AddConnectionToConsumer(producer, config, false);
                                            }
                                        }
                                    }
                                    //When adding children, this is needed to keep track of parents when ports are mixed
                                    parentMap[item.id] = newestmodd.ToJSONModule().id;
                                }
                                childlist.Remove(item);
                                change = true;
                                continue;
                            }
                            else if (!canPaste(newNode, TargetNode))
                            {
                                // Reached only when the target node resolves to no module. The
                                // exception is caught below and shown as a paste error.
                                throw new InvalidOperationException("Copied object cannot be pasted at the selected location.");
                            }
                        }

                        if (!change)
                        {
                            throw new InvalidOperationException("Some modules could not be placed because their parent was not found.");
                        }
                    }

                    return;
                }
                MessageBox.Show("Failed to deserialize module from clipboard.", "Paste Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error pasting module from clipboard: " + ex.Message, "Paste Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// Returns true whenever the node carries a JSON module and the target resolves to a
        /// module. No type or limit rules are checked here.
        /// </summary>
        private bool canPaste(JsonModuleTreeNode newNode, TreeNode TargetNode)
        {
            JSONModule jsmod = newNode.Module;
            Module module = TargetNode.GetModule();
            if (jsmod != null && module != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recursively adds the records whose parent equals parentId under parentNode. Before each
        /// record is inserted, its parent field is rewritten in place to the ID of parentNode's
        /// module. The recursion continues with that record's own ID, so the records' original
        /// parent IDs must match the ids used in the list.
        /// </summary>
        private void AddModuleAndChildren(TreeNode parentNode, List<JSONModule> pastedModules, int parentId)
        {
            var childMods = pastedModules.Where(x => x.parent == parentId).ToList();
            foreach (var childMod in childMods)
            {
                childMod.parent = parentNode.GetModule().ID;
                var newNode = new JsonModuleTreeNode
                {
                    Module = childMod
                };
                addNodeToDeviceTree(newNode, parentNode, true);
                AddModuleAndChildren(newNode, pastedModules, childMod.id);
            }
        }

        /// <summary>
        /// Lists the controller models offered as upgrades for a given mode number. If the mode is
        /// not in the table, an empty list is returned. Otherwise it returns every other model of
        /// the same base family with an equal or higher port count, in table order. For mode 1 (NX
        /// 16) that gives modes 18, 15, 3, 19, 16, 20 and 4, and for mode 9 (NXE-20M) it gives 10,
        /// 11, 12, 13 and 14.
        /// </summary>
        private List<ControllerUpgradeOption> GetControllerUpgradeOptions(int currentModeNum)
        {
            var options = new List<ControllerUpgradeOption>();

            // Define comprehensive controller family data
            // Format: (ModeNum, DisplayName, BaseFamily, PortCount)
            var controllerFamilies = new List<(int ModeNum, string DisplayName, string BaseFamily, int PortCount)>
            {
                // NX family
                (0, "BRANELOR-NX 8", "NX", 8),
                (17, "BRANELOR-NX 8 NS","NX", 8),
                (1, "BRANELOR-NX 16", "NX", 16),
                (18, "BRANELOR-NX 16 NS", "NX", 16),
                (15, "BRANELOR-NX-16-A1", "NX", 16),
                (3, "BRANELOR-NX 32", "NX", 32),
                (19, "BRANELOR-NX 32 NS", "NX", 32),
                (16, "BRANELOR-NX-32-A1", "NX", 32),
                (20, "BRANELOR-NX-32-A1 NS", "NX", 32),
                (4, "BRANELOR-NX 64",  "NX", 64),
                
                // NXE family
                (5, "BRANELOR-NXE 12",  "NXE", 12),
                (8, "BRANELOR-NXE-12-A1", "NXE", 12),
                (9, "BRANELOR-NXE-20M", "NXE", 20),
                (10, "BRANELOR-NXE-20M-A1", "NXE", 20),
                (11, "BRANELOR-NXE-20H", "NXE", 20),
                (12, "BRANELOR-NXE-20H-A1", "NXE", 20),
                (13, "BRANELOR-NXE-28",  "NXE", 28),
                (14, "BRANELOR-NXE-28-A1", "NXE", 28)
            };

            // Find the current controller
            if (!controllerFamilies.Any(x => x.ModeNum == currentModeNum))
                return options;

            // First cannot throw here, because the Any check above returns early for unknown
            // modes.
            var currentController = controllerFamilies.First(x => x.ModeNum == currentModeNum);

            // Add options from the same base family with higher port count
            foreach (var controller in controllerFamilies)
            {
                if (controller.BaseFamily == currentController.BaseFamily && 
                    controller.PortCount >= currentController.PortCount && 
                    controller.ModeNum != currentModeNum)
                {
                    options.Add(new ControllerUpgradeOption
                    {
                        ModeNum = controller.ModeNum,
                        DisplayName = controller.DisplayName
                    });
                }
            }

            return options;
        }
    }
}
