/*
 * Rebuilds the Warnings tab by scanning the in-memory module list for wiring, configuration,
 * address, CAN-port and current-limit problems. GenerateWarnings first disposes the tab's old
 * ListView and Label controls, then runs each check in turn, adding one coloured row per problem
 * to a new ListView and counting the rows in warningCount. Rows whose Tag holds a Module can be
 * double-clicked, which calls OnWarningClicked to switch to the config tab, load that module into
 * the settings view and select its tree node. The final count decides between a "no warnings"
 * label and a header plus list, may raise a popup when the Up/Down tab is showing, and is kept in
 * previousWarningCount.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Resources;
using System.Text.RegularExpressions;
using GALLATRO.UserControls;
using Newtonsoft.Json;
using System.ComponentModel;

using System.Security;
using System.Net.Http;
using Newtonsoft.Json.Linq;


namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        /// <summary>
        /// Analyzes the current configuration and populates the Warnings tab with any issues found
        /// </summary>
        public void GenerateWarnings()
        {
            // Clear existing warning controls
            var controlsToRemove = new List<Control>();
            // The controls are collected first and removed afterwards, because removing items from
            // tabWarnings.Controls inside this foreach would change the collection while it is
            // being enumerated, which throws. Controls of any other type stay on the tab.
            foreach (Control control in tabWarnings.Controls)
            {
                if (control is ListView || control is Label)
                {
                    controlsToRemove.Add(control);
                }
            }
            foreach (var control in controlsToRemove)
            {
                tabWarnings.Controls.Remove(control);
                // Removing a control from its parent does not dispose it, so the old list and
                // labels are disposed here to free their window handles; the old list's
                // DoubleClick handler goes with it.
                control.Dispose();
            }

            // Create a new ListView for warnings
            var lvWarnings = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false,
                Font = new Font("Segoe UI", 9F)
            };

            // Add columns
            lvWarnings.Columns.Add("Type", 120);
            lvWarnings.Columns.Add("Module", 200);
            lvWarnings.Columns.Add("Description", 500);

            // Every check that adds a row must also increment this counter, because the header
            // text, the choice of the empty label and the popup all depend on it rather than on
            // lvWarnings.Items.Count.
            int warningCount = 0;

            // 0. Check for modules with no connections
            foreach (var item in modules.Where(m => m.moduleType == (int)ModuleTypeEnum.NX_HANDSET).ToList())
            {
                // Counts consumer-list connections whose consumer belongs to this handset; the ?.
                // lets entries with no consumer fall through as non-matches instead of throwing.
                int consumerCount = GetConnectionCollection(DataTypeEnum.consumerList)
                    .Where(addr => addr.consumer?.parentModule == item)
                    .Count();

                // Producer connections are counted from the swap collection, not from the
                // connection collection used for consumers.
                int producerCount = GetSwapCollection(DataTypeEnum.producer)
                    .Where(addr => addr.producer?.parentModule == item)
                    .Count();

                string warningText = "";
                // Fewer than two consumers is treated as having none. Example: 1 consumer and 0
                // producers gives the first message, 3 and 0 the second, 1 and 2 the third, and 2
                // and 1 leaves the text empty.
                if (consumerCount < 2 && producerCount == 0)
                {
                    warningText = "No consumers and producers connected";
                }
                else if (consumerCount >= 2 && producerCount == 0)
                {
                    warningText = "Not connected to a producer but has consumers";
                }
                else if (consumerCount < 2 && producerCount > 0)
                {
                    warningText = "Has no consumers but is connected to a producer";
                }

                // An empty text means the module has both sides connected, so no row is added.
                if (!string.IsNullOrEmpty(warningText))
                {
                    var warningItem = new ListViewItem("Connection");
                    warningItem.SubItems.Add(item.TreeNode.Text);
                    warningItem.SubItems.Add(warningText);
                    // The Tag carries the module so the double-click handler can navigate to it;
                    // rows without a Module Tag cannot be navigated.
                    warningItem.Tag = item;
                    warningItem.ForeColor = Color.DarkOrange;
                    lvWarnings.Items.Add(warningItem);
                    warningCount++;
                }
            }

            // 0b. Check for CAN modules with no connections
            foreach (var item in modules.Where(m => m.moduleType == (int)ModuleTypeEnum.CANLIB_MODULE).ToList())
            {
                // Applies the same counting and the same three-way classification to CANLIB
                // modules, with the rows listed under the same "Connection" type.
                int consumerCount = GetConnectionCollection(DataTypeEnum.consumerList)
                    .Where(addr => addr.consumer?.parentModule == item)
                    .Count();

                int producerCount = GetSwapCollection(DataTypeEnum.producer)
                    .Where(addr => addr.producer?.parentModule == item)
                    .Count();

                string warningText = "";
                if (consumerCount < 2 && producerCount == 0)
                {
                    warningText = "No consumers and producers connected";
                }
                else if (consumerCount >= 2 && producerCount == 0)
                {
                    warningText = "Not connected to a producer but has consumers";
                }
                else if (consumerCount < 2 && producerCount > 0)
                {
                    warningText = "Has no consumers but is connected to a producer";
                }

                if (!string.IsNullOrEmpty(warningText))
                {
                    var warningItem = new ListViewItem("Connection");
                    warningItem.SubItems.Add(item.TreeNode.Text);
                    warningItem.SubItems.Add(warningText);
                    warningItem.Tag = item;
                    warningItem.ForeColor = Color.DarkOrange;
                    lvWarnings.Items.Add(warningItem);
                    warningCount++;
                }
            }

            // 1. Check for Node modules with no Node children
            foreach (var item in modules.Where(m => m.moduleType == 24).ToList()) // 24 = Node module type
            {
                // Counts direct children of type 49. A null Children list counts as zero, so a
                // node module with no children at all is also reported.
                int nodeChildCount = item.Children?.Where(c => c.moduleType == 49).Count() ?? 0;
                if (nodeChildCount == 0)
                {
                    var warningItem = new ListViewItem("Configuration");
                    warningItem.SubItems.Add(item.TreeNode.Text);
                    warningItem.SubItems.Add("No Button Groups added. Please add at least one Button Group");
                    warningItem.Tag = item;
                    warningItem.ForeColor = Color.Red;
                    lvWarnings.Items.Add(warningItem);
                    warningCount++;
                }
            }

            // 1b. Check for buttons with clear connections AND using groups
            foreach (var item in modules.Where(m => m.moduleType == (int)ModuleTypeEnum.NX_HANDSET).ToList())
            {
                // The setting is compared as text. A missing setting, an empty value or "0" all
                // mean groups are off, and the handset is skipped.
                var usesGroups = item.Settings?.FirstOrDefault(c => c.name == "Uses Groups")?.value;
                if (string.IsNullOrEmpty(usesGroups) || usesGroups == "0")
                    continue;

                // Only configs named exactly "Button Clear" or "Button Clear (Secondary)" are
                // checked.
                var buttonClearConfigs = item.Configs?.Where(c => c.name == "Button Clear" || c.name == "Button Clear (Secondary)").ToList();
                if (buttonClearConfigs != null)
                {
                    foreach (var clearConfig in buttonClearConfigs)
                    {
                        var connectedAddresses = GetConnectionCollection(DataTypeEnum.consumerList)
                            .Where(addr => addr.consumer == clearConfig)
                            .ToList();

                        // The break stops after the first connected clear config, so a handset
                        // gets at most one row even if both clear configs are connected.
                        if (connectedAddresses.Count > 0)
                        {
                            var warningItem = new ListViewItem("Clear/Groups Conflict");
                            // The name shown falls back from the tree node text to moduleName and
                            // then to FriendlyName when the earlier ones are null.
                            warningItem.SubItems.Add(item.TreeNode?.Text ?? item.moduleName ?? item.FriendlyName);
                            warningItem.SubItems.Add($"Button has '{clearConfig.name}' connected but also uses Groups. Groups must be cleared separately, otherwise buttons will remain ON.");
                            warningItem.Tag = item;
                            warningItem.ForeColor = Color.DarkOrange;
                            lvWarnings.Items.Add(warningItem);
                            warningCount++;
                            break;
                        }
                    }
                }
            }

            // 2. Check for Tele device issues
            var node = modules.FirstOrDefault(m => m.moduleType == 24); // Node module
            // FirstOrDefault means only the first node module and the first tele module are looked
            // at.
            var tele = modules.FirstOrDefault(m => m.moduleType == (int)ModuleTypeEnum.TELE);
            var teleStatuses = new List<Module>();

            if (node != null)
            {
                // Only the node's direct Modules of type 21 are collected; the warning fires only
                // when such children exist and no tele module was found.
                foreach (var child in node.Modules.Where(m => m.moduleType == 21))
                {
                    teleStatuses.Add(child);
                }
            }

            if (tele == null && teleStatuses.Count > 0)
            {
                var warningItem = new ListViewItem("Configuration");
                warningItem.SubItems.Add("Tele Device");
                warningItem.SubItems.Add($"No Tele device exists but {teleStatuses.Count} modules exist. Please add Tele device");
                // This row has no Tag, so double-clicking it does nothing.
                warningItem.ForeColor = Color.Red;
                lvWarnings.Items.Add(warningItem);
                warningCount++;
            }

            // 3. Check for duplicate addresses
            var addresses = new List<Config>();
            if (node != null)
            {
                foreach (var child in node.Modules.Where(m => m.moduleType == (int)ModuleTypeEnum.NX_HANDSET))
                {
                    // FirstOrDefault yields null for a handset without an "Address" setting, and
                    // that null is still added; the later a?.value keeps such entries from
                    // matching any index.
                    var address = child.Settings.Where(c => c.name == "Address").FirstOrDefault();
                    addresses.Add(address);
                }
            }

            // Only address values "0" to "7" are checked, so values outside that range or not
            // written in that exact form are never reported. Example: three handsets with Address
            // "2" produce one row at i = 2 naming all three, while a single handset at "5"
            // produces none.
            for (int i = 0; i < 8; i++)
            {
                var duplicates = addresses.Where(a => a?.value == i.ToString()).ToList();
                // Every entry in duplicates already has value i, so dupValues is either empty or
                // holds just i, depending on whether two or more handsets share it.
                var dupValues = duplicates.GroupBy(a => a.value)
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key)
                    .ToHashSet();

                var filteredDuplicates = duplicates.Where(a => dupValues.Contains(a.value)).ToList();

                if (filteredDuplicates.Count > 1)
                {
                    // Names come from each Address config's parentModule, one per handset sharing
                    // the address.
                    var names = string.Join(", ", filteredDuplicates.Select(a => a.parentModule.FriendlyName));
                    var warningItem = new ListViewItem("Address Conflict");
                    warningItem.SubItems.Add("Multiple Handsets");
                    warningItem.SubItems.Add($"Handsets have duplicate address {i}: {names}. Fix before downloading");
                    warningItem.ForeColor = Color.Red;
                    lvWarnings.Items.Add(warningItem);
                    warningCount++;
                }
            }

            // 4. Check for CAN port conflicts
            var canModules = modules.Where(m => m.moduleType == (int)ModuleTypeEnum.CANLIB_MODULE).ToList();
            var conflicts = new List<Tuple<string, string>>();

            foreach (var item in canModules)
            {
                // Each CAN module is compared with every other one; a module missing a "CAN Port"
                // setting on either side is never matched.
                var currentCanPort = item.Settings.FirstOrDefault(s => s.name == "CAN Port");
                var nonCanModules = canModules.Where(m => m != item).ToList();

                foreach (var checkItem in nonCanModules)
                {
                    var compareCanPort = checkItem.Settings.FirstOrDefault(s => s.name == "CAN Port");

                    // The guard looks only for the ordered pair (item, checkItem) by FriendlyName,
                    // so when A and B share a port the pass on A records (A, B) and the pass on B
                    // records (B, A), giving one row from each side. Port values are compared as
                    // raw strings.
                    if (!conflicts.Any(c => c.Item1 == item.FriendlyName && c.Item2 == checkItem.FriendlyName) &&
                        currentCanPort != null && compareCanPort != null &&
                        currentCanPort.value == compareCanPort.value)
                    {
                        var warningItem = new ListViewItem("CAN Conflict");
                        warningItem.SubItems.Add($"{item.TreeNode.Text}, {checkItem.TreeNode.Text}");
                        warningItem.SubItems.Add("Modules cannot be on the same CAN Port");
                        warningItem.Tag = item;
                        warningItem.ForeColor = Color.Red;
                        lvWarnings.Items.Add(warningItem);
                        warningCount++;

                        conflicts.Add(new Tuple<string, string>(item.FriendlyName, checkItem.FriendlyName));
                    }
                }
            }

            // 4. Check for CAN port requirements
            // Internal CAN modules that need tele module exposing the port
            var canRequiredModules = new List<Module>();

            if (node != null && node.Modules != null)
            {
                // These types are looked for only among the node's direct Modules, so they are
                // skipped entirely when there is no node module.
                canRequiredModules.AddRange(node.Modules.Where(m =>
                    m.moduleType == 16 || // MCPSModule - BRANELOR PTS
                    m.moduleType == 34 || // iPTS
                    m.moduleType == 36 || // BRANELOR PTS24
                    m.moduleType == 40    // PTS60
                ));
            }

            // External CAN modules that need their own CAN Port allocation
            canRequiredModules.AddRange(modules.Where(m =>
                m.moduleType == 7 ||  // Generic CAN Module
                m.moduleType == 35 || // Tilt Module
                m.moduleType == 37 || // Platform
                m.moduleType == 44 || // PTS20
                m.moduleType == 45 || // Innovation Upgrade
                m.moduleType == 46 || // Floor lifter
                m.moduleType == (int)ModuleTypeEnum.mod_vcan        // Virtual CAN module
            ));

            foreach (var module in canRequiredModules)
            {
                // Settings may be null, in which case canPortConfig is null and the module is
                // reported as unallocated.
                var canPortConfig = module.Settings?.FirstOrDefault(s => s.name == "CAN Port");
                bool hasAllocation = false;

                if (canPortConfig != null && !string.IsNullOrEmpty(canPortConfig.value))
                {
                    // The value is trimmed and lower-cased first. For example "1" counts as
                    // allocated, " 3 " trims to "3" and does not, and a whitespace-only value
                    // trims to empty and does not.
                    var val = canPortConfig.value.Trim().ToLower();
                    // A missing, empty or "3" value counts as not allocated
                    hasAllocation = !string.IsNullOrEmpty(val) && val != "3";
                }

                if (!hasAllocation)
                {
                    // Only the types listed in GetModuleTypeFriendlyName get a specific name;
                    // every other type appears as "Module" in the message.
                    string friendlyTypeName = GetModuleTypeFriendlyName(module.moduleType);
                    var warningItem = new ListViewItem("CAN Allocation");
                    warningItem.SubItems.Add(module.TreeNode?.Text ?? module.moduleName ?? module.FriendlyName);
                    warningItem.SubItems.Add($"{friendlyTypeName} requires CAN port allocation. Please assign a CAN interface in module settings.");
                    warningItem.Tag = module;
                    warningItem.ForeColor = Color.Red;
                    lvWarnings.Items.Add(warningItem);
                    warningCount++;
                }
            }

            // 5. Check for Anderson connector current overload
            // BRANELOR PTS24: Anderson 1-4, each can handle 70A, Anderson 1 (A,D,F) can have Siren up to 18A instead
            var ptsModule = modules.FirstOrDefault(m => m.moduleType == 84);
            // Only the first module of type 84 is checked, and only when it has ioDetails to map
            // hardware indexes to connectors.
            if (ptsModule != null && ptsModule.ioDetails != null)
            {
                // Get all module children that have current limits set
                var modulesWithCurrent = ptsModule.Children?.Where(m => m.hardwareIndex >= 0).ToList() ?? new List<Module>();

                // Group outputs by Anderson connector
                var andersonGroups = new Dictionary<string, decimal>();
                var andersonModules = new Dictionary<string, List<Module>>();
                var andersonConnectors = new Dictionary<string, HashSet<string>>(); // Track which connectors (A,D,F etc.) per Anderson number

                foreach (var mod in modulesWithCurrent)
                {
                    int hwIndex = mod.hardwareIndex;
                    if (hwIndex < 0)
                        continue;

                    // The output's hardwareIndex is matched against the parent's ioDetails to find
                    // which connector letter the output uses.
                    var ioDetail = ptsModule.ioDetails.FirstOrDefault(io => io.hardwareIndex == hwIndex);
                    if (ioDetail != null && !string.IsNullOrEmpty(ioDetail.connector))
                    {
                        // Normalize connector to uppercase for consistency
                        string connector = ioDetail.connector.ToUpper();

                        // Map connector letter to Anderson number
                        string andersonNum;
                        // Each letter belongs to one of four groups; any letter outside them is
                        // skipped through continue and adds no current.
                        if (connector == "A" || connector == "D" || connector == "F")
                            andersonNum = "Anderson 1 (A, D, F)";
                        else if (connector == "G" || connector == "I" || connector == "J" || connector == "L")
                            andersonNum = "Anderson 2 (G, I, J, L)";
                        else if (connector == "M" || connector == "O" || connector == "P" || connector == "R")
                            andersonNum = "Anderson 3 (M, O, P, R)";
                        else if (connector == "S" || connector == "U" || connector == "V" || connector == "X")
                            andersonNum = "Anderson 4 (S, U, V, X)";
                        else
                            continue;

                        var currentConfig = mod.Settings?.FirstOrDefault(c => c.name == "Current Limit");
                        // The value is parsed with decimal.TryParse under the current culture;
                        // outputs with no "Current Limit" setting or a value that does not parse
                        // add nothing to the total.
                        if (currentConfig != null && decimal.TryParse(currentConfig.value, out decimal current))
                        {
                            // The three dictionaries are filled together the first time a group is
                            // seen, so they always share the same keys and the lookups below
                            // cannot miss.
                            if (!andersonGroups.ContainsKey(andersonNum))
                            {
                                andersonGroups[andersonNum] = 0;
                                andersonModules[andersonNum] = new List<Module>();
                                andersonConnectors[andersonNum] = new HashSet<string>();
                            }
                            andersonGroups[andersonNum] += current;
                            andersonModules[andersonNum].Add(mod);
                            andersonConnectors[andersonNum].Add(connector);
                        }
                    }
                }

                // Check each Anderson group for overload
                foreach (var andersonNum in andersonGroups.Keys)
                {
                    decimal totalCurrent = andersonGroups[andersonNum];

                    // The stored totals are in tenths of an amp and are divided by 10 for display.
                    // Example: outputs of 300, 250 and 200 sum to 750, which is above 700, so the
                    // row reads 75.0A against a 70.0A maximum; a total of exactly 700 raises
                    // nothing.
                    if (totalCurrent > 700) // 70A = 700 deciamps
                    {
                        var moduleNames = string.Join(", ", andersonModules[andersonNum].Select(m => m.FriendlyName));
                        decimal totalAmps = totalCurrent / 10m;
                        decimal maxAmps = 70m;

                        // The siren note is added only to the first group's message, matched by
                        // its key text.
                        string extraInfo = andersonNum.Contains("Anderson 1") ? " Note: Siren can use up to 18A." : "";

                        var warningItem = new ListViewItem("Current Exceeded");
                        warningItem.SubItems.Add(andersonNum);
                        warningItem.SubItems.Add($"Total current limit ({totalAmps:F1}A) exceeds Anderson connector maximum ({maxAmps:F1}A).{extraInfo} Outputs: {moduleNames}");
                        // The Tag is the group's first output, so double-clicking the row
                        // navigates to that output.
                        warningItem.Tag = andersonModules[andersonNum].FirstOrDefault();
                        warningItem.ForeColor = Color.Red;
                        lvWarnings.Items.Add(warningItem);
                        warningCount++;
                    }
                }
            }

            // Add double-click handler to navigate to module
            lvWarnings.DoubleClick += (s, e) =>
            {
                if (lvWarnings.SelectedItems.Count > 0)
                {
                    var selectedItem = lvWarnings.SelectedItems[0];
                    if (selectedItem.Tag is Module module)
                    {
                        OnWarningClicked(module);
                    }
                }
            };

            // Add warnings to tab
            if (warningCount == 0)
            {
                // When nothing was found, only this label is added and the unused lvWarnings is
                // never placed on the tab.
                var noIssuesLabel = new Label
                {
                    Text = "✓ No warnings found. Configuration looks good!",
                    Font = new Font("Segoe UI", 12F, FontStyle.Bold),
                    ForeColor = Color.Green,
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tabWarnings.Controls.Add(noIssuesLabel);
            }
            else
            {
                // Add header with count
                var headerLabel = new Label
                {
                    Text = $"⚠ {warningCount} Warning{(warningCount != 1 ? "s" : "")} Found - Double-click any row to navigate to the module",
                    Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                    ForeColor = Color.DarkRed,
                    Dock = DockStyle.Top,
                    Height = 25,
                    Padding = new Padding(5, 5, 0, 0),
                    BackColor = Color.FromArgb(255, 250, 205)
                };
                // The header docks to the top and the list fills the rest of the tab.
                tabWarnings.Controls.Add(headerLabel);
                tabWarnings.Controls.Add(lvWarnings);
                // WinForms lays out docked controls in reverse z-order, so bringing the Fill list
                // to the front makes it take the space left below the Top header instead of lying
                // under it.
                lvWarnings.BringToFront();
            }

            // Show warning popup notification if warnings exist
            // Only show if user is on Up/Down tab (not Handset or Tele tab)
            // This prevents the dialog from interfering with handset/tele operations
            if (tabMain.SelectedTab == tabUpDown && warningCount > 0)
            {
                // The popup's ViewWarningsClicked event switches the main tab to the Warnings tab.
                var warningNotification = new WarningNotification(warningCount);
                warningNotification.ViewWarningsClicked += (s, e) => tabMain.SelectedTab = tabWarnings;
                warningNotification.ShowNotification(this);
            }
            // The count is stored in form-level state after the tab has been rebuilt.
            previousWarningCount = warningCount;
        }

        private void OnWarningClicked(Module item)
        {
            // The config tab is selected first, so the tree view and settings view are showing
            // when the node is selected.
            tabMain.SelectedTab = tabConfig;
            // walk up to the nearest module node
            TreeNode parentNode = item.TreeNode;
            // Walks up from the item's own node until it reaches a ModuleTreeNode or runs past the
            // root, where parentNode becomes null.
            while (!(parentNode is ModuleTreeNode) && parentNode != null)
                parentNode = parentNode.Parent;
            // When item.TreeNode is itself a ModuleTreeNode, the walk above stops at once, so
            // parentNode is that same node when SetModule is called.
            if ((item.TreeNode as ModuleTreeNode)?.Module != null)
                settingsViewUserControl.SetModule((parentNode as ModuleTreeNode).Module, Globals.CANLib, modules, noteDictionary.Notes);
            // Selection and focus happen only when the node is still attached to a TreeView; a
            // detached node is left alone.
            if (parentNode != null && parentNode.TreeView != null)
            {
                TreeView treeview = parentNode.TreeView;
                treeview.SelectedNode = parentNode;
                treeview.Focus();
            }
        }

        private string GetModuleTypeFriendlyName(int moduleType)
        {
            // Any type not listed here falls back to the generic text "Module".
            switch (moduleType)
            {
                case 25: return "Handset";
                case 76: return "NX Handset";
                case 87: return "BRANELOR PTS";
                case 84: return "BRANELOR PTS24";
                case 16: return "CAN Extender (300)";
                case 27: return "Virtual CAN";
                default: return "Module";
            }
        }

        public void generateHandsetView()
        {

        }
        public decimal Zoom { get; set; }
    }


}
