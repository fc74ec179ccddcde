/*
 * Manages the handset buttons shown in the preview graphic. These buttons are the children of the
 * screen's handset module whose moduleType is 86. The code can size them alike, add new ones from
 * a context menu, zoom the view with Ctrl+wheel around the cursor, edit button labels in place
 * through an overlay TextBox, and swap two buttons' settings, configs and address connections.
 * Shared form state ties the steps together: editingTextPtsButton with ptsButtonTextEditor,
 * isSwappingHandsetButtons with swapSourceButton, and handsetViewZoom with handsetViewPanOffset.
 * Each change to the model calls ResetSavedFlag and then invalidates GraphicBox so the preview is
 * redrawn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Windows.Forms;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ListViewEx;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TextBox;
using System.Net.Http;
using System.Runtime.Remoting.Messaging;
using CsvHelper.Configuration;
using CsvHelper;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        #region UI_HELPERS
        /// <summary>
        /// Sets every type-86 button to the average width (setting 20) and height (setting 21) of
        /// all such buttons. With fewer than two buttons there is nothing to equalise, so it
        /// returns early.
        /// </summary>
        private void MakePtsButtonsSameSize()
        {
            var handsetModule = Screen?.Module;
            if (handsetModule == null)
                return;

            var ptsButtons = handsetModule.Children.Where(m => m.moduleType == 86).ToList();
            if (ptsButtons.Count < 2)
                return;

            // A button that lacks the setting counts as 0 in the average. For example, widths 100,
            // 120 and one missing give 220/3, which the int cast truncates to 73. A value that is
            // not numeric makes int.Parse throw.
            int avgWidth = (int)ptsButtons.Average(b =>
            {
                var widthSetting = b.Settings?.FirstOrDefault(x => x.ID == 20);
                return widthSetting == null ? 0 : int.Parse(widthSetting.value);
            });
            int avgHeight = (int)ptsButtons.Average(b =>
            {
                var heightSetting = b.Settings?.FirstOrDefault(x => x.ID == 21);
                return heightSetting == null ? 0 : int.Parse(heightSetting.value);
            });

            // A button missing setting 20 or 21 keeps that dimension unchanged, even though it was
            // counted as 0 above.
            foreach (var button in ptsButtons)
            {
                var widthSetting = button.Settings?.FirstOrDefault(x => x.ID == 20);
                var heightSetting = button.Settings?.FirstOrDefault(x => x.ID == 21);
                if (widthSetting != null)
                    widthSetting.value = avgWidth.ToString();
                if (heightSetting != null)
                    heightSetting.value = avgHeight.ToString();
            }

            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Adds a new button whose subtype comes from the clicked menu item's int Tag. It finds the
        /// type-86 definition for that subtype, clones it and places it at the point where the
        /// context menu was opened (settings 18 and 19). It then names it uniquely among the
        /// handset's existing children and adds it to both the model and the device tree.
        /// </summary>
        private void PtsButtonContextMenuItem_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem menuItem))
                return;

            if (!(menuItem.Tag is int subTypeID))
                return;

            var handsetModule = Screen?.Module;
            if (handsetModule == null)
                return;

            var ptsButtonJson = TextAsset.GetModuleByModuleTypeAndMode(86, subTypeID);
            if (ptsButtonJson == null)
            {
                MessageBox.Show("Could not find button type definition.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var ptsButtonModule = cloneJsonModule(ptsButtonJson, modules, false);
            if (ptsButtonModule == null)
            {
                MessageBox.Show("Could not create button module.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var positionXSetting = ptsButtonModule.Settings?.FirstOrDefault(x => x.ID == 18);
            var positionYSetting = ptsButtonModule.Settings?.FirstOrDefault(x => x.ID == 19);
            if (positionXSetting != null)
                positionXSetting.value = ptsButtonContextMenuLocation.X.ToString();
            if (positionYSetting != null)
                positionYSetting.value = ptsButtonContextMenuLocation.Y.ToString();

            // Enum lists are generated before naming and AddChild, so the clone's settings have
            // their enum pairs filled in from the start.
            generateEnumLists(ptsButtonModule);
            NamingHelpers.SetModuleAndModuleNodeName(null, ptsButtonModule, handsetModule.Children);
            handsetModule.AddChild(ptsButtonModule);

            var ptsButtonNode = GetTreeForModule(ptsButtonModule, false);
            var handsetNode = handsetModule.TreeNode;
            if (handsetNode != null)
            {
                int insertIndex = 0;
                // Counts the leading nodes that are not ConsumerTreeNode, so the new button is
                // placed after them and before the first consumer node. If there is no consumer
                // node, insertIndex ends at Nodes.Count and the node is appended.
                for (int i = 0; i < handsetNode.Nodes.Count; i++)
                {
                    if (handsetNode.Nodes[i] is ConsumerTreeNode)
                        break;
                    insertIndex++;
                }
                handsetNode.Nodes.Insert(insertIndex, ptsButtonNode);
                handsetNode.Expand();
                ptsButtonNode.EnsureVisible();
                tvDevice.SelectedNode = ptsButtonNode;
            }

            ResetSavedFlag();
            // Selecting the new module in the preview as well as in the tree lets the user move or
            // resize it straight away.
            selectedPtsButton = ptsButtonModule;
            GraphicBox.Invalidate();
        }

        #region ZOOM

        /// <summary>
        /// Closes any open label edit first, saving its text, so only one overlay TextBox exists at
        /// a time. It then opens an editor on the topmost button under the cursor, if there is one.
        /// </summary>
        private void GraphicBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || Screen == null)
                return;
            EndPtsButtonTextEdit();

            var location = e.Location;
            var (rect, button) = GetTopmostPtsButtonAtPoint(location);

            if (!rect.IsEmpty && button != null)
                StartPtsButtonTextEdit(button, rect);
        }

        /// <summary>
        /// Handles mouse wheel events on the handset preview graphic box.
        /// Ctrl+scroll anchors the zoom on the cursor position - the point under the
        /// mouse stays fixed while everything else scales around it.
        /// </summary>
        private void GraphicBox_MouseWheel(object sender, MouseEventArgs e)
        {
            // Without Ctrl the event is left unhandled, so normal wheel scrolling still happens.
            if (!Control.ModifierKeys.HasFlag(Keys.Control))
                return;

            // Zoom is kept between MinViewZoom and 4. At a limit the zoom does not change, so the
            // pan and the repaint are skipped.
            float oldZoom = handsetViewZoom;
            if (e.Delta > 0)
                handsetViewZoom = Math.Min(4f, handsetViewZoom + ZoomStep);
            else
                handsetViewZoom = Math.Max(MinViewZoom, handsetViewZoom - ZoomStep);

            if (oldZoom != handsetViewZoom)
            {
                // The offset is measured from the box centre. Keeping the point under the cursor
                // fixed gives newOffset = dx(1 - r) + oldOffset·r, where r is the zoom ratio.
                // Example: dx = 100, offset 0, r = 1.5 gives offset -50. The content point once at
                // 100 is now at 150, shifted back to 100.
                float zoomRatio = handsetViewZoom / oldZoom;
                float centerX = GraphicBox.Width / 2f;
                float centerY = GraphicBox.Height / 2f;
                float dx = e.X - centerX;
                float dy = e.Y - centerY;
                handsetViewPanOffset = new PointF(
                    dx * (1 - zoomRatio) + handsetViewPanOffset.X * zoomRatio,
                    dy * (1 - zoomRatio) + handsetViewPanOffset.Y * zoomRatio);
                GraphicBox.Invalidate();
            }

            // Marking the event handled stops the wheel from also scrolling any parent container.
            if (e is HandledMouseEventArgs handled)
                handled.Handled = true;
        }

        #endregion

        #region PTS_BUTTON_IN_PLACE_TEXT_EDIT

        /// <summary>
        /// Starts in-place editing of the button text when double-clicked.
        /// Creates a TextBox overlay on the button for direct text editing.
        /// </summary>
        private void StartPtsButtonTextEdit(Module button, Rectangle buttonRect)
        {
            // Reads the label (setting 3), text colour (setting 4) and font (setting 34). The
            // button is stored in editingTextPtsButton so EndPtsButtonTextEdit knows which label
            // to write back.
            if (button == null)
                return;

            editingTextPtsButton = button;

            // Get current text value
            var labelSetting = button.Settings?.FirstOrDefault(x => x.ID == 3);
            var textColourSetting = button.Settings?.FirstOrDefault(x => x.ID == 4);
            var fontSetting = button.Settings?.FirstOrDefault(x => x.ID == 34);

            // Replace \n tokens with actual newlines for multi-line display
            string currentText = (labelSetting?.value?.Replace("\\n", Environment.NewLine)) ?? "";
            Color currentTextColour = Color.Black;
            if (textColourSetting?.valueObject != null)
            {
                try
                {
                    // If the colour string cannot be parsed, the exception is swallowed and the
                    // text stays black.
                    currentTextColour = ColorTranslator.FromHtml(textColourSetting.valueObject.ToString());
                }
                catch { }
            }

            // Get font settings
            float fontSize = 12;
            string fontFamily = "Arial";
            if (fontSetting != null)
            {
                // The font setting's value is the int key of an enum pair. Its description is
                // split into a leading family and trailing digits. For example, "Arial 16" with
                // currentScreenScaleY 1 gives family "Arial" and size 16 × 0.63 = 10.08. A value
                // that is not numeric makes int.Parse throw.
                var fontEnum = fontSetting.enumPairs?.FirstOrDefault(x => x.value == int.Parse(fontSetting.value));
                if (fontEnum != null)
                {
                    string pattern = @"(\D+)(\d+)";
                    var match = Regex.Match(fontEnum.description, pattern);
                    if (match.Success)
                    {
                        fontFamily = match.Groups[1].Value.Trim();
                        fontSize = float.Parse(match.Groups[2].Value) * 0.63f * currentScreenScaleY;
                    }
                }
            }

            // Create TextBox for editing
            ptsButtonTextEditor = new TextBox
            {
                Multiline = true,
                BorderStyle = BorderStyle.None,
                BackColor = Color.FromArgb(240, 240, 240),
                ForeColor = currentTextColour,
                TextAlign = HorizontalAlignment.Center,
                Text = currentText
            };

            try
            {
                // The size is never below 8pt. If the font cannot be created from the parsed
                // family, Arial at the same size is used instead.
                ptsButtonTextEditor.Font = new Font(fontFamily, Math.Max(8f, fontSize), FontStyle.Regular);
            }
            catch
            {
                ptsButtonTextEditor.Font = new Font("Arial", Math.Max(8f, fontSize), FontStyle.Regular);
            }

            // Position and size the text box to cover the button text area
            int padding = 4;
            // The overlay is inset 4px on each side. For example, an 80×40 button rectangle at
            // (10,10) gives a 72×32 box at (14,14).
            ptsButtonTextEditor.Location = new Point(buttonRect.X + padding, buttonRect.Y + padding);
            ptsButtonTextEditor.Size = new Size(buttonRect.Width - padding * 2, buttonRect.Height - padding * 2);

            // These handlers are removed again in EndPtsButtonTextEdit before the box is disposed.
            ptsButtonTextEditor.KeyDown += PtsButtonTextEditor_KeyDown;
            ptsButtonTextEditor.LostFocus += PtsButtonTextEditor_LostFocus;

            GraphicBox.Controls.Add(ptsButtonTextEditor);
            ptsButtonTextEditor.Focus();
            ptsButtonTextEditor.SelectAll();
        }

        /// <summary>
        /// Does nothing unless an edit is open, so calling it again after an edit has ended is
        /// harmless. When saveChanges is true it writes the text back to setting 3, then tears down
        /// the overlay.
        /// </summary>
        private void EndPtsButtonTextEdit(bool saveChanges = true)
        {
            if (ptsButtonTextEditor == null || editingTextPtsButton == null)
                return;

            if (saveChanges)
            {
                var labelSetting = editingTextPtsButton.Settings?.FirstOrDefault(x => x.ID == 3);
                if (labelSetting != null)
                {
                    // Convert actual newlines back to \n token for storage
                    string newValue = ptsButtonTextEditor.Text.Replace(Environment.NewLine, "\\n").Replace("\n", "\\n");
                    if (labelSetting.value != newValue)
                    {
                        labelSetting.value = newValue;
                        ResetSavedFlag();
                    }
                }
            }

            // Clean up
            ptsButtonTextEditor.KeyDown -= PtsButtonTextEditor_KeyDown;
            ptsButtonTextEditor.LostFocus -= PtsButtonTextEditor_LostFocus;
            GraphicBox.Controls.Remove(ptsButtonTextEditor);
            ptsButtonTextEditor.Dispose();
            ptsButtonTextEditor = null;
            editingTextPtsButton = null;

            GraphicBox.Invalidate();
        }

        private void PtsButtonTextEditor_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the edit. Shift+Enter is not caught here, so the multiline box takes
            // it as a new line. SuppressKeyPress keeps the Enter or Escape key from reaching the
            // box.
            if (e.KeyCode == Keys.Return && !e.Shift)
            {
                e.SuppressKeyPress = true;
                EndPtsButtonTextEdit(true);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                EndPtsButtonTextEdit(false);
            }
        }

        /// <summary>
        /// Clicking away from the editor commits the text, the same as pressing Enter.
        /// </summary>
        private void PtsButtonTextEditor_LostFocus(object sender, EventArgs e)
        {
            EndPtsButtonTextEdit(true);
        }

        #endregion

        #region PTS_BUTTON_CONTEXT_MENU

        /// <summary>
        /// Shows the context menu for handset PTS buttons.
        /// </summary>
        private void ShowHandsetButtonContextMenu(Point screenLocation, Module button)
        {
            // Reuses a single ContextMenuStrip and clears its items on each call. The one "Swap
            // Button" item carries the clicked button in its Tag, and GraphicBox is passed to Show
            // as the owner control.
            if (button == null)
                return;

            if (handsetButtonContextMenu == null)
            {
                handsetButtonContextMenu = new ContextMenuStrip();
            }
            else
            {
                handsetButtonContextMenu.Items.Clear();
            }
            var swapItem = new ToolStripMenuItem("Swap Button") { Tag = button };
            swapItem.Click += HandsetSwapMenuItem_Click;
            handsetButtonContextMenu.Items.Add(swapItem);

            handsetButtonContextMenu.Show(GraphicBox, screenLocation);
        }

        private void HandsetSwapMenuItem_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem menuItem))
                return;

            if (!(menuItem.Tag is Module button))
                return;

            // This only arms swap mode: it stores the source button and switches to a cross
            // cursor. The actual exchange is done by PerformHandsetButtonSwap with the two
            // buttons.
            isSwappingHandsetButtons = true;
            swapSourceButton = button;
            GraphicBox.Cursor = Cursors.Cross;

            MessageBox.Show(
                $"Select a button you want to swap '{button.FriendlyName}' with.",
                "Swap Button",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Clears all three pieces of swap-mode state together so that no stale source button is
        /// left behind.
        /// </summary>
        private void CancelHandsetButtonSwap()
        {
            isSwappingHandsetButtons = false;
            swapSourceButton = null;
            GraphicBox.Cursor = Cursors.Default;
        }

        /// <summary>
        /// A null button counts as disabled. Otherwise a button is disabled only when setting 1
        /// exists with value "0"; a missing setting counts as enabled.
        /// </summary>
        private bool IsHandsetButtonDisabled(Module button)
        {
            if (button == null)
                return true;

            var enabledSetting = button.Settings?.FirstOrDefault(x => x.ID == 1);
            return enabledSetting != null && enabledSetting.value == "0";
        }

        /// <summary>
        /// Swaps all settings and connections between two handset buttons.
        /// </summary>
        private void PerformHandsetButtonSwap(Module button1, Module button2)
        {
            // Exchanges setting values by matching ID, leaves the "Name" setting alone, swaps
            // Configs values when both lists exist, and then repoints address connections. A
            // disabled button on either side stops the swap with a warning.
            if (button1 == null || button2 == null)
                return;

            if (button1.Settings == null || button2.Settings == null)
                return;

            if (IsHandsetButtonDisabled(button1) || IsHandsetButtonDisabled(button2))
            {
                MessageBox.Show(
                    "Cannot swap with a disabled button.",
                    "Swap Button",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // Build lookup of button1's setting values by ID (skip "Name" — preserve each button's name)
            var setting1Values = new Dictionary<int, string>();
            foreach (var s in button1.Settings)
            {
                if (s.name == "Name")
                    continue;
                setting1Values[s.ID] = s.value;
            }

            // Swap settings: button1 gets button2's values (skip "Name")
            foreach (var setting1 in button1.Settings)
            {
                if (setting1.name == "Name")
                    continue;

                var setting2 = button2.Settings.FirstOrDefault(s => s.ID == setting1.ID);
                if (setting2 != null)
                {
                    setting1.value = setting2.value;
                }
            }

            // button2 gets button1's original values (skip "Name")
            foreach (var setting2 in button2.Settings)
            {
                if (setting2.name == "Name")
                    continue;

                if (setting1Values.TryGetValue(setting2.ID, out var savedValue))
                {
                    setting2.value = savedValue;
                }
            }

            // Swap Configs list (consumer configs) if present
            if (button1.Configs != null && button2.Configs != null)
            {
                // Configs are swapped by ID with the same snapshot approach. Unlike settings, no
                // entry is skipped by name.
                var config1Values = new Dictionary<int, string>();
                foreach (var c in button1.Configs)
                {
                    config1Values[c.ID] = c.value;
                }

                foreach (var config1 in button1.Configs)
                {
                    var config2 = button2.Configs.FirstOrDefault(c => c.ID == config1.ID);
                    if (config2 != null)
                    {
                        config1.value = config2.value;
                    }
                }

                foreach (var config2 in button2.Configs)
                {
                    if (config1Values.TryGetValue(config2.ID, out var savedValue))
                    {
                        config2.value = savedValue;
                    }
                }
            }

            // Swap all connections (addresses) involving these buttons
            SwapButtonConnections(button1, button2);

            ResetSavedFlag();
            GraphicBox.Invalidate();
            // Refreshing the settings view shows the swapped values for the selected button.
            settingsViewUserControl.Refresh();

            MessageBox.Show(
                $"Successfully swapped settings between '{button1.FriendlyName}' and '{button2.FriendlyName}'.",
                "Swap Complete",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Swaps all connections (addresses) between two handset buttons.
        /// </summary>
        private void SwapButtonConnections(Module button1, Module button2)
        {
            // Covers the six address collections in Configuration.
            var addressCollections = new AddressU32Collection[]
            {
                Configuration.addresses,
                Configuration.addressU32s,
                Configuration.addressPWMs,
                Configuration.addressOLIs,
                Configuration.addressAudios,
                Configuration.addressColours
            };

            foreach (var collection in addressCollections)
            {
                // Swap consumer connections
                var button1ConsumerConns = collection.Where(a => a.consumer?.parentModule == button1).ToList();
                var button2ConsumerConns = collection.Where(a => a.consumer?.parentModule == button2).ToList();

                foreach (var conn in button1ConsumerConns)
                {
                    // A connection is moved to the other button's config with the same
                    // ConsumerConfigId. If that button has no such config, the connection stays
                    // where it was.
                    var newConsumer = button2.Configs?.FirstOrDefault(c => c.ID == conn.ConsumerConfigId);
                    if (newConsumer != null)
                        conn.consumer = newConsumer;
                }

                foreach (var conn in button2ConsumerConns)
                {
                    var newConsumer = button1.Configs?.FirstOrDefault(c => c.ID == conn.ConsumerConfigId);
                    if (newConsumer != null)
                        conn.consumer = newConsumer;
                }

                // Swap producer connections
                var button1ProducerConns = collection.Where(a => a.producer?.parentModule == button1).ToList();
                var button2ProducerConns = collection.Where(a => a.producer?.parentModule == button2).ToList();

                foreach (var conn in button1ProducerConns)
                {
                    var newProducer = button2.Configs?.FirstOrDefault(c => c.ID == conn.ProducerConfigId);
                    if (newProducer != null)
                        conn.producer = newProducer;
                }

                foreach (var conn in button2ProducerConns)
                {
                    var newProducer = button1.Configs?.FirstOrDefault(c => c.ID == conn.ProducerConfigId);
                    if (newProducer != null)
                        conn.producer = newProducer;
                }
            }
        }

        #endregion
        #endregion
    }
}
