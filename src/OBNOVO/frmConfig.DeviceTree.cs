using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace OBNOVO
	{
	public partial class frmConfig : System.Windows.Forms.Form
	{
		/// <summary>
		/// Fires repeatedly during a drag. Only when the drop happens are all drop-target
		/// highlights reset to white and the insert marker hidden.
		/// </summary>
		private void Tree_QueryContinueDrag(object sender,QueryContinueDragEventArgs e)
		{
			if (e.Action == DragAction.Drop)
			{
                
				foreach (TreeNode node in tvDevice.Descendents())
				{
					node.BackColor= Color.White;
				}
				label_InsertLine.Visible = false;
			}
		}
        #region TreeViewEvents
        private void tvDevice_MouseDown(object sender, MouseEventArgs e)
        {
            //to get selected items in the tree view
            CurrentMouseX = e.X;
            CurrentMouseY = e.Y;

            // A click on the expand/collapse glyph is sent through ProcessNodeClick as a left
            // click at the stored mouse position.
            if (tvDevice.HitTest(e.Location).Location == TreeViewHitTestLocations.PlusMinus)
            {
                TreeNode node = tvDevice.GetNodeAt(e.Location);
                if (node != null)
                {
                    ProcessNodeClick(node, MouseButtons.Left, CurrentMouseX, CurrentMouseY);
                }
            }
        }

        private void tvDevice_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            ProcessNodeClick(e.Node, e.Button, e.X, e.Y);
        }
        private void tvDevice_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                var node = tvDevice.SelectedNode;
                // Delete removes a module or connection node. Any other node only plays a sound.
                if (node is ModuleTreeNode)
                {
                    DeleteModuleNode(node as ModuleTreeNode, false);
                }
                else if (node is ConnectionTreeNode)
                {
                    DeleteConnectionNode(node as ConnectionTreeNode);
                }
                else
                {
                    PlaySound();
                }
                // Marked handled so the key does not reach the tree view's default handling.
                e.Handled = true;
            }
        }
        #endregion
        #region Search Panel
        public void showSearchPanel()
        {
            pnlSearch.Visible = true;
        }

        public void configSearch(string phrase)
        {
        }

        #endregion
        #region Modules Setup

        private void MakeModulesAvailable(bool State)
        {
            // Acts only when the state changes, so repeated calls with the same value do nothing.
            if (State != PostloadTriggerFieldVisible)
            {
                if (State)
                {
                    LoadControllerJsonFiles();
                    // The palette leaves out controller sub-modules, modules with tree visibility
                    // 0 or 2, and Dummy modules.
                    List<JSONModule> modulesToShow = new List<JSONModule>(TextAsset.GetAllModules().Where(x => x.moduleClassName != ModuleClassEnum.ControllerSubModule.ToString()));
                    modulesToShow.RemoveAll(x => x.moduleTreeVisible == 0);
                    modulesToShow.RemoveAll(x => x.moduleTreeVisible == 2);
                    modulesToShow.RemoveAll(x => x.moduleClassName == ModuleClassEnum.Dummy.ToString());
                    modulesUserControl11.ShowAll(modulesToShow, TreeviewIcons);
                    PostloadTriggerFieldVisible = true;
                }
                else
                {
                    // The controller files are reloaded when hiding too, but the palette is not
                    // refreshed.
                    LoadControllerJsonFiles();
                    PostloadTriggerFieldVisible = false;
                }
            }
        }

        #endregion

        #region Device

        private TreeNode CreateBaseDeviceNode()
        {
            TreeNode node = new TreeNode("Controller") { Name = "DeviceRoot", Tag = "DeviceRoot" };
            // Item1 of the returned tuple is the image index. The same index is used for the
            // normal and selected states.
            int imgIndex = getIconIndex("iconDevice", false).Item1;
            node.ImageIndex = imgIndex;
            node.SelectedImageIndex = imgIndex;
            node.ToolTipText = "Please drop your chosen controller here";
            return node;
        }

        private TreeNode CreateConfigDeviceNode()
        {
            return new TreeNode("Configuration") { Tag = "ConfigRoot", Name = "ConfigRoot", ImageIndex = getIconIndex("ConfigRoot"), SelectedImageIndex = getIconIndex("ConfigRoot") };
        }

        private TreeNode CreateGlobalOutputFunctionsNode()
        {
            return new TreeNode("Global Output Functions") { Name = "GlobalOutputFunctions", Tag = "GlobalOutputFunction", ImageIndex = getIconIndex("iconOut"), SelectedImageIndex = getIconIndex("iconOut") };
        }

        /// <summary>
        /// Returns whether dragged may be dropped on target. The branches are tried in order: new
        /// module from the module list, moving an existing module without Ctrl, reordering a
        /// connection, and anything else is refused.
        /// </summary>
        private bool canDrop(TreeNode dragged, TreeNode target)
        {
            // Nulls aren't allowed anywhere.
            if (dragged == null || target == null)
            {
                return false;
            }

            // Drops are accepted only inside the device tree, never back into the module list.
            if ((target.TreeView != tvDevice))
            {
                return false;
            }

            if (dragged is JsonModuleTreeNode)
            {
                ModuleClassEnum? dragModClass = null;
                if (Enum.TryParse((dragged as JsonModuleTreeNode).Module.moduleClassName, out ModuleClassEnum parsedModClass))
                {
                    dragModClass = parsedModClass;
                }

                if (dragModClass == ModuleClassEnum.Controllers)
                {
                    // first, see if we are trying to drop it into the DeviceRoot
                    if (target != tvDevice.Nodes["DeviceRoot"])
                    {
                        return false;
                    }

                    // Only one Controllers-class module may exist at a time.
                    if (modules.Exists(x => x.moduleClassNum == dragModClass))
                    {
                        return false;
                    }

                    return true;
                }
                else if (dragModClass == ModuleClassEnum.AdditionalControllers)
                {
                    if (target != tvDevice.Nodes["DeviceRoot"])
                    {
                        return false;
                    }

                    return true;
                }
                else if (dragModClass == ModuleClassEnum.GlobalOutputFunction)
                {
                    if (dragged is ModuleTreeNode)
                    {
                        // do not allow the user to copy these.
                        return false;
                    }

                    if (target != tvDevice.Nodes["GlobalOutputFunctions"])
                    {
                        return false;
                    }

                    return true;
                }
                else if (dragModClass == ModuleClassEnum.Area)
                {
                    if (target != tvDevice.Nodes["ConfigRoot"])
                    {
                        return false;
                    }

                    return true;
                }
                else
                {
                    Module targetMod = (target as ModuleTreeNode)?.Module;

                    if (targetMod == null)
                    {
                        return false;
                    }

                    if (targetMod.moduleClassNum == ModuleClassEnum.Area)
                    {
                        return true;
                    }

                    // Area modules and type 37 modules accept any dragged module, before
                    // connection and limit checks.
                    if (targetMod.moduleType == 37)
                    {
                        return true;
                    }

                    int dragModType = -1;
                    int dragModMode = -1;

                    if (dragged is ModuleTreeNode)
                    {
                        dragModType = (dragged as ModuleTreeNode).Module.moduleType;
                        dragModMode = (dragged as ModuleTreeNode).Module.moduleModeNum;

                        // A type/mode already listed in existingModuleConnections is accepted with
                        // no limit check.
                        if (targetMod.existingModuleConnections?.Exists(x => x.moduleType == dragModType && x.moduleMode == dragModMode) ?? false)
                        {
                            return true;
                        }
                    }

                    if (dragged is JsonModuleTreeNode)
                    {
                        dragModType = (dragged as JsonModuleTreeNode).Module.moduleType;
                        dragModMode = (dragged as JsonModuleTreeNode).Module.moduleModeNum;
                    }

                    // Otherwise the target's moduleConnections must list the exact type and mode.
                    // A null list refuses the drop.
                    if (!(targetMod.moduleConnections?.Exists(x => x.moduleType == dragModType && x.moduleMode == dragModMode) ?? false))
                    {
                        return false;
                    }

                    // system functions limits for children
                    Module sysFunc = modules.FirstOrDefault(x => x.moduleType == 6);
                    // Without a type 6 module no limits can be read, so the drop is refused.
                    // addNodeToDeviceTree allows it in that case.
                    if (sysFunc == null)
                    {
                        return false;
                    }

                    ModuleLimits limitForChild = sysFunc.moduleLimits.FirstOrDefault(x => x.moduleChildType == dragModType && x.moduleChildMode == dragModMode &&
                                                                                                             x.moduleParentType == targetMod.moduleType && x.moduleParentMode == targetMod.moduleModeNum);
                    if (limitForChild == null)
                    {
                        return true;
                    }

                    // Refused once the matching child count reaches max. For example, with max 1
                    // and one existing child, no more can be dropped.
                    if ((targetMod.Children?.Count(x => x.moduleType == dragModType && x.moduleModeNum == dragModMode) ?? 0) >= limitForChild.max)
                    {
                        return false;
                    }

                    return true;
                }
            }
            // moving (drag without cntrl) an existing node. Only check their children first then see if they are allowed to drop into the target
            else if (dragged is ModuleTreeNode && (Control.ModifierKeys).HasFlag(Keys.Control) == false)
            {
                ModuleClassEnum? dragModClass = null;

                dragModClass = (dragged as ModuleTreeNode).Module.moduleClassNum;

                // If modclass is unrecognized, always false
                if (dragModClass == null)
                {
                    return false;
                }

                // Controllers, their sub-modules, global output functions and areas are fixed in
                // place and cannot be moved.
                if (dragModClass == ModuleClassEnum.Controllers ||
                    dragModClass == ModuleClassEnum.ControllerSubModule ||
                    dragModClass == ModuleClassEnum.AdditionalControllers ||
                    dragModClass == ModuleClassEnum.GlobalOutputFunction)
                {
                    return false;
                }
                else if (dragModClass == ModuleClassEnum.Area)
                {
                    return false;
                }
                else
                {
                    if ((target as ModuleTreeNode)?.Module.moduleType == 37)
                    {
                        return true;
                    }

                    // Must have a valid target
                    Module targetMod = (target as ModuleTreeNode)?.Module;

                    if (targetMod == null)
                    {
                        return false;
                    }

                    if (targetMod.moduleClassNum == ModuleClassEnum.Area)
                    {
                        return true;
                    }

                    int dragModType = -1;
                    int dragModMode = -1;
                    // It looks weird to do this, but we are making this generic so we can do drag calc on a normal module...
                    if (dragged is ModuleTreeNode)
                    {
                        dragModType = (dragged as ModuleTreeNode).Module.moduleType;
                        dragModMode = (dragged as ModuleTreeNode).Module.moduleModeNum;

                        //These are generic limits. They are mostly the same while some node ID's have extra like cad. Not catching pre-existing children themselves as this is likely a copy event
                        if (targetMod.existingModuleConnections?.Exists(x => x.moduleType == dragModType && x.moduleMode == dragModMode) ?? false)
                        {
                            return true;
                        }
                    }

                    if (dragged is JsonModuleTreeNode)
                    {
                        dragModType = (dragged as JsonModuleTreeNode).Module.moduleType;
                        dragModMode = (dragged as JsonModuleTreeNode).Module.moduleModeNum;
                    }


                    // are we valid to drop into the target (all nodes)?
                    if (!(targetMod.moduleConnections?.Exists(x => x.moduleType == dragModType && x.moduleMode == dragModMode) ?? false))
                    {
                        return false;
                    }

                    // finally, lets see how many children we have for this sub-module type and see if we are allowed to drop more into the device.

                    // system functions limits for children
                    Module sysFunc = modules.FirstOrDefault(x => x.moduleType == 6);
                    if (sysFunc == null)
                    {
                        return false;
                    }

                    ModuleLimits limitForChild = sysFunc.moduleLimits.FirstOrDefault(x => x.moduleChildType == dragModType && x.moduleChildMode == dragModMode &&
                                                                                                             x.moduleParentType == targetMod.moduleType && x.moduleParentMode == targetMod.moduleModeNum);
                    if (limitForChild == null)
                    {
                        return true;
                    }

                    if ((targetMod.Children?.Count(x => x.moduleType == dragModType && x.moduleModeNum == dragModMode) ?? 0) >= limitForChild.max)
                    {
                        return false;
                    }
                    return true;
                }
            }
            else if (dragged is ConnectionTreeNode)
            {
                // can't drop connections (yet), except into their consumer node. This will allow us to reorder, but not
                // move a connection from one consumer to a different consumer.
                if (!(target is ConsumerTreeNode))
                {
                    return false;
                }

                ConsumerTreeNode targetCon = target as ConsumerTreeNode;
                ConnectionTreeNode draggedCon = dragged as ConnectionTreeNode;

                // A connection can be reordered only within its own consumer, never moved to
                // another one.
                if (targetCon.Consumer != draggedCon.Connection.consumer)
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Generate EnumLists
        public void generateEnumLists(Module mod)
        {
            // For the io drivers, we want the options in the ioid propeties enumlist to be a list of the PTSIcons in the icons folder.
            // Grab the folder, get the jpg images, and create an list of images. 
            if (mod.moduleType == 86 || mod.moduleType == 32 || mod.moduleType == 82)
            {
                var IDProperty = mod.Settings.FirstOrDefault(x => x.name == "Options Card ID");

                if (IDProperty != null)
                {
                    // Empty the existing list so its ready for a refresh. 
                    IDProperty.enumPairs.Clear();

                    // Only get one copy of each jpg file. If theres more that one clean the duplicates
                    foreach (var group in Directory.GetFiles(Path.Combine(Path.Combine(new string[] { Directory.GetCurrentDirectory() }), Globals.GetFilesDirectoryPath(), "icons", "PTSIcons"), "*.jpg").GroupBy(f => Regex.Match(Path.GetFileNameWithoutExtension(f), @"^(img|ico)(\d+)_[a-zA-Z]+", RegexOptions.IgnoreCase).Groups[2].Value).ToList())
                    {
                        if (group.Count() > 1)
                        {
                            var newest = group.OrderByDescending(fi => File.GetCreationTime(fi)).First();

                            foreach (var delete in group.Where(fi => fi != newest))
                            {
                                File.Delete(delete);
                            }
                        }

                        var fileName = Path.GetFileNameWithoutExtension(group.OrderByDescending(fi => File.GetCreationTime(fi)).First());
                        if (fileName.ToUpper().StartsWith("ICO") || fileName.ToUpper().StartsWith("IMG"))
                        {
                            string[] parts = fileName.Split('_');
                            if (parts.Length >= 2)
                            {
                                // Assumes a three-letter prefix followed by digits. int.Parse
                                // throws if anything other than an integer is left before the
                                // first underscore.
                                string numberPart = parts[0].Substring(3); // Remove "img"
                                string textPart = string.Join(" ", parts.Skip(1)); // Join remaining parts

                                IDProperty.enumPairs.Add(new enumPairType { value = int.Parse(numberPart), description = textPart });
                            }
                        }
                    }
                    // Sort by value
                    IDProperty.enumPairs = IDProperty.enumPairs.OrderBy(x => x.value.ToString()).ToList();
                    // Add "None" as the last item
                    IDProperty.enumPairs.Add(new enumPairType { value = 0, description = "None" });
                }
            }
            else
            {
                // For the trigger module we want to look at the audioplaydirectory, get a list of the wav files, and create an enumlist from that.
                var IDProperty = mod.Settings.FirstOrDefault(x => x.name == "Trigger Audio File");

                if (IDProperty != null)
                {
                    IDProperty.enumPairs.Clear();
                    var files = Directory.GetFiles(Globals.GetAudioPlayDirectory(), "*.wav");

                    foreach (var fileName in files)
                    {
                        // Audio names follow the same prefix-number_text pattern. A file with no
                        // underscore is skipped. A non-numeric number part makes int.Parse throw.
                        string[] parts = Path.GetFileNameWithoutExtension(fileName).Split('_');
                        if (parts.Length >= 2)
                        {
                            string numberPart = parts[0].Substring(3); // Remove the three-letter prefix
                            string textPart = string.Join(" ", parts.Skip(1)); // Join remaining parts

                            IDProperty.enumPairs.Add(new enumPairType { value = int.Parse(numberPart), description = textPart });
                        }
                    }
                }
            }
        }
        #endregion
        public Module addNodeToDeviceTree(TreeNode nodeToAdd, TreeNode target, bool? isCopy = null)
        {
            // check to see if the limit has been reached for the node being added
            Module limitMod = modules.FirstOrDefault(x => x.moduleType == 6);
            if (limitMod != null)
            {
                Module parentMod = (target as ModuleTreeNode)?.Module;
                int childModType = 255;
                int childModMode = 255;

                if (nodeToAdd is JsonModuleTreeNode)
                {
                    childModType = (nodeToAdd as JsonModuleTreeNode).Module.moduleType;
                    childModMode = (nodeToAdd as JsonModuleTreeNode).Module.moduleModeNum;
                }
                else if (nodeToAdd is ModuleTreeNode)
                {
                    childModType = (nodeToAdd as ModuleTreeNode).Module.moduleType;
                    childModMode = (nodeToAdd as ModuleTreeNode).Module.moduleModeNum;
                }
                else
                {
                    return null;
                }

                ModuleLimits limitForChild = null;

                if (parentMod != null)
                {
                    limitForChild = limitMod.moduleLimits.FirstOrDefault(x => x.moduleChildType == childModType && x.moduleChildMode == childModMode && x.moduleParentType == parentMod.moduleType && x.moduleParentMode == parentMod.moduleModeNum);
                    if (limitForChild != null)
                    {
                        // The limit is reached when the existing count equals max. For example,
                        // with max 2 and two matching children, a third is refused.
                        if ((parentMod.Children?.Count(x => x.moduleType == childModType && x.moduleModeNum == childModMode) ?? 0) >= limitForChild.max)
                        {
                            MessageBox.Show("You have reached the limit for these modules", "Limit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return null; // Node limit reached, cannot add
                        }
                    }
                }
                else
                {
                    // With no module parent, the limit rows use parent type 255, and the count
                    // covers only modules that have no ParentModule.
                    limitForChild = limitMod.moduleLimits.FirstOrDefault(x => x.moduleChildType == childModType && x.moduleChildMode == childModMode && x.moduleParentType == 255);
                    if (limitForChild != null)
                    {
                        if (modules.Where(x => x.ParentModule == null).Count(x => x.moduleType == childModType && x.moduleModeNum == childModMode) >= limitForChild.max)
                        {
                            MessageBox.Show("You have reached the limit for these modules", "Limit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return null; // Node limit reached, cannot add
                        }
                    }
                }
            }

            ModuleTreeNode newNode = null;
            if (nodeToAdd is JsonModuleTreeNode)
            {
                Module mod = cloneJsonModule(((nodeToAdd as JsonModuleTreeNode).Module), modules, isCopy);
                newNode = GetTreeForModule(mod, isCopy);
            }
            else
            {
                // A module node copied onto a type 37 target is never added, although canDrop
                // accepts type 37 targets.
                if (target.GetModule()?.moduleType == 37)
                {
                    return null;
                }
                if (nodeToAdd is ModuleTreeNode)
                {
                    Module mod = cloneModuleNode((nodeToAdd as ModuleTreeNode).Module);
                    modules.Add(mod);
                    newNode = GetTreeForModule(mod, false);
                }
            }

            //add the newnode to data source
            if (newNode == null)
            {
                return null;
            }

            // Enum lists are rebuilt from the files on disk each time such a module is added, so
            // they match the current folder contents.
            if (newNode.Module.moduleType == 80 || newNode.Module.moduleType == 86 || newNode.Module.moduleType == 32 || newNode.Module.moduleType == 82)
            {
                generateEnumLists(newNode.Module);
            }

            // In the past, we expected the dragged (source) node to have the correct name. This is not true for all cases now, especially for subnodes.
            // To avoid this issue, we are going to assume that all names need to be set -- allow the source to set the name for subnodes, but set the name
            // correctly for top-level nodes.
            if (target is ModuleTreeNode)
            {
                // Names are set against the target's existing children so they stay unique among
                // siblings. Nodes dropped on non-module targets keep the name they were given.
                NamingHelpers.SetModuleAndModuleNodeName(newNode, newNode.Module, (target as ModuleTreeNode).Module.Children);
            }

            // For trigger modules (76), we need to find the first available number between 1-8 and set the trigger ID setting to that
            if (newNode.Module.moduleType == 76)
            {
                var triggerMods = modules.Where(m => m.moduleType == 76 && m != newNode.Module);
                // Gives the new trigger the lowest number from 1 to 8 that no other type 76 module
                // uses. For example, if 1, 2 and 4 are taken, it gets 3. If all eight are taken,
                // the loop ends and the setting keeps its cloned value.
                for (int i = 1; i <= 8; i++)
                {
                    bool inuse = false;
                    foreach (var mod in triggerMods)
                    {
                        // Single throws if a trigger has no setting with ID 10, or more than one.
                        // A value that does not parse gives 0, which never matches 1 to 8, so it
                        // blocks no number.
                        int.TryParse(mod.Settings.Single(x => x.ID == 10).value, out int triggerID);
                        if (triggerID == i)
                        {
                            inuse = true;
                            break;
                        }
                    }
                    if (!inuse)
                    {
                        newNode.Module.Settings.Single(x => x.ID == 10).value = i.ToString();
                        break;
                    }
                }
            }


            Module parent = ((target as ModuleTreeNode)?.Module);
            if (parent != null)
            {
                // The module is linked to its parent before the tree node is inserted, so the
                // count below already includes the new module.
                parent.AddChild(newNode.Module);
            }

            ResetSavedFlag();
            // Finds the first consumer node so that the new module is inserted above all consumer
            // nodes. If there are none, offset equals Nodes.Count and the node is appended.
            int offset = 0;
            for (; offset < target.Nodes.Count; offset++)
            {
                TreeNode child = target.Nodes[offset];

                if (child is ConsumerTreeNode)
                {
                    break;
                }
            }

            // Connections not allowed for new nodes.
            target.Nodes.Insert(offset, newNode);

            target.Expand();
            newNode.EnsureVisible();

            // If we added a controller, expand branches of the tree
            if (newNode.Module.moduleType == 6)
            {
                tvDevice.Nodes["DeviceRoot"]?.Expand();
                tvDevice.Nodes["ConfigRoot"]?.Expand();
            }

            // handles DeviceIO for calib cards
            if (newNode.Module.moduleType == 27)
            {
                // removes comFields and intCard
                newNode.Module.Configs.RemoveAll(x => x.ID < 220);
                UpdateCalibProducers(newNode.Module);
            }

            // enable IO Automation when we add the first IO board
            if (parent?.moduleType == 5 && newNode.Module.moduleType == 43)
            {
                // True only when this is the first type 43 board under the parent. Adding later
                // boards does not re-enable automation. If there is no "Enabled" setting, .value
                // throws.
                if (parent.Children.Count(x => x.moduleType == 43) == 1)
                {
                    parent.Settings.SingleOrDefault(x => x.name == "Enabled").value = "1";
                }
            }

            // Handling When Trigger is added.
            if (newNode.Module.moduleType == 85)
            {
                if (parent != null)
                {
                    // Opens the handset view for the parent with zoom and pan reset, so a previous
                    // view's offset does not carry over.
                    if (parent.moduleType == 87 || parent.moduleType == 84)
                    {
                        selectedModule = parent;
                        splitContainer3.Panel2Collapsed = false;
                        handsetViewZoom = 1;
                        handsetViewPanOffset = PointF.Empty;
                        GraphicBox.Invalidate();
                    }
                }
            }
            return newNode.Module;
        }

        /// <summary>
        /// The module is added to the collection before its children are cloned, because the ID is
        /// assigned on add and children need the parent to exist.
        /// </summary>
        private Module cloneJsonModule(JSONModule jsonModule, ModuleCollection modules, bool? isCopy = false)
        {
            Module mod = new Module();
            if (isCopy == true)
            {
                mod = jsonModule.CloneToModule(modules, isCopy);
                // need to add the module to the collection first, so we can get a new ID.
                modules.Add(mod);
                // Only a copy records the new ID in ParentVal.
                ParentVal = mod.ID;
            }
            else
            {
                mod = jsonModule.CloneToModule(modules, false);
                // need to add the module to the collection first, so we can get a new ID.
                modules.Add(mod);
            }

            //Clone the Child nodes ( IO Details )
            if (mod.ioDetails != null)
            {
                // The second OrderBy is stable, so the final order is by moduleType, with
                // displayIndex kept within each type.
                mod.ioDetails = new List<DeviceIO>(mod.ioDetails.OrderBy(x => x.displayIndex).OrderBy(x => x.moduleType));
                foreach (DeviceIO io in mod.ioDetails)
                {
                    // Child clones are never treated as copies, so each one also gets its own
                    // minimum children, recursively.
                    Module _cmod = cloneJsonModule(TextAsset.GetModuleByModuleTypeAndMode(io.moduleType, io.moduleMode), modules);
                    _cmod.hardwareIndex = io.hardwareIndex;
                    mod.AddChild(_cmod);
                    _cmod.FriendlyName = io.name;
                }
            }

            // if this module is NOT a copy, check the module connections to see if we need to expand it 
            if (isCopy != true)
            {
                // SingleOrDefault throws if more than one type 6 module exists.
                Module sysFunc = modules.SingleOrDefault(x => x.moduleType == 6);
                // at least a min instances for each module limit sub-module that we have
                var limits = sysFunc?.moduleLimits.Where(x => x.moduleParentType == mod.moduleType && x.moduleParentMode == mod.moduleModeNum);
                if (limits != null)
                {
                    foreach (var limit in limits)
                    {
                        // Adds children until each limit's min is met. A min of 0 or less adds
                        // nothing.
                        while (mod.Children.Count(x => x.moduleType == limit.moduleChildType && x.moduleModeNum == limit.moduleChildMode) < limit.min)
                        {
                            // add more children as needed to accommodate the minimum for this module
                            Module newMod = cloneJsonModule(TextAsset.GetModuleByModuleTypeAndMode(limit.moduleChildType, limit.moduleChildMode), modules);
                            newMod.FriendlyName = NamingHelpers.GetUniqueModuleName(newMod, mod.Children);
                            mod.AddChild(newMod);
                        }
                    }
                }
            }
            return mod;
        }

        private Module cloneModuleNode(Module node)
        {
            Module mod = node.Clone();
            return mod;
        }
    }
}
