/*
 * Builds the device configuration tree from the module model and keeps tree and model in step when
 * nodes are dragged. GetTreeForModule recurses through a module's children, placing io children
 * under category paths, hiding some outputs by parent settings, and adding consumer configs with
 * their connection nodes, linking nodes and model objects both ways. canMove uses
 * ShowMovePositionLine to place the insert marker and compute an index; moveModuleNodeToNode or
 * moveConnectionNodeToNode then reorders the tree and the backing collections. Selection changes
 * load the enclosing module into the settings view and show or hide the graphical panel.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using CsvHelper;
using System.Globalization;
using System.Text.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Linq;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        /// <summary>
        /// Recursively builds a ModuleTreeNode for mod and its subtree. Children described in
        /// ioDetails go under category paths in io order, and those hidden by the parent's settings
        /// get no node; the rest are appended directly, and consumer configs follow as their own
        /// nodes.
        /// </summary>
        private ModuleTreeNode GetTreeForModule(Module mod, bool? isCopy = false)
        {
            var modNode = new ModuleTreeNode();
            modNode.ImageIndex = getIconIndex(mod.moduleIcon);
            modNode.SelectedImageIndex = modNode.ImageIndex;
            modNode.Module = mod;
            modNode.Text = NamingHelpers.GetUniqueModuleNodeName(mod);
            modNode.ToolTipText = ToolTipHelper.ModuleNodeToolTip(mod);
            mod.TreeNode = modNode; // point back from module to the treenode
           
            // A setting named enable with value 0 greys the node; a missing setting or any other
            // value leaves it black.
            var enable = mod.Settings.SingleOrDefault(x => x.name == "enable");
            modNode.ForeColor = Color.Black;
            if(enable != null && enable.value == "0")
            {
                modNode.ForeColor = Color.Gray;
            }

            // Working copy of the children: each child matched to an io entry is removed from it,
            // so the final loop adds only children that no io entry claimed.
            var childModules = new List<Module>(mod.Children);
            if (mod.ioDetails != null)
            {
                // OrderBy is stable, so sorting by order and then by node groups entries by node,
                // ordered by order within each node; the sorted list is written back to the
                // module.
                mod.ioDetails = mod.ioDetails.OrderBy(x => x.order).OrderBy(x => x.node).ToList();
                foreach (var io in mod.ioDetails)
                {
                    // The first still-unclaimed child with the same type, variant, subtype and
                    // subvariant is taken, so several io entries of one kind pair with successive
                    // matching children in list order.
                    var child = childModules.FirstOrDefault(x => x.moduleType == io.moduleType && x.variant == io.variant && x.subType == io.subType && x.subVariant == io.subVariant);
                    if (child != null)
                    {
                        var childNode = GetTreeForModule(child);
                        // The recursive call set a unique name; under an io category the friendly
                        // name is shown instead.
                        childNode.Text = child.FriendlyName;

                        //Check if it should show or not
                        bool showOutput = false;
                        // Button children show only when their bit is set in the parent's mask.
                        // The buttonType setting (0 when absent or unparsable) picks the
                        // buttonDetails entry, and the child's hardwareIndex picks both the hex
                        // mask string and the bit tested: mask "0x0005" with hardwareIndex 2
                        // parses to 5, and 5 & (1 << 2) = 4, so the button shows; hardwareIndex 1
                        // gives 0 and hides it.
                        if(mod.buttonDetails != null && child.moduleType == (int)ModuleTypeEnum.BUTTON)
                        {
                            int index;
                            Int32.TryParse(mod.Settings?.FirstOrDefault(x => x.name == "buttonType")?.value ?? "0", out index);
                            ushort mask;
                            // An unparsable mask leaves mask at 0, which hides the button.
                            ushort.TryParse(mod.buttonDetails[index].mask[childNode.Module.hardwareIndex].ToUpper().Replace("0X",""), NumberStyles.HexNumber, null, out mask);
                            if ((mask & (1 << childNode.Module.hardwareIndex)) > 0)
                            {
                                showOutput = true;
                            }
                        }
                        else  if (mod.moduleType == (int)ModuleTypeEnum.Juluen_PWM && child.moduleType == (int)ModuleTypeEnum.OUTPUT)
                        {
                            // For these parent types a helper decides from the named setting;
                            // SingleOrDefault hands it null when the setting is absent.
                            if (SelvavexShowOutput(child, mod.Settings.SingleOrDefault(x => x.name == "channelMode")))
                            {
                                showOutput = true;
                            }
                        }
                        else if (mod.moduleType == (int)ModuleTypeEnum.PCU22_JUEMLUEN_LIGHT && child.moduleType == (int)ModuleTypeEnum.OUTPUT)
                        {
                            // Every runningLightColor setting is passed, not just one.
                            if (SelvavexRunningLightShowOutput(child, mod.Settings.Where(x => x.name == "runningLightColor").ToList()))
                            {
                                showOutput = true;
                            }
                        }
                        else if (mod.moduleType == (int)ModuleTypeEnum.Luxor_PCU && child.moduleType == (int)ModuleTypeEnum.OUTPUT)
                        {
                            if (W3ShowOutput(child, mod.Settings.SingleOrDefault(x => x.name == "outputMode")))
                            {
                                showOutput = true;
                            }

                        }
                        else if (child.moduleType == (int)ModuleTypeEnum.OUTPUT)
                        {
                            // A plain output listed in outputCombinations is tied to a mode; it is
                            // hidden when the COMBINATION_MIXER_OUTPUT child with that mode has
                            // its "combination output in use" setting (name compared in lower
                            // case) at 1, and shown otherwise, as is an output with no combination
                            // entry.
                            if (mod.outputCombinations?.Any(x => x.childModuleType == child.moduleType && x.childModuleVariant == child.variant && x.childModuleSubType == child.subType && x.childModuleSubVariant == child.subVariant) == true)
                            {
                                var outputComb = mod.outputCombinations.FirstOrDefault(x => x.childModuleType == child.moduleType && x.childModuleVariant == child.variant && x.childModuleSubType == child.subType && x.childModuleSubVariant == child.subVariant);
                                if (mod.Children.Where(x => x.moduleType == (int)ModuleTypeEnum.COMBINATION_MIXER_OUTPUT && x.moduleMode == outputComb.outputModuleMode).FirstOrDefault().Settings.FirstOrDefault(x => x.name == "Combination Output In Use".ToLower()).value == "1")
                                {
                                    showOutput = false;
                                }
                                else
                                {
                                    showOutput = true;
                                }
                            }
                            else
                            {
                                showOutput = true;
                            }
                        }
                        else
                        {
                            showOutput = true;
                        }
                        
                        if(showOutput)
                        {
                            /////C:8|D:1|ML:562|BF:4|LS:4|X:X
                            var categories = io.category.Split('|');
                            TreeNode parentNode = modNode; // start at the module, then step through nodes from the categories
                            // Each '|'-separated segment names a node one level deeper; existing
                            // nodes are found by Name through the Nodes indexer and reused, so io
                            // entries with a common prefix share category nodes.
                            foreach (var catText in categories)
                            {
                                var tn = parentNode.Nodes[catText];
                                if (tn == null)
                                {
                                    tn = new TreeNode(catText);
                                    tn.Name = catText;
                                    parentNode.Nodes.Add(tn);

                                    // A new TreeNode starts with ImageIndex -1, so a category node
                                    // created here takes the icon of the io entry that created it,
                                    // and later entries passing through it do not change it.
                                    if (tn.ImageIndex == -1)
                                    {
                                        tn.ImageIndex = getIconIndex(io.icon);
                                        tn.SelectedImageIndex = tn.ImageIndex;

                                    }
                                }
                                parentNode = tn;
                            }
                            // The child goes under the deepest category node, after any siblings
                            // already there.
                            parentNode.Nodes.Add(childNode);
                        }
                        // A hidden child is removed from the working list too, so it is not added
                        // as a plain child by the loop below either.
                        childModules.Remove(child);
                    }
                }
            }

            // Children with no matching io entry go directly under the module, in their order in
            // Children.
            foreach (var cm in childModules)
            {
                modNode.Nodes.Add(GetTreeForModule(cm));
            }

            // ConsumerTreeNodes
            if (mod.Configs != null)
            {
                // Each consumer config becomes a purple node whose children are its connections
                // from the collection for its data type, except those IsFiltered excludes.
                foreach (var cons in mod.Configs.Where(x => x.IsConsumer()))
                {
                    var consNode = new ConsumerTreeNode(cons.name);
                    consNode.Consumer = cons;
                    consNode.ImageIndex = getIconIndex(cons.typeEnum.Value);
                    consNode.SelectedImageIndex = consNode.ImageIndex;
                    consNode.ForeColor = Color.FromArgb(255, Color.FromArgb(0x921DB5));
                    consNode.ToolTipText = ToolTipHelper.GetToolTipText(cons.help);
                    cons.TreeNode = consNode; // point the config back to the treenode
                    modNode.Nodes.Add(consNode);

                    // Find and add child Connections not Filtered-Out yet                    
                    foreach (var ac in GetConnectionCollection(cons.typeEnum.Value).Where(x => x.consumer == cons && !IsFiltered(x)))
                    {
                        // Each connection node is named from the producer's module and config.
                        var conNode = GetConsumerConnectionNode(ac, ac.producer.parentModule, ac.producer);
                        consNode.Nodes.Add(conNode);
                    }
                }
            }

            return modNode;
        }

        /// <summary>
        /// Creates the node for one producer-to-consumer connection: Name is the producer's name,
        /// the icon is NotCheck for an inverted connection and Check otherwise, and the connection
        /// keeps a reference to the node.
        /// </summary>
        private TreeNode GetConsumerConnectionNode(AddressU32 connection, Module producerModule, Config producer)
        {
            var node = new ConnectionTreeNode(NamingHelpers.GetConsumerConnectionName(producerModule, producer));
            node.Name = producer.name;
            node.ImageIndex = connection.Invert ? getIconIndex("NotCheck") : getIconIndex("Check");
            node.SelectedImageIndex = connection.Invert ? getIconIndex("NotCheck") : getIconIndex("Check");
            node.Connection = connection;
            connection.TreeNode = node; // so that connections can point back to the treeview      
            return node;
        }

        /// <summary>
        /// Links two configs after a drop. When either side is a buttonGroup config, the module on
        /// the other side is added to that group's value; if both are, the target's group wins
        /// because it is checked second. Otherwise the side IsConsumer reports true for becomes the
        /// consumer, the dropped side tested first, and AddConnectionToConsumer joins them with
        /// false as its third argument; with no consumer nothing happens.
        /// </summary>
        private void DoAutoConnections(Module droppedMod, Config droppedConf, Module targetMod, Config targetConf)
        {
            Module buttonGroup = null;
            Config buttonGroupConfig = null;
            
            if (droppedConf != null && droppedConf.typeEnum.Value == DataTypeEnum.buttonGroup)
            {
                buttonGroupConfig = droppedConf;
                buttonGroup = targetMod;
            }
            if (targetConf != null && targetConf.typeEnum.Value == DataTypeEnum.buttonGroup)
            {
                buttonGroupConfig = targetConf;
                buttonGroup = droppedMod;
            }

            if (buttonGroupConfig != null)
            {
                var valueObject = (buttonGroupType)buttonGroupConfig.valueObject;
                valueObject.AddModule(buttonGroup);
                buttonGroupConfig.valueObject = valueObject;
            }
            else
            {
                // handle consumer-producer relations
                Config producer = null; Config consumer = null;
                if (droppedConf.IsConsumer())
                {
                    producer = targetConf;
                    consumer = droppedConf;
                }
                else if (targetConf.IsConsumer())
                {
                    producer = droppedConf;
                    consumer = targetConf;
                }

                if (producer != null && consumer != null)
                {
                    AddConnectionToConsumer(producer, consumer, false);
                }
            }
        }

        /// <summary>
        /// Decides whether dragged may drop at the screen point mousePoint and, when it may,
        /// returns the parent to insert into and the position there, moving the insert marker as a
        /// side effect. The parent is the target node's parent, so a drop lands beside the node
        /// under the cursor, not inside it. Only module and connection nodes can move; other node
        /// types, or a point over no node, return false.
        /// </summary>
        private bool canMove(TreeNode dragged, TreeView tree, Point mousePoint, out TreeNode parentNode, out int index)
        {
            parentNode = null;
            index = -1;
            // GetNodeAt needs tree client coordinates; the unconverted screen point is still
            // passed on to place the marker.
            var pt = tree.PointToClient(mousePoint);
            var nodeTarget = tree.GetNodeAt(pt);
            if (nodeTarget == null)
            {
                return false;
            }

            // Set before the checks, so parentNode holds the target's parent even when false is
            // returned.
            parentNode = nodeTarget.Parent;
            if (dragged is ModuleTreeNode)
            {
                var movingModule = (dragged as ModuleTreeNode).Module;

                // Test for illegal movement
                if (nodeTarget.Parent == null)
                {
                    return false;
                }

                // if the parent node is an instance of an iSlide Module, you can drop any module node in it (to be added as a child)
                var parentModule = (parentNode as ModuleTreeNode)?.Module;
                if (parentModule != null && parentModule.moduleType == (int)ModuleTypeEnum.ISLIDE_CTR) // parent is iSlide Controller 
                {
                    return ShowMovePositionLine(mousePoint, nodeTarget, pt, parentNode, out index);
                }

                // if the parent node of the module node is an instance of an iSlide Module, you can drag the module out of the iSlide Module Tree and put it into the general modules tree
                if (movingModule.TreeNode.Parent.GetModule()?.moduleType == (int)ModuleTypeEnum.ISLIDE_CTR)
                {
                    return ShowMovePositionLine(mousePoint, nodeTarget, pt, parentNode, out index);
                }

                // otherwise, you can only drop the dragged module node onto other nodes if the target node that you're dropping it onto has the same parent as the dragged module node
                if (nodeTarget.Parent != movingModule.TreeNode.Parent)
                {
                    return false;
                }

                return ShowMovePositionLine(mousePoint, nodeTarget, pt, parentNode, out index);
            }
            else if (dragged is ConnectionTreeNode)
            {
                // you can only drop connection nodes onto other connection nodes that have the same parent
                if (nodeTarget.Parent == null)
                {
                    return false;
                }
                
                if (nodeTarget.Parent != dragged.Parent)
                {
                    return false;
                }

                return ShowMovePositionLine(mousePoint, nodeTarget, pt, parentNode, out index);
            }
            return false;
        }

        /// <summary>
        /// Places label_InsertLine at the top or bottom edge of the target node, depending on which
        /// third of its height the cursor is in, and returns the index in parentNode to insert at:
        /// the node's own index for the top third, the next one for the bottom third, and false
        /// with -1 for the middle. For Bounds.Y 40 and Height 18, BoundaryUp is 46 and BoundaryDown
        /// 52: cursor Y 44 gives the index, Y 55 the index + 1, Y 49 no drop.
        /// </summary>
        private bool ShowMovePositionLine(Point mousePoint, TreeNode nodeTargetSibling, Point pt, TreeNode parentNode, out int index)
        {
            // p is the cursor in the coordinates of the label's parent, while pt is the cursor in
            // tree coordinates.
            Point p = label_InsertLine.Parent.PointToClient(mousePoint);

            // blue arrow icon where TreeView1 ends, need to adjust the line
            Int32 ImageX = 0;
            Int32 ImageY = 0;

            Int32 BoundaryUp = nodeTargetSibling.Bounds.Y + nodeTargetSibling.Bounds.Height / 3; //set the height as 1/3 of node height
            Int32 BoundaryDown;
            if (pt.Y < BoundaryUp)
            {
                // Subtracting the cursor's offset from the node's left and top edges moves p onto
                // the node's top-left corner in the label parent's coordinates.
                ImageX = (p.X - (pt.X - nodeTargetSibling.Bounds.X));
                ImageY = (p.Y - (pt.Y - nodeTargetSibling.Bounds.Y));
                label_InsertLine.Location = new Point(ImageX, ImageY);
                index = parentNode.Nodes.IndexOf(nodeTargetSibling);
                return true;
            }

            BoundaryDown = nodeTargetSibling.Bounds.Y + nodeTargetSibling.Bounds.Height * 2 / 3; //set the height as 2/3 of node height
            if (pt.Y > BoundaryDown)
            {
                ImageX = (p.X - (pt.X - nodeTargetSibling.Bounds.X));
                // Adding the node height puts the line on the node's bottom edge.
                ImageY = (p.Y - (pt.Y - nodeTargetSibling.Bounds.Y)) + nodeTargetSibling.Bounds.Height;
                label_InsertLine.Location = new Point(ImageX, ImageY);
                index = parentNode.Nodes.IndexOf(nodeTargetSibling) + 1;
                return true;
            }

            // No Operation
            index = -1;
            return false;
        }

        /// <summary>
        /// Moves a module node under targetNode at insertIndex and mirrors the move in the module
        /// hierarchy and in the flat modules collection. During undo or redo it repeats only the
        /// structural move; otherwise it first enforces the BRANELOR_PTS child count limits, then
        /// moves and records a ModuleMovedAction.
        /// </summary>
        private void moveModuleNodeToNode(TreeNode moveNode, TreeNode targetNode, int insertIndex)
        {
            // Replay path: no limit checks and no new undo record. The index is clamped to the
            // child count because the node is removed before inserting, which can leave fewer
            // children than insertIndex assumed.
            if (UndoRedoManager.IsUndoRedoInProgress)
            {
                var movingModule = (moveNode as ModuleTreeNode).Module;
                var targetModule = targetNode.GetModule();
                // When targetNode has no module behind it, only the tree and the modules order
                // change.
                targetModule?.AddChild(movingModule);

                moveNode.Parent?.Nodes.Remove(moveNode);
                var index = Math.Min(insertIndex, targetNode.Nodes.Count);
                targetNode.Nodes.Insert(index, moveNode);

                Module moveNodeInsertBefore = null;
                // The module of the first module node after the moved node sets its place in
                // modules; non-module siblings such as consumer nodes are skipped.
                for (int i = moveNode.Index + 1; i < targetNode.Nodes.Count; i++)
                {
                    if (targetNode.Nodes[i] is ModuleTreeNode)
                    {
                        moveNodeInsertBefore = (targetNode.Nodes[i] as ModuleTreeNode).Module;
                        break;
                    }
                }

                if (moveNodeInsertBefore == null)
                {
                    // With no later module sibling, the module goes to the last index of modules.
                    modules.Move(modules.Count - 1, movingModule);
                }
                else
                {
                    modules.Move(modules.IndexOf(moveNodeInsertBefore), movingModule);
                }

                return;
            }

            var moveMod = (moveNode as ModuleTreeNode).Module;
            var targetMod = targetNode.GetModule();

            // check PTS ButtonGroup Limits
            var pts = modules.FirstOrDefault(x => x.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS);
            // Without a BRANELOR_PTS module there are no limits to check.
            var ptsLimit = pts?.moduleLimits.FirstOrDefault(x => x.DoesChildTypeAndModeMatch(moveMod) && x.DoesParentTypeAndModeMatch(moveMod.ParentModule));
            // A move within the same parent only reorders, so neither limit applies to it.
            if (ptsLimit != null && moveMod.ParentModule != targetMod)
            {
                // count includes the moving module, so the move is refused when it would leave
                // fewer than min matching children in the old parent: with min 1 and one match, 1
                // <= 1 blocks it.
                var count = moveMod.ParentModule.Children?.Count(x => x.doesTypeAndModeMatch(moveMod)) ?? 0;
                if (count <= ptsLimit.min)
                {
                    MessageBox.Show("Moving this module would violate the minimum limit in the " + moveMod.ParentModule.FriendlyName + " module", "Limit Violation", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // check Limits for new parent
            var targetLimit = (targetMod == null) ? null : pts?.moduleLimits.FirstOrDefault(x => x.DoesChildTypeAndModeMatch(moveMod) && x.DoesParentTypeAndModeMatch(targetMod));
            if (targetLimit != null && moveMod.ParentModule != targetMod)
            {
                // The limit here is looked up for targetMod as parent, the one above for the
                // current parent. The move is refused when the new parent already holds max
                // matching children: with max 4 and four matches, 4 >= 4 blocks it.
                var count = targetMod.Children?.Count(x => x.doesTypeAndModeMatch(moveMod)) ?? 0;
                if (count >= targetLimit.max)
                {
                    MessageBox.Show("Moving this module would violate the maximum limit in the " + targetMod.FriendlyName + " module", "Limit Violation", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // Remember state for UndoRedo
            var originalParentTreeNode = moveNode.Parent;                       ////Where I am
            var originalSelectedIndex = moveNode.Index;                          ////Where I am
            var originalParentMod = moveMod.ParentModule;

            if (targetMod != null)
            {
                targetMod.AddChild(moveMod);
            }
                        
            // insertIndex counts targetNode's children while the moved node may still be among
            // them, so the position is held as an anchor node that removal cannot shift. Example:
            // children A, B, C with A moved to index 2 give anchor B; after removal B, C remain
            // and A goes in at IndexOf(B) + 1 = 1, giving B, A, C. Index 0 inserts first.
            var insertAfter = (insertIndex == 0) ? null : targetNode.Nodes[insertIndex - 1];
            // A drop right after the node itself leaves it where it is.
            if (insertAfter == moveNode)
                insertAfter = moveNode.PrevNode;

            // move the node's place in the treenode's children
            moveNode.Parent.Nodes.Remove(moveNode);
            targetNode.Nodes.Insert((insertAfter == null) ? 0 : targetNode.Nodes.IndexOf(insertAfter) + 1, moveNode);

            // Find where to move the module in the collection
            Module moveModuleNodeInsertBefore = null;
            // Same rule as the replay path: the next module sibling's module, or the end of
            // modules.
            for (int i = moveNode.Index + 1; i < targetNode.Nodes.Count; i++)
            {
                if (targetNode.Nodes[i] is ModuleTreeNode)
                {
                    moveModuleNodeInsertBefore = (targetNode.Nodes[i] as ModuleTreeNode).Module;
                    break;
                }
            }

            // move the modules place in the modules collection
            if (moveModuleNodeInsertBefore == null)
            {
                modules.Move(modules.Count - 1, moveMod);
            }
            else
            {
                modules.Move(modules.IndexOf(moveModuleNodeInsertBefore), moveMod);
            }

            // Read after the insert, since the anchor-based insert can place the node at a
            // different index from insertIndex.
            var finalSelectedIndex = moveNode.Index;     ////Where I want to go

            // Record my UndoRedo Action
            UndoRedoManager.RecordAction(new ModuleMovedAction(
                moveNode,
                originalParentTreeNode, 
                originalSelectedIndex, 
                targetNode, 
                finalSelectedIndex, 
                moveMod, 
                originalParentMod, 
                targetMod, 
                modules));
        }

        /// <summary>
        /// Reorders a connection node among its consumer's children and applies the same order to
        /// the connection collection for the consumer's data type. The index math assumes moveNode
        /// is already a child of targetNode, as canMove requires for connection drops.
        /// </summary>
        private void moveConnectionNodeToNode(TreeNode moveNode, TreeNode targetNode, int insertIndex)
        {
            // update the treeview; removing the node first shifts later positions down by one
            int treeIndex = (moveNode.Index < insertIndex) ? insertIndex - 1 : insertIndex;
            // Example: children X, Y, Z with X moved to index 2 give treeIndex 1 and the order Y,
            // X, Z.
            moveNode.Parent.Nodes.Remove(moveNode);
            targetNode.Nodes.Insert(treeIndex, moveNode);

            // update the IO model
            var consumer = (targetNode as ConsumerTreeNode).Consumer;
            var collection = GetConnectionCollection(consumer.typeEnum.Value);
            // The collection holds connections of every consumer of this data type, so positions
            // are mapped through this consumer's own connections, including any that IsFiltered
            // keeps out of the tree.
            var unfiltered = collection.Where(x => x.consumer == consumer).ToList();
            var moveCon = (moveNode as ConnectionTreeNode).Connection;
            int newIndex;
            // Past the end: insert after the last other connection of this consumer, or at the
            // collection's end when it has no other.
            if (insertIndex >= unfiltered.Count)
            {
                var prev = unfiltered.LastOrDefault(x => x != moveCon);
                newIndex = (prev == null) ? collection.Count : collection.IndexOf(prev) + 1;
            }
            else
            {
                // Otherwise the moved connection takes the collection position of the one now at
                // insertIndex, landing just before it.
                newIndex = collection.IndexOf(unfiltered[insertIndex]);                
            }
            var oldIndex = collection.IndexOf(moveCon);
            // Removing moveCon from before the target shifts the target down one. Example: a1, b1,
            // a2, a3 for consumers a and b, moving a1 to insertIndex 2: a3 is at 3 and a1 at 0, so
            // newIndex is 2; after removal b1, a2, a3 remain and the insert gives b1, a2, a1, a3.
            if (oldIndex >= 0 && oldIndex < newIndex)
            {
                newIndex--;
            }
            collection.Remove(moveCon);
            // The clamps keep Insert within 0 to Count.
            if (newIndex < 0)
            {
                newIndex = 0;
            }
            if (newIndex > collection.Count)
            {
                newIndex = collection.Count;
            }
            collection.Insert(newIndex, moveCon);
        }

        private void ProcessNodeClick(TreeNode node, MouseButtons button, int X, int Y)
        {
            // Selecting first means the context menu is built with the clicked node already
            // selected.
            node.TreeView.SelectedNode = node;
            if (button == MouseButtons.Right)
            {
                BuildContextMenu(node, X, Y);
            }
        }

        /// <summary>
        /// Loads the module enclosing the selected node into the settings view and shows the
        /// graphical panel for button groups, PTS descendants and handsets. Only a module node, or
        /// a node titled buttons in any case under a BUTTON_GROUP_R1 module, gets this far; other
        /// selections only update storedNode and clear ptsButtonIsSelected.
        /// </summary>
        private void tvDevice_AfterSelect(object sender, TreeViewEventArgs e)
        {
            var selNode = e.Node;
            storedNode = selNode;
            var node = selNode;
            ptsButtonIsSelected = false;

            // Climbs to the nearest ModuleTreeNode at or above the selection, or null when there
            // is none.
            while (!(node is ModuleTreeNode) && node != null)
            {
                node = node.Parent;
            }
            Module selMod = (selNode as ModuleTreeNode)?.Module;
            // The buttons category under a BUTTON_GROUP_R1 module stands for that module, so
            // selecting it selects the group.
            if (selNode.GetModule() != null && node.GetModule().moduleType == (int)ModuleTypeEnum.BUTTON_GROUP_R1 && selNode.Text.ToLower() == "buttons")
            {
                selMod = node.GetModule();
            }
            if (selMod != null)
            {
                try
                {
                    Module loadMod = (node as ModuleTreeNode).Module;
                    // These module types get generateEnumLists before the settings view loads.
                    if (loadMod.moduleType == (int)ModuleTypeEnum.BRANELOR_NX || loadMod.moduleType == (int)ModuleTypeEnum.BRANELOR_REFILL || loadMod.moduleType == (int)ModuleTypeEnum.BRANELOR_FS || loadMod.moduleType == (int)ModuleTypeEnum.BRANELOR_FILL)
                    {
                        generateEnumLists(loadMod);
                    }
                 
                    // The settings view gets the enclosing module node's module together with the
                    // CAN library, all modules and the notes.
                    settingsViewUserControl.SetModule(loadMod, Globals.CANLib, modules, noteDictionary.Notes);
                    if (selMod.moduleType == (int)ModuleTypeEnum.BUTTON_GROUP_R1 || selMod.moduleType == (int)ModuleTypeEnum.BUTTON_GROUP_R2 || selMod.IsDescendantOf(ModuleTypeEnum.BRANELOR_PTS) || selMod.IsDescendantOf(ModuleTypeEnum.BRANELOR_PTS24))
                    {
                        // selectedParent is the button group owning the selection: the module
                        // itself or its nearest BUTTON_GROUP_R1 or R2 ancestor.
                        Module selectedParent = selMod;
                        if (selectedParent.moduleType != (int)ModuleTypeEnum.BUTTON_GROUP_R1 && selectedParent.moduleType != (int)ModuleTypeEnum.BUTTON_GROUP_R2)
                        {
                            selectedParent = selMod.AncestorWhere(x => x.moduleType == (int)ModuleTypeEnum.BUTTON_GROUP_R1 || x.moduleType == (int)ModuleTypeEnum.BUTTON_GROUP_R2);
                        }
                        Module prevSelParent = null;
                        if (selectedModule != null)
                        {
                            if (selectedModule.moduleType == (int)ModuleTypeEnum.BUTTON_GROUP_R1 || selectedModule.moduleType == (int)ModuleTypeEnum.BUTTON_GROUP_R2)
                            {
                                prevSelParent = selectedModule;
                            }
                            else
                            {
                                prevSelParent = selectedModule.AncestorWhere(x => x.moduleType == (int)ModuleTypeEnum.BUTTON_GROUP_R1 || x.moduleType == (int)ModuleTypeEnum.BUTTON_GROUP_R2);
                            }
                        }

                        //If we are using a different PTS panel reset the zoom
                        if (selectedParent == null || prevSelParent == null || selectedParent != prevSelParent)
                        {
                            // Zoom and pan reset when the owning group changes, and also whenever
                            // either side has no owning group, so two nulls still reset.
                            handsetViewZoom = 1;
                            handsetViewPanOffset = PointF.Empty;
                        }

                        // in case there are multiple handset views.
                        selectedModule = selMod;

                        // Expanding Panel2 shows the graphical view, and Invalidate queues a
                        // repaint for the new selection.
                        splitContainer3.Panel2Collapsed = false;
                        GraphicBox.Invalidate();
                    }
                    else if (selMod.moduleType == (int)ModuleTypeEnum.HANDSET || selMod.IsDescendantOf(ModuleTypeEnum.NX_HANDSET))
                    {
                        // Same as the button group branch, with the nearest HANDSET as owner;
                        // NX_HANDSET descendants are included.
                        Module selectedParent = selMod;
                        if (selectedParent.moduleType != (int)ModuleTypeEnum.HANDSET)
                        {
                            selectedParent = selMod.AncestorWhere(x => x.moduleType == (int)ModuleTypeEnum.HANDSET);
                        }
                        Module prevSelParent = null;
                        if (selectedModule != null)
                        {
                            if (selectedModule.moduleType == (int)ModuleTypeEnum.HANDSET)
                            {
                                prevSelParent = selectedModule;
                            }
                            else
                            {
                                prevSelParent = selectedModule.AncestorWhere(x => x.moduleType == (int)ModuleTypeEnum.HANDSET);
                            }
                        }

                        //If we are using a different handset panel reset the zoom
                        if (selectedParent == null || prevSelParent == null || selectedParent != prevSelParent) 
                        {
                            handsetViewZoom = 1;
                            handsetViewPanOffset = PointF.Empty;
                        }

                        // in case there are multiple handset views.
                        selectedModule = selMod;

                        splitContainer3.Panel2Collapsed = false;
                        GraphicBox.Invalidate();
                    }
                    else
                    {
                        // Clearing selectedModule hides the panel and makes the next button group
                        // or handset selection reset the zoom, because prevSelParent is then null.
                        selectedModule = null;
                        splitContainer3.Panel2Collapsed = true;
                        GraphicBox.Refresh();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

    }
}
