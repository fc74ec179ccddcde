/*
 * Hosts an editor viewer that draws a screen module in the picture box, with a settings panel
 * beside it that shows the selected item's settings. Selection events from the viewer, the screen
 * and each screen control all go to one handler, which loads the selected module into the panel
 * and selects its node in the config form's device tree. Form-level shortcuts run undo and redo
 * and copy or paste a button's settings as JSON through the clipboard. After each reload of the
 * screen's controls, the selection handler is attached to the reloaded controls again.
 */
using GALLATRO.CANLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    public partial class frm_ScreenEditor : Form
    {
        private editorViewer editor;
        private CANLib canlib;
        private ModuleCollection modules;

        public frmConfig frmConfig { get; set; }

        /// <summary>
        /// Settings with these IDs are skipped in both copy and paste, so the target button keeps
        /// its own values for them.
        /// </summary>
        private static readonly HashSet<int> PositionSettingIDs = new HashSet<int>
        {
            18,
            19,
            20,
            21
        };
        /// <summary>
        /// Only lays out the designer controls; no editor, modules or event handlers are set up
        /// here.
        /// </summary>
        public frm_ScreenEditor()
        {
            InitializeComponent();
        }
        public frm_ScreenEditor(Module screen, CANLib canlib, ModuleCollection modules, frmConfig frmConfig = null)
        {
            InitializeComponent();
            this.WindowState = FormWindowState.Maximized;

            // Lets the form's KeyDown handler see keys before the focused child control does,
            // which the shortcuts below rely on.
            KeyPreview = true;
            this.canlib = canlib;
            this.modules = modules;
            this.frmConfig = frmConfig;

            editor = new editorViewer(pictureBox1, screen);

            editor.SelectionChanged += editorControlSelectionChanged;
            editor.Screen.SelectionChanged += editorControlSelectionChanged;

            // Keeps selection working for the controls that exist after each reload of the screen.
            editor.Screen.ControlsReloaded += (s, e) =>
            {
                AttachControlEventHandlers();
            };

            AttachControlEventHandlers();

            this.KeyDown += frm_ScreenEditor_KeyDown;
            UndoRedoManager.UndoRedoPerformed += UndoRedoManager_UndoRedoPerformed;
        }

        private void AttachControlEventHandlers()
        {
            // Attach selection handler to all controls in the screen.
            foreach (editorControl ctrl in editor.Screen.Controls)
            {
                ctrl.SelectionChanged += editorControlSelectionChanged;
            }
        }

        private void frm_ScreenEditor_KeyDown(object sender, KeyEventArgs e)
        {
            // Each shortcut is tested on its own; Handled and SuppressKeyPress keep the key from
            // reaching the focused control.
            if (e.Control && e.KeyCode == Keys.Z && UndoRedoManager.CanUndo)
            {
                UndoRedoManager.Undo();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            if (e.Control && e.KeyCode == Keys.Y && UndoRedoManager.CanRedo)
            {
                UndoRedoManager.Redo();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            // Ctrl+X copies exactly like Ctrl+C and removes nothing. Both are skipped while a text
            // box or combo box has focus, so ordinary text clipboard keys still work there.
            if (e.Control && (e.KeyCode == Keys.C || e.KeyCode == Keys.X) && !IsTextInputFocused())
            {
                CopySelectedButton();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            if (e.Control && e.KeyCode == Keys.V && !IsTextInputFocused())
            {
                PasteToSelectedButton();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Follows nested ActiveControl links down to the innermost focused control, for example a
        /// TextBox inside the settings user control.
        /// </summary>
        private bool IsTextInputFocused()
        {
            Control c = ActiveControl;
            while (c is ContainerControl cc && cc.ActiveControl != null)
                c = cc.ActiveControl;
            return c is TextBoxBase || c is ComboBox;
        }

        private void CopySelectedButton()
        {
            // Only the first selected item counts, and only when it is an editorButton.
            if (!(editor.Screen.SelectedItems.FirstOrDefault() is editorButton selectedButton))
                return;

            var setting = selectedButton.Module.Settings
                .Where(s => !PositionSettingIDs.Contains(s.ID))
                .Select(s => new { s.ID, s.value })
                .ToList();

            Clipboard.SetText(JsonConvert.SerializeObject(setting, Formatting.Indented));
        }

        private void PasteToSelectedButton()
        {
            if (!(editor.Screen.SelectedItems.FirstOrDefault() is editorButton selectedButton))
                return;

            if (!Clipboard.ContainsText())
                return;

            try
            {
                // The template only supplies the anonymous {ID, value} shape, so the clipboard
                // text deserializes into a list of that type.
                var template = new[] { new { ID = 0, value = "" } };
                var pasteSetting = JsonConvert.DeserializeAnonymousType(
                    Clipboard.GetText(), template.ToList());

                if (pasteSetting == null)
                    return;

                // Entries whose ID has no matching setting on the button are dropped.
                // SingleOrDefault throws if two settings share an ID, and the catch below then
                // ends the paste.
                foreach (var ps in pasteSetting)
                {
                    if (PositionSettingIDs.Contains(ps.ID))
                        continue;

                    var moduleSetting = selectedButton.Module.Settings
                        .SingleOrDefault(s => s.ID == ps.ID);

                    if (moduleSetting != null)
                        moduleSetting.value = ps.value;
                }

                editor.Refresh();
                settingsViewUserControl1.reloadSettingsView();
            }
            catch
            {
                // Invalid JSON — ignore.
            }
        }

        /// <summary>
        /// Reloads, reattaches and redraws like ReloadScreenControls, and also refreshes the
        /// settings panel so it shows the restored values.
        /// </summary>
        private void UndoRedoManager_UndoRedoPerformed(object sender, EventArgs e)
        {
            // Reload screen modules and re-attach event handlers, then redraw.
            editor.Screen.ReloadControls();
            AttachControlEventHandlers();
            editor.Refresh();
            settingsViewUserControl1.reloadSettingsView();
        }

        private void editorControlSelectionChanged(object sender, EventArgs e)
        {
            // The three checks are independent. A selected viewer clears the panel by passing a
            // null module.
            if (sender is editorScreen && (sender as editorScreen).IsSelected)
            {
                settingsViewUserControl1.SetModule((sender as editorScreen).Module, canlib, modules, null);
                HighlightTreeNode((sender as editorScreen).Module);
            }

            if (sender is editorButton && (sender as editorButton).IsSelected)
            {
                settingsViewUserControl1.SetModule((sender as editorButton).Module, canlib, modules, null);
                HighlightTreeNode((sender as editorButton).Module);
            }

            if (sender is editorViewer && (sender as editorViewer).IsSelected)
            {
                settingsViewUserControl1.SetModule(null, canlib, modules, null);
            }
        }

        private void HighlightTreeNode(Module module)
        {
            if (module == null || this.frmConfig?.tvDevice == null)
                return;

            // Uses the module's own TreeNode when it has one, and searches the whole tree only
            // otherwise.
            TreeNode node = module.TreeNode ?? FindTreeNodeForModule(this.frmConfig.tvDevice.Nodes, module);

            if (node == null)
                return;

            // With HideSelection off, the highlight stays visible while focus remains in this
            // editor.
            this.frmConfig.tvDevice.HideSelection = false;
            this.frmConfig.tvDevice.SelectedNode = node;
            node.EnsureVisible();
            this.frmConfig.tvDevice.Invalidate();
        }

        /// <summary>
        /// Depth-first, parent before children. Nodes match by reference to the module, and the
        /// first match is returned.
        /// </summary>
        private static TreeNode FindTreeNodeForModule(TreeNodeCollection nodes, Module module)
        {
            foreach (TreeNode node in nodes)
            {
                if (node is ModuleTreeNode moduleNode && moduleNode.Module == module)
                    return node;

                var found = FindTreeNodeForModule(node.Nodes, module);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Unlike the undo/redo path, this leaves the settings panel as it is.
        /// </summary>
        public void ReloadScreenControls()
        {
            editor.Screen.ReloadControls();
            AttachControlEventHandlers();
            editor.Refresh();
        }
    }
}
