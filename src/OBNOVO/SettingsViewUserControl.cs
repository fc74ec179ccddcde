/*
 * Shows one module's settings in an editable list view, one row per setting with name, value and
 * units, and writes edits back into the Config objects. SetModule unhooks the previous module,
 * builds OrderedSettings by walking parent IDs depth first, and fills rows through
 * UpdateListViewItems and SetListViewItem. A click on a value cell, or Enter on the one selected
 * row, picks an inline editor or a dialog by data type in listView_SubItemClicked.
 * listView_SubItemEndEditing then parses, clamps and stores the result. Changes reported by each
 * Config's valueChanged event return through setting_valueChanged, which refreshes rows and raises
 * SettingValueChanged, while a caller-owned per-module notes dictionary backs the notes box.
 */
using ListViewEx;
using DALVIREX;
using GALLATRO.CANLib;
using Newtonsoft.Json;
using Standby;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace OBNOVO
{
    public class settingsViewUserControl : UserControl
    {
        // declare constants
        private const byte EditText = 0;
        /// <summary>
        /// These constants index the Editors array built in the constructor, so each value must
        /// match its position there: 0 text box, 1 numeric box, 2 bool combo, 3 enum combo, 4 area
        /// combo, 5 masked box.
        /// </summary>
        private const byte EditNumber = 1;
        private const byte EditBool = 2;
        private const byte EditEnum = 3;
        private const byte EditArea = 4;
        private const byte EditMask = 5;

        // declare variables
        private Module module = null;
        /// <summary>
        /// CAN library data used to list connection points and their makes for conPoint settings,
        /// both when editing and when building display text. Replaced on each SetModule call.
        /// </summary>
        private CANLib canlib;
        /// <summary>
        /// The full module set. It is searched for area and screen modules and handed to the group
        /// edit dialogs.
        /// </summary>
        private ModuleCollection modules;
        /// <summary>
        /// Both combo boxes are built in the constructor and parented to the list view, so
        /// StartEditing can place them over a cell. Their Setting property tells the selection
        /// handlers which Config to write.
        /// </summary>
        private SettingComboBox cboBool;
        private SettingComboBox cboEnum;
        /// <summary>
        /// Inline editors handed to listView_settings.StartEditing, indexed by the Edit constants
        /// above.
        /// </summary>
        private Control[] Editors;
        private Button buttonNewNote;
        /// <summary>
        /// Settings in display order: each root setting followed depth first by its descendants.
        /// SetModule rebuilds it, and UpdateListViewItems reorders it in place.
        /// </summary>
        private List<Config> OrderedSettings;
        private frmLightbarGUI frmLightbarGUI = null;
        private bool allowFiltering = true;

        /// <summary>
        /// Note text per module. It is owned by the caller and passed to SetModule, and this
        /// control adds, updates and removes entries in it. While it is null the notes box and the
        /// note button do nothing.
        /// </summary>
        private Dictionary<Module, string> Notes;

        /// <summary>
        /// Raised after a change has been accepted and the list refreshed. The changed Config is
        /// the argument.
        /// </summary>
        public event EventHandler<Config> SettingValueChanged;

        private frmConfig parent;

        private System.ComponentModel.IContainer components;
        private MaskedTextBox txtMask;
        /// <summary>
        /// Shared by areaID and branelorScreenID settings. Its items are rebuilt each time one of
        /// them is clicked.
        /// </summary>
        private ComboBox cboArea;
        private TextBox txtSetting;
        /// <summary>
        /// One numeric editor shared by every numeric type. Decimal places, increment and bounds
        /// are set again on each click before editing starts, so values from an earlier setting
        /// never carry over.
        /// </summary>
        private NumericUpDown numSetting;
        private Panel panel1;
        private Label lblProperties;
        private PictureBox picIcon;
        private ListViewEx.ListViewEx listView_settings;
        private ListViewEx.ListViewEx unavailable_listView_Settings;
        private ColorDialog colorPicker;
        private ToolTip toolTip1;
        private GroupBox bottomGroupBox;
        /// <summary>
        /// Holds the current module's note. Its TextChanged handler writes every change straight
        /// into Notes.
        /// </summary>
        private RichTextBox noteTextBox;

        public settingsViewUserControl()
        {
            // InitializeComponent must run first, because the code below parents new controls to
            // listView_settings and reads its location and height.
            InitializeComponent();
            // Columns are resized on every resize of the control, keeping the units column fixed
            // and splitting the rest.
            this.Resize += Resize_Handler;

            // The bool combo is a drop-down list, so only its True and False items can be chosen.
            // Its selection handler writes to the setting at once.
            cboBool = new SettingComboBox();
            cboBool.Parent = listView_settings;
            cboBool.DropDownStyle = ComboBoxStyle.DropDownList;
            cboBool.SelectedIndexChanged += cboBool_SelectedIndexChanged;
            cboBool.Visible = false;

            // The enum combo starts as a drop-down list. Enum editing later switches it to
            // DropDown so that it accepts typed search text.
            cboEnum = new SettingComboBox();
            cboEnum.Parent = listView_settings;
            cboEnum.DropDownStyle = ComboBoxStyle.DropDownList;
            cboEnum.SelectedIndexChanged += cboEnum_SelectedIndexChanged;
            cboEnum.DropDownClosed += cboEnum_DropdownClosed;
            cboEnum.Visible = false;

            // The notes box stays hidden until a module with a stored note is shown or the note
            // button is clicked.
            bottomGroupBox.Visible = false;

            buttonNewNote = new Button();
            buttonNewNote.Parent = listView_settings;
            buttonNewNote.Size = new Size(40, 40);
            // Places the button at the list view's bottom-left corner. With the designer's list
            // view at (3, 63) and height 449, the 40-pixel button lands at (3, 472), and the
            // anchor keeps it there as the control resizes.
            buttonNewNote.Location = new Point(listView_settings.Location.X, listView_settings.Location.Y + listView_settings.Height - buttonNewNote.Height);
            buttonNewNote.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            buttonNewNote.Image = new Bitmap(Properties.Resources.icons8_add_note_24);
            buttonNewNote.Click += ButtonNewNote_Click;
            // Adding the button to this control's Controls moves it out of the list view, so the
            // location above is in this control's coordinates. BringToFront keeps it drawn over
            // the list.
            this.Controls.Add(buttonNewNote);
            buttonNewNote.BringToFront();
            buttonNewNote.TabIndex = 1;

            // The order here must match the Edit constants, because listView_SubItemClicked hands
            // Editors[EditX] to StartEditing.
            Editors = new Control[]
            {
                txtSetting,
                numSetting,
                cboBool,
                cboEnum,
                cboArea,
                txtMask
            };

            // Pressing Enter on a single selected row opens the same editor as clicking its value
            // cell.
            listView_settings.KeyDown += ListView_settings_KeyDown;
        }

        /// <summary>
        /// Reveals an empty, enabled notes box for the current module. The dictionary entry is only
        /// written once text changes in noteTextBox_TextChanged. Nothing happens when SetModule
        /// received no notes dictionary.
        /// </summary>
        private void ButtonNewNote_Click(object sender, EventArgs e)
        {
            if (Notes != null)
            {
                bottomGroupBox.BringToFront();
                bottomGroupBox.Visible = true;
                noteTextBox.Enabled = true;
            }
        }

        /// <summary>
        /// Switches the view to another module, or to none when module is null. It returns at once
        /// if that module is already shown, so the caller must use ClearSettings or another module
        /// to force a rebuild. It replaces canlib, modules and Notes, rebuilds columns and rows,
        /// restores the module's note, and selects the first row.
        /// </summary>
        public void SetModule(Module module, CANLib canlib, ModuleCollection modules,  Dictionary<Module, string> notes = null)
        {
            // clear selection - update GUI to improve perceived performance
            if (this.module == module) { return; }

            // ClearSettings unhooks the currently shown module's settings and sets this.module to
            // null before the new state is stored below.
            ClearSettings();

            // The incoming module's settings are unhooked as well, so the += further down does not
            // add a second subscription on top of one left from earlier.
            if (module?.Settings != null)
            {
                foreach (Config setting in module.Settings)
                {
                    setting.valueChanged -= setting_valueChanged;
                }
            }

            if (module?.Configs != null)
            {
                foreach (Config setting in module.Configs)
                {
                    setting.valueChanged -= setting_valueChanged;
                }
            }

            // ListView.Clear also removes the columns, which is why they are created again below
            // for every module.
            listView_settings.Items.Clear();
            listView_settings.Groups.Clear();
            listView_settings.Clear();
            bottomGroupBox.Visible = false;
            buttonNewNote.Visible = true;

            // These fields are replaced even when module is null, so canlib, modules and Notes
            // always belong to the latest call.
            this.module = module;
            this.canlib = canlib;
            this.modules = modules;
            Notes = notes;

            // A null module leaves an empty list with no columns, header text or icon.
            if (module == null)
            {
                lblProperties.Text = "";
                picIcon.Image = null;
                return;
            }

            // update icon graphic -
            picIcon.Visible = true;
            lblProperties.Visible = true;

            picIcon.Image = getIcon(module);


            // update the properties label -
            string path = "";
            // Walks from the module's tree node up to the root and prepends each level. A module
            // "M" under node "B" under root "A" gives "A\B\M\". Module nodes contribute the
            // module's FriendlyName, and any other node contributes its Text.
            for (TreeNode node = module.TreeNode; node != null; node = node.Parent)
            {
                if (node is ModuleTreeNode moduleNode)
                {
                    path = path.Insert(0, moduleNode.Module.FriendlyName + "\\");
                }
                else
                {
                    path = path.Insert(0, node.Text + "\\");
                }
            }

            lblProperties.Text = path;

            // add columns for listview (name / value)
            ColumnHeader c1 = new ColumnHeader();
            c1.Text = "Setting Name";

            ColumnHeader c2 = new ColumnHeader();
            c2.Text = "Value";

            ColumnHeader c3 = new ColumnHeader();
            c3.Text = "Units";


            // SizeColumns only acts once all three columns exist, so it runs here right after they
            // are added.
            listView_settings.Columns.AddRange(new ColumnHeader[] { c1, c2, c3 });
            SizeColumns();

            // sort setting list in the order we want, update GUI
            if (module.Settings != null)
            {
                // Every listed setting reports its changes to setting_valueChanged, which
                // refreshes its row.
                foreach (Config setting in module.Settings)
                {
                    setting.valueChanged += setting_valueChanged;
                }

                // A setting is a root if its parent is 255 or names an ID that no setting in this
                // module has. Each root is then expanded depth first. With IDs 1 (parent 255), 2
                // (parent 1), 3 (parent 255) and 4 (parent 2), the order is 1, 2, 4, 3.
                OrderedSettings = new List<Config>();

                var details = module.Settings.Where(x => x.parent == 255 || !module.Settings.Exists(y => y.ID == x.parent));
                foreach (var detail in details)
                {
                    CreateSettingsOrderedList(detail, module);
                }

                // Rows are inserted into a list that was just cleared, so every available setting
                // that is not skipped gets a new row.
                UpdateListViewItems(OrderedSettings, module);

                // update Notes display

                string noteText = null;
                // A stored note is shown only if it has visible text. Notes are restored only for
                // modules whose Settings list is not null.
                if (notes != null && notes.TryGetValue(module, out noteText) && !string.IsNullOrWhiteSpace(noteText))
                {
                    noteTextBox.Text = noteText;
                    noteTextBox.Enabled = true;
                    bottomGroupBox.Visible = true;
                    buttonNewNote.Visible = false;
                }
                else
                {
                    // noteText can be non-null only when TryGetValue found an entry, so notes is
                    // not null here. A whitespace-only entry is dropped from the dictionary.
                    if (noteText != null)
                    {
                        notes.Remove(module);
                    }
                    noteTextBox.Text = null;
                    bottomGroupBox.Visible = false;
                    buttonNewNote.Visible = true;
                }
            }

            // Configs are watched for changes but never listed. Their changes still reach
            // setting_valueChanged, which re-runs the list update.
            if (module.Configs != null)
            {
                foreach (Config setting in module.Configs)
                {
                    setting.valueChanged += setting_valueChanged;
                }
            }

            // Selecting the first row gives keyboard users a row on which Enter opens an editor
            // straight away.
            if (listView_settings.Items.Count > 0)
            {
                listView_settings.Items[0].Selected = true;
            }
        }

        /// <summary>
        /// Unhooks and forgets the current module and empties the list, header and icon. The list
        /// is left with no columns. Because module becomes null, a following SetModule with the
        /// same module is no longer skipped by its equality check. It returns at once if nothing is
        /// shown.
        /// </summary>
        public void ClearSettings()
        {
            if (module == null) { return; }

            if (module?.Settings != null)
            {
                foreach (Config setting in module.Settings)
                {
                    setting.valueChanged -= setting_valueChanged;
                }
            }

            if (module?.Configs != null)
            {
                foreach (Config setting in module.Configs)
                {
                    setting.valueChanged -= setting_valueChanged;
                }
            }

            // resetting the module, since this method is used to discard changes when a new FW is loaded without telling the user
            module = null;

            listView_settings.Items.Clear();
            listView_settings.Groups.Clear();
            listView_settings.Clear();
            lblProperties.Text = "";
            picIcon.Image = null;
        }

        private void Resize_Handler(object sender, EventArgs e)
        {
            SizeColumns();
        }

        /// <summary>
        /// The units column gets a fixed 75 pixels and the rest is split 45/55. For an 851-pixel
        /// list, 776 remain, giving 349 and 427, since Convert.ToInt32 rounds 349.2 down and 426.8
        /// up. Nothing happens until SetModule has added the three columns.
        /// </summary>
        private void SizeColumns()
        {
            if (listView_settings.Columns.Count > 2)
            {
                int w = listView_settings.Width;
                listView_settings.Columns[2].Width = 75;
                w -= listView_settings.Columns[2].Width;
                listView_settings.Columns[0].Width = Convert.ToInt32(w * 0.45);
                listView_settings.Columns[1].Width = Convert.ToInt32(w * 0.55);
            }

        }

        /// <summary>
        /// Builds a slash-separated path by recursion up the ParentModule chain. A controller ends
        /// the recursion with its moduleModeName, and so does a module with no parent, using its
        /// FriendlyName. A module "Lamp" whose parent has no parent and is named "Bus" gives
        /// "Bus/Lamp".
        /// </summary>
        private string CreatePathForModule(Module m)
        {
            if (m.moduleClassNum == ModuleClassEnum.Controllers)
            {
                return m.moduleModeName;
            }

            if (m.ParentModule == null)
            {
                return m.FriendlyName;
            }

            return CreatePathForModule(m.ParentModule) + "/" + m.FriendlyName;
        }

        /// <summary>
        /// Appends details and then recursively each setting whose parent is details.ID, in the
        /// order they appear in module.Settings. The recursion goes as deep as the longest parent
        /// chain.
        /// </summary>
        private void CreateSettingsOrderedList(Config details, Module module)
        {
            OrderedSettings.Add(details);
            var children = module.Settings.Where(x => x.parent == details.ID);
            foreach (var child in children)
            {
                CreateSettingsOrderedList(child, module);
            }
        }

        /// <summary>
        /// Brings the list rows in line with the settings' availability. It inserts rows for
        /// available settings that have none, removes rows of settings that became unavailable, and
        /// leaves existing rows as they are. Before that it moves locked settings to the end of the
        /// list it was given.
        /// </summary>
        private void UpdateListViewItems(List<Config> settings, Module module)
        {
            int i = 0;
            // defaultSettings is the same list object as the argument, so the remove and add below
            // reorder the caller's list, normally OrderedSettings, in place.
            List<Config> defaultSettings = settings;
            // Selects locked settings: the current user level is above the setting's level and the
            // value still equals its preset. SetListViewItem greys these rows and
            // listView_SubItemClicked refuses to edit them, so all three tests must stay the same.
            var defaultSetts = (defaultSettings.Where(setting => (setting.value == setting.preset) && (((int)Globals.selUserLevel > setting.userLevel) && ((int)Globals.selUserLevel != setting.userLevel)))).ToList();

            // Removing and then re-appending moves the locked settings to the end while keeping
            // their relative order. [A, L1, B, L2] with L1 and L2 locked becomes [A, B, L1, L2].
            foreach (var defaultSett in defaultSetts)
            {
                defaultSettings.Remove(defaultSett);
            }

            foreach (var defaultSett in defaultSetts)
            {
                defaultSettings.Add(defaultSett);
            }

            // Rows are matched to settings by reference. Every row must be a SettingListViewItem
            // for the cast, and SingleOrDefault throws if one setting has two rows.
            foreach (Config setting in defaultSettings)
            {
                // check if it already exists in the list
                ListViewItem temp = listView_settings.Items.Cast<SettingListViewItem>().SingleOrDefault(x => x.Setting == setting);

                // if it's available and does't exist, add to ListView
                if (setting.IsAvailable())
                {
                    // Only settings without a row get a new one. An existing row keeps its texts,
                    // which setting_valueChanged refreshes separately through SetListViewItem.
                    if (temp == null)
                    {
                        SettingListViewItem lvi = new SettingListViewItem(setting.name);
                        lvi.Setting = setting;
                        lvi.UseItemStyleForSubItems = false;

                        // These module type and setting ID pairs are never shown. Because continue
                        // also skips i++, a skipped setting takes no insert position.
                        if (setting.ID == 32 && (setting.parentModule.moduleType == 86 || setting.parentModule.moduleType == 32) ||
                            setting.ID == 42 && (setting.parentModule.moduleType == 86 || setting.parentModule.moduleType == 32) ||
                            setting.ID == 43 && (setting.parentModule.moduleType == 86 || setting.parentModule.moduleType == 32) ||
                            (setting.parentModule.moduleType == 82 && setting.ID == 3) || 
                            (setting.ID == 9 && setting.parentModule.moduleType == 43))
                        {
                            // Hide the options for Exterior modules, as they are deprecated.
                            // e.g. deprecated for Image Sweep.
                            // Schedule is deprecated for Image Sweep and Timer modules.
                            // Priority is deprecated for old timer modules, which have been updated to a different module type. 
                            continue;
                        }
                        else
                        {
                            // Inserting at i keeps the rows in list order, because i counts the
                            // available, shown settings passed so far, whether newly inserted or
                            // already present. SetListViewItem must follow the insert so the row
                            // has its three sub-items and texts.
                            listView_settings.Items.Insert(i, lvi);
                            SetListViewItem(setting, lvi);
                        }


                    }
                    // An existing row also advances i, so a new row lands after the rows of
                    // settings that come before it.
                    i++;
                }
                else
                {
                    // if it's unavailable and it exists, remove from ListView
                    if (!setting.IsAvailable() && temp != null)
                    {
                        // A setting that became unavailable loses its row. It returns through the
                        // branch above once it is available again.
                        listView_settings.Items.Remove(temp);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for Yes. No, Cancel or closing the box all return false, and
        /// setting_valueChanged then skips the refresh and the SettingValueChanged event.
        /// </summary>
        public bool ManuCodeChange()
        {
            if ((MessageBox.Show("Changing the Manufacturer code will result in the unallocation of Global Output Functions for all Lamps. Are you sure you want to proceed?", "Confirmation", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation) == DialogResult.Yes))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fills one row from its setting: name, display value, units, tooltip and colours. Colour
        /// types paint the value cell in the colour itself, and locked settings grey out the whole
        /// row. It adds missing sub-items first, so it works both on a new row and on one refreshed
        /// after a value change.
        /// </summary>
        public void SetListViewItem(Config setting, SettingListViewItem listViewItem)
        {
            string settingDisplayValue = "...";
            string settingDisplayUnits = "";
            string settingDisplayValueLevel = setting.userLevel != 255 ? setting.userLevel.ToString() : "";
            string settingDisplayValueMin = "";
            string settingDisplayValueMax = "";
            // The out values replace the defaults set above. Unhandled types or unparsable values
            // show "..." with no units or bounds.
            GetSettingDisplayStrings(setting, out settingDisplayValue, out settingDisplayValueMin, out settingDisplayValueMax, out settingDisplayUnits);

            Color valueColor = Color.DimGray;
            // Only the two colour types change the value cell's colour; every other type keeps
            // DimGray.
            switch (setting.typeEnum)
            {
                case DataTypeEnum.colour:
                    {
                        ColourType colourType = (ColourType)setting.valueObject;
                        valueColor = colourType.Colour;
                        settingDisplayValue = colourType.ToString();
                        settingDisplayUnits = setting.units;
                        break;
                    }
                case DataTypeEnum.hsColour:
                    {
                        ColourType hsColourType = (ColourType)setting.valueObject;
                        Color col = new Color();
                        // Bit 0 of alpha marks an indexed colour. Each channel is scaled to three
                        // quarters, so R 200 shows as 150, and alpha is forced to 255 so the cell
                        // is opaque.
                        if ((hsColourType.Colour.A & 1) > 0)
                        {
                            // indexed : use R for disp colour channel, and dim it to show that it's not linear
                            byte col_r = (byte)(((uint)hsColourType.Colour.R * 3u) / 4u);
                            byte col_g = (byte)(((uint)hsColourType.Colour.G * 3u) / 4u);
                            byte col_b = (byte)(((uint)hsColourType.Colour.B * 3u) / 4u);
                            col = Color.FromArgb(255, col_r, col_g, col_b);
                        }
                        else
                        {
                            // true colour
                            col = Color.FromArgb(255, hsColourType.Colour);
                        }
                        // A true colour is shown with alpha forced to 255, so the cell stays
                        // opaque whatever alpha the value carries.
                        valueColor = col;
                        settingDisplayValue = hsColourType.ToString();
                        settingDisplayUnits = setting.units;
                        break;
                    }
                default:
                    break;
            }

            // make sure the value and units subitems exist before indexing them
            while (listViewItem.SubItems.Count < 3)
            {
                // New rows from UpdateListViewItems start with only the name sub-item. This loop
                // adds the value and units sub-items so indexes 1 and 2 exist.
                listViewItem.SubItems.Add(new ListViewItem.ListViewSubItem());
            }

            listViewItem.SubItems[0].Text = setting.name;
            listViewItem.SubItems[1].Text = settingDisplayValue;
            listViewItem.SubItems[2].Text = settingDisplayUnits;

            // When the "Manufacturer Code" row shows a value, the lightbar type derived from it is
            // written into the shown module's Configs entry with ID 4. This runs every time the
            // row is filled, including when SetModule first lists it.
            if (setting.name == "Manufacturer Code" && settingDisplayValue != "")
                module.Configs.FirstOrDefault(x => x.ID == 4).value = LightBarMaps.GetLightbarType(settingDisplayValue);  //Update the lightbar type when the manu code changes

            // The tooltip is the help text with setting references resolved, then "More info: "
            // and the help URL, then the bounds. Min 0 and max 100 add "(Min: 0  Max: 100)" with
            // two spaces, and a missing bound drops its own part only.
            string toolTip = ToolTipHelper.GetToolTipText(setting.help);
            toolTip = ToolTipHelper.ReplaceToolTipSettingReferences(toolTip, setting.parentModule);
            toolTip += "\r\nMore info: ";

            string minformat = string.IsNullOrEmpty(settingDisplayValueMin) ? "" : "\r\n(Min: " + settingDisplayValueMin + " ";
            string maxformat = string.IsNullOrEmpty(settingDisplayValueMax) ? "" : " Max: " + settingDisplayValueMax + ")";

            listViewItem.ToolTipText = toolTip + ToolTipHelper.GetToolTipURL(setting.help) + minformat + maxformat;

            // The value cell's foreground comes from GetContrastingColor applied to its
            // background, so the text stays readable on colour cells.
            listViewItem.SubItems[1].BackColor = valueColor;
            listViewItem.SubItems[1].ForeColor = valueColor.GetContrastingColor();

            // Locked rows are greyed and deselected, and their tooltip is replaced with the access
            // message. The units cell is greyed explicitly because UseItemStyleForSubItems is
            // false on these rows.
            if (((int)Globals.selUserLevel > setting.userLevel) && ((int)Globals.selUserLevel != setting.userLevel) && (setting.value == setting.preset))
            {
                listViewItem.BackColor = Color.Gray;
                listViewItem.ForeColor = Color.White;
                listViewItem.ToolTipText = "Current user level does not have access to this setting.";
                listViewItem.SubItems[2].BackColor = Color.Gray;
                listViewItem.Selected = false;
            }


        }

        /// <summary>
        /// Rebuilds every row from OrderedSettings. Clearing first makes UpdateListViewItems insert
        /// all available rows anew, starting at index 0. Nothing happens while no module is shown
        /// or before a settings list was built.
        /// </summary>
        public void reloadSettingsView()
        {
            if (OrderedSettings != null && module != null)
            {
                listView_settings.Items.Clear();
                UpdateListViewItems(OrderedSettings, module);
            }
        }

        /// <summary>
        /// Enter is handled like a click on column 1 of the selected row, so it opens that
        /// setting's value editor. With zero or several rows selected it does nothing.
        /// </summary>
        private void ListView_settings_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Return) && (listView_settings.SelectedItems.Count == 1))
            {
                listView_SubItemClicked(sender, new SubItemEventArgs(listView_settings.SelectedItems[0], 1, false));
            }
        }

        /// <summary>
        /// Opens the editor for a clicked cell. Numeric, text and combo types get an inline editor
        /// over the cell through StartEditing. Colours, groups, times, byte arrays and schedules
        /// open dialogs and then call listView_SubItemEndEditing directly. Locked settings and the
        /// types grouped at the top of the switch are not editable.
        /// </summary>
        private void listView_SubItemClicked(object sender, SubItemEventArgs e)
        {
            // Only column 1, the value, and column 3 go on. -1, the name column 0 and the units
            // column 2 are ignored.
            if ((e.SubItem == -1) || (e.SubItem == 2) || (e.SubItem == (byte)0))
            {
                return;
            }

            // Do not allow to edit title
            if (e.SubItem == 3 && String.IsNullOrEmpty(e.Item.SubItems[e.SubItem].Text))
            {
                return;
            }

            string initialValue = listView_settings.Items[e.Item.Index].SubItems[e.SubItem].Text;

            // Every row is a SettingListViewItem, so the clicked item always carries its Config.
            Config setting = ((e.Item as SettingListViewItem).Setting);

            // Do not allow editing of settings when they are greyed out/disabled
            if (((int)Globals.selUserLevel > setting.userLevel) && ((int)Globals.selUserLevel != setting.userLevel) && (setting.value == setting.preset))
            {
                return;
            }

            // Column 3 gets a whole-number editor limited to 0 to 99. listView_SubItemEndEditing
            // ignores every column but 1, so nothing from it is stored there.
            if (e.SubItem == 3)
            {
                numSetting.DecimalPlaces = 0;
                numSetting.Maximum = 99;
                numSetting.Minimum = 0;
                listView_settings.StartEditing(Editors[EditNumber], e.Item, e.SubItem);
            }
            else
            {
                switch (setting.typeEnum)
                {
                    // These types have no editor here, so clicking their value does nothing.
                    case DataTypeEnum.producer:
                    case DataTypeEnum.consumerList:
                    case DataTypeEnum.css_string:
                    case DataTypeEnum.schU32:
                    case DataTypeEnum.producerU32:
                    case DataTypeEnum.consumerU32:
                    case DataTypeEnum.producerOli32:
                    case DataTypeEnum.consumerOli32:
                    case DataTypeEnum.producerPwm32:
                    case DataTypeEnum.consumerPwm32:
                    case DataTypeEnum.arrU32:
                    case DataTypeEnum.canlibCode:
                    case DataTypeEnum.arrU16:
                    case DataTypeEnum.producerAudio:
                    case DataTypeEnum.consumerAudio:
                    case DataTypeEnum.consumerListAudio:
                    case DataTypeEnum.producerColour:
                    case DataTypeEnum.consumerColour:
                        break;
                    case DataTypeEnum.deciU32:
                    case DataTypeEnum.deciU16:
                    case DataTypeEnum.deciU8:
                    case DataTypeEnum.deciS32:
                    case DataTypeEnum.deciS16:
                    case DataTypeEnum.deciS8:
                        //number, with 1 decimal place.  Parser already checks it's within max and min bounds
                        numSetting.DecimalPlaces = 1;
                        // Steps of 0.1 match the one decimal place. The value is stored as tenths
                        // when editing ends, so 12.5 becomes "125".
                        decimal increment = 0.1M;
                        numSetting.Increment = increment;
                        // The bounds are the setting's min and max converted by type, then parsed
                        // as decimal. A result that is not a number makes decimal.Parse throw and
                        // no editor opens.
                        decimal max = decimal.Parse(Converters.ReturnUsableValueByType(setting.max, setting.type, true));
                        decimal min = decimal.Parse(Converters.ReturnUsableValueByType(setting.min, setting.type, true));
                        numSetting.Maximum = max;
                        numSetting.Minimum = min;
                        (Editors[EditNumber] as NumericUpDown).Select(0, (Editors[EditNumber] as NumericUpDown).Text.Length);
                        listView_settings.StartEditing(Editors[EditNumber], e.Item, e.SubItem);
                        break;

                    // Bounds are parsed as UInt32, so a negative or non-numeric converted bound
                    // throws before the editor opens.
                    case DataTypeEnum.u32:
                    case DataTypeEnum.u16:
                    case DataTypeEnum.u8:
                    case DataTypeEnum.msUserLevel:
                        numSetting.DecimalPlaces = 0;
                        numSetting.Increment = 1;
                        UInt32 maxValue = UInt32.Parse(Converters.ReturnUsableValueByType(setting.max, setting.type, true));
                        UInt32 minValue = UInt32.Parse(Converters.ReturnUsableValueByType(setting.min, setting.type, true));
                        numSetting.Maximum = (decimal)maxValue;
                        numSetting.Minimum = (decimal)minValue;
                        (Editors[EditNumber] as NumericUpDown).Select(0, (Editors[EditNumber] as NumericUpDown).Text.Length);
                        listView_settings.StartEditing(Editors[EditNumber], e.Item, e.SubItem);
                        break;

                    case DataTypeEnum.s8:
                    case DataTypeEnum.s16:
                    case DataTypeEnum.s32:
                        numSetting.DecimalPlaces = 0;
                        numSetting.Increment = 1;
                        // Signed bounds come from frmConfigExtensions.ToInt with the setting's
                        // type, so the numeric box can go below zero.
                        numSetting.Maximum = frmConfigExtensions.ToInt(setting.max, (DataTypeEnum)setting.typeEnum);
                        numSetting.Minimum = frmConfigExtensions.ToInt(setting.min, (DataTypeEnum)setting.typeEnum);
                        (Editors[EditNumber] as NumericUpDown).Select(0, (Editors[EditNumber] as NumericUpDown).Text.Length);
                        listView_settings.StartEditing(Editors[EditNumber], e.Item, e.SubItem);
                        break;

                    // Hex values are typed as text into the text box. The end-editing handler
                    // parses them as hex and clamps them to min and max, so the numeric box's
                    // bounds set here do not limit the typed text.
                    case DataTypeEnum.hexU8:
                        numSetting.Maximum = UInt32.Parse(Converters.ReturnUsableValueByType(setting.max, "u8", true));
                        numSetting.Minimum = UInt32.Parse(Converters.ReturnUsableValueByType(setting.min, "u8", true));
                        listView_settings.StartEditing(Editors[EditText], e.Item, e.SubItem);
                        break;

                    case DataTypeEnum.hexU16:
                        numSetting.Maximum = UInt32.Parse(Converters.ReturnUsableValueByType(setting.max, "u16", true));
                        numSetting.Minimum = UInt32.Parse(Converters.ReturnUsableValueByType(setting.min, "u16", true));
                        listView_settings.StartEditing(Editors[EditText], e.Item, e.SubItem);
                        break;

                    case DataTypeEnum.hexU32:
                        numSetting.Maximum = UInt32.Parse(Converters.ReturnUsableValueByType(setting.max, "u32", true));
                        numSetting.Minimum = UInt32.Parse(Converters.ReturnUsableValueByType(setting.min, "u32", true));
                        listView_settings.StartEditing(Editors[EditText], e.Item, e.SubItem);
                        break;

                    // The colour dialog opens on the current colour. On OK the chosen Color goes
                    // straight to the end-editing handler as its value, with the text box given as
                    // the editor; Cancel leaves the setting untouched.
                    case DataTypeEnum.colour:
                        {
                            ColourType colourType = (ColourType)setting.valueObject;
                            colorPicker.Color = colourType.Colour;
                            if (colorPicker.ShowDialog() == DialogResult.OK)
                            {
                                listView_SubItemEndEditing(this, new SubItemEndEditingEventArgs(e.Item, e.SubItem, colorPicker.Color, false, true, Editors[EditText]));
                            }
                        }
                        break;

                    // After the HS picker closes, the index and dim level it holds are turned into
                    // a Color by frm_col.FromIndex. That Color is passed to the end-editing
                    // handler, which stores it as a new ColourType.
                    case DataTypeEnum.hsColour:
                        {
                            ColourType hsColourType = (ColourType)setting.valueObject;
                            // use the HS colour picker
                            var colColourPicker = new frm_col(hsColourType.Colour);
                            colColourPicker.ShowDialog();
                            
                            Color result = frm_col.FromIndex(colColourPicker.result_idx, colColourPicker.result_dim);
                            listView_SubItemEndEditing(this, new SubItemEndEditingEventArgs(e.Item, e.SubItem, result, false, true, Editors[EditText]));
                        }
                        break;

                    // The group dialog works on the setting object. The end-editing call passes
                    // the setting's current value and is marked cancelled unless the dialog
                    // returned OK. These types fall in the end handler's no-op group either way.
                    case DataTypeEnum.buttonGroup:
                    case DataTypeEnum.globalOPFuncIDs:
                    case DataTypeEnum.branelorButtonIDs:
                        bool change = false;

                        var frmGroupEdit = new frmGroupEdit(setting, modules);

                        if (frmGroupEdit.ShowDialog() == DialogResult.OK)
                        {
                            change = true;
                        }
                        else
                        {
                            change = false;
                        }

                        listView_SubItemEndEditing(this, new SubItemEndEditingEventArgs(e.Item, e.SubItem, ((Config)(e.Item as SettingListViewItem).Setting).value, !change, true, null));

                        break;

                    // Same pattern as the group types above, using the channel-aware dialog.
                    // globalOPFuncIDsChan is also in the end handler's no-op group.
                    case DataTypeEnum.globalOPFuncIDsChan:
                        bool chanChange = false;

                        var frmGroupChanEdit = new frmGroupChanEdit(setting, modules);

                        if (frmGroupChanEdit.ShowDialog() == DialogResult.OK)
                        {
                            chanChange = true;
                        }
                        else
                        {
                            chanChange = false;
                        }

                        listView_SubItemEndEditing(this, new SubItemEndEditingEventArgs(e.Item, e.SubItem, ((Config)(e.Item as SettingListViewItem).Setting).value, !chanChange, true, null));

                        break;

                    // Offers a blank entry plus one comboMod per module of type 11. sel is the
                    // 1-based position of the area whose name matches the cell text, or 0, the
                    // blank, when none does; for areas [X, Y] and cell "Y", sel is 2.
                    case DataTypeEnum.areaID:
                        cboArea.Items.Clear();
                        cboArea.Items.Add("");
                        var areas = modules.Where(x => x.moduleType == 11);
                        int j = 0;
                        int sel = 0;
                        foreach (var area in areas)
                        {
                            cboArea.Items.Add(new comboMod() { text = area.FriendlyName, module = area });
                            if (area.FriendlyName == e.Item.SubItems[e.SubItem].Text.ToString())
                            {
                                sel = j + 1;
                            }
                            j++;
                        }
                        cboArea.SelectedIndex = sel;
                        // The combo is parented to the list view and hidden so that StartEditing
                        // can position it over the cell. DroppedDown then opens its list at once.
                        cboArea.Parent = listView_settings;
                        cboArea.Visible = false;
                        listView_settings.StartEditing(Editors[EditArea], e.Item, e.SubItem);
                        cboArea.DroppedDown = true;
                        break;

                    // The loop climbs from the setting's module to the first ancestor with a child
                    // of type 85. The screens offered are then all modules of type 85 with mode
                    // number 0, and the current one is picked by name as for areas.
                    case DataTypeEnum.branelorScreenID:
                        cboArea.Items.Clear();
                        cboArea.Items.Add("");
                        Module a = setting.parentModule;
                        while (a.Children.Count(x => x.moduleType == 85) == 0)  //Get the MCSS parent we are currently under
                            a = a.ParentModule;

                        var branelorScreens = modules.Where(x => x.moduleType == 85 && x.moduleModeNum == 0);
                        int z = 0;
                        int branelor = 0;
                        foreach (var branelorScreen in branelorScreens)
                        {
                            cboArea.Items.Add(new comboMod() { text = branelorScreen.FriendlyName, module = branelorScreen });
                            if (branelorScreen.FriendlyName == e.Item.SubItems[e.SubItem].Text.ToString())
                            {
                                branelor = z + 1;
                            }
                            z++;
                        }
                        cboArea.SelectedIndex = branelor;
                        cboArea.Parent = listView_settings;
                        cboArea.Visible = false;
                        listView_settings.StartEditing(Editors[EditArea], e.Item, e.SubItem);
                        cboArea.DroppedDown = true;
                        break;

                    // "1" and "True" both count as true. Index 0 is True and index 1 is False.
                    case DataTypeEnum.bool_t:
                    case DataTypeEnum.msStyleGroup:
                        bool boolvalue = setting.value == "1" || setting.value == "True";
                        cboBool.Items.Clear();
                        cboBool.Items.Add("True");
                        cboBool.Items.Add("False");
                        // Setting must be assigned before SelectedIndex, because changing the
                        // index fires cboBool_SelectedIndexChanged, which writes to that setting.
                        // As a result a stored "True" is rewritten as "1" as soon as the editor
                        // opens.
                        cboBool.Setting = setting;
                        cboBool.SelectedIndex = boolvalue ? 0 : 1;
                        listView_settings.StartEditing(Editors[EditBool], e.Item, e.SubItem);
                        cboBool.DroppedDown = true;
                        break;

                    case DataTypeEnum.enum_t:
                        // An enum without pairs has nothing to choose from, so no editor opens.
                        if (setting.enumPairs == null || setting.enumPairs.Count == 0)
                        {
                            break;
                        }

                        cboEnum.Setting = setting;
                        cboEnum.Visible = false;
                        cboEnum.DropDownStyle = ComboBoxStyle.DropDown;
                        // Typing filters the items to pairs whose description contains the text
                        // case-insensitively, or whose number contains it. The list is then
                        // reopened, and the text, lowered, and the caret are put back with the
                        // rest of the text selected.
                        cboEnum.TextUpdate += (fr, args) =>
                        {
                            string searchText = cboEnum.Text.ToLower();
                            int selected = cboEnum.SelectionStart;

                            cboEnum.Items.Clear();
                            foreach (enumPairType pair in setting.enumPairs)
                            {
                                if (pair.description.ToLower().Contains(searchText) || pair.value.ToString().Contains(searchText))
                                {
                                    cboEnum.Items.Add(pair.value.ToString() + " - " + pair.description);
                                }
                            }
                            cboEnum.DroppedDown = true;
                            cboEnum.Text = searchText;
                            cboEnum.SelectionStart = selected;
                            cboEnum.SelectionLength = cboEnum.Text.Length - selected;
                        };

                        cboEnum.Items.Clear();
                        foreach (enumPairType pair in setting.enumPairs)
                        {
                            // For module types 86 and 32, a "Default Image" pair with value 0 is
                            // changed to 255 on the pair object itself, so the change stays in
                            // setting.enumPairs. GetSettingDisplayStrings maps a stored 0 to the
                            // same 255.
                            if (setting.parentModule.moduleType == 86 || setting.parentModule.moduleType == 32) //added default image display if 0 is set
                            {
                                if (setting.name.Contains("Default Image") && pair.value == 0)
                                {
                                    pair.value = 255;
                                }
                            }

                            // Items read "value - description". The selection handler and the
                            // end-editing handler both store the part before the first '-'.
                            cboEnum.Items.Add(pair.value.ToString() + " - " + pair.description);
                        }

                        if (setting.value != null)
                        {
                            cboEnum.SelectedItem = setting.value.Trim();
                        }

                        listView_settings.StartEditing(Editors[EditEnum], e.Item, e.SubItem);
                        cboEnum.DroppedDown = true;
                        break;

                    // Sorts by make name with names in order inside each make. The second OrderBy
                    // is stable, so it becomes the main key and the first one orders ties: (B,
                    // "a"), (A, "z"), (A, "b") becomes A b, A z, B a.
                    case DataTypeEnum.conPoint:
                        cboEnum.Setting = setting;
                        cboEnum.Visible = false;
                        cboEnum.Items.Clear();
                        List<canlib_conpoint> LCDConPoints = canlib.conpoints.OrderBy(x => x.Name).OrderBy(x => canlib.makes[(int)x.Make].Name).ToList();

                        foreach (canlib_conpoint conPoint in LCDConPoints)
                        {
                            // Items.Add returns the new item's index. The entry whose ID equals
                            // the stored value is selected, which writes that same ID back through
                            // cboEnum_SelectedIndexChanged.
                            int predtextindex = cboEnum.Items.Add(conPoint.ID.ToString() + " - " + canlib.makes[(int)conPoint.Make].Name + " " + conPoint.Name);

                            if (setting.value?.Trim() == conPoint.ID.ToString())
                            {
                                cboEnum.SelectedIndex = predtextindex;
                            }

                        }

                        listView_settings.StartEditing(Editors[EditEnum], e.Item, e.SubItem);
                        cboEnum.DroppedDown = true;
                        break;

                    case DataTypeEnum.ipAddress:
                        listView_settings.StartEditing(Editors[EditText], e.Item, e.SubItem);
                        break;

                    // The day/time dialog works on the setting. Its stored value is then passed to
                    // the end handler, cancelled unless the dialog returned OK, and that handler
                    // stores the text again for the three seconds types.
                    case DataTypeEnum.daySecsU32:
                    case DataTypeEnum.timeSecsU32:
                    case DataTypeEnum.timeSecsU16:
                    case DataTypeEnum.timeSecsDeciU16:
                        bool succeeded = StartTimeDayEditor(setting);
                        listView_SubItemEndEditing(this, new SubItemEndEditingEventArgs(e.Item, e.SubItem, setting.value, !succeeded, true, null));
                        break;

                    case DataTypeEnum.string_t:
                        // The setting's max is the string's length limit. It must convert to an
                        // integer, or int.Parse throws before the editor opens.
                        int maxLength = int.Parse(Converters.ReturnUsableValueByType(setting.max, setting.type, true));
                        txtSetting.MaxLength = maxLength;
                        listView_settings.StartEditing(Editors[EditText], e.Item, e.SubItem);
                        break;

                    case DataTypeEnum.arrU8:
                        {
                            frmMegEdit frm = new frmMegEdit(setting);
                            if (frm.ShowDialog() == DialogResult.OK)
                            {
                                // On OK the end-editing call is made with Cancel set, so
                                // listView_SubItemEndEditing returns at once, and the value stays
                                // as the dialog left it.
                                listView_SubItemEndEditing(this, new SubItemEndEditingEventArgs(e.Item, e.SubItem, ((Config)(e.Item as SettingListViewItem).Setting).value, true, true, null));
                            }
                        }
                        break;

                    case DataTypeEnum.arrSchU32L:
                    case DataTypeEnum.arrSchU32E:
                        {
                            frmScheduleEdit frm = new frmScheduleEdit(setting);
                            if (frm.ShowDialog() == DialogResult.OK)
                            {
                                listView_SubItemEndEditing(this, new SubItemEndEditingEventArgs(e.Item, e.SubItem, ((Config)(e.Item as SettingListViewItem).Setting).value, true, true, null));
                            }
                        }
                        break;

                    case DataTypeEnum.css_arr:
                        // css_arr values cannot be edited, and clicking one throws.
                        throw new Exception("Unhandled DataTypeEnum." + DataTypeEnum.css_arr.ToString());

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Turns the editor's text, or e.value for colours, into the stored value of the row's
        /// setting. Cancelled edits and any column other than 1 return at once. Text that fails to
        /// parse leaves the setting unchanged, and numbers outside min and max are clamped to the
        /// nearer bound.
        /// </summary>
        private void listView_SubItemEndEditing(object sender, SubItemEndEditingEventArgs e)
        {
            if (e.Cancel) return;

            if (e.SubItem != 1) return;

            Config a = (e.Item as SettingListViewItem).Setting as Config;
            string DisplayText = e.DisplayText;
            switch (a.typeEnum)
            {
                // These types either have no editor or are fully handled by a dialog, so nothing
                // is stored here.
                case DataTypeEnum.producer:
                case DataTypeEnum.consumerList:
                case DataTypeEnum.arrU8:
                case DataTypeEnum.arrSchU32L:
                case DataTypeEnum.css_string:
                case DataTypeEnum.schU32:
                case DataTypeEnum.css_arr:
                case DataTypeEnum.producerU32:
                case DataTypeEnum.consumerU32:
                case DataTypeEnum.producerOli32:
                case DataTypeEnum.consumerOli32:
                case DataTypeEnum.arrSchU32E:
                case DataTypeEnum.producerPwm32:
                case DataTypeEnum.consumerPwm32:
                case DataTypeEnum.arrU32:
                case DataTypeEnum.msStyleGroup:
                case DataTypeEnum.timeSecsDeciU16:
                case DataTypeEnum.canlibCode:
                case DataTypeEnum.arrU16:
                case DataTypeEnum.producerAudio:
                case DataTypeEnum.consumerAudio:
                case DataTypeEnum.consumerListAudio:
                case DataTypeEnum.producerColour:
                case DataTypeEnum.consumerColour:
                case DataTypeEnum.buttonGroup:
                case DataTypeEnum.globalOPFuncIDs:
                case DataTypeEnum.globalOPFuncIDsChan:
                case DataTypeEnum.branelorButtonIDs:
                    break;
                case DataTypeEnum.bool_t:
                    // The comparison ignores case, and any other text stores "0".
                    a.value = DisplayText.ToUpper() == "TRUE" ? "1" : "0";
                    break;
                case DataTypeEnum.areaID:
                case DataTypeEnum.branelorScreenID:
                    // The blank first entry leaves the stored link as it was. Any other entry is a
                    // comboMod, whose module becomes the new ModuleLinkType value.
                    ComboBox cb = e.C as ComboBox;
                    if (cb != null && cb.SelectedItem != "")
                    {
                        var data = (comboMod)cb.SelectedItem;
                        a.valueObject = new ModuleLinkType(data.module);
                    }
                    break;

                case DataTypeEnum.enum_t:
                case DataTypeEnum.conPoint:
                    if (a.parentModule.moduleType == 86 || a.parentModule.moduleType == 32 ) //added default image display if 0 is set
                    {
                        if (a.name.Contains("Default Image") && a.value == "0")
                        {
                            a.value = "255";
                        }
                    }

                    // Stores the text before the first '-', trimmed, so "12 - Flash" stores "12".
                    string Valeur = DisplayText.Split('-')[0].Trim();
                    a.value = Valeur;
                    break;

                case DataTypeEnum.colour:
                case DataTypeEnum.hsColour:
                    // A colour edit with no value leaves the setting unchanged.
                    if (e.value == null) break;
                    Color colValue = (Color)e.value;
                    a.valueObject = new ColourType(colValue);             
                    break;

                case DataTypeEnum.daySecsU32:
                case DataTypeEnum.timeSecsU32:
                case DataTypeEnum.timeSecsU16:
                    // These types are stored as the text given; the day/time dialog path passes
                    // the setting's own value here.
                    a.value = DisplayText;
                    break;

                case DataTypeEnum.u32:
                case DataTypeEnum.u16:
                case DataTypeEnum.u8:
                case DataTypeEnum.msUserLevel:
                    // Parsing as UInt64 lets a number above the uint range be clamped to max
                    // instead of rejected. With max "255", typed "300" stores "255". Negative text
                    // does not parse, so nothing changes.
                    if (!UInt64.TryParse(DisplayText, out UInt64 valu))
                        return;
                    uint minu = frmConfigExtensions.ToUint(a.min);
                    uint maxu = frmConfigExtensions.ToUint(a.max);
                    if (valu > maxu) valu = maxu;
                    if (valu < minu) valu = minu;
                    a.value = ((UInt32)valu).ToString();
                    break;

                case DataTypeEnum.s8:
                case DataTypeEnum.s16:
                case DataTypeEnum.s32:
                    // Int64 parsing likewise lets numbers beyond the int range reach the clamp.
                    // With min "-100", typed "-500" stores "-100".
                    if (!Int64.TryParse(DisplayText, out Int64 vals))
                        return;
                    int mins = frmConfigExtensions.ToInt(a.min, (DataTypeEnum)a.typeEnum);
                    int maxs = frmConfigExtensions.ToInt(a.max, (DataTypeEnum)a.typeEnum);
                    if (vals > maxs) vals = maxs;
                    if (vals < mins) vals = mins;
                    a.value = ((Int32)vals).ToString();
                    break;
                case DataTypeEnum.hexU32:
                case DataTypeEnum.hexU16:
                case DataTypeEnum.hexU8:
                    // Upper-casing first means "0x1f", "0X1F" and "1F" all parse to 31. The value
                    // is stored in decimal as "31", and text with more than eight hex digits does
                    // not parse, leaving the setting unchanged.
                    if (!UInt32.TryParse(DisplayText.ToUpper().Replace("0X", ""), System.Globalization.NumberStyles.HexNumber, null, out UInt32 valuu))
                        return;
                    uint minuu = frmConfigExtensions.ToUint(a.min);
                    uint maxuu = frmConfigExtensions.ToUint(a.max);
                    if (valuu > maxuu) valuu = maxuu;
                    if (valuu < minuu) valuu = minuu;
                    a.value = valuu.ToString();
                    break;

                case DataTypeEnum.deciU32:
                case DataTypeEnum.deciU16:
                case DataTypeEnum.deciU8:
                    // Bounds are stored tenths divided by ten. The clamped value is multiplied by
                    // ten and truncated by the cast, so "12.34" stores "123"; with max "500",
                    // typed "60" stores "500".
                    if (!decimal.TryParse(DisplayText, out decimal valuDeci))
                        return;
                    decimal minuDeci = (decimal)frmConfigExtensions.ToUint(a.min) / 10;
                    decimal maxuDeci = (decimal)frmConfigExtensions.ToUint(a.max) / 10;
                    if (valuDeci > maxuDeci) valuDeci = maxuDeci;
                    if (valuDeci < minuDeci) valuDeci = minuDeci;
                    a.value = ((UInt32)(valuDeci * 10M)).ToString();
                    break;

                case DataTypeEnum.deciS32:
                case DataTypeEnum.deciS16:
                case DataTypeEnum.deciS8:
                    // All three signed sizes read their bounds as s32. The cast truncates toward
                    // zero, so "-3.25" stores "-32".
                    if (!decimal.TryParse(DisplayText, out decimal valDeci))
                        return;
                    decimal mins32 = (decimal)frmConfigExtensions.ToInt(a.min, DataTypeEnum.s32) / 10;
                    decimal maxs32 = (decimal)frmConfigExtensions.ToInt(a.max, DataTypeEnum.s32) / 10;
                    if (valDeci > maxs32) valDeci = maxs32;
                    if (valDeci < mins32) valDeci = mins32;
                    a.value = ((Int32)(valDeci * 10M)).ToString();
                    break;

                case DataTypeEnum.ipAddress:
                    // Text that is not a valid IP address leaves the value unchanged. A valid
                    // address is stored in IPAddress.ToString form.
                    if (!System.Net.IPAddress.TryParse(DisplayText, out IPAddress ipstr))
                        return;
                    a.value = ipstr.ToString();
                    break;

                case DataTypeEnum.string_t:
                    // The text box's MaxLength, set when editing started, already limits the
                    // length.
                    a.value = DisplayText;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Handles valueChanged from every listed setting and config. A manufacturer code change
        /// that carries a value object needs confirmation first. Once accepted, or for any other
        /// setting, it refreshes that setting's row, re-runs the list update, clears the LED
        /// assignments after a manufacturer code change, and raises SettingValueChanged.
        /// </summary>
        public void setting_valueChanged(object sender, Config e)
        {
            Config a = e;
            bool pass = true;

            if (e.name.ToLower().Contains("manufacturer code"))
            {
                if (e.valueObject != null)
                {
                    pass = ManuCodeChange();
                }
            }

            if (pass)
            {
                // Configs have no row, so temp is null for them and only the list update below
                // runs.
                ListViewItem temp = listView_settings.Items.Cast<SettingListViewItem>().FirstOrDefault(x => x.Setting == e);

                if(temp != null)
                {
                    SetListViewItem(a, (SettingListViewItem)temp);
                }

                // One value can change whether other settings are available or locked, so rows are
                // added or removed for the whole list, not only this setting.
                UpdateListViewItems(OrderedSettings, module);

                // The LED reset runs after the refresh and before SettingValueChanged, so
                // listeners see the cleared channel assignments.
                if (e.name.ToLower().Contains("manufacturer code"))
                {
                    deselectAllLEDs(e);
                }

                SettingValueChanged?.Invoke(this, e);
            }
        }

        /// <summary>
        /// For each direct child of the changed setting's module, sets IsEnabled to false. Where
        /// the child has a globalOPFuncIDsChan setting, its value is emptied and it gets an empty
        /// channel list. Deeper descendants are not touched.
        /// </summary>
        public void deselectAllLEDs(Config mods)
        {
            foreach (Module mod in mods.parentModule.Children)
            {
                mod.IsEnabled = false;

                Config opIDs = mod.Settings.Find(x => x.typeEnum == DataTypeEnum.globalOPFuncIDsChan);

                if (opIDs != null)
                {
                    opIDs.value = "";
                    opIDs.valueObject = new globalOPFuncIDChanType(new globalOPFuncIDChanType.opFuncModChan[] { });
                }
                
            }
        }

        /// <summary>
        /// Turns a setting's stored value, min and max into display text and picks its units. The
        /// value defaults to "..." and the other three to empty for unhandled types or text that
        /// fails to parse. Only some types set units; others return units empty even when
        /// setting.units has text.
        /// </summary>
        public void GetSettingDisplayStrings(Config setting, out string Value, out string min, out string max, out string units)
        {
            string settingDisplayValue = "...";
            string settingDisplayValueMin = "";
            string settingDisplayValueMax = "";
            string setingDisplayUnits = "";
            switch (setting.typeEnum)
            {
                case DataTypeEnum.u32:
                case DataTypeEnum.u16:
                case DataTypeEnum.u8:
                case DataTypeEnum.msUserLevel:
                    // Each part is parsed separately, so a bad max still leaves the value and min
                    // shown.
                    if (uint.TryParse(setting.value, out uint valueU))
                        settingDisplayValue = valueU.ToString();

                    if (uint.TryParse(setting.min, out uint minU))
                        settingDisplayValueMin = minU.ToString();

                    if (uint.TryParse(setting.max, out uint maxU))
                        settingDisplayValueMax = maxU.ToString();

                    setingDisplayUnits = setting.units;
                    break;

                case DataTypeEnum.s8:
                case DataTypeEnum.s16:
                case DataTypeEnum.s32:
                    settingDisplayValue = frmConfigExtensions.ToInt(setting.value, (DataTypeEnum)setting.typeEnum).ToString();
                    settingDisplayValueMin = frmConfigExtensions.ToInt(setting.min, (DataTypeEnum)setting.typeEnum).ToString();
                    settingDisplayValueMax = frmConfigExtensions.ToInt(setting.max, (DataTypeEnum)setting.typeEnum).ToString();
                    setingDisplayUnits = setting.units;
                    break;

                case DataTypeEnum.enum_t:
                    // A stored 0 on a "Default Image" setting of module type 86 or 32 is looked up
                    // as 255, matching the pairs changed during editing. A missing pair list or an
                    // unmatched value shows "...".
                    if (!int.TryParse(setting.value, out int enumVal))
                        break;
                    if (setting.parentModule.moduleType == 86 || setting.parentModule.moduleType == 32) //added default image display if 0 is set
                    {
                        if (setting.name.Contains("Default Image") && enumVal == 0)
                        {
                            enumVal = 255;
                        }
                    }
                    enumPairType pair = setting.enumPairs?.FirstOrDefault(x => x.value == enumVal);
                    if (pair == null)
                        break;
                    settingDisplayValue = pair.value.ToString() + " - " + pair.description;
                    break;
                case DataTypeEnum.conPoint:
                    if (!int.TryParse(setting.value, out int conPointIdx))
                        break;

                    // Shows "ID - Make Name". An ID with no matching connection point shows "...".
                    canlib_conpoint conPoint = canlib.conpoints.FirstOrDefault(x => x.ID == conPointIdx);
                    if (conPoint == null)
                        break;
                    settingDisplayValue = conPoint.ID.ToString() + " - " + canlib.makes[(int)conPoint.Make].Name + " " + conPoint.Name;
                    break;
                case DataTypeEnum.areaID:
                case DataTypeEnum.branelorScreenID:
                    // areaID and branelorScreenID require a ModuleLinkType value object.
                    ModuleLinkType mod = (ModuleLinkType)setting.valueObject;
                    Module areaModule = mod.Module;
                    // A link without a module shows "...".
                    if (areaModule == null)
                        break;

                    settingDisplayValue = areaModule.FriendlyName;
                    break;

                case DataTypeEnum.arrU8:
                    // A byte array shows its stored text, or "..." when empty or null, together
                    // with the setting's units.
                    settingDisplayValue = setting.value?.Length > 0 ? setting.value : "...";
                    setingDisplayUnits = setting.units;   //Display the 'bytes' string
                    break;

                case DataTypeEnum.timeSecsU32:
                case DataTypeEnum.timeSecsU16:
                    // Seconds are shown as days.hours:minutes:seconds, so 90061 gives
                    // "01.01:01:01".
                    if (int.TryParse(setting.value, out int value))
                    {
                        TimeSpan t = new TimeSpan(0, 0, 0, value);
                        settingDisplayValue = t.ToString(@"dd\.hh\:mm\:ss");
                        setingDisplayUnits = "dd.HH:mm:ss";
                    }
                    if (int.TryParse(setting.min, out int minSecs))
                    {
                        TimeSpan t = new TimeSpan(0, 0, 0, minSecs);
                        settingDisplayValueMin = t.ToString(@"dd\.hh\:mm\:ss");
                    }
                    if (int.TryParse(setting.max, out int maxSecs))
                    {
                        TimeSpan t = new TimeSpan(0, 0, 0, maxSecs);
                        settingDisplayValueMax = t.ToString(@"dd\.hh\:mm\:ss");
                    }
                    break;

                // The stored value is in tenths of a second, and days holds whole seconds after
                // Convert.ToInt32 rounds. With "127", 12.7 rounds to 13 and ms is -300, so the
                // TimeSpan is 12.7 s and shows "00:00:12:700".
                case DataTypeEnum.timeSecsDeciU16:
                    if (decimal.TryParse(setting.value, out decimal valueD))
                    {
                        valueD = valueD / 10;  //We're just showing it in a more accurate timespan
                        int days = Convert.ToInt32(valueD);
                        int ms = Convert.ToInt32((valueD - (decimal)days) * 1000);
                        TimeSpan t = new TimeSpan(0, 0, 0, days, ms);
                        settingDisplayValue = t.ToString(@"hh\:mm\:ss\:fff").ToString();
                        setingDisplayUnits = "HH:mm:ss:fff";
                    }
                    if (decimal.TryParse(setting.min, out decimal minD))
                    {
                        minD = minD / 10;
                        int days = Convert.ToInt32(minD);
                        int ms = Convert.ToInt32((minD - (decimal)days) * 1000);
                        TimeSpan t = new TimeSpan(0, 0, 0, days, ms);
                        settingDisplayValueMin = t.ToString(@"hh\:mm\:ss\:fff").ToString();
                    }
                    if (decimal.TryParse(setting.max, out decimal maxD))
                    {
                        maxD = maxD / 10;
                        int days = Convert.ToInt32(maxD);
                        int ms = Convert.ToInt32((maxD - (decimal)days) * 1000);
                        TimeSpan t = new TimeSpan(0, 0, 0, days, ms);
                        settingDisplayValueMax = t.ToString(@"hh\:mm\:ss\:fff").ToString();
                    }
                    break;

                case DataTypeEnum.daySecsU32:
                    // Same seconds format as timeSecsU32, applied to value, min and max.
                    if (int.TryParse(setting.value, out int date))
                    {
                        TimeSpan t = new TimeSpan(0, 0, 0, date);
                        settingDisplayValue = t.ToString(@"dd\.hh\:mm\:ss");
                        setingDisplayUnits = "dd.HH:mm:ss";
                    }
                    if (int.TryParse(setting.min, out int datemin))
                    {
                        TimeSpan t = new TimeSpan(0, 0, 0, datemin);
                        settingDisplayValueMin = t.ToString(@"dd\.hh\:mm\:ss");
                    }
                    if (int.TryParse(setting.max, out int datemax))
                    {
                        TimeSpan t = new TimeSpan(0, 0, 0, datemax);
                        settingDisplayValueMax = t.ToString(@"dd\.hh\:mm\:ss");
                    }
                    break;

                case DataTypeEnum.bool_t:
                case DataTypeEnum.msStyleGroup:
                    // Any value other than "1" or "True", including null, shows "False".
                    settingDisplayValue = (setting.value == "1" || setting.value == "True") ? "True" : "False";
                    break;

                case DataTypeEnum.ipAddress:
                    if (!IPAddress.TryParse(setting.value, out IPAddress ipstr))
                        break;
                    settingDisplayValue = ipstr.ToString();
                    break;

                case DataTypeEnum.hexU8:
                    // Hex types show "0x" plus two, four or eight upper-case digits, so "31" shows
                    // as "0x1F". A value outside the type's range fails to parse and shows "...".
                    if (byte.TryParse(setting.value, out byte art))
                    {
                        settingDisplayValue = "0x" + art.ToString("X2");
                    }
                    if (byte.TryParse(setting.min, out byte mq))
                    {
                        settingDisplayValueMin = "0x" + mq.ToString("X2");
                    }
                    if (byte.TryParse(setting.max, out byte mt))
                    {
                        settingDisplayValueMax = "0x" + mt.ToString("X2");
                    }
                    setingDisplayUnits = setting.units;
                    break;

                case DataTypeEnum.hexU16:
                    if (ushort.TryParse(setting.value, out ushort u))
                    {
                        settingDisplayValue = "0x" + u.ToString("X4");
                    }
                    if (ushort.TryParse(setting.min, out ushort h))
                    {
                        settingDisplayValueMin = "0x" + h.ToString("X4");
                    }
                    if (ushort.TryParse(setting.max, out ushort m))
                    {
                        settingDisplayValueMax = "0x" + m.ToString("X4");
                    }
                    setingDisplayUnits = setting.units;
                    break;

                case DataTypeEnum.hexU32:
                    if (uint.TryParse(setting.value, out uint value3))
                    {
                        settingDisplayValue = "0x" + value3.ToString("X8");
                    }
                    if (uint.TryParse(setting.min, out uint min3))
                    {
                        settingDisplayValueMin = "0x" + min3.ToString("X8");
                    }
                    if (uint.TryParse(setting.max, out uint max3))
                    {
                        settingDisplayValueMax = "0x" + max3.ToString("X8");
                    }
                    setingDisplayUnits = setting.units;
                    break;

                case DataTypeEnum.deciU32:
                case DataTypeEnum.deciU16:
                case DataTypeEnum.deciU8:
                case DataTypeEnum.deciS8:
                case DataTypeEnum.deciS16:
                case DataTypeEnum.deciS32:
                    // s is the signed byte width, 1, 2 or 4, passed to ToInt; unsigned types use
                    // ToUint instead. Either way the result is divided by ten, so a raw 125 shows
                    // as 12.5.
                    int s = setting.typeEnum == DataTypeEnum.deciS8 ? 1 : (setting.typeEnum == DataTypeEnum.deciS16 ? 2 : (setting.typeEnum == DataTypeEnum.deciS32 ? 4 : 0));
                    bool sign = !(setting.typeEnum == DataTypeEnum.deciU8 || setting.typeEnum == DataTypeEnum.deciU16 || setting.typeEnum == DataTypeEnum.deciU32);
                    if (sign)
                    {
                        settingDisplayValue = ((decimal)frmConfigExtensions.ToInt(setting.value, s) / 10).ToString();
                        setingDisplayUnits = setting.units;
                        settingDisplayValueMin = ((decimal)frmConfigExtensions.ToInt(setting.min, s) / 10).ToString();
                        settingDisplayValueMax = ((decimal)frmConfigExtensions.ToInt(setting.max, s) / 10).ToString();
                    }
                    else
                    {
                        settingDisplayValue = ((decimal)frmConfigExtensions.ToUint(setting.value) / 10).ToString();
                        setingDisplayUnits = setting.units;
                        settingDisplayValueMin = ((decimal)frmConfigExtensions.ToUint(setting.min) / 10).ToString();
                        settingDisplayValueMax = ((decimal)frmConfigExtensions.ToUint(setting.max) / 10).ToString();
                    }
                    break;

                case DataTypeEnum.colour:
                    // The value object must be a ColourType, or the cast throws.
                    ColourType colorType = (ColourType)setting.valueObject;
                    settingDisplayValue = colorType.ToString();
                    setingDisplayUnits = setting.units;
                    break;

                case DataTypeEnum.hsColour:
                    ColourType hsColorType = (ColourType)setting.valueObject;
                    settingDisplayValue = hsColorType.ToString();
                    setingDisplayUnits = setting.units;
                    break;

                case DataTypeEnum.buttonGroup:
                case DataTypeEnum.branelorButtonIDs:
                    // Names are joined with ", " and the trailing separator trimmed. "[" + "A, " +
                    // "B, " becomes "[A, B]", and no groups gives "[]".
                    buttonGroupType buttonGroup = (buttonGroupType)setting.valueObject;
                    string bSelectedGroupsStr = "[";
                    foreach (Module module in buttonGroup.GetGroups())
                    {
                        bSelectedGroupsStr += module.FriendlyName + ", ";
                    }
                    bSelectedGroupsStr = bSelectedGroupsStr.TrimEnd(',', ' ');
                    bSelectedGroupsStr += "]";
                    settingDisplayValue = bSelectedGroupsStr;
                    break;

                case DataTypeEnum.globalOPFuncIDs:
                    globalOPFuncIDType global = (globalOPFuncIDType)setting.valueObject;
                    string gSelectedGroupsStr = "[";
                    foreach (Module module in global.GetGlobalOPFunc())
                    {
                        gSelectedGroupsStr += module.FriendlyName + ", ";
                    }
                    gSelectedGroupsStr = gSelectedGroupsStr.TrimEnd(',', ' ');
                    gSelectedGroupsStr += "]";
                    settingDisplayValue = gSelectedGroupsStr;
                    break;

                case DataTypeEnum.globalOPFuncIDsChan:
                    // Each entry adds the module name and its channel as a letter, 0 as 'A' and 2
                    // as 'C', giving for example "[Lamp, A, Lamp2, C]".
                    globalOPFuncIDChanType globalChan = (globalOPFuncIDChanType)setting.valueObject;
                    string gChanSelectedGroupsStr = "[";
                    foreach (globalOPFuncIDChanType.opFuncModChan modchan in globalChan.GroupModChans)
                    {
                        gChanSelectedGroupsStr += modchan.module.FriendlyName + ", ";
                        gChanSelectedGroupsStr += ((char)(modchan.channel + 65)).ToString() + ", ";
                    }
                    gChanSelectedGroupsStr = gChanSelectedGroupsStr.TrimEnd(',', ' ');
                    gChanSelectedGroupsStr += "]";
                    settingDisplayValue = gChanSelectedGroupsStr;
                    break;

                case DataTypeEnum.string_t:
                    settingDisplayValue = setting.value;
                    break;


            }

            // The out parameters are assigned once here, so every path through the switch,
            // including break on parse failure, returns the defaults or whatever was set.
            Value = settingDisplayValue;
            min = settingDisplayValueMin;
            max = settingDisplayValueMax;
            units = setingDisplayUnits;
        }

        /// <summary>
        /// Returns true only when the dialog closes with OK. The using block disposes the dialog
        /// either way.
        /// </summary>
        private bool StartTimeDayEditor(Config setting)
        {
            using (frmDayTime frm = new frmDayTime(setting))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes "1" or "0" to the combo's setting as soon as the selection changes, including
        /// when the editor sets the initial index. The end-editing handler later stores the same
        /// result from the text.
        /// </summary>
        private void cboBool_SelectedIndexChanged(object sender, EventArgs e)
        {
            SettingComboBox b = sender as SettingComboBox;

            string c = cboBool.Text;
            b.Setting.value = c == "True" ? "1" : "0";
        }

        /// <summary>
        /// Empty text is ignored. Otherwise the part before the first '-' is stored, so choosing "3
        /// - Flash" stores "3" without waiting for editing to end.
        /// </summary>
        private void cboEnum_SelectedIndexChanged(object sender, EventArgs e)
        {
            SettingComboBox s = sender as SettingComboBox;

            if (string.IsNullOrEmpty(s.Text))
            {
                return;
            }

            string[] a = cboEnum.Text.Split('-');
            s.Setting.value = a[0].Trim();
        }

        private void cboEnum_DropdownClosed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Area and screen combo item: ToString gives the combo its displayed name, and
        /// listView_SubItemEndEditing reads module back from the selected item.
        /// </summary>
        private struct comboMod
        {
            public string text { get; set; }
            public Module module { get; set; }

            public override string ToString()
            {
                return text;
            }
        }

        /// <summary>
        /// Every change writes the text into Notes for the current module, which creates the entry
        /// on the first keystroke. Nothing happens when no dictionary was supplied.
        /// </summary>
        private void noteTextBox_TextChanged(object sender, EventArgs e)
        {
            if (Notes == null) { return; }
            Notes[module] = noteTextBox.Text;
            
            if(string.IsNullOrWhiteSpace(noteTextBox.Text))
            {
                // Blank text removes the entry and hides the box. Clearing Text raises this
                // handler again, which repeats the removal and ends in the same state; already
                // empty text is not set again, as Mono raises TextChanged even for the same text.
                if (noteTextBox.Text.Length > 0) noteTextBox.Text = null;
                bottomGroupBox.Visible = false;
                buttonNewNote.Visible = true;
                noteTextBox.Enabled = false;
                Notes.Remove(module);
            }
        }

        /// <summary>
        /// Returns the module's icon through FileIcons.GetImageOrDefault on every path. For module
        /// type 46 the setting with ID 18 is looked up and parsed first, and SingleOrDefault throws
        /// if two settings share that ID.
        /// </summary>
        private Image getIcon(Module mod)
        {
            if (mod.moduleType == 46)
            {
                Config a = mod.Settings.SingleOrDefault(x => x.ID == 18);
                if (a == null) return FileIcons.GetImageOrDefault(mod.moduleIcon);

                int id = 0;
                if (!int.TryParse(a.value, out id)) return FileIcons.GetImageOrDefault(mod.moduleIcon);

                var b = StandbyButtonObjects.ByID(id);

                return FileIcons.GetImageOrDefault(mod.moduleIcon);
            }
            else
            {
                return FileIcons.GetImageOrDefault(mod.moduleIcon);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds toolTip1, which the designer created with that container. The child
            // controls are disposed through base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            txtMask = new System.Windows.Forms.MaskedTextBox();
            cboArea = new System.Windows.Forms.ComboBox();
            txtSetting = new System.Windows.Forms.TextBox();
            numSetting = new System.Windows.Forms.NumericUpDown();
            panel1 = new System.Windows.Forms.Panel();
            lblProperties = new System.Windows.Forms.Label();
            picIcon = new System.Windows.Forms.PictureBox();
            listView_settings = new ListViewEx.ListViewEx();
            unavailable_listView_Settings = new ListViewEx.ListViewEx();
            colorPicker = new System.Windows.Forms.ColorDialog();
            toolTip1 = new System.Windows.Forms.ToolTip(components);
            bottomGroupBox = new System.Windows.Forms.GroupBox();
            noteTextBox = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)numSetting).BeginInit();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)picIcon).BeginInit();
            bottomGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // txtMask
            // 
            txtMask.Location = new System.Drawing.Point(341, 339);
            txtMask.Name = "txtMask";
            txtMask.Size = new System.Drawing.Size(175, 20);
            txtMask.TabIndex = 26;
            txtMask.TabStop = false;
            txtMask.Visible = false;
            // 
            // cboArea
            // 
            cboArea.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cboArea.FormattingEnabled = true;
            cboArea.Location = new System.Drawing.Point(341, 312);
            cboArea.Name = "cboArea";
            cboArea.Size = new System.Drawing.Size(196, 21);
            cboArea.TabIndex = 25;
            cboArea.TabStop = false;
            cboArea.Visible = false;
            // 
            // txtSetting
            // 
            txtSetting.Location = new System.Drawing.Point(341, 232);
            txtSetting.Name = "txtSetting";
            txtSetting.Size = new System.Drawing.Size(175, 20);
            txtSetting.TabIndex = 24;
            txtSetting.TabStop = false;
            txtSetting.Visible = false;
            // 
            // numSetting
            // 
            numSetting.Location = new System.Drawing.Point(341, 206);
            numSetting.Name = "numSetting";
            numSetting.Size = new System.Drawing.Size(175, 20);
            numSetting.TabIndex = 23;
            numSetting.TabStop = false;
            numSetting.Visible = false;
            // 
            // panel1
            // 
            panel1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panel1.Controls.Add(lblProperties);
            panel1.Controls.Add(picIcon);
            panel1.Location = new System.Drawing.Point(3, 0);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(851, 59);
            panel1.TabIndex = 21;
            panel1.TabStop = false;
            // 
            // lblProperties
            // 
            lblProperties.AutoSize = true;
            lblProperties.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblProperties.Location = new System.Drawing.Point(85, 19);
            lblProperties.Name = "lblProperties";
            lblProperties.Size = new System.Drawing.Size(49, 16);
            lblProperties.TabIndex = 8;
            lblProperties.Text = "xxxxxx";
            lblProperties.Visible = false;
            lblProperties.TabStop = false;
            // 
            // picIcon
            // 
            picIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            picIcon.Location = new System.Drawing.Point(3, 3);
            picIcon.Name = "picIcon";
            picIcon.Size = new System.Drawing.Size(53, 50);
            picIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            picIcon.TabIndex = 9;
            picIcon.TabStop = false;
            picIcon.Visible = false;
            // 
            // listView_settings
            // 
            listView_settings.AllowColumnReorder = true;
            listView_settings.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            listView_settings.DoubleClickActivation = false;
            listView_settings.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            listView_settings.FullRowSelect = true;
            listView_settings.GridLines = true;
            listView_settings.HideSelection = false;
            listView_settings.IsEditing = false;
            listView_settings.Location = new System.Drawing.Point(3, 63);
            listView_settings.Name = "listView_settings";
            listView_settings.ShowItemToolTips = true;
            listView_settings.Size = new System.Drawing.Size(851, 449);
            listView_settings.TabIndex = 0;
            listView_settings.UseCompatibleStateImageBehavior = false;
            listView_settings.View = System.Windows.Forms.View.Details;
            listView_settings.SubItemClicked += listView_SubItemClicked;
            listView_settings.SubItemEndEditing += listView_SubItemEndEditing;
            // 
            // bottomGroupBox
            // 
            bottomGroupBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            bottomGroupBox.Controls.Add(noteTextBox);
            bottomGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            bottomGroupBox.Location = new System.Drawing.Point(3, 433);
            bottomGroupBox.Name = "bottomGroupBox";
            bottomGroupBox.Size = new System.Drawing.Size(851, 79);
            bottomGroupBox.TabIndex = 27;
            bottomGroupBox.TabStop = false;
            bottomGroupBox.Text = "Notes";
            // 
            // noteTextBox
            // 
            noteTextBox.BackColor = System.Drawing.SystemColors.Window;
            noteTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            noteTextBox.Location = new System.Drawing.Point(3, 16);
            noteTextBox.Name = "noteTextBox";
            noteTextBox.Size = new System.Drawing.Size(845, 60);
            noteTextBox.TabIndex = 1;
            noteTextBox.Text = "";
            noteTextBox.TextChanged += noteTextBox_TextChanged;
            // 
            // settingsViewUserControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(bottomGroupBox);
            Controls.Add(txtMask);
            Controls.Add(cboArea);
            Controls.Add(txtSetting);
            Controls.Add(numSetting);
            Controls.Add(panel1);
            Controls.Add(listView_settings);
            Name = "settingsViewUserControl";
            Size = new System.Drawing.Size(857, 515);
            ((System.ComponentModel.ISupportInitialize)numSetting).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)picIcon).EndInit();
            bottomGroupBox.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
