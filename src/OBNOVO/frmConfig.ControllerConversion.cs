/*
 * Converts a controller module to another mode and handles the device tree's paste, lightbar,
 * group and delete menu actions. Conversion first snapshots each direct child's settings and the
 * controller's own parameter values. It then switches the controller to the target mode's
 * ioDetails and moduleLimits, keeps children that still match an ioDetails entry, clones modules
 * for unmatched entries and removes the leftovers. Finally it restores parameter values and
 * rebuilds the controller's tree node and connection labels. The import methods rebuild a module
 * from clipboard JSON on top of its type definition, matching configs by ID. Deletion passes a
 * chain of guards and a confirmation before removing the module and recording an undo action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ListViewEx;
using Microsoft.Win32;
using Newtonsoft.Json;
using static OBNOVO.frmConfigExtensions;
using ListViewItem = System.Windows.Forms.ListViewItem;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        /// <summary>
        /// Converts a controller to a different mode while preserving direct children, child settings, and parameters.
        /// </summary>
        private void ConvertController(Module currentController, int targetModeNum)
        {
            // The whole conversion runs in one try block; the catch only ends the tree update and
            // reports the message, and no step already applied to the model is reversed.
            try
            {
                if (currentController == null)
                {
                    MessageBox.Show("No controller selected for conversion.", "Conversion Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Tree repainting is suspended while nodes are removed and re-created, so every
                // exit after this point must call EndUpdate, including the early return for a
                // missing definition.
                tvDevice.BeginUpdate();

                // Load the target controller definition
                var targetModuleDefinition = TextAsset.GetModuleByModuleTypeAndMode(6, targetModeNum);
                // Type 6 is the module type that DeleteModuleNode refuses to remove as the
                // controller; a null result stops before any model change.
                if (targetModuleDefinition == null)
                {
                    tvDevice.EndUpdate();
                    MessageBox.Show("Failed to load target controller definition.", "Conversion Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Step 1: Capture Configs from ALL direct children before any modifications
                var childrenConfigsBackup = new List<(
                    Module child,
                    int hardwareIndex,
                    int moduleType,
                    int moduleMode,
                    List<(Config config, List<AddressU32> connections)> configsWithConnections,
                    Dictionary<int, string> settingValues)>();

                // Children is copied to a list so later AddChild and RemoveModule calls do not
                // alter this snapshot; a null Children becomes an empty list, so no child can be
                // matched.
                var directChildren = currentController.Children?.ToList() ?? new List<Module>();
                foreach (var child in directChildren)
                {
                    // Capture connections before any modifications
                    var configsWithConnections = new List<(Config config, List<AddressU32> connections)>();

                    // Capture Configs (outputs and inputs) with their connections
                    if (child.Configs != null)
                    {
                        // For each config, gathers the connection entries in which it is the
                        // producer or the consumer; a config is kept only when at least one entry
                        // is found.
                        foreach (var config in child.Configs)
                        {
                            var connections = new List<AddressU32>();

                            // Check all connection collections for this config
                            if (config.typeEnum.HasValue)
                            {
                                // Producer connections
                                var producerConnections = GetConnectionCollection(config.typeEnum.Value);
                                if (producerConnections != null)
                                {
                                    // The producer collection is chosen by the config's own type,
                                    // and only entries whose producer is this exact config object
                                    // are taken.
                                    connections.AddRange(producerConnections.Where(addr => addr.producer == config).ToList());
                                }

                                // Consumer connections - use the correct consumer collection for this config's type
                                var consumerCollection = GetSwapCollection(config.typeEnum.Value);
                                // The consumer pass runs only when the swap collection is a
                                // different instance from the producer collection, and it takes
                                // entries whose consumer is this config.
                                if (consumerCollection != null && consumerCollection != producerConnections)
                                {
                                    connections.AddRange(consumerCollection.Where(addr => addr.consumer == config).ToList());
                                }
                            }

                            // Only store config if it has connections to preserve
                            if (connections.Count > 0)
                            {
                                configsWithConnections.Add((config, connections));
                            }
                        }
                    }

                    // Capture Settings (Config objects within child.Settings property)
                    var settingValues = new Dictionary<int, string>();
                    if (child.Settings != null)
                    {
                        foreach (var setting in child.Settings)
                        {
                            // Setting values are keyed by ID, so a duplicate ID keeps the last
                            // value seen.
                            settingValues[setting.ID] = setting.value;
                        }
                    }

                    // Type, mode and hardwareIndex are recorded as they were before conversion;
                    // Phase 2 finds a backup by exactly these three values.
                    childrenConfigsBackup.Add((
                        child,
                        child.hardwareIndex,
                        child.moduleType,
                        child.moduleModeNum,
                        configsWithConnections,
                        settingValues
                    ));
                }

                // Step 2: Capture parameter Config (Settings) from the controller
                var controllerSettingValues = new Dictionary<int, string>();
                // Captured before the mode switch and written back in Phase 3, matched by setting
                // ID.
                foreach (var setting in currentController.Settings)
                {
                    controllerSettingValues[setting.ID] = setting.value;
                }

                // Step 3: Update controller to target mode
                currentController.moduleModeNum = targetModeNum;
                // The new mode name is also used later as the rebuilt tree node's text and in the
                // success message.
                currentController.moduleModeName = targetModuleDefinition.moduleModeName;

                // CRITICAL: Update ioDetails and moduleLimits to new mode's definition
                // Without this, the controller will think it has the OLD mode's I/O configuration
                currentController.ioDetails = targetModuleDefinition.ioDetails;
                currentController.moduleLimits = targetModuleDefinition.moduleLimits;

                // Re-create ioDetails expected children (ioDetails already updated above)

                var ioDetails = currentController.ioDetails?.ToList() ?? new List<DeviceIO>();
                // LINQ OrderBy is stable, so the second OrderBy makes hardwareIndex the primary
                // key and deviceIndex the tie-breaker; entries (hw 1, dev 2), (hw 0, dev 5), (hw
                // 1, dev 0) come out as hw 0/dev 5, hw 1/dev 0, hw 1/dev 2.
                var ioDetailsOrdered = ioDetails?.OrderBy(x => x.deviceIndex).OrderBy(x => x.hardwareIndex).ToList() ?? new List<DeviceIO>();

                // Track which existing children have been matched to modules
                var matchedExistingChildren = new HashSet<Module>();

                // Phase 1: Match existing children to ioDetails by type, mode, and HardwareIndex
                foreach (var io in ioDetailsOrdered)
                {
                    // The set check lets each child match at most once, and the first unmatched
                    // child in original order wins; two identical ioDetails entries therefore need
                    // two identical children to both match.
                    var matchedChild = directChildren.FirstOrDefault(x => !matchedExistingChildren.Contains(x) && x.moduleType == io.moduleType && x.moduleModeNum == io.moduleMode && x.hardwareIndex == io.hardwareIndex);
                    if (matchedChild != null)
                    {
                        // Found exact match - mark as matched and update FriendlyName
                        matchedExistingChildren.Add(matchedChild);
                        // A matched child keeps its configs, settings and connections; only its
                        // FriendlyName takes the entry's name.
                        matchedChild.FriendlyName = io.name;
                    }
                }

                // Phase 2: Add missing modules from ioDetails that don't have existing children
                foreach (var io in ioDetailsOrdered)
                {
                    // Check if this ioDetail already has a corresponding module
                    var existingModule = currentController.Children.FirstOrDefault(x => matchedExistingChildren.Contains(x) && x.moduleType == io.moduleType && x.moduleModeNum == io.moduleMode && x.hardwareIndex == io.hardwareIndex);

                    // Only children matched in Phase 1 count here; with two identical entries and
                    // a single matching child, the second entry also finds that child and gets no
                    // clone.
                    if (existingModule == null)
                    {
	                    // A fresh module is cloned from the definition for this entry's type and
	                    // mode, given the entry's hardwareIndex and name, then attached under the
	                    // controller.
	                    var targetModule = TextAsset.GetModuleByModuleTypeAndMode(io.moduleType, io.moduleMode);
	                    var clonedModule = cloneJsonModule(targetModule, modules, false);
	                    clonedModule.hardwareIndex = io.hardwareIndex;
	                    clonedModule.FriendlyName = io.name;

	                    currentController.AddChild(clonedModule);

	                    // Restore Config (Settings) backup if available
						var restoredChild = childrenConfigsBackup.FirstOrDefault(x => x.moduleType == io.moduleType && x.moduleMode == io.moduleMode && x.hardwareIndex == io.hardwareIndex);
						// restoredChild is a value tuple, so when nothing matches it is the
						// default tuple whose child is null; that null child is the not-found
						// test.
						if (restoredChild.child != null)
                        {
                            // Restore Settings (Config object settings - parameters)
                            foreach (var setting in restoredChild.settingValues)
                            {
                                // A backed-up setting is applied only if the clone has a setting
                                // with the same ID; other backed-up values are dropped.
                                var settingToRestore = clonedModule.Settings.FirstOrDefault(s => s.ID == setting.Key);
                                if (settingToRestore != null)
                                {
                                    settingToRestore.value = setting.Value;
                                }
                            }
                        }
                    }
                }

                // Children that matched no ioDetails entry in the new mode are removed with the
                // modules under them and their connections; their captured settings are only reused
                // if a fresh clone with the same type, mode and hardwareIndex was created in Phase 2.
                var childrenToDelete = directChildren.Where(x => !matchedExistingChildren.Contains(x)).ToList();
				// directChildren is the pre-conversion snapshot, so modules cloned in Phase 2 are
				// never in this list and are never removed here.
				foreach (var child in childrenToDelete)
				{
					RemoveModule(child);
				}

				// Phase 3: Restore parameter Config object values
                foreach (var setting in currentController.Settings)
                {
                    // A setting gets its old value back only if its ID was captured before
                    // conversion; any other setting keeps the value it already has.
                    if (controllerSettingValues.TryGetValue(setting.ID, out var value))
                    {
                        setting.value = value;
                    }
                }

                // Step 4: Rebuild the controller tree node
                var originalControllerTreeNode = currentController.TreeNode;
                // treeView holds the controller node's parent TreeNode rather than a TreeView.
                // With no node or no parent, the index falls back to 0 and the re-insert below is
                // skipped.
                var treeView = originalControllerTreeNode?.Parent;
                // The index is read before Remove so the rebuilt node returns to the same slot
                // among its siblings.
                var originalIndex = treeView?.Nodes.IndexOf(originalControllerTreeNode) ?? 0;

                // Remove the controller node (this will also remove all children from the UI)
                currentController.TreeNode?.Remove();

                // Now create a completely fresh controller tree node using GetTreeForModule
                // This ensures consistent structure with other module types
                var newControllerTreeNode = GetTreeForModule(currentController, false);
                // Overrides the text GetTreeForModule gave the node so the label shows the new
                // mode name.
                newControllerTreeNode.Text = currentController.moduleModeName;

	            // Re-add to tree at the original position
	            if (treeView != null)
                {
                    treeView.Nodes.Insert(originalIndex, newControllerTreeNode);
                    newControllerTreeNode.Expand();
				}

				// Update node names for all old and new child modules
				var currentControllerChildren = currentController.Children?.ToList() ?? new List<Module>();
                // Each child with a tree node is renamed against the full current Children list,
                // which now holds both kept and newly cloned modules.
                foreach (var oldChild in currentControllerChildren)
                {
                    if (oldChild.TreeNode != null)
                    {
                        NamingHelpers.SetModuleAndModuleNodeName(oldChild.TreeNode, oldChild, currentController.Children);
                    }
                }

                // Update connection node names for connections produced by the controller's children
                var allConsumerConnections = new AddressU32Collection(MemoryTypes.NotAllocated);
                // Six consumer collections are scanned for connections whose producer config
                // belongs to a direct child of the controller, meaning
                // producer.parentModule.ParentModule is the controller. The null-conditional
                // access skips entries missing a producer or parent module.
                allConsumerConnections.AddRange(GetConnectionCollection(DataTypeEnum.consumerList).Where(addr => addr.producer?.parentModule?.ParentModule == currentController));
                allConsumerConnections.AddRange(GetConnectionCollection(DataTypeEnum.consumerListAudio).Where(addr => addr.producer?.parentModule?.ParentModule == currentController));
                allConsumerConnections.AddRange(GetConnectionCollection(DataTypeEnum.consumerOli32).Where(addr => addr.producer?.parentModule?.ParentModule == currentController));
                allConsumerConnections.AddRange(GetConnectionCollection(DataTypeEnum.consumerPwm32).Where(addr => addr.producer?.parentModule?.ParentModule == currentController));
                allConsumerConnections.AddRange(GetConnectionCollection(DataTypeEnum.consumerU32).Where(addr => addr.producer?.parentModule?.ParentModule == currentController));
                allConsumerConnections.AddRange(GetConnectionCollection(DataTypeEnum.consumerColour).Where(addr => addr.producer?.parentModule?.ParentModule == currentController));

                var connectionsToUpdate = allConsumerConnections;
                foreach (var connection in connectionsToUpdate)
                {
                    if (connection.TreeNode != null)
                    {
                        // Labels are recomputed from the producer's module and config because
                        // FriendlyName values were changed during conversion.
                        connection.TreeNode.Text = NamingHelpers.GetConsumerConnectionName(connection.producer.parentModule, connection.producer);
                    }
                }

                tvDevice.EndUpdate();

                // Select the new controller node
                tvDevice.SelectedNode = newControllerTreeNode;

                // Set saved flag to false
                saved = false;
                ResetSavedFlag();

                // Show success message
                MessageBox.Show(
                	$"Controller successfully converted to {targetModuleDefinition.moduleModeName}.",
                	"Conversion Complete",
                	MessageBoxButtons.OK,
                	MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Pairs with BeginUpdate so the tree repaints after a failed conversion.
                tvDevice.EndUpdate();
                MessageBox.Show($"Error converting controller: {ex.Message}", "Conversion Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }



        /// <summary>
        /// Both import menu items hand their target node to Paste; neither calls ImportController
        /// or ImportModule directly.
        /// </summary>
        private void ToolStripMenuItem_ImportController_Click(object sender, EventArgs e)
        {
            TreeNode node = (sender as TreeNodeToolStripMenuItem).Target;
            Paste(node);
        }

        private void ToolStripMenuItem_Import_Click(object sender, EventArgs e)
        {
            TreeNode node = (sender as TreeNodeToolStripMenuItem).Target;
            Paste(node);
        }

        /// <summary>
        /// Reads the module JSON from the clipboard; the jsonMod argument is overwritten before
        /// use. A fresh module is built from the definition for the pasted type and mode, and
        /// value, bValue and valueObject are copied from each pasted config and setting to the
        /// entry with the same ID.
        /// </summary>
        private void ImportModule(string jsonMod, ModuleTreeNode node, TreeNode Controller)
        {
            try
            {
                jsonMod = NXClipboard.GetClipboardData();
                Module module = JsonConvert.DeserializeObject<Module>(jsonMod);

                var moduleTypeDefinition = TextAsset.GetModuleByModuleTypeAndMode(module.moduleType, module.moduleModeNum);
                Module newModule = moduleTypeDefinition.CloneToModule(modules, false);
                // A pasted config whose ID the fresh module lacks yields a null match, so the
                // assignment throws and the catch below reports it as a paste error.
                if (module.Configs.Count > 0)
                {
                    var enumerator = module.Configs.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        Config config = enumerator.Current;
                        Config match = newModule.Configs.Where(x => x.ID == config.ID).FirstOrDefault<Config>();
                        match.value = config.value;
                        match.bValue = config.bValue;
                        match.valueObject = config.valueObject;
                    }
                }
                if (module.Settings.Count > 0)
                {
                    var enumerator = module.Settings.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        Config config = enumerator.Current;
                        Config match = newModule.Settings.Where(x => x.ID == config.ID).FirstOrDefault();
                        match.value = config.value;
                        match.bValue = config.bValue;
                        match.valueObject = config.valueObject;
                    }
                }
                // The tree node is built only after all values are copied, and it is added under
                // node only when canDrop accepts it there.
                ModuleTreeNode tree = GetTreeForModule(newModule, false);
                if (canDrop(tree, node))
                {
                    addNodeToDeviceTree(tree, node, null);
                    MessageBox.Show("ModuleTreeNode exported to clipboard as JSON.", "Copy Successful", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    MessageBox.Show("Module cannot be added to this Tree Node", "Paste Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Pasting ModuleTreeNode: " + ex.Message, "Paste Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Like ImportModule, it reads the clipboard JSON and builds on the type definition, but it
        /// tolerates configs and settings whose IDs the definition lacks, and it targets the
        /// Controller node.
        /// </summary>
        private void ImportController(string jsonMod, ModuleTreeNode node, TreeNode Controller)
        {
            try
            {
                jsonMod = NXClipboard.GetClipboardData();
                Module module = JsonConvert.DeserializeObject<Module>(jsonMod);
                var moduleTypeDefinition = TextAsset.GetModuleByModuleTypeAndMode(module.moduleType, module.moduleModeNum);
                Module newModule = moduleTypeDefinition.CloneToModule(modules, false);
                if (module.Configs.Count > 0)
                {
                    var enumerator = module.Configs.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        Config config = enumerator.Current;
                        Config match = newModule.Configs.Where(x => x.ID == config.ID).FirstOrDefault();
                        if (match != null)
                        {
                            match.value = config.value;
                            match.bValue = config.bValue;
                            match.valueObject = config.valueObject;
                        }
                        // After copying values, the entry with the same ID is replaced by the
                        // pasted Config object, and an ID the definition lacks is appended. Pasted
                        // IDs 1 and 9 against definition IDs 1 and 2 leave 1 (pasted), 2
                        // (definition) and 9 (pasted).
                        var index = newModule.Configs.FindIndex(x => x.ID == config.ID);
                        if (index != -1)
                        {
                            newModule.Configs[index] = config;
                        }
                        else
                        {
                            newModule.Configs.Add(config);
                        }
                    }
                }
                if (module.Settings.Count > 0)
                {
                    var enumerator = module.Settings.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        Config config = enumerator.Current;
                        Config match = newModule.Settings.Where(x => x.ID == config.ID).FirstOrDefault();
                        if (match != null)
                        {
                            match.value = config.value;
                            match.bValue = config.bValue;
                            match.valueObject = config.valueObject;
                        }
                        var index = newModule.Settings.FindIndex(x => x.ID == config.ID);
                        if (index != -1)
                        {
                            newModule.Settings[index] = config;
                        }
                        else
                        {
                            newModule.Settings.Add(config);
                        }
                    }
                }

                ModuleTreeNode tree = GetTreeForModule(newModule, false);

                // Here both the drop check and the insert use the Controller node instead of node.
                if (canDrop(tree, Controller))
                {
                    addNodeToDeviceTree(tree, Controller, null);
                    MessageBox.Show("ModuleTreeNode exported to clipboard as JSON.", "Copy Successful", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    MessageBox.Show("Module cannot be added to this Tree Node", "Paste Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Pasting ModuleTreeNode: " + ex.Message, "Paste Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }


        /// <summary>
        /// Opens the lightbar editor for a module node after making sure a Manufacturer Code is
        /// present and any running-light codes are well formed. Any exception on this path is
        /// reported as an invalid code.
        /// </summary>
        private void ToolStripMenuItem_editLightbar_Click(object sender, EventArgs e)
        {

            try
            {
                TreeNode target = (sender as TreeNodeToolStripMenuItem).Target;
                if (target is ModuleTreeNode)
                {
                    ModuleTreeNode node = target as ModuleTreeNode;
                    Module m = node.Module;
					// A code shorter than 2 characters triggers the prompt. SingleOrDefault throws
					// when several settings share this name and returns null when none do; either
					// case ends in the catch's message.
					if (m.Settings.SingleOrDefault(setting => setting.name == "Manufacturer Code").value.Length < 2)
                    {
	                    using ManufacturerPrompt frmPrompt = new("Manufacturer Code", "Enter Manufacturer Code", m.Settings.SingleOrDefault(setting => setting.name == "Manufacturer Code").value, m.moduleName.ToString());
	                    // A null Result means the prompt was dismissed, so the editor is not
	                    // opened.
	                    if (frmPrompt.Result == null)
	                    {
		                    return;
	                    }

	                    // The code is stored upper-cased, and Config ID 4 receives the lightbar
	                    // type that LightBarMaps derives from it.
	                    var mfgCode = frmPrompt.Result.ToUpper();
	                    m.Settings.SingleOrDefault(setting => setting.name == "Manufacturer Code").value = mfgCode ?? m.Settings.SingleOrDefault(setting => setting.name == "Manufacturer Code").value; ;

	                    if (mfgCode != null)
	                    {
		                    m.Configs.Where(x => x.ID == 4).FirstOrDefault().value = LightBarMaps.GetLightbarType(mfgCode);
	                    }

	                    // Rechecked after entry, so a code that is still too short stops before
	                    // the editor opens.
	                    if (m.Settings.SingleOrDefault(setting => setting.name == "Manufacturer Code").value.Length < 2)
	                    {
		                    MessageBox.Show("Invalid Manufacturer Code.");
		                    return;
	                    }
					}


                    // When a module of type 78 mode 0 exists, its settings with IDs 2 and 3 must
                    // each be three alphanumeric groups of 4, 5 and 3 characters joined by
                    // hyphens, such as "AB12-CD345-EF6". The first failure stops the method.
                    if (modules.Any(module => module.moduleType == 78 && module.moduleModeNum == 0))
                    {
                        var settingsToCheck = modules.SingleOrDefault(module => module.moduleType == 78 && module.moduleModeNum == 0).Settings.Where(x => x.ID == 2 || x.ID == 3).ToList();
                        var regex = new Regex(@"^[a-zA-Z0-9]{4}-[a-zA-Z0-9]{5}-[a-zA-Z0-9]{3}$");
                        foreach (var setting in settingsToCheck)
                        {
                            if (!regex.IsMatch(setting.value))
                            {
                                MessageBox.Show("Missing or invalid Running Light Manufacturer Code.");
                                return;
                            }
                        }
                    }

                    // The node is passed by ref to the modal editor, which is disposed once the
                    // dialog closes.
                    frmLightbarGUI frmL = new frmLightbarGUI(ref node, this);
                    frmL.ShowDialog();
                    frmL.Dispose();
                }
                else
                {
                    // Targets that are not module nodes get only a sound.
                    PlaySound();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Invalid Manufacturer Code.");
            }
        }

        /// <summary>
        /// Both as-casts are null-checked, so an unexpected sender or a non-module node returns
        /// silently. Otherwise frmViewGroup opens modally with the module and the full modules
        /// list.
        /// </summary>
        private void ToolStripMenuItem_ViewGroup_Click(object sender, EventArgs e)
        {
            var menuItem = sender as TreeNodeToolStripMenuItem;
            if (menuItem == null) return;

            var moduleNode = menuItem.Target as ModuleTreeNode;
            var module = moduleNode?.Module;
            if (module == null) return;

            var form = new frmViewGroup(module, modules);
            form.ShowDialog();
        }

        /// <summary>
        /// Guards run in order: missing module, controller, hardware module, minimum count, AREA
        /// type, then descendants under an AREA. Only after all pass is the user asked to confirm,
        /// the module removed and an undo action recorded.
        /// </summary>
        public void DeleteModuleNode(ModuleTreeNode node, bool? isDiagnostic = false)
        {
            try
            {
                Module module = node.Module;
                if (module == null)
                {
                    MessageBox.Show("Module object missing", "Cannot remove module", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                // Type 6 modules are refused outright, before any other check.
                if (module.moduleType == 6)
                {
                    MessageBox.Show("The controller cannot be removed once added.", "Cannot remove Controller", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                // A module whose type, mode and hardwareIndex appear in its parent's ioDetails
                // matches on the same three values that ConvertController uses, and it cannot be
                // deleted.
                if (module.ParentModule?.ioDetails!=null)
                {
                    var isHardwareModule = module.ParentModule.ioDetails.FirstOrDefault(x => x.moduleType == module.moduleType && x.moduleMode == module.moduleModeNum && x.hardwareIndex == module.hardwareIndex) != null;
                    if (isHardwareModule)
                    {
                        MessageBox.Show("A hardware module cannot be removed.", "Cannot remove hardware module", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;

                    }
                }
                if (module.ParentModule != null)
                {
                    // Limits come from the first type-6 module's moduleLimits, matched on parent
                    // and child type and mode; with no matching rule the minimum stays 0.
                    var controller = modules.FirstOrDefault(x => x.moduleType == 6);
                    int minAllowed = 0;
                    var match = controller.moduleLimits.FirstOrDefault(x => x.moduleParentType == module.ParentModule.moduleType &&
                                                                                     x.moduleParentMode == module.ParentModule.moduleModeNum &&
                                                                                     x.moduleChildType == module.moduleType &&
                                                                                     x.moduleChildMode == module.moduleModeNum);
                    if (match != null) { minAllowed = match.min; }

                    // The count includes the module itself. With min 2, two siblings of the same
                    // type and mode are refused (2 <= 2) while three are allowed; with min 0, a
                    // lone module gives 1 <= 0, false, so it is allowed.
                    if (module.ParentModule.Children.Where(x => x.moduleType == module.moduleType && x.moduleModeNum == module.moduleModeNum).Count() <= minAllowed)
                    {
                        MessageBox.Show("This would violate the minimum limitation.", "Cannot remove module", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                }

                // AREA modules are refused with only a sound, after the limit checks have run.
                if (module.moduleType == (int)ModuleTypeEnum.AREA)
                {
                    PlaySound();
                    return;
                }
                // Applies only when Descendents returns more than one module and the module sits
                // under an AREA.
                if (Descendents(module).Count() > 1 && frmConfigExtensions.IsDescendantOf(module, ModuleTypeEnum.AREA))
                {
                    MessageBox.Show("The child modules need to be removed first", "Cannot remove module", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                string delStr = "Are you sure you want to remove this node?";

                // Only connections whose producer config is on this module are listed; connections
                // where it only consumes are not shown.
                var associatedConnections = GetModuleConnections(module).Where(x => x.producer.parentModule == module);

                if (associatedConnections.Count() > 0)
                {
                    delStr += "\n\nThe following module consumers use the producers on this module:" + "\n\n";
                    foreach (var connection in associatedConnections)
                    {
                        // Builds a path by walking ParentModule upward and prepending each
                        // FriendlyName with "/", then trims the trailing slash. Path "Ctrl/Bar",
                        // consumer "In 1" and producer "Out 2" give the line "\tCtrl/Bar - In 1:
                        // Out 2".
                        Module consumerModule = modules.FirstOrDefault(x => x == connection.consumer.parentModule);
                        Config consumerConfig = consumerModule.Configs.FirstOrDefault(x => x.ID == connection.ConsumerConfigId);
                        var consumerModuleName = "";
                        Module ext = consumerModule;
                        while (ext != null)
                        {
                            consumerModuleName = consumerModuleName.Insert(0, ext.FriendlyName + "/");
                            ext = ext.ParentModule;
                        }
                        consumerModuleName = consumerModuleName.TrimEnd(new char[]
                        {
                        ' ',
                        '/'
                        });
                        consumerModuleName = consumerModuleName + " - " + consumerConfig.name;
                        Config producerConfig = module.Configs.FirstOrDefault(x => x.ID == connection.ProducerConfigId);
                        delStr = delStr + "\t" + consumerModuleName + ": " + producerConfig.name + "\n";
                    }
                }
                // isDiagnostic is a bool?, so only an explicit false shows the dialog, while null
                // and true skip it; when shown, only Yes continues and both No and Cancel return.
                if (isDiagnostic == false && MessageBox.Show(delStr, "Remove module", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                {
                    return;
                }

                // The undo action is constructed from the module, its descendants and their
                // connections before RemoveModule runs. It is recorded with UndoRedoManager only
                // after the removal succeeds.
                var removal = new ModuleRemovedAction(module, Descendents(module), Descendents(module).SelectMany(GetModuleConnections), modules, RemoveModule);
                RemoveModule(module);
                UndoRedoManager.RecordAction(removal);

                // Refreshes the connection list after connections tied to the removed module have
                // changed.
                FillLvwConnections();
            }
            catch (Exception ex)
            {
                // Shows the full exception text, including the stack trace, instead of just the
                // message.
                MessageBox.Show(ex.ToString(), "Config Node Remove Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
