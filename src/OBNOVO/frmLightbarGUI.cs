/*
 * A Windows Forms editor for global output functions. It shows a list of those modules, a lightbar
 * preview above it, a row of lettered channel buttons under the preview and a settings view beside
 * the list. Selecting a list item loads its settings and builds the channel buttons from its
 * "Channel" config. Clicking a button or a channel cell walks the Controller children of the
 * lightbar displays and lights or dims each LED whose setting 27 pairs it with the selected
 * function and channel. Adding goes through a combo prompt that offers presets read once from
 * preconfiguredGOFs.json, while duplicating reuses the add path and then copies LED pairs to the
 * copy. The data lives in frmConfig.modules, and add, remove and rename each end by rebuilding the
 * list from it.
 */
namespace OBNOVO
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Timers;
    using System.Windows.Forms;

    /// <summary>
    /// Holds no module data of its own: it reads and edits frmConfig.modules and reports setting
    /// changes through frmConfig.HandleSettingChanged.
    /// </summary>
    public class frmLightbarGUI : Form
    {
        /// <summary>
        /// Counts ticks of the status-strip timer in OnTimedEvent. 0 means the message is not yet
        /// shown, and 1 means it is showing and the next tick clears it.
        /// </summary>
        private int flashAddButtonCount;
        /// <summary>
        /// Each item carries its Module in Tag and uses FriendlyName as both its text and its key.
        /// </summary>
        private System.Windows.Forms.ListView _globOFlv;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Lightbar preview control. Its lightBarSeries string chooses which LED routine
        /// OFButtonClick and the grid click call.
        /// </summary>
        private cntrlLightbarGUI cntrlLightbarGUI;
        /// <summary>
        /// Index into the A–L letter list of the channel button clicked last, set by OFButtonClick.
        /// It stays -1 until a button is clicked and is not reset when the list selection changes.
        /// </summary>
        public int selectedChannel = -1;
        /// <summary>
        /// Grid of channel checkboxes from column 1 on. A click leaves only the clicked cell
        /// checked in its row, and column c maps to channel c − 1.
        /// </summary>
        public DataGridView dvGroupChanEdit = new DataGridView();
        /// <summary>
        /// The width and height of its right panel size the channel buttons in FillLvwSettings.
        /// </summary>
        public SplitContainer splitContainer2 = new SplitContainer();
        public SplitContainer splitContainerOPF = new SplitContainer();
        public frmConfig frmConfig { get; set; }
        /// <summary>
        /// The shared instance loaded by the nested collection class. It is null when the JSON file
        /// is absent, in which case the combo prompt lists no presets.
        /// </summary>
        public PreconfiguredGlobalOutputFunctionCollection preconfiguredGlobalOutputFunctionCollection { get; set; }
        /// <summary>
        /// frmConfig is assigned before InitializeComponent because the layout reads frmConfig's
        /// screen and module list and hands frmConfig to the preview control. refNode is passed on
        /// to that control.
        /// </summary>
        public frmLightbarGUI(ref ModuleTreeNode refNode, frmConfig _frmConfig)
        {
            this.frmConfig = _frmConfig;
            this.InitializeComponent(ref refNode);
            this.preconfiguredGlobalOutputFunctionCollection = PreconfiguredGlobalOutputFunctionCollection.GetCollection();
            this.dvGroupChanEdit.Rows.Clear();
        }

        /// <summary>
        /// Builds a fresh context menu on each right-button release. Add is always offered. Remove
        /// and Duplicate appear only when an item is selected and the release point lies inside the
        /// focused item's bounds, so right-clicking empty space offers Add alone. Both carry the
        /// module's TreeNode as Target, which their click handlers read back.
        /// </summary>
        private void _globOFlv_MouseUp(object sender, MouseEventArgs e)
        {

            Module module = null;
            if ((sender as ListView).SelectedItems.Count > 0)
            {
                module = (sender as ListView).SelectedItems[0].Tag as Module;
            }               

            if (e.Button == MouseButtons.Right)
            {                
                ContextMenuStrip m = new ContextMenuStrip();

                TreeNodeToolStripMenuItem AddButton = new TreeNodeToolStripMenuItem();
                AddButton.Text = "Add";
                AddButton.Click += new System.EventHandler(ToolStripMenuItem_Add_Click);
                m.Items.Add(AddButton);

                if (module != null)
                {
                    if (_globOFlv.FocusedItem != null)
                    {
                        if (_globOFlv.FocusedItem.Bounds.Contains(e.Location))
                        {
                            TreeNodeToolStripMenuItem RemoveButton = new TreeNodeToolStripMenuItem();
                            RemoveButton.Target = module.TreeNode;
                            RemoveButton.Text = "Remove";
                            RemoveButton.Click += new System.EventHandler(ToolStripMenuItem_Remove_Click);
                            m.Items.Add(RemoveButton);

                            TreeNodeToolStripMenuItem DuplicateButton = new TreeNodeToolStripMenuItem();
                            DuplicateButton.Target = module.TreeNode;
                            DuplicateButton.Text = "Duplicate";
                            DuplicateButton.Click += new System.EventHandler(ToolStripMenuItem_Duplicate_Click);
                            m.Items.Add(DuplicateButton);
                        }
                    }
                }
                m.Show(_globOFlv, new Point(e.X, e.Y));
            }
        }

        /// <summary>
        /// Unsubscribes the rename handler from setting 0 before deleting, so the removed module's
        /// later name changes no longer rebuild this list. The list is rebuilt from
        /// frmConfig.modules afterwards, whichever branch ran.
        /// </summary>
        public void ToolStripMenuItem_Remove_Click(object sender, EventArgs e)
        {
            // Determine which TreeNodeToolStripMenuItem called the event and retrieve the selected treenode.
            TreeNode node = (sender as TreeNodeToolStripMenuItem).Target;

            // Check if the node is a ModuleTreeNode
            if (node is ModuleTreeNode)
            {
                // Unregister the event handler for the friendly name setting
                (node as ModuleTreeNode).Module.Settings.SingleOrDefault(setting => setting.ID == 0).valueChanged -= friendlyNameSetting_valueChanged;

                // Delete the module node from the device tree
                this.frmConfig.DeleteModuleNode(node as ModuleTreeNode, false);
            }
            // Check if the node is a ConnectionTreeNode
            else if (node is ConnectionTreeNode)
            {
                // Delete the connection node from the device tree
                this.frmConfig.DeleteConnectionNode(node as ConnectionTreeNode);
            }
            else
            {
                // If the node is neither a ModuleTreeNode nor a ConnectionTreeNode, play a sound using frmConfig
                this.frmConfig.PlaySound();
            }

            RefreshOFListView();
        }

        /// <summary>
        /// Duplicates through AddOF_Click, which prompts for a name, and then copies Selvavex LED
        /// assignments onto the copy. If the prompt is cancelled no module is added, newModule
        /// stays null and no assignments are touched.
        /// </summary>
        public void ToolStripMenuItem_Duplicate_Click(object sender, EventArgs e)
        {
            // Determine which TreeNodeToolStripMenuItem called the event and retrieve the selected treenode.
            TreeNode node = (sender as TreeNodeToolStripMenuItem).Target;

            // Check if the node is a ModuleTreeNode
            if (node is ModuleTreeNode)
            {
                ModuleTreeNode moduleTreeNode = (ModuleTreeNode)node;

                // Capture the source module before adding the new node
                Module sourceModule = moduleTreeNode.Module;

                // Add the new node to the device tree
                int previousOFCount = this.frmConfig.modules.Count;
                // Passing the node as sender sends AddOF_Click down its rename-prompt branch,
                // which builds the new node from this one instead of showing the preset combo. The
                // copy is then searched for only among modules appended past previousOFCount and
                // matched on type and mode. For example, with 12 modules before the add only index
                // 12 onward is searched, so the source itself cannot match.
                AddOF_Click(moduleTreeNode, null);

                // Find the newly added module by comparing the type (not instances), skipping existing ones
                Module newModule = this.frmConfig.modules
                    .Skip(previousOFCount)
                    .FirstOrDefault(m => m.moduleType == sourceModule.moduleType && m.moduleModeNum == sourceModule.moduleModeNum);

                // Copy Selvavex LED layout assignments from the source OF to the new OF
                if (newModule != null)
                {
                    CopySelvavexLedLayoutAssignments(sourceModule, newModule);
                }
            }
            else
            {
                // If the node is not a ModuleTreeNode, play a sound using frmConfig
                this.frmConfig.PlaySound();
            }

            // Rebuilds the list even when nothing was added or the node was not a module.
            RefreshOFListView();
        }

        /// <summary>
        /// Copies Selvavex LED output function channel assignments (OPFuncIDChanNum, globalOPFuncIDChanType)
        /// from one output function to another. Used when duplicating an output function so the duplicate
        /// retains the same GroupModChans pointing to the new output function.
        /// </summary>
        private void CopySelvavexLedLayoutAssignments(Module sourceOF, Module newOF)
        {
            // With either side null there is nothing to copy from or to, so no setting is touched.
            if (sourceOF == null || newOF == null) return;

            // Find all modules (Selvavex LED layouts) that have OPFuncIDChanNum setting (ID 27)
            var modulesWithLedLayout = this.frmConfig.modules
                .Where(m => m.moduleType == (int)ModuleType.Controller);

            // For each Controller module, setting 27, when it holds a globalOPFuncIDChanType,
            // lists (module, channel) pairs.
            foreach (var module in modulesWithLedLayout)
            {
                var opfSetting = module.Settings?.SingleOrDefault(setting => setting.ID == 27);
                // The type pattern skips Controllers with no Settings, no setting 27, a null value
                // or a value of another type.
                if (opfSetting?.valueObject is not globalOPFuncIDChanType opfChanType)
                    continue;

                // Create a new array with added references
                var newGroupModChans = opfChanType.GroupModChans.Concat(opfChanType.GroupModChans
                    .Where(x => x.module == sourceOF)
                    .Select(x => new globalOPFuncIDChanType.opFuncModChan { module = newOF, channel = x.channel })
                ).ToArray();

                // Check if any changes were made
                // The array grows only when an entry referenced sourceOF.
                bool changed = newGroupModChans.Length != opfChanType.GroupModChans.Length;

                // Update the setting if changed
                if (changed)
                {
                    // Worked example: pairs [(A,0),(B,1),(A,3)] with sourceOF A become
                    // [(A,0),(B,1),(A,3),(N,0),(N,3)]. The originals are kept, and one pair with
                    // the same channel is appended for the new function per source pair. A fresh
                    // globalOPFuncIDChanType replaces the value instead of editing the old array.
                    // The change is then reported through HandleSettingChanged with a null sender.
                    opfSetting.valueObject = new globalOPFuncIDChanType(newGroupModChans);
                    this.frmConfig.HandleSettingChanged(null, opfSetting);
                }
            }
        }

        /// <summary>
        /// Adds a new output function.
        /// </summary>
        public void ToolStripMenuItem_Add_Click(object sender, EventArgs e)
        {
            // A null sender sends AddOF_Click down its preset combo branch, the same branch the
            // Add button takes with its Button sender.
            AddOF_Click(null, null);
            RefreshOFListView();
        }

        /// <summary>
        /// Rebuilds the row of lettered channel buttons under the preview for one output function.
        /// The panel is cleared first. Nothing is built unless parentModule is itself in
        /// frmConfig.modules as a LightbarEditor global output function with a Channel config that
        /// has enumPairs, so any other module leaves the panel empty. A letter gets a button only
        /// when an enum pair has that letter as its description. Its Tag is the letter's index, 0
        /// for A to 11 for L, which OFButtonClick reads as the channel.
        /// </summary>
        public void FillLvwSettings(Module parentModule)
        {
            if (splitContainerOPF.Panel2.Controls.Count > 0)
            {
                splitContainerOPF.Panel2.Controls.Clear();
            }

            List<string> list = new List<string>() { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L" };
            int padding = 10; // pixels between the buttons

            // Get the GlobalOutputFunction of LightbarEditor Type that is the given module
            foreach (Module module in this.frmConfig.modules.Where(x => x.moduleType == (int)ModuleType.GlobalOutputFunction && x.moduleModeNum == (int)GlobalOutputFunctionMode.LightbarEditor && x == parentModule))
            {
                IEnumerable<Config> suitableConfigs = module?.Configs?.Where(x => x.name == "Channel");
                // Picks the Channel config by preference: an available one with enumPairs, else
                // any available one, else the first. The last two may have null enumPairs, and the
                // next check turns that into no buttons.
                Config x2Config = suitableConfigs?.FirstOrDefault(x => x.IsAvailable() && x.enumPairs != null)
                    ?? suitableConfigs?.FirstOrDefault(x => x.IsAvailable())
                    ?? suitableConfigs?.FirstOrDefault();
                if (x2Config?.enumPairs != null)
                {
                    // Find the width of the Panel where the buttons will be
                    int panelWidth = splitContainerOPF.Panel2.Width;

                    // The width needed to have each of the buttons displayed on one row
                    int requiredWidth = 0;

                    // Find the required width to allow for one row of the buttons
                    foreach (string item in list)
                    {
                        // If the command is enabled, then the button must be displayed
                        if (x2Config.enumPairs.Exists(x => x.description == item))
                        {
                            // Each displayed letter claims half of splitContainer2's right panel
                            // width plus the padding.
                            requiredWidth += (int)(splitContainer2.Panel2.Width * 0.5) + padding;
                        }
                    }


                    // Scale the buttons if the commands overflow the width of the panel 
                    double scale = 1;
                    // Worked example: a right panel 200 wide gives 100-pixel buttons, so four
                    // letters need 4 × 110 = 440. A 400-pixel button panel then gives scale
                    // 400/440 ≈ 0.909, requiredWidth 400 and startX 0, and each button becomes
                    // (int)(100 × 0.909) = 90 wide. Without overflow, a 600-pixel panel gives
                    // startX (600 − 440) / 2 = 80.
                    if (requiredWidth > panelWidth)
                    {
                        scale = (double)panelWidth / (double)requiredWidth;
                        requiredWidth = panelWidth;
                    }

                    // Center the collection of buttons horizontally
                    int startX = (panelWidth - requiredWidth) / 2;


                    for (int i = 0; i < list.Count; i++)
                    {
                        // If the command is enabled, then the button must be displayed
                        if (x2Config.enumPairs.Exists(x => x.description == list[i]))
                        {
                            Button button = new Button();

                            button.BackColor = System.Drawing.Color.White;
                            button.ForeColor = System.Drawing.Color.Black;

                            button.Text = list[i];
                            button.Font = new Font(button.Font.FontFamily, 14, FontStyle.Regular);

                            // Calculate the button width and position loaction for that button
                            int buttonWidth = (int)(splitContainer2.Panel2.Width * 0.5 * scale);
                            // Position follows the letter's index i in the full A–L list, so a
                            // skipped letter still takes its slot. With only A and C shown, C sits
                            // at startX + 2 × (width + padding).
                            int x = startX + i * (buttonWidth + padding);
                            button.Location = new Point(x, 0);

                            button.Tag = i;
                            // Height is a tenth of splitContainer2's right panel height, unscaled.
                            button.Height = (int)(splitContainer2.Panel2.Height * 0.1);
                            button.Width = buttonWidth;


                            // If the command is not available, show a single centered button
                            if (!x2Config.IsAvailable())
                            {
                                // When the Channel config is not available, the first letter found
                                // gets one button at unscaled width, centred in the panel. The
                                // loop then stops, so no other letter appears.
                                int availableWidth = (int)(splitContainer2.Panel2.Width * 0.5);
                                int availableStartX = (panelWidth - availableWidth) / 2;
                                button.Location = new Point(availableStartX, 0);

                                splitContainerOPF.Panel2.Controls.Add(button);
                                button.Click += this.OFButtonClick;
                                // Only one button should be displayed for this one
                                break;
                            }
                            else
                            {
                                // Display the button on the panel
                                splitContainerOPF.Panel2.Controls.Add(button);
                                button.Click += this.OFButtonClick;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the clicked letter button, records its channel, then updates the preview for the
        /// selected function. Every button is reset to standard white before the clicked one turns
        /// flat dark grey, so only one looks pressed. With no list item selected, the method
        /// returns after recording selectedChannel, leaving LEDs untouched and skipping the final
        /// Invalidate.
        /// </summary>
        private void OFButtonClick(object sender, EventArgs e)
        {
            foreach (Button unselectedButton in splitContainerOPF.Panel2.Controls.OfType<Button>())
            {
                unselectedButton.FlatStyle = FlatStyle.Standard;
                unselectedButton.BackColor = System.Drawing.Color.White;
            }

            Button selectedButton = (Button)sender;
            selectedButton.FlatStyle = FlatStyle.Flat;
            selectedButton.BackColor = Color.DarkGray;
            this.selectedChannel = (int)selectedButton.Tag;

            if (globOFlv.SelectedItems.Count == 0) return;

            // Tag holds the letter index 0–11, which fits in a byte.
            byte channelToToggle = (byte)(int)selectedButton.Tag;
            
            Module selectedGOF = globOFlv.SelectedItems[0].Tag as Module;

            // Walks display and digital-button modules. For each ioDetails entry it looks up the
            // child with the same type, mode and hardware index, and only Controller children
            // carry the setting 27 pair list.
            foreach (Module module in this.frmConfig.modules.Where(module => module.moduleType == (int)ModuleType.SurfaceLightbarDisplay || module.moduleType == (int)ModuleType.LightbarDisplay || module.moduleType == (int)ModuleType.DigitalButton))
            {
                List<Module> children = new List<Module>(module.Children);
                foreach (DeviceIO io in module.ioDetails)
                {
                    Module tempButton = children.FirstOrDefault(x => x.moduleType == io.moduleType && x.moduleModeNum == io.moduleMode && x.hardwareIndex == io.hardwareIndex);

                    // We found one that just pertains to Selvavex LED Layout
                    if (tempButton.moduleType == (int)ModuleType.Controller)
                    {
                        // Get the OPFuncIDChan setting
                        Config opfuncIDChanSetting = tempButton.Settings.SingleOrDefault(setting => setting.ID == 27);

                        // If it IS assigned
                        if (opfuncIDChanSetting != null && opfuncIDChanSetting.valueObject != null)
                        {
                            globalOPFuncIDChanType opfuncIDChan = (globalOPFuncIDChanType)opfuncIDChanSetting.valueObject;

                            // Pairs are scanned in order for this Controller. A pair that does not
                            // name the selected function and channel deselects the LED. A match
                            // selects it and breaks out, so later pairs cannot deselect it again.
                            // The break leaves only this loop, and the walk goes on to the next io
                            // entry.
                            for (int i = 0; i < opfuncIDChan.GroupModChans.Length; i++)
                            {
                                if (selectedGOF != null && opfuncIDChan.GroupModChans[i].module == selectedGOF && opfuncIDChan.GroupModChans[i].channel == channelToToggle)
                                {
                                    string gofStateString;
                                    int ledModeIndex;
                                    int selectedIndex;
                                    LightbarGUIType gofType;
                                    // Check if the assigned OF is ON for this channel
                                    if (this.cntrlLightbarGUI.lightBarSeries == "W3")
                                    {
                                        // For W3 the LED is selected directly, without consulting
                                        // SelvavexPrepButtons.
                                        this.cntrlLightbarGUI.SelectLED(tempButton, tempButton.hardwareIndex, true);
                                        break;
                                    }
                                    else
                                    {
                                        (bool isAssigned, gofStateString, ledModeIndex, int channel, selectedIndex, gofType) = this.cntrlLightbarGUI.SelvavexPrepButtons(tempButton, tempButton.ParentModule.Settings.Where(x => x.ID == (int)lightbarSelect.singleLEDflashPattern || x.ID == (int)lightbarSelect.mutiLEDflashPattern).ToList(), tempButton.ParentModule.moduleType == (int)ModuleType.SurfaceLightbarDisplay ? LightbarGUIType.Surface : LightbarGUIType.External);
                                        // SelvavexPrepButtons gets the parent's single- and
                                        // multi-LED flash pattern settings, plus Surface or
                                        // External from the parent's module type. Outside RAIDEN,
                                        // a match it reports unassigned is passed over and the
                                        // scan continues; in RAIDEN the LED is selected
                                        // regardless.
                                        if (!isAssigned && !(this.cntrlLightbarGUI.lightBarSeries == "RAIDEN")) continue;
                                        this.cntrlLightbarGUI.SelectLED(tempButton, tempButton.hardwareIndex, true);
                                        break;
                                    }
                                }
                                else
                                {
                                    // Otherwise it is not assigned or the assignment is not this channel and we will turn on all the other options for this module
                                    string gofStateString;
                                    int ledModeIndex;
                                    int selectedIndex;
                                    LightbarGUIType gofType;
                                    // Check if the assigned OF is ON for this channel
                                    if (this.cntrlLightbarGUI.lightBarSeries == "W3")
                                    {
                                        // W3 deselects on every non-matching pair without
                                        // consulting SelvavexPrepButtons.
                                        this.cntrlLightbarGUI.SelectLED(tempButton, tempButton.hardwareIndex, false);
                                    }
                                    else
                                    {
                                        (bool isAssigned, gofStateString, ledModeIndex, int channel, selectedIndex, gofType) = this.cntrlLightbarGUI.SelvavexPrepButtons(tempButton, tempButton.ParentModule.Settings.Where(x => x.ID == (int)lightbarSelect.singleLEDflashPattern || x.ID == (int)lightbarSelect.mutiLEDflashPattern).ToList(), tempButton.ParentModule.moduleType == (int)ModuleType.SurfaceLightbarDisplay ? LightbarGUIType.Surface : LightbarGUIType.External);
                                        // Other series deselect only when the LED is reported
                                        // assigned, or always in RAIDEN.
                                        if (isAssigned || this.cntrlLightbarGUI.lightBarSeries == "RAIDEN")
                                        {
                                            this.cntrlLightbarGUI.SelectLED(tempButton, tempButton.hardwareIndex, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Also redraw the LEDs to be sure, should work but needed this in the early implementation
            this.cntrlLightbarGUI.Invalidate();
        }

        /// <summary>
        /// SelectedIndexChanged fires also when the selection is cleared. With nothing selected,
        /// the channel buttons, LED highlights and settings view are all cleared. With a module
        /// selected, the settings view is loaded first and the channel buttons are then rebuilt for
        /// it.
        /// </summary>
        private void SelectedIndexItemChangedGOF_Click(object sender, EventArgs e)
        {
            Module module = null;
            if ((sender as ListView).SelectedItems.Count > 0)
            {
                module = (sender as ListView).SelectedItems[0].Tag as Module;
            }

            if (module != null)
            {
                OFSettingsViewUserControl.SetModule(module, Globals.CANLib, this.frmConfig.modules, this.frmConfig.noteDictionary.Notes);
                FillLvwSettings(module);
            }
            else
            {
                splitContainerOPF.Panel2.Controls.Clear();
                this.cntrlLightbarGUI.DeselectAllLEDS();
                OFSettingsViewUserControl.ClearSettings();
            }
        }

        /// <summary>
        /// Adds one global output function under the device tree's GlobalOutputFunctions node. A
        /// ModuleTreeNode sender, as from Duplicate, shows a name prompt seeded with that module's
        /// name and builds the node from it. Any other sender, the Add button or null, shows the
        /// preset combo. A cancelled prompt adds nothing. Each added name goes through
        /// UniqueGOFListViewNameAndSubscribeToChanges, which compares it with the list items
        /// present at that moment.
        /// </summary>
        private void AddOF_Click(object sender, EventArgs e)
        {
            TreeNode pNode = this.frmConfig.tvDevice.Nodes["GlobalOutputFunctions"];
            Module temp;
            string tempName = "Name Missing";
            if (sender is ModuleTreeNode)
            {
                // prompt.Result is null when the prompt is cancelled, so only a confirmed name
                // adds a node.
                using (Prompt prompt = new Prompt("Global Output Function Name", "Set Name", (sender as ModuleTreeNode).Module.FriendlyName))
                {
                    if (prompt.Result != null)
                    {
                        temp = this.frmConfig.addNodeToDeviceTree(sender as ModuleTreeNode, pNode);
                        tempName = prompt.Result;
                        temp.FriendlyName = tempName;
                        UniqueGOFListViewNameAndSubscribeToChanges(temp.Settings.SingleOrDefault(setting => setting.ID == 0));
                    }
                }
            }
            else
            {
                // Use the preconfigured GOF combo prompt
                using (PreconfiguredGOFComboPrompt prompt = new PreconfiguredGOFComboPrompt("Global Output Function Name", "Set Name", this.preconfiguredGlobalOutputFunctionCollection))
                {
                    // Do the following if a selection has been made and added to the module tree view
                    if (prompt.Result != null)
                    {
                        // The template is the single JSON module definition that is a
                        // LightbarEditor global output function, found after dropping controller
                        // sub-modules, tree-hidden entries and dummy classes. SingleOrDefault
                        // throws if more than one remains and yields null if none does.
                        List<JSONModule> source = new List<JSONModule>(TextAsset.GetAllModules().Where(x => x.moduleClassName != ModuleClassEnum.ControllerSubModule.ToString()));
                        source.RemoveAll(x => x.moduleTreeVisible == 0);
                        source.RemoveAll(x => x.moduleClassName == ModuleClassEnum.Dummy.ToString());
                        JSONModule module = (source).SingleOrDefault(module => { return module.moduleType == (int)ModuleType.GlobalOutputFunction && module.moduleModeNum == (int)GlobalOutputFunctionMode.LightbarEditor; });
                        JsonModuleTreeNode jsonModuleTreeNode = new JsonModuleTreeNode();
                        jsonModuleTreeNode.Module = module;
                        temp = this.frmConfig.addNodeToDeviceTree(jsonModuleTreeNode, pNode);

                        // A chosen preset replaces all the new module's settings with clones of
                        // the preset's JSON configs. Each clone is parented to the new module and
                        // wired to frmConfig.HandleSettingChanged so later edits reach frmConfig.
                        // The name from the cloned setting 0 is then made unique.
                        if (prompt.Result is PreconfiguredGOFComboPrompt.preconfiguredGlobalOutputFunctionWithName && (prompt.Result as PreconfiguredGOFComboPrompt.preconfiguredGlobalOutputFunctionWithName).SettingsList != null)
                        {
                            // Clone the configurations to build the preconfigured GOF stack
                            List<Config> configList = new List<Config>();
                            foreach (JSONConfig setting in (prompt.Result as PreconfiguredGOFComboPrompt.preconfiguredGlobalOutputFunctionWithName).SettingsList)
                            {
                                Config tempConfig = setting.CloneToConfig(this.frmConfig.modules, false);
                                tempConfig.parentModule = temp;
                                tempConfig.valueChanged += this.frmConfig.HandleSettingChanged;
                                configList.Add(tempConfig);
                            }

                            // Load all the settings for the chosen preconfigured module
                            temp.Settings = configList;
                            tempName = temp.FriendlyName;
                            UniqueGOFListViewNameAndSubscribeToChanges(temp.Settings.SingleOrDefault(setting => { return setting.ID == 0; }));
                        }

                        // A string result is a typed name, from the Blank button or from the
                        // preset button with no item selected. The template's settings are kept
                        // and only the name is set.
                        if (prompt.Result is string)
                        {
                            tempName = (string)prompt.Result;
                            temp.FriendlyName = tempName;
                            UniqueGOFListViewNameAndSubscribeToChanges(temp.Settings.SingleOrDefault(setting => { return setting.ID == 0; }));
                        }
                    }

                    // Refresh the list view of GOFs
                    _globOFlv.Items.Clear();
                    // Runs whether or not the prompt was cancelled. It subscribes the rename and
                    // flash-pattern handlers to settings 0 and 2 of every listed function, so each
                    // must have both. RefreshOFListView below then rebuilds the list again without
                    // subscribing.
                    foreach (Module module in this.frmConfig.modules.Where(x => x.moduleClassNum == ModuleClassEnum.GlobalOutputFunction))
                    {
                        ListViewItem item = new ListViewItem();
                        item.Tag = module;
                        item.Text = module.FriendlyName;
                        item.Name = module.FriendlyName;
                        item.Font = new Font("Calibri", 14);
                        module.Settings.SingleOrDefault(setting => setting.ID == 0).valueChanged += this.friendlyNameSetting_valueChanged;
                        module.Settings.SingleOrDefault(setting => setting.ID == 2).valueChanged += this.flashPattern_valueChanged;
                        _globOFlv.Items.Add(item);
                    }
                }
            }
            RefreshOFListView();
        }

        /// <summary>
        /// Makes the name in setting 0 distinct from the keys of the current list items by
        /// appending a space and a number; ContainsKey ignores case. Example: with "Beacon" and
        /// "Beacon 1" listed, i = 1 finds "Beacon" taken and tries "Beacon 1", and i = 2 finds that
        /// taken and tries "Beacon 2". At i = 3 "Beacon 2" is free, so the loop stops. Suffixes run
        /// from 1 to 9. HandleSettingChanged is called here only when no suffix was needed;
        /// FriendlyName is set either way.
        /// </summary>
        public void UniqueGOFListViewNameAndSubscribeToChanges(Config friendlyName)
        {
            string originalFriendlyName = friendlyName.value;
            string uniqueFriendlyName = originalFriendlyName;
            for (int i = 1; _globOFlv.Items.ContainsKey(uniqueFriendlyName) && i < 10; i++)
            {
                uniqueFriendlyName = originalFriendlyName + " " + i;
            }
            if (uniqueFriendlyName == friendlyName.value) // Name unchanged, so the setting messages are sent here
            {
                this.frmConfig.HandleSettingChanged(null, friendlyName);
            }

            friendlyName.parentModule.FriendlyName = uniqueFriendlyName;
            friendlyName.valueChanged += this.friendlyNameSetting_valueChanged;
        }

        /// <summary>
        /// Raised by setting 0's valueChanged. It rebuilds the whole list so item text and keys
        /// follow the new name.
        /// </summary>
        public void friendlyNameSetting_valueChanged(object sender, Config e)
        {
            RefreshOFListView();
        }

        /// <summary>
        /// Raised by setting 2's valueChanged. The button panel is cleared and rebuilt for the
        /// setting's module, and stays empty if that module is not a LightbarEditor function.
        /// </summary>
        public void flashPattern_valueChanged(object sender, Config e)
        {
            FillLvwSettings(e.parentModule);
        }

        /// <summary>
        /// Loads all the GOF modules that are present in the modules list. 
        /// </summary>
        private void RefreshOFListView()
        {
            // Items are keyed by FriendlyName, which the uniqueness check relies on through
            // ContainsKey. Unlike the loops in InitializeComponent and AddOF_Click, this rebuild
            // subscribes no handlers.
            _globOFlv.Items.Clear();
            foreach (Module module in this.frmConfig.modules.Where(x => x.moduleClassNum == ModuleClassEnum.GlobalOutputFunction))
            {
                ListViewItem item = new ListViewItem();
                item.Tag = module;
                item.Text = module.FriendlyName;
                item.Name = module.FriendlyName;
                item.Font = new Font("Calibri", 14);
                _globOFlv.Items.Add(item);
            }
        }

        /// <summary>
        /// Shows a status message for one timer interval. The first tick shows the timer's Message
        /// and colour, increments the counter and restarts the timer. The next tick clears the
        /// label, restores the control colour, resets the counter to 0 and stops the timer. The
        /// source must be a StatusStripTimer, since its Message and statusStripColour are read.
        /// </summary>
        public void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            StatusStripTimer timer = source as StatusStripTimer;
            if (flashAddButtonCount < 1)
            {
                toolStripStatusLabel.Text = timer.Message;
                statusStrip.BackColor = timer.statusStripColour;
                flashAddButtonCount++;
                timer.Start();
            }
            else
            {
                flashAddButtonCount = 0;
                toolStripStatusLabel.Text = "";
                statusStrip.BackColor = System.Drawing.SystemColors.Control;
                timer.Stop();
            }
        } // end of method OnTimeEvent

        public settingsViewUserControl settingsViewUserControl { get; set; }
        public settingsViewUserControl OFSettingsViewUserControl { get; set; }
        public StatusStrip statusStrip { get; set; }
        public ToolStripStatusLabel toolStripStatusLabel { get; set; }
        public Button addButton { get; set; }

        /// <summary>
        /// components is the container created in InitializeComponent. The child controls added to
        /// the form are released by base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout in code. splitContainer1 splits the form into top and bottom at half
        /// its height, and its splitter is fixed. The top holds the preview filling the panel, with
        /// splitContainerOPF docked below it for the channel buttons. The bottom is
        /// splitContainer2: the list and Add button on the left, a tab with the settings view on
        /// the right. The list is filled from frmConfig.modules, and the 1 × 30 image list makes
        /// its rows 30 pixels high. The preview's Form1_Load is invoked directly. A status strip
        /// docks at the bottom.
        /// </summary>
        private void InitializeComponent(ref ModuleTreeNode refNode)
        {
            this.components = new System.ComponentModel.Container();
            this.ClientSize = new System.Drawing.Size(1450, 960);
            this.Text = "Global Output Function Editor";
            this.BackColor = Color.LightGray;
            this.WindowState = FormWindowState.Normal;
            this.StartPosition = FormStartPosition.Manual;
            this.Location = Screen.FromControl(this.frmConfig).WorkingArea.Location;  // Position the form at the top left of the current screen

            // Main container that splits the top and bottom halves
            System.Windows.Forms.SplitContainer splitContainer1 = new System.Windows.Forms.SplitContainer();
            splitContainer1.BorderStyle = BorderStyle.Fixed3D;
            splitContainer1.Name = "SplitContainer1";
            splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainer1.TabIndex = 0;
            splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;

            //Bottom split container for settings and appearance order
            splitContainer2.BorderStyle = BorderStyle.Fixed3D;
            splitContainer2.Name = "SplitContainer2";
            splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainer2.TabIndex = 0;
            splitContainer2.Orientation = System.Windows.Forms.Orientation.Vertical;


            // This container will hold the OPF behaviour commands above the gui and below the lightbar image
            splitContainerOPF.Name = "splitContainerOPF";
            splitContainerOPF.Dock = System.Windows.Forms.DockStyle.Bottom;
            splitContainerOPF.TabIndex = 0;
            splitContainerOPF.Orientation = System.Windows.Forms.Orientation.Horizontal;

            //Add the two split conatiners:splitContainer1 and splitContainer2 and external lightbar preview
            this.Controls.Add(splitContainer1);
            splitContainer1.Panel1.Controls.Add(splitContainerOPF);
            splitContainer1.Panel2.Controls.Add(this.splitContainer2);

            //The custom control, which shows the lightbar
            this.cntrlLightbarGUI = new cntrlLightbarGUI(this.frmConfig, ref refNode);
            this.cntrlLightbarGUI.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cntrlLightbarGUI.Visible = true;
            this.cntrlLightbarGUI.Location = new System.Drawing.Point(0, 0);
            this.cntrlLightbarGUI.BackColor = Color.LightGray;
            splitContainer1.Panel1.Controls.Add(this.cntrlLightbarGUI);
            splitContainer1.SplitterDistance = (this.Height * 2) / 4;
            splitContainer1.IsSplitterFixed = true;
            this.cntrlLightbarGUI.Form1_Load(null, null);

            //The ListView that holds the Global output functions
            _globOFlv = new ListView();
            _globOFlv.View = View.Details;
            _globOFlv.Dock = DockStyle.Fill;
            _globOFlv.Alignment = ListViewAlignment.Left;
            _globOFlv.GridLines = true;
            _globOFlv.LabelWrap = false;
            _globOFlv.MultiSelect = false;
            _globOFlv.GridLines = true;
            foreach (Module module in this.frmConfig.modules.Where(x => x.moduleClassNum == ModuleClassEnum.GlobalOutputFunction))
            {
                ListViewItem item = new ListViewItem();
                item.Tag = module;
                item.Text = module.FriendlyName;
                item.Name = module.FriendlyName;
                item.Font = new Font("Calibri", 14);
                module.Settings.SingleOrDefault(setting => setting.ID == 0).valueChanged += this.friendlyNameSetting_valueChanged;
                module.Settings.SingleOrDefault(setting => setting.ID == 2).valueChanged += this.flashPattern_valueChanged;
                _globOFlv.Items.Add(item);
            }
            _globOFlv.Columns.Add("Global Output Functions", 500, HorizontalAlignment.Left);
            ImageList imgList = new ImageList();
            imgList.ImageSize = new Size(1, 30);
            _globOFlv.SmallImageList = imgList;
            _globOFlv.SelectedIndexChanged += this.SelectedIndexItemChangedGOF_Click;
            _globOFlv.MouseUp += this._globOFlv_MouseUp;
            splitContainer2.Panel1.Controls.Add(_globOFlv);

            addButton = new Button();
            addButton.Text = "Add";
            addButton.Font = new Font(addButton.Font.FontFamily, 20, FontStyle.Bold);
            addButton.Dock = DockStyle.Bottom;
            addButton.Size = new System.Drawing.Size(100, 60);
            addButton.Location = new Point(_globOFlv.Location.X, _globOFlv.Location.Y);
            addButton.TabIndex = 0;
            addButton.Click += this.AddOF_Click;
            splitContainer2.Panel1.Controls.Add(addButton);

            // Disable editing for the checkbox columns
            foreach (DataGridViewColumn column in dvGroupChanEdit.Columns)
            {
                if (column is DataGridViewCheckBoxColumn col)
                {
                    col.ReadOnly = true;
                }
            }

            // Add the cell click event handler
            dvGroupChanEdit.CellContentClick += new DataGridViewCellEventHandler(DvGroupChanEdit_CellClick);

            // Configure the DataGridView
            dvGroupChanEdit.ReadOnly = true;
            dvGroupChanEdit.AllowUserToAddRows = false;
            dvGroupChanEdit.AllowUserToDeleteRows = false;
            dvGroupChanEdit.Dock = DockStyle.Top;
            dvGroupChanEdit.Height = 50;

            // Create a TabControl
            TabControl tabControl = new TabControl();
            tabControl.Dock = DockStyle.Fill;
            this.splitContainer2.Panel2.Controls.Add(tabControl);
            tabControl.BringToFront();

            // Create a TabPage for settings
            TabPage tabPageSettings = new TabPage("Output Functions Settings");
            tabControl.Controls.Add(tabPageSettings);
            this.OFSettingsViewUserControl = new settingsViewUserControl();
            tabPageSettings.Controls.Add(this.OFSettingsViewUserControl);
            this.OFSettingsViewUserControl.Dock = DockStyle.Fill;
            this.OFSettingsViewUserControl.Location = new System.Drawing.Point(0, 0);
            this.OFSettingsViewUserControl.Name = "OFsettingsViewUserControl";
            this.OFSettingsViewUserControl.Size = new System.Drawing.Size(359, 194);
            this.OFSettingsViewUserControl.TabIndex = 10;
            this.splitContainer2.Panel2.BackColor = Color.White;

            // A second settings view
            this.settingsViewUserControl = new settingsViewUserControl();
            this.settingsViewUserControl.Dock = DockStyle.Fill;
            this.settingsViewUserControl.Location = new System.Drawing.Point(0, 0);
            this.settingsViewUserControl.Name = "settingsViewUserControl";
            this.settingsViewUserControl.Size = new System.Drawing.Size(359, 194);
            this.settingsViewUserControl.TabIndex = 10;

            statusStrip = new StatusStrip();
			toolStripStatusLabel = new ToolStripStatusLabel();
			statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip
            // 
            statusStrip.Dock = DockStyle.Bottom;
			statusStrip.GripStyle = ToolStripGripStyle.Hidden;
			statusStrip.Items.AddRange(new ToolStripItem[] {
            toolStripStatusLabel});
			statusStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
			statusStrip.Location = new System.Drawing.Point(0, 0);
			statusStrip.Name = "statusStrip";
			statusStrip.ShowItemToolTips = true;
			statusStrip.Size = new System.Drawing.Size(292, 22);
			statusStrip.SizingGrip = false;
			statusStrip.Stretch = true;
			statusStrip.TabIndex = 0;
			statusStrip.Text = "statusStrip";
			statusStrip.AutoSize = true;
			// 
			// toolStripStatusLabel
			// 
			toolStripStatusLabel.Name = "toolStripStatusLabel";
			toolStripStatusLabel.Size = new System.Drawing.Size(109, 17);
			toolStripStatusLabel.Text = "";
            toolStripStatusLabel.BackColor = SystemColors.Control;
            this.Controls.Add(statusStrip);
			statusStrip.ResumeLayout(false);
			statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Acts as a radio group per row. Clicking an unchecked checkbox cell in column 1 or later
        /// checks it and unchecks every other cell in the row that has a value; clicking a checked
        /// cell changes no checkbox. Then, if a function is selected, each Controller under the
        /// lightbar displays is updated much as in OFButtonClick. The calls go through SetButton,
        /// or SetRaidenButton in RAIDEN, and only for pairs SelvavexPrepButtons reports assigned.
        /// Digital button modules are not walked here.
        /// </summary>
        private void DvGroupChanEdit_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Click on one of the channel cells
            if (e.RowIndex >= 0 && e.ColumnIndex >= 1)
            {
                // If checkbox is not yet clicked
                if ((dvGroupChanEdit.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewCheckBoxCell) is DataGridViewCheckBoxCell checkBoxCell && !Convert.ToBoolean(checkBoxCell.Value))
                {
                    // Get the current row
                    DataGridViewRow row = dvGroupChanEdit.Rows[e.RowIndex];

                    // Loop through all columns in the row, skip the header (column 0)
                    for (int i = 1; i < dvGroupChanEdit.ColumnCount; i++)
                    {
                        if (i == e.ColumnIndex) // If the current cell is the one clicked
                        {
                            row.Cells[i].Value = true; // Set the cell's checkbox (Checked)
                        }
                        else if (row.Cells[i].Value != null) // Only check the checkboxes that exist
                        {
                            row.Cells[i].Value = false; // Set the cell's checkbox (Unchecked)
                        }
                    }
                }
            }

            if (globOFlv.SelectedItems.Count == 0) return;

            // Column 1 is channel 0, column 2 is channel 1, and so on.
            byte channelToToggle = (byte)(e.ColumnIndex - 1);
            
            Module selectedGOF = globOFlv.SelectedItems[0].Tag as Module;

            foreach (Module module in this.frmConfig.modules.Where(module => module.moduleType == (int)ModuleType.SurfaceLightbarDisplay || module.moduleType == (int)ModuleType.LightbarDisplay))
            {
                List<Module> children = new List<Module>(module.Children);
                foreach (DeviceIO io in module.ioDetails)
                {
                    Module tempButton = children.FirstOrDefault(x => x.moduleType == io.moduleType && x.moduleModeNum == io.moduleMode && x.hardwareIndex == io.hardwareIndex);

                    // We found one that just pertains to Selvavex LED Layout
                    if (tempButton.moduleType == (int)ModuleType.Controller)
                    {
                        // Get the OPFuncIDChan setting
                        Config opfuncIDChanSetting = tempButton.Settings.SingleOrDefault(setting => setting.ID == 27);

                        // If it IS assigned
                        if (opfuncIDChanSetting != null && opfuncIDChanSetting.valueObject != null)
                        {
                            globalOPFuncIDChanType opfuncIDChan = (globalOPFuncIDChanType)opfuncIDChanSetting.valueObject;

                            for (int i = 0; i < opfuncIDChan.GroupModChans.Length; i++)
                            {
                                // A matching entry that SelvavexPrepButtons reports as assigned is
                                // turned on and the loop breaks. Non-matching assigned entries are
                                // turned off.
                                if (selectedGOF != null && opfuncIDChan.GroupModChans[i].module == selectedGOF && opfuncIDChan.GroupModChans[i].channel == channelToToggle)
                                {
                                    // Check if the assigned OF is ON for this channel
                                    (bool isAssigned, string gofStateString, int ledModeIndex, int channel, int selectedIndex, LightbarGUIType gofType) = this.cntrlLightbarGUI.SelvavexPrepButtons(tempButton, tempButton.ParentModule.Settings.Where(x => x.ID == (int)lightbarSelect.singleLEDflashPattern || x.ID == (int)lightbarSelect.mutiLEDflashPattern).ToList(), tempButton.ParentModule.moduleType == (int)ModuleType.SurfaceLightbarDisplay ? LightbarGUIType.Surface : LightbarGUIType.External);
                                    if (isAssigned)
                                    {
                                        if (this.cntrlLightbarGUI.lightBarSeries == "RAIDEN")
                                        {
                                            // A selectedIndex of 777 is replaced by the
                                            // Controller's hardware index. The matching pair
                                            // passes true, while the non-matching pairs below pass
                                            // false.
                                            this.cntrlLightbarGUI.SetRaidenButton(tempButton, selectedIndex == 777 ? tempButton.hardwareIndex : selectedIndex, gofStateString, ledModeIndex, channel, gofType, true, false);
                                        }
                                        else
                                        {
                                            this.cntrlLightbarGUI.SetButton(tempButton, selectedIndex == 777 ? tempButton.hardwareIndex : selectedIndex, gofStateString, ledModeIndex, channel, gofType, true, false);
                                        }
                                        break;
                                    }
                                }
                                else
                                {
                                    
                                    // Otherwise it is not assigned or the assignment is not this channel and we will turn on all the other options for this module
                                    // Check if the assigned OF is ON for this channel
                                    (bool isAssigned, string gofStateString, int ledModeIndex, int channel, int selectedIndex, LightbarGUIType gofType) = this.cntrlLightbarGUI.SelvavexPrepButtons(tempButton, tempButton.ParentModule.Settings.Where(x => x.ID == (int)lightbarSelect.singleLEDflashPattern || x.ID == (int)lightbarSelect.mutiLEDflashPattern).ToList(), tempButton.ParentModule.moduleType == (int)ModuleType.SurfaceLightbarDisplay ? LightbarGUIType.Surface : LightbarGUIType.External);
                                    if (isAssigned)
                                    {
                                        if (this.cntrlLightbarGUI.lightBarSeries == "RAIDEN")
                                        {
                                            this.cntrlLightbarGUI.SetRaidenButton(tempButton, selectedIndex == 777 ? tempButton.hardwareIndex : selectedIndex, gofStateString, ledModeIndex, channel, gofType, false, false);
                                        }
                                        else
                                        {
                                            this.cntrlLightbarGUI.SetButton(tempButton, selectedIndex == 777 ? tempButton.hardwareIndex : selectedIndex, gofStateString, ledModeIndex, channel, gofType, false, false);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read-only access to the function list. OFButtonClick and the grid click read the current
        /// selection through it.
        /// </summary>
        public ListView globOFlv
        {
            get { return _globOFlv; }
        }

        /// <summary>
        /// Holds the presets from preconfiguredGOFs.json. The static field is filled by Build when
        /// the class is first used, and GetCollection hands out that same instance each time.
        /// </summary>
        public class PreconfiguredGlobalOutputFunctionCollection
        {
            //** FIELDS **//
            private static PreconfiguredGlobalOutputFunctionCollection preconfiguredGOFLoaded = PreconfiguredGlobalOutputFunctionCollection.Build();
            /// <summary>
            /// JSON formatted collection of preconfigured Global Output Functions
            /// Filled when the JSON file is deserialized in Build
            /// </summary>
            public List<PreconfiguredGlobalOutputFunction> preconfiguredGlobalOutputFunctionCollection { get; set; }
            /// <summary>
            /// Reads json/preconfiguredGOFs.json under the application's files directory and
            /// returns null when the file is missing. System.Text.Json matches property names
            /// case-sensitively by default, so the file needs a top-level
            /// preconfiguredGlobalOutputFunctionCollection array whose entries each have Settings.
            /// Malformed JSON makes Deserialize throw. Because Build runs from the static
            /// initializer, that surfaces as a TypeInitializationException on first use.
            /// </summary>
            public static PreconfiguredGlobalOutputFunctionCollection Build()
            {
                String jsonFile = System.IO.Path.Combine(Globals.GetApplicationDirectory(), Globals.GetFilesDirectoryPath(), "json", "preconfiguredGOFs.json");
                PreconfiguredGlobalOutputFunctionCollection deserializedCollection;

                if (System.IO.File.Exists(jsonFile))
                {
                    using (System.IO.FileStream openStream = System.IO.File.OpenRead(jsonFile))
                    {
                        deserializedCollection = System.Text.Json.JsonSerializer.Deserialize(openStream, typeof(PreconfiguredGlobalOutputFunctionCollection)) as PreconfiguredGlobalOutputFunctionCollection;
                    }
                }
                else
                {
                    return null;
                }
                return deserializedCollection;
            }
            public static PreconfiguredGlobalOutputFunctionCollection GetCollection()
            {
                return preconfiguredGOFLoaded;
            }

            /// <summary>
            /// One preset: its JSON settings, whose id 0 setting supplies the name shown in the
            /// combo.
            /// </summary>
            public class PreconfiguredGlobalOutputFunction
            {
                public List<JSONConfig> Settings { get; set; }
            }

        }

        /// <summary>
        /// Modal chooser that runs entirely in its constructor. By the time the constructor
        /// returns, the dialog has closed and Result holds null for a cancel, a
        /// preconfiguredGlobalOutputFunctionWithName for a chosen preset, or a string for a typed
        /// name. Dispose releases the closed dialog form, and AddOF_Click wraps the prompt in a
        /// using block for that.
        /// </summary>
        public class PreconfiguredGOFComboPrompt : IDisposable
        {
            private Form comboPrompt { get; set; }
            private Button preconfiguredGOFButton;
            private Button justTheNameButton;
            private TextBox textBox2;
            private Button addGrandButton;
            private Button showSelectedButton;
            private TextBox textBox1;
            private Button findButton;
            private Label label1;
            private ComboBox preconfiguredGOFComboBox;
            private ListViewItem lvChannelSelect;
            /// <summary>
            /// Set by whichever button closes the dialog with OK. ShowDialog returns it only in
            /// that case.
            /// </summary>
            private Object returnText;
            public Object Result { get; }

            public PreconfiguredGOFComboPrompt(string text, string caption, PreconfiguredGlobalOutputFunctionCollection preconfiguredGlobalOutputFunctionCollection)
            {
                Result = ShowDialog(text, caption, preconfiguredGlobalOutputFunctionCollection);
            }

            /// <summary>
            /// Combo items are wrappers named from each preset's setting id 0 and shown through
            /// FriendlyName. With a null collection or list the combo starts empty and only typed
            /// names can be returned. The DropDown style with SuggestAppend autocomplete lets the
            /// user either pick a preset or type a new name.
            /// </summary>
            private Object ShowDialog(string text, string caption, PreconfiguredGlobalOutputFunctionCollection preconfiguredGlobalOutputFunctionCollection)
            {
                comboPrompt = new Form()
                {
                    Width = 500,
                    Height = 150,
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    Text = caption,
                    StartPosition = FormStartPosition.CenterScreen,
                    TopMost = true
                };

                Label textLabel = new Label() { Left = 50, Top = 20, Text = text, 
                    Dock = DockStyle.Top, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
                comboPrompt.Controls.Add(textLabel);

                this.preconfiguredGOFComboBox = new ComboBox();

                System.Collections.ArrayList list = new System.Collections.ArrayList();
                if (preconfiguredGlobalOutputFunctionCollection?.preconfiguredGlobalOutputFunctionCollection != null)
                {
                    foreach (PreconfiguredGlobalOutputFunctionCollection.PreconfiguredGlobalOutputFunction item in preconfiguredGlobalOutputFunctionCollection.preconfiguredGlobalOutputFunctionCollection)
                    {
                        // Each preset must carry exactly one setting with id 0. More than one
                        // makes SingleOrDefault throw, and none leaves a null whose value read
                        // throws.
                        list.Add(new PreconfiguredGOFComboPrompt.preconfiguredGlobalOutputFunctionWithName(item.Settings.SingleOrDefault(setting => setting.id == 0).value, item.Settings));
                    }
                }

                preconfiguredGOFComboBox.DataSource = list;

                this.preconfiguredGOFComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;

                this.preconfiguredGOFComboBox.DropDownStyle = ComboBoxStyle.DropDown;

                this.preconfiguredGOFComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                this.preconfiguredGOFComboBox.Location = new System.Drawing.Point(80, 35);
                // https://stackoverflow.com/questions/19026634/how-to-create-a-dropdown-with-searching-enabled
                this.preconfiguredGOFComboBox.IntegralHeight = false;
                this.preconfiguredGOFComboBox.MaxDropDownItems = 5;
                this.preconfiguredGOFComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                this.preconfiguredGOFComboBox.Name = "Manufacturer Code";
                this.preconfiguredGOFComboBox.Size = new System.Drawing.Size(310, 70);
                this.preconfiguredGOFComboBox.TabIndex = 0;

                this.preconfiguredGOFComboBox.DisplayMember = "FriendlyName";
                this.preconfiguredGOFComboBox.ValueMember = "SettingsList";
                this.preconfiguredGOFComboBox.SelectedIndexChanged += ComboBox1_SelectedIndexChanged;

                //This closes the combo box when a key is released, and enables the preconfigured button only when an item is selected. Select one from the dropdown to enable the buttons again.  This should not be able to happen, except when the user arrows off the end of the combobox list
                this.preconfiguredGOFComboBox.KeyUp += preconfiguredGOFComboBox_KeyPress;

                preconfiguredGOFButton = new System.Windows.Forms.Button();
                preconfiguredGOFButton.Size = new System.Drawing.Size(100, 40);
                preconfiguredGOFButton.Location = new System.Drawing.Point(this.preconfiguredGOFComboBox.Location.X + this.preconfiguredGOFComboBox.Width - preconfiguredGOFButton.Width,
                    this.preconfiguredGOFComboBox.Location.Y + this.preconfiguredGOFComboBox.Height + 5);
                preconfiguredGOFButton.TabIndex = 1;
                preconfiguredGOFButton.Text = "Preconfigured Global Output Function";
                preconfiguredGOFButton.Click += new System.EventHandler(this.preconfiguredGOFButton_Click);
                preconfiguredGOFButton.Enabled = true;

                justTheNameButton = new System.Windows.Forms.Button();
                justTheNameButton.Size = new System.Drawing.Size(100, 40);
                justTheNameButton.Location = new System.Drawing.Point(preconfiguredGOFButton.Location.X - 5 - justTheNameButton.Width,
                    preconfiguredGOFButton.Location.Y);
                justTheNameButton.TabIndex = 1;
                justTheNameButton.Text = "Blank Global Output";
                justTheNameButton.Click += new System.EventHandler(this.justTheNameButton_Click);

                // Pressing Enter clicks the Blank button, which returns the typed text as a name.
                comboPrompt.AcceptButton = justTheNameButton;
                comboPrompt.Controls.AddRange(new Control[] { this.preconfiguredGOFComboBox, preconfiguredGOFButton, justTheNameButton });
                // Show the dialog and return the selection
                if (comboPrompt.ShowDialog() != DialogResult.OK)
                {
                    // Closing the window any other way, such as with the title-bar close button,
                    // leaves DialogResult other than OK and yields null.
                    return null;
                }
                else
                {
                    return returnText;
                }
            }

            /// <summary>
            /// Enables the preset button only while an item is selected.
            /// </summary>
            private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e)
            {
                preconfiguredGOFButton.Enabled = preconfiguredGOFComboBox.SelectedIndex != -1;
            }

            /// <summary>
            /// Wired to KeyUp. Every key release closes the drop-down and sets the preset button's
            /// state from whatever SelectedIndex is after the key.
            /// </summary>
            private void preconfiguredGOFComboBox_KeyPress(object sender, KeyEventArgs e)
            {
                // https://stackoverflow.com/questions/8159362/how-to-trigger-datasourcechanged-event-when-selected-dropdown-was-closed
                this.preconfiguredGOFComboBox.DroppedDown = false;
                preconfiguredGOFButton.Enabled = preconfiguredGOFComboBox.SelectedIndex != -1;
            }

            /// <summary>
            /// Returns the selected wrapper, or the typed text as a string when nothing is
            /// selected, so AddOF_Click's string branch also covers this button.
            /// </summary>
            private void preconfiguredGOFButton_Click(object sender, EventArgs e)
            {
                if (preconfiguredGOFComboBox.SelectedIndex == -1)
                {
                    returnText = preconfiguredGOFComboBox.Text;
                }
                else
                {
                    returnText = preconfiguredGOFComboBox.SelectedItem;
                }
                comboPrompt.DialogResult = DialogResult.OK;
                comboPrompt.Close();
            }

            /// <summary>
            /// Always returns the combo's text as a string. With a preset selected, that text is
            /// the preset's display name, and the new function keeps the template's settings.
            /// </summary>
            private void justTheNameButton_Click(object sender, EventArgs e)
            {
                returnText = preconfiguredGOFComboBox.Text;
                comboPrompt.DialogResult = DialogResult.OK;
                comboPrompt.Close();
            }

            private void addGrandButton_Click(object sender, EventArgs e)
            {
                preconfiguredGOFComboBox.BeginUpdate();
                for (int i = 0; i < 1000; i++)
                {
                    preconfiguredGOFComboBox.Items.Add("Item 1" + i.ToString());
                }
                preconfiguredGOFComboBox.EndUpdate();
            }

            private void findButton_Click(object sender, EventArgs e)
            {
                int index = preconfiguredGOFComboBox.FindString(textBox2.Text);
                preconfiguredGOFComboBox.SelectedIndex = index;
            }

            private void showSelectedButton_Click(object sender, EventArgs e)
            {
                int index = preconfiguredGOFComboBox.SelectedIndex;
                Object s = preconfiguredGOFComboBox.SelectedItem;
                MessageBox.Show("Selected Item Text: " + s.ToString() + "\nIndex: " + index.ToString());
            }

            /// <summary>
            /// Disposes only the dialog form. The combo and buttons are its child controls and are
            /// released with it.
            /// </summary>
            public void Dispose()
            {
                if (comboPrompt != null)
                {
                    comboPrompt.Dispose();
                }
            }

            /// <summary>
            /// Pairs a preset's display name with its JSON settings. The combo reads FriendlyName
            /// through DisplayMember, and AddOF_Click clones SettingsList into the new module.
            /// </summary>
            public class preconfiguredGlobalOutputFunctionWithName
            {
                private string friendlyName;
                private List<JSONConfig> settingsList;
                public preconfiguredGlobalOutputFunctionWithName(string name, List<JSONConfig> settings)
                {
                    friendlyName = name;
                    settingsList = settings;
                }

                public string FriendlyName
                {
                    get
                    {
                        return friendlyName;
                    }
                }

                public List<JSONConfig> SettingsList
                {
                    get
                    {
                        return settingsList;
                    }
                }
            }
        }
    }
}
