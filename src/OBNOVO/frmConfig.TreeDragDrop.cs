/*
 * Builds the device-tree editing behaviour of the configuration form on the shared modules list,
 * the tvDevice tree and GraphicBox. One path merges the four modules held in diagnosticLists into
 * a single new module from a JSON template, rewires their connections to it and then deletes them.
 * Module selection from a drawn rectangle or from code is routed through tvDevice, and setting
 * changes trigger a repaint of GraphicBox. Drag and drop starts in Tree_ItemDrag; Tree_DragOver
 * then picks the cursor effect using canMove for reorder slots and canDrop for targets.
 * Tree_DragDrop applies the same tests in the same order to reorder, auto-connect, move or insert
 * the dragged node, and afterwards regenerates warnings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using static OBNOVO.NamingHelpers;
using System.Net.Sockets;
using System.Collections;
using System.Media;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        #region Extensions
        /// <summary>
        /// Merges the modules stored under keys 0 to 3 of diagnosticLists into one new module
        /// placed under mod's parent, then removes those four. Each key, and each setting or config
        /// ID read below, must be present, because every FirstOrDefault result is dereferenced
        /// directly.
        /// </summary>
        public void CreateDiagClick(Module mod)
        {
            JSONModule tempM = new JSONModule();
            // Fetches the template by module type 86 and mode 9; its Settings and Configs are
            // filled in before it is wrapped in a tree node.
            tempM = TextAsset.GetModuleByModuleTypeAndMode(86, 9);

            // Each key picks one source module, and the later steps read different setting IDs
            // from each of them.
            Module drumDriverDiagTemp = diagnosticLists.FirstOrDefault(x => x.Key == 0).Value;            
            Module markerDiag = diagnosticLists.FirstOrDefault(x => x.Key == 1).Value;
            Module conveyorDiagTemp = diagnosticLists.FirstOrDefault(x => x.Key == 2).Value;
            Module airDiag = diagnosticLists.FirstOrDefault(x => x.Key == 3).Value;


            // Copies values as text from the sources (upper-case ID) into the template (lower-case
            // id). Setting 16 comes from the module at key 3; the other settings in this block
            // come from the module at key 0.
            tempM.Settings.Where(x => x.id == 17).FirstOrDefault().value = drumDriverDiagTemp.Settings.Where(x => x.ID == 17).FirstOrDefault().value;
            tempM.Settings.Where(x => x.id == 16).FirstOrDefault().value = airDiag.Settings.Where(x => x.ID == 16).FirstOrDefault().value;
            tempM.Settings.Where(x => x.id == 34).FirstOrDefault().value = drumDriverDiagTemp.Settings.Where(x => x.ID == 34).FirstOrDefault().value;
            tempM.Settings.Where(x => x.id == 3).FirstOrDefault().value = drumDriverDiagTemp.Settings.Where(x => x.ID == 3).FirstOrDefault().value;
            tempM.Settings.Where(x => x.id == 18).FirstOrDefault().value = drumDriverDiagTemp.Settings.Where(x => x.ID == 18).FirstOrDefault().value;
            tempM.Settings.Where(x => x.id == 19).FirstOrDefault().value = drumDriverDiagTemp.Settings.Where(x => x.ID == 19).FirstOrDefault().value;
            tempM.Settings.Where(x => x.id == 47).FirstOrDefault().value = drumDriverDiagTemp.Settings.Where(x => x.ID == 47).FirstOrDefault().value;
            tempM.Settings.Where(x => x.id == 48).FirstOrDefault().value = drumDriverDiagTemp.Settings.Where(x => x.ID == 48).FirstOrDefault().value;

            // Setting 20 of each source is parsed as an integer; int.Parse throws on empty or
            // non-numeric text.
            int buncherPrepost = int.Parse(drumDriverDiagTemp.Settings.Where(x => x.ID == 20).FirstOrDefault().value);
            int markerPrepost = int.Parse(markerDiag.Settings.Where(x => x.ID == 20).FirstOrDefault().value);
            int conveyorPrepost = int.Parse(conveyorDiagTemp.Settings.Where(x => x.ID == 20).FirstOrDefault().value);
            int airPrepost = int.Parse(airDiag.Settings.Where(x => x.ID == 20).FirstOrDefault().value);

            int buncherPreCount = int.Parse(drumDriverDiagTemp.Settings.Where(x => x.ID == 18).FirstOrDefault().value);
            int airPreCount = int.Parse(airDiag.Settings.Where(x => x.ID == 18).FirstOrDefault().value);
            // Example: key-3 setting 18 = 10, key-3 setting 20 = 4 and key-0 setting 18 = 6 give
            // 10 + 4 - 6 = 8, which is stored as the text "8" in template setting 20.
            int NumberOfCartsOnConv = (airPreCount + airPrepost - buncherPreCount);

            tempM.Settings.Where(x => x.id == 20).FirstOrDefault().value = NumberOfCartsOnConv.ToString();

            tempM.Settings.Where(x => x.id == 21).FirstOrDefault().value = drumDriverDiagTemp.Settings.Where(x => x.ID == 21).FirstOrDefault().value;

            //Configs
            tempM.Configs.Where(x => x.id == 14).First();
            // Template config 15 takes config 26 from the key-2 module, and template config 26
            // takes config 26 from the key-3 module.
            tempM.Configs.Where(x => x.id == 15).FirstOrDefault().value = conveyorDiagTemp.Configs.Where(x => x.ID == 26).FirstOrDefault().value;
            tempM.Configs.Where(x => x.id == 26).FirstOrDefault().value = airDiag.Configs.Where(x => x.ID == 26).FirstOrDefault().value;



            GetModuleConnections(airDiag);
                        
                        

            // The wrapper node takes its display text from the key-0 module's tree node and
            // carries the filled template as its Module.
            JsonModuleTreeNode tempNode = new JsonModuleTreeNode();
            tempNode.Text = drumDriverDiagTemp.TreeNode.Text;
            tempNode.Module = tempM;

            // Inserted under the tree node of mod's parent, so mod needs a ParentModule that has a
            // TreeNode.
            addNodeToDeviceTree(tempNode, mod.ParentModule.TreeNode, true);
                       
            // Finds the module created from the template as the last entry in modules with the
            // same moduleType, so this step must come after the insertion above.
            Module associatedModule = modules.Last(x => x.moduleType == tempNode.Module.moduleType);


            // On the live module these copies assign valueObject rather than value. Settings 6 and
            // 1 map from the key-1 module to 6 and 1, from the key-2 module to 10 and 9, and from
            // the key-3 module to 23 and 22.
            associatedModule.Settings.Where(x => x.ID == 6).FirstOrDefault().valueObject = markerDiag.Settings.Where(x => x.ID == 6).FirstOrDefault().valueObject;
            
            associatedModule.Settings.Where(x => x.ID == 1).FirstOrDefault().valueObject = markerDiag.Settings.Where(x => x.ID == 1).FirstOrDefault().valueObject;

            associatedModule.Settings.Where(x => x.ID == 10).FirstOrDefault().valueObject = conveyorDiagTemp.Settings.Where(x => x.ID == 6).FirstOrDefault().valueObject;
            associatedModule.Settings.Where(x => x.ID == 9).FirstOrDefault().valueObject = conveyorDiagTemp.Settings.Where(x => x.ID == 1).FirstOrDefault().valueObject;

            associatedModule.Settings.Where(x => x.ID == 23).FirstOrDefault().valueObject = airDiag.Settings.Where(x => x.ID == 6).FirstOrDefault().valueObject;
            associatedModule.Settings.Where(x => x.ID == 22).FirstOrDefault().valueObject = airDiag.Settings.Where(x => x.ID == 1).FirstOrDefault().valueObject;

            // Settings 2 and 49 are copied as text through value, not through valueObject.
            associatedModule.Settings.Where(x => x.ID == 2).FirstOrDefault().value = airDiag.Settings.Where(x => x.ID == 2).FirstOrDefault().value;

            // Settings 0, 4 and 34 of the key-0 module keep their IDs, while its setting 1 goes to
            // 46 below.
            associatedModule.Settings.Where(x => x.ID == 0).FirstOrDefault().valueObject = drumDriverDiagTemp.Settings.Where(x => x.ID == 0).FirstOrDefault().valueObject;
            associatedModule.Settings.Where(x => x.ID == 4).FirstOrDefault().valueObject = drumDriverDiagTemp.Settings.Where(x => x.ID == 4).FirstOrDefault().valueObject;
            associatedModule.Settings.Where(x => x.ID == 34).FirstOrDefault().valueObject = drumDriverDiagTemp.Settings.Where(x => x.ID == 34).FirstOrDefault().valueObject;

            associatedModule.Settings.Where(x => x.ID == 46).FirstOrDefault().valueObject = drumDriverDiagTemp.Settings.Where(x => x.ID == 1).FirstOrDefault().valueObject;
            associatedModule.Settings.Where(x => x.ID == 49).FirstOrDefault().value = airDiag.Settings.Where(x => x.ID == 49).FirstOrDefault().value;
            // Connections are read while the source modules still exist. Each producer is then
            // attached to a config of the new module: key-1 connections to config 26, key-2 to
            // config 14, and key-3 to config 15.
            IEnumerable<AddressU32> markerConnections = GetModuleConnections(markerDiag);
            IEnumerable<AddressU32> conveyorConnections = GetModuleConnections(conveyorDiagTemp);
            IEnumerable<AddressU32> airKnifeConnections = GetModuleConnections(airDiag);

            foreach (AddressU32 mConn in markerConnections)
            {
                AddConnectionToConsumer(mConn.producer, associatedModule.Configs.FirstOrDefault(x => x.ID == 26), false);
            }
            foreach (AddressU32 cConn in conveyorConnections)
            {
                AddConnectionToConsumer(cConn.producer, associatedModule.Configs.FirstOrDefault(x => x.ID == 14), false);
            }
            foreach (AddressU32 aConn in airKnifeConnections)
            {
                AddConnectionToConsumer(aConn.producer, associatedModule.Configs.FirstOrDefault(x => x.ID == 15), false);
            }

            // Deletes each source module's tree node and its entry in modules. Clear runs after
            // the loop because changing diagnosticLists while iterating it would throw, and
            // emptying it lets a later call start from a new set.
            foreach (KeyValuePair<int, Module> item in diagnosticLists)
            {
                DeleteModuleNode(item.Value.TreeNode as ModuleTreeNode,true);
                modules.Remove(item.Value);
            }
            diagnosticLists.Clear();
        }



        /// <summary>
        /// Handles a click on a module's drawn rectangle, and does nothing for null. A module with
        /// a tree node is selected in tvDevice; a module without one is shown directly in the
        /// settings view, together with the CAN library, all modules and the notes.
        /// </summary>
        private void OnRectangleClick(Module mod)
        {
            if (mod == null)
                return;

            if (mod.TreeNode != null)
            {
                tvDevice.SelectedNode = mod.TreeNode;
            }
            else
            {
                settingsViewUserControl.SetModule(mod, Globals.CANLib, modules, noteDictionary.Notes);
            }
        }

        /// <summary>
        /// Selects mod's tree node and scrolls it into view. The node comes from mod.TreeNode or,
        /// failing that, from a search of tvDevice; the method returns without change when the
        /// module, the tree or the node is missing.
        /// </summary>
        private void SelectModuleInDeviceTree(Module mod)
        {
            if (mod == null || tvDevice == null)
            {
                return;
            }

            TreeNode moduleNode = mod.TreeNode ?? FindModuleTreeNode(tvDevice.Nodes, mod);
            if (moduleNode == null)
            {
                return;
            }

            // With HideSelection false, the highlight stays visible even while the tree does not
            // have focus.
            tvDevice.HideSelection = false;

            // Assigns only when a different node is selected, skipping a redundant selection
            // change.
            if (!ReferenceEquals(tvDevice.SelectedNode, moduleNode))
            {
                tvDevice.SelectedNode = moduleNode;
            }

            moduleNode.EnsureVisible();
            // Queues a repaint so the new highlight is drawn.
            tvDevice.Invalidate();
        }

        /// <summary>
        /// Depth-first, pre-order search that compares each node's Module by reference. The first
        /// match in tree order wins, and null is returned when no ModuleTreeNode holds mod.
        /// </summary>
        private static TreeNode FindModuleTreeNode(TreeNodeCollection nodes, Module mod)
        {
            foreach (TreeNode node in nodes)
            {
                if (node is ModuleTreeNode moduleNode && ReferenceEquals(moduleNode.Module, mod))
                {
                    return node;
                }

                TreeNode childMatch = FindModuleTreeNode(node.Nodes, mod);
                if (childMatch != null)
                {
                    return childMatch;
                }
            }

            return null;
        }

        public void reloadSettingsView()
        {
            settingsViewUserControl.reloadSettingsView();
        }
        

        /// <summary>
        /// Repaints GraphicBox after a setting changes. For modules that are, or descend from, one
        /// of the listed PTS, standby or handset types, ptsButtonIsSelected is cleared unless the
        /// module is itself a PTS button.
        /// </summary>
        private void SettingsViewUserControl_SettingValueChanged(object sender, Config e)
        {

            #region PTS Error
            if (e != null && e.parentModule != null)
            {
                Module panel = e.parentModule;


                if (panel.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS ||
                    panel.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS24 ||
                    panel.IsDescendantOf(ModuleTypeEnum.BRANELOR_PTS) ||
                    panel.IsDescendantOf(ModuleTypeEnum.BRANELOR_PTS24) ||
                    panel.moduleType == (int)ModuleTypeEnum.NX_STANDBYT4PAGE ||
                    panel.IsDescendantOf(ModuleTypeEnum.NX_HANDSET) ||
                    panel.moduleType == (int)ModuleTypeEnum.NX_STANDBYS3 ||
                    panel.IsDescendantOf(ModuleTypeEnum.STANDBYT4PAGE) ||
                    panel.moduleType == (int)ModuleTypeEnum.NX_STANDBYS2 ||
                    panel.IsDescendantOf(ModuleTypeEnum.BRANELOR_PTS24SCREEN))
                {
                    if (panel.moduleType != (int)ModuleTypeEnum.BRANELOR_PTS_BUTTON)
                    {
                        ptsButtonIsSelected = false;
                    }
                }


                // For config IDs 11, 12 and 3 on the narrower set of types, Refresh paints at once
                // instead of queuing, and the return skips the queued repaint below.
                if (e.ID == 11 || e.ID == 12 || e.ID == 3)
                {
                    if (panel.moduleType == (int)ModuleTypeEnum.NX_STANDBYT4PAGE ||
                    panel.IsDescendantOf(ModuleTypeEnum.NX_HANDSET) ||
                    panel.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS ||
                    panel.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS24 ||
                    panel.IsDescendantOf(ModuleTypeEnum.BRANELOR_PTS) ||
                    panel.IsDescendantOf(ModuleTypeEnum.BRANELOR_PTS24))
                    {
                        GraphicBox.Refresh(); // have to refresh for these modules because the drawing function needs to refresh to cache the width of the labels
                        return;
                    }
                }

            }

            // Every other case, including a null e or a config with no parent module, only queues
            // a repaint.
            GraphicBox.Invalidate();
            #endregion
        }
        #endregion

        #region Drag and Drop
        /// <summary>
        /// The dragged node is stored as the drag data with Copy as the only allowed effect;
        /// DragOver and DragDrop read it back by node type.
        /// </summary>
        private void Tree_ItemDrag(object sender, ItemDragEventArgs e)
        {
            //Set the drag node and initiate Dragging
            TreeView tmpTreeView = (TreeView)sender;
            TreeNode tmpNode = (TreeNode)e.Item;

            //Only allow dragging/moving if it is the left mouse button
            if (e.Button == MouseButtons.Left)
            {
                tmpTreeView.SelectedNode = tmpNode;

                tmpTreeView.DoDragDrop(tmpNode, DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Accepts whatever effect the source allows on entry; DragOver then narrows it for each
        /// position.
        /// </summary>
        private void Tree_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.AllowedEffect;
        }

        /// <summary>
        /// Chooses the cursor effect for each position. The dragged node is looked up under each of
        /// the three node types in turn, since the data is stored under the dragged node's own
        /// type. A reorder slot reported by canMove shows label_InsertLine and allows Copy.
        /// </summary>
        private void Tree_DragOver(object sender, DragEventArgs e)
        {
            TreeView tmpTreeView = (TreeView)sender;
            Point pt = new Point(e.X, e.Y);

            TreeNode tmpNode;
            tmpNode = (TreeNode)e.Data.GetData(typeof(JsonModuleTreeNode));

            if (tmpNode == null)
                tmpNode = (TreeNode)e.Data.GetData(typeof(ModuleTreeNode));

            if (tmpNode == null)
                tmpNode = (TreeNode)e.Data.GetData(typeof(ConnectionTreeNode));

            int Index;
            TreeNode ParentNode;

            if (canMove(tmpNode, tmpTreeView, pt, out ParentNode, out Index))
            {
                label_InsertLine.Visible = true;
                e.Effect = DragDropEffects.Copy;
                return;
            }
            label_InsertLine.Visible = false;

            // e.X and e.Y are screen coordinates, so they are converted to client coordinates
            // before GetNodeAt; canMove above still receives the screen point.
            pt = tmpTreeView.PointToClient(pt);

            TreeNode targetNode = tmpTreeView.GetNodeAt(pt);
            ModuleTreeNode dropNode = tmpNode as ModuleTreeNode;
            ModuleTreeNode targetModuleNode = targetNode as ModuleTreeNode;


            // The explicit null checks are needed because when either node is null both ?. chains
            // yield null, which compare equal.
            if (dropNode?.Module?.ParentModule?.ID == targetModuleNode?.Module?.ID && dropNode != null && targetModuleNode != null)  //Can't drop a module on it's immediate parent
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // A rectangle target accepts any drop, and this test runs before the same-parent rule
            // below can reject it.
            if (targetModuleNode?.Module?.moduleType == (int)ModuleTypeEnum.BRANELOR_RECTANGLE)//if module type is branelor_rectangle
            {
                e.Effect = DragDropEffects.Copy;
                return;
            }



            // Passes the drop on to canDrop only when the target's parent equals the dragged
            // module's parent ID, that is, when the target is a sibling. Nodes that are not module
            // nodes skip this rule.
            if (dropNode?.Module?.ParentModule?.ID != targetModuleNode?.Module?.parent && dropNode != null && targetModuleNode != null) //And can't drop a module on a module not contained in the same parent
            {
                e.Effect = DragDropEffects.None;

                return;
            }
            if (canDrop(tmpNode, targetNode)) //Generic can drop function
            {
                e.Effect = DragDropEffects.Copy;
                return;
            }
            e.Effect = DragDropEffects.None; //if all else fails, can't drop
        }

        /// <summary>
        /// Performs the drop in the same order DragOver tests it. A canMove slot reorders the node
        /// within ParentNode at Index; otherwise the node under the pointer must pass canDrop, or a
        /// sound plays and nothing changes.
        /// </summary>
        public void Tree_DragDrop(object sender, DragEventArgs e)
        {
            TreeNode tmpNode = (TreeNode)e.Data.GetData(typeof(JsonModuleTreeNode));
            if (tmpNode == null)
                tmpNode = (TreeNode)e.Data.GetData(typeof(ModuleTreeNode));

            if (tmpNode == null)
                tmpNode = (TreeNode)e.Data.GetData(typeof(ConnectionTreeNode));

            Point pt = new Point(e.X, e.Y);
            TreeView tmpTreeView = (TreeView)sender;


            int Index;
            TreeNode ParentNode;
            TreeNode targetNode;

            if (canMove(tmpNode, tmpTreeView, pt, out ParentNode, out Index)) //sorting condition
            {

                if (tmpNode is JsonModuleTreeNode || tmpNode is ModuleTreeNode) //if we're moving a module node
                {
                    this.moveModuleNodeToNode(tmpNode, ParentNode, Index);

                    #region reorder naming

                    // After a reorder, the list holds every module under ParentNode, including the
                    // moved one, and the renamer uses it to set the moved module's name.
                    List<Module> allSiblingModules = new List<Module>();

                    foreach (TreeNode sibling in ParentNode.Nodes)
                    {
                        if (sibling is ModuleTreeNode mtn)
                        {
                            allSiblingModules.Add(mtn.Module);
                        }
                    }


                    SetModuleAndModuleNodeName(tmpNode, tmpNode.GetModule(), allSiblingModules);
                    #endregion reorder naming
                }
                else if (tmpNode is ConnectionTreeNode)
                {
                    // Connection nodes are only repositioned and are not renamed.
                    this.moveConnectionNodeToNode(tmpNode, ParentNode, Index);
                }

                return;
            }

            pt = tmpTreeView.PointToClient(pt);
            targetNode = tmpTreeView.GetNodeAt(pt);

            if (!canDrop(tmpNode, targetNode)) //if the destination is a legal point
            {
                PlaySound();
                return;
            }

            
            // An existing module dropped on another module either uses the target's connection
            // definitions to create automatic connections or, when it has none, is moved under the
            // target.
            if (tmpNode is ModuleTreeNode)
            {
                Module droppedModule = (tmpNode as ModuleTreeNode).Module;

                Module targetModule = (targetNode as ModuleTreeNode).Module;

                if (targetModule.existingModuleConnections != null) //if a connection file was found for these two modules
                {
                    // Definitions match on the dropped module's type and mode number. A single
                    // match is used directly, several are offered through frmGetModuleConnection,
                    // and a null result from either path ends the drop without changes.
                    List<ModuleConnection> availableConnectionsForTheseModules = targetModule.existingModuleConnections.Where(x => x.moduleType == droppedModule.moduleType && x.moduleMode == droppedModule.moduleModeNum).ToList();

                    ModuleConnection selectedConnection = null;
                    if (availableConnectionsForTheseModules.Count() == 1)
                    {
                        selectedConnection = availableConnectionsForTheseModules.First();
                    }
                    else if (availableConnectionsForTheseModules.Count() > 1)
                    {
                        selectedConnection = new frmGetModuleConnection().GetConnection(droppedModule,targetModule, availableConnectionsForTheseModules);
                    }

                    if (selectedConnection == null)
                        return;

                    // Each link names a local ID on the target and a remote ID on the dropped
                    // module. Each ID is looked up in Configs first and then in Settings, so
                    // DoAutoConnections can receive null when neither list holds it.
                    foreach (SourceTargetLinks link in selectedConnection.sourceTargetLinks)
                    {
                        ///Get target Configuration
                        Config targetConfiguration = targetModule.Configs.FirstOrDefault(x => x.ID == link.configIDLocal);
                        if (targetConfiguration == null)
                            targetConfiguration = targetModule.Settings.FirstOrDefault(x => x.ID == link.configIDLocal);
                        ///Get Dropped Configuration
                        Config sourceConfiguration = droppedModule.Configs.FirstOrDefault(x => x.ID == link.configIDRemote);
                        if (sourceConfiguration == null)
                            sourceConfiguration = droppedModule.Settings.FirstOrDefault(x => x.ID == link.configIDRemote);

                        DoAutoConnections(droppedModule, sourceConfiguration, targetModule, targetConfiguration);
                    }

                    // Returning here skips the tree insertion and the warning refresh below, so
                    // the dropped module keeps its place in the tree.
                    return;
                }
                else
                {
                    // Holding Ctrl during the drop only shows a message and returns.
                    bool copy = ModifierKeys.HasFlag(Keys.Control);

                    if (copy)
                    {
                        MessageBox.Show("Copying existing modules not supported at this time, but will come at a later date");
                        return;
                    }
                    else
                    {
                        // Siblings are collected before the move, so unlike the reorder path the
                        // list passed to the renamer leaves out the moved module.
                        List<Module> siblingsOfDroppedModule = new List<Module>();

                        foreach (TreeNode sibling in targetNode.Nodes)
                        {
                            if (sibling is ModuleTreeNode mtn)
                            {
                                siblingsOfDroppedModule.Add(mtn.Module);
                            }
                        }

                        


                        // The module is appended as the target's last child.
                        this.moveModuleNodeToNode(tmpNode, targetNode, targetNode.Nodes.Count); //Move the module to the target node
                        

                        SetModuleAndModuleNodeName(tmpNode, tmpNode.GetModule(), siblingsOfDroppedModule);
                    }
                }
            }

                
                // Reached when the dragged node is not a ModuleTreeNode, and also after the move
                // branch above, which does not return.
                var newNode = addNodeToDeviceTree(tmpNode, targetNode); //convert a Module to a TreeModuleNode.
                // Dropping a controller sets up the tree around it: a configuration root with an
                // Area module beneath it, module availability switched on, and a global output
                // functions root, each one expanded.
                if (newNode?.moduleClassNum == ModuleClassEnum.Controllers)
                {


                    lblMessage.Visible = false;
                    TreeNode newConfigNode = CreateConfigDeviceNode();
                    tvDevice.Nodes.Add(newConfigNode);

                    newConfigNode.Expand();

                    JsonModuleTreeNode newAreaNode = new JsonModuleTreeNode();
                    newAreaNode.Module = TextAsset.GetModuleByModuleClassName(ModuleClassEnum.Area);
                    addNodeToDeviceTree(newAreaNode, newConfigNode);

                    newConfigNode.Expand();
                    MakeModulesAvailable(true);

                    TreeNode newGlobalNode = CreateGlobalOutputFunctionsNode();
                    tvDevice.Nodes.Add(newGlobalNode);
                    newGlobalNode.Expand();                    
                }




                // Warnings are regenerated after every drop that reaches this point.
                GenerateWarnings();
            
        }

        #endregion
    }
}
