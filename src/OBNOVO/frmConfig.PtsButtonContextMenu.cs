/*
 * Handles mouse presses on the GraphicBox canvas and builds the PTS button context menus along
 * with their copy, paste, delete and bring-to-front actions. GraphicBox_MouseDown dispatches on
 * the mouse button. Middle starts a view pan. Right cancels any inline text edit and handset swap,
 * then opens the handset button menu, the PTS edit menu or the PTS add menu. Left either finishes
 * a handset swap or starts a resize or drag of a PTS button. The handlers share form state:
 * selectedPtsButton, copiedPtsButton, controlRectangles, Screen, and ptsButtonContextMenuLocation,
 * which both menus set in native canvas coordinates so a later paste can place the new button
 * there. The coordinate helpers undo the current screen offset, scale and orientation to turn
 * GraphicBox positions into those native coordinates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        /// <summary>
        /// Each mouse button takes its own branch, and most paths return early, so at most one
        /// gesture or menu starts per press.
        /// </summary>
        private void GraphicBox_MouseDown(object sender, MouseEventArgs e)
        {
            Point mousePoint = e.Location;

            if (e.Button == MouseButtons.Middle)
            {
                // Middle-click: begin pan-view drag (works in any mode, including Screen editor)
                isPanningView = true;
                // Both the press position and the pan offset at that moment are captured, so the
                // pan has a fixed reference point to be measured against.
                panViewStartPoint = e.Location;
                panViewStartOffset = handsetViewPanOffset;
                GraphicBox.Cursor = Cursors.Hand;
                return;
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Right-click: cancel any in-progress inline edit
                EndPtsButtonTextEdit(true);

                // Right-click: cancel any handset button swap
                CancelHandsetButtonSwap();

                // First: handset button context menu (browser view only)
                var (handsetBtnRect, handsetBtn) = GetTopmostControlAtPoint(mousePoint);
                // The handset button check runs before any PTS logic, so a handset button under
                // the cursor takes priority even when a PTS module is selected; only modules of
                // type BRANELOR_HandsetButton qualify.
                if (!handsetBtnRect.IsEmpty && handsetBtn != null
                    && handsetBtn.moduleType == (int)ModuleTypeEnum.BRANELOR_HandsetButton)
                {
                    ShowHandsetButtonContextMenu(mousePoint, handsetBtn);
                    return;
                }

                // Second: PTS button context menu
                bool isInPtsContext = selectedModule != null &&
                    (selectedModule.moduleType == (int)ModuleTypeEnum.BRANELOR_BS_Screen_PTS ||
                     selectedModule.moduleType == (int)ModuleTypeEnum.BRANELOR_BS_Screen_PTS24 ||
                     selectedModule.IsDescendantOf(ModuleTypeEnum.BRANELOR_PTS) ||
                     selectedModule.IsDescendantOf(ModuleTypeEnum.BRANELOR_PTS24));

                // Ensure Screen is loaded for PTS context (check inner PTS module)
                if (isInPtsContext && Screen == null)
                {
                    // Get the PTS module (PTS screen or PTS24 screen)
                    var ptsModule = selectedModule;
                    // When the selection is a button or other descendant rather than the PTS/PTS24
                    // screen module itself, the nearest PTS/PTS24 screen ancestor is used instead.
                    if (ptsModule.moduleType != (int)ModuleTypeEnum.BRANELOR_BS_Screen_PTS && 
                        ptsModule.moduleType != (int)ModuleTypeEnum.BRANELOR_BS_Screen_PTS24)
                    {
                        ptsModule = selectedModule.AncestorWhere(x => 
                            x.moduleType == (int)ModuleTypeEnum.BRANELOR_BS_Screen_PTS || 
                            x.moduleType == (int)ModuleTypeEnum.BRANELOR_BS_Screen_PTS24);
                    }
                    // If no such ancestor exists, ptsModule is null, the chain yields null and
                    // Screen stays unset, so the PTS menu block below is skipped.
                    var ptsScreen = ptsModule?.Children?.FirstOrDefault(x => x.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS_Screen);
                    if (ptsScreen != null)
                    {
                        // Screen is created on demand from the screen's BRANELOR_PTS_Screen child,
                        // so right-click menus work even when the editor screen was never opened
                        // first.
                        Screen = new editorScreen(ptsScreen);
                    }
                }

                if (isInPtsContext && Screen != null)
                {
                    // Check if right-clicking on a PTS button (for edit menu with Delete)
                    var (rect, ptsButton) = GetTopmostPtsButtonAtPoint(mousePoint);
                    // A hit on a button opens the edit menu. Otherwise the add menu opens only if
                    // the press lies inside currentScreenDrawRect. A right-click outside both
                    // opens no PTS menu.
                    if (!rect.IsEmpty && ptsButton != null)
                    {
                        ShowPtsButtonEditContextMenu(mousePoint, ptsButton);
                    }
                    else if (!currentScreenDrawRect.IsEmpty && currentScreenDrawRect.Contains(mousePoint))
                    {
                        // Right-clicking on PTS screen background - show add menu
                        ShowPtsButtonContextMenu(mousePoint);
                    }
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                // Left-click: swap mode — clicking on target handset button performs the swap
                if (isSwappingHandsetButtons && swapSourceButton != null)
                {
                    // In swap mode the left click is consumed entirely: it either picks the target
                    // handset button or cancels the swap.
                    var (swapBtnRect, swapBtnMod) = GetTopmostControlAtPoint(mousePoint);
                    if (!swapBtnRect.IsEmpty && swapBtnMod != null
                        && swapBtnMod.moduleType == (int)ModuleTypeEnum.BRANELOR_HandsetButton)
                    {
                        // Clicking the swap source itself performs no swap; the mode is simply
                        // cancelled.
                        if (swapBtnMod != swapSourceButton)
                            PerformHandsetButtonSwap(swapSourceButton, swapBtnMod);
                        CancelHandsetButtonSwap();
                    }
                    else
                    {
                        CancelHandsetButtonSwap();
                    }
                    // Returning here keeps a swap-mode click from also selecting or dragging a PTS
                    // button.
                    return;
                }

                // Left-click: PTS button handling (requires Screen)
                if (Screen == null) return;

                // If the click is outside the button being text-edited, end the edit.
                bool clickOnEditingText = false;
                // A click inside the rectangle of the button being text-edited leaves the edit
                // running; any other click ends it.
                if (editingTextPtsButton != null)
                {
                    // FirstOrDefault on the tuple list returns a default tuple with an empty
                    // rectangle when the button has no drawn rectangle, which the IsEmpty test
                    // treats as a miss.
                    var (etRect, etBtn) = controlRectangles.FirstOrDefault(cr => cr.buttonModule == editingTextPtsButton);
                    if (!etRect.IsEmpty && etRect.Contains(mousePoint))
                        clickOnEditingText = true;
                }
                if (!clickOnEditingText)
                    EndPtsButtonTextEdit(true);

                // Reset tracking flags
                ptsButtonDragOccurred = false;
                ptsButtonResizeOccurred = false;

                // FIRST: Check if clicking on resize handle of ANY selected button (not just topmost)
                // This ensures resize works even when button is stacked with other buttons
                bool clickedOnButton = false;
                // Resize handles are tested before the topmost-button hit test. This lets the
                // selected button be resized even when another button is stacked over it at that
                // point. Handles stick out 4 px past the corners, so a press just outside the
                // button can still start a resize.
                if (selectedPtsButton != null)
                {
                    var (selectedRect, _) = controlRectangles.FirstOrDefault(cr => cr.buttonModule == selectedPtsButton);
                    if (!selectedRect.IsEmpty)
                    {
                        ResizeHandle handle = GetResizeHandle(selectedRect, mousePoint);
                        if (handle != ResizeHandle.None)
                        {
                            // Start resizing the selected button
                            isResizingPtsButton = true;
                            resizingPtsButton = selectedPtsButton;
                            resizeStartPoint = e.Location;
                            activeResizeHandle = handle;  // Store the captured handle
                            var xSetting = selectedPtsButton.Settings?.FirstOrDefault(x => x.ID == ConfigEnum.eID.PtsButton_X);
                            var ySetting = selectedPtsButton.Settings?.FirstOrDefault(x => x.ID == ConfigEnum.eID.PtsButton_Y);
                            var wSetting = selectedPtsButton.Settings?.FirstOrDefault(x => x.ID == ConfigEnum.eID.PtsButton_Width);
                            var hSetting = selectedPtsButton.Settings?.FirstOrDefault(x => x.ID == ConfigEnum.eID.PtsButton_Height);
                            // The start geometry is captured only when all four settings exist;
                            // otherwise the resize start fields keep their previous values. A
                            // value that fails to parse becomes 0, so a width of "abc" starts the
                            // resize at width 0.
                            if (xSetting != null && ySetting != null && wSetting != null && hSetting != null)
                            {
                                int.TryParse(xSetting.value, out int bx);
                                int.TryParse(ySetting.value, out int by_);
                                int.TryParse(wSetting.value, out int bw);
                                int.TryParse(hSetting.value, out int bh);
                                resizeStartButtonLocation = new Point(bx, by_);
                                resizeStartSize = new Size(bw, bh);
                                // The original setting strings are kept as well as the parsed
                                // numbers, so the exact pre-gesture text is still at hand once the
                                // settings change.
                                ptsDragOrigX = xSetting.value;
                                ptsDragOrigY = ySetting.value;
                                ptsDragOrigW = wSetting.value;
                                ptsDragOrigH = hSetting.value;
                            }
                            // The undo manager is suspended as the resize begins; nothing in this
                            // method resumes it.
                            UndoRedoManager.IsSuspended = true;
                            SetResizeCursor(handle);
                            return;
                        }
                    }
                }

                // Not a resize: check if clicking on a PTS button to start dragging
                var (ptsButtonRect, ptsButton) = GetTopmostPtsButtonAtPoint(mousePoint);
                // Only the topmost button under the cursor is picked, and it becomes both the
                // selection and the drag target.
                if (!ptsButtonRect.IsEmpty && ptsButton != null)
                {
                    clickedOnButton = true;
                    // Start dragging PTS button (and select it)
                    selectedPtsButton = ptsButton;
                    isDraggingPtsButton = true;
                    draggedPtsButton = ptsButton;
                    dragStartPoint = e.Location;
                    // Sync PTS button selection in devices tree
                    SelectModuleInDeviceTree(ptsButton);
                    var xSetting = ptsButton.Settings?.FirstOrDefault(x => x.ID == ConfigEnum.eID.PtsButton_X);
                    var ySetting = ptsButton.Settings?.FirstOrDefault(x => x.ID == ConfigEnum.eID.PtsButton_Y);
                    // If X or Y is missing, dragStartButtonLocation keeps its previous value and
                    // the original-position strings are not refreshed.
                    if (xSetting != null && ySetting != null)
                    {
                        int.TryParse(xSetting.value, out int buttonX);
                        int.TryParse(ySetting.value, out int buttonY);
                        dragStartButtonLocation = new Point(buttonX, buttonY);
                        ptsDragOrigX = xSetting.value;
                        ptsDragOrigY = ySetting.value;
                    }
                    // As with resizing, undo is suspended at the start of the drag.
                    UndoRedoManager.IsSuspended = true;
                    GraphicBox.Cursor = Cursors.SizeAll; // Ensure cursor is set for dragging
                    GraphicBox.Invalidate(); // Redraw to show selection
                }
                
                // If clicked but not on a button, deselect
                if (!clickedOnButton && selectedPtsButton != null)
                {
                    selectedPtsButton = null;
                    GraphicBox.Invalidate();
                }
            }
        }

        /// <summary>
        /// Converts a point in the GraphicBox screen space to native (uncompensated) canvas space,
        /// accounting for the screen's display rotation and flip compensation.
        /// </summary>
        private Point ScreenToNativeCoords(Point screenPos)
        {
            // The GraphicBox offset is removed and the result divided by the per-axis scale,
            // giving canvas coordinates before orientation is applied. For example, with offset
            // (10,20) and scale 2, screen point (30,40) becomes canvas (10,10).
            float canvasX = (screenPos.X - currentScreenOffset.X) / currentScreenScaleX;
            float canvasY = (screenPos.Y - currentScreenOffset.Y) / currentScreenScaleY;
            // The orientation value chooses how canvas X and Y are swapped or mirrored against the
            // content size. In case 1 with currentScreenContentH 100, canvas (10,10) becomes
            // native (10,90). The (int) casts truncate toward zero.
            switch (currentScreenOrientation)
            {
                case 1: return new Point((int)canvasY, (int)(currentScreenContentH - canvasX));                   // 90 CW inverse
                case 2: return new Point((int)(currentScreenContentW - canvasY), (int)canvasX);                   // 180 rotation
                case 3: return new Point((int)(currentScreenContentW - canvasX), (int)(currentScreenContentH - canvasY)); // 270 CW inverse
                default: return new Point((int)canvasX, (int)canvasY);                                             // normal
            }
        }

        /// <summary>
        /// Converts a mouse delta in GraphicBox screen space to native (uncompensated) canvas units,
        /// accounting for the screen's display rotation and flip compensation.
        /// </summary>
        private Point ScreenDeltaToNativeDelta(int deltaX, int deltaY)
        {
            // Deltas take no offset, only the scale and the same axis swaps and sign flips per
            // orientation. With scale 2 and orientation 0, a mouse move of (10,-6) becomes (5,-3).
            // With orientation 1, a delta (dx,dy) becomes (dy/scaleY, -dx/scaleX).
            switch (currentScreenOrientation)
            {
                case 1: return new Point((int)(deltaY / currentScreenScaleY), (int)(-deltaX / currentScreenScaleX));  // 90 CW inverse
                case 2: return new Point((int)(-deltaY / currentScreenScaleY), (int)(deltaX / currentScreenScaleX)); // 180 rotation
                case 3: return new Point((int)(-deltaX / currentScreenScaleX), (int)(-deltaY / currentScreenScaleY)); // 270 CW inverse
                default: return new Point((int)(deltaX / currentScreenScaleX), (int)(deltaY / currentScreenScaleY));  // normal
            }
        }

        /// <summary>
        /// Remaps a resize handle from visual (screen) space to native space,
        /// accounting for the screen's display rotation and flip compensation.
        /// </summary>
        private ResizeHandle RemapResizeHandleToNative(ResizeHandle visualHandle)
        {
            // Each orientation maps a corner seen on screen to the corner it corresponds to in
            // native space. In case 1, for example, a drag on the visual top-left handle acts on
            // the native bottom-left corner.
            switch (currentScreenOrientation)
            {
                case 1: // 90 CW inverse
                    switch (visualHandle)
                    {
                        case ResizeHandle.TopLeft: return ResizeHandle.BottomLeft;
                        case ResizeHandle.TopRight: return ResizeHandle.TopLeft;
                        case ResizeHandle.BottomRight: return ResizeHandle.TopRight;
                        case ResizeHandle.BottomLeft: return ResizeHandle.BottomRight;
                    }
                    break;
                case 2: // 180 rotation
                    switch (visualHandle)
                    {
                        case ResizeHandle.TopLeft: return ResizeHandle.TopRight;
                        case ResizeHandle.TopRight: return ResizeHandle.BottomRight;
                        case ResizeHandle.BottomRight: return ResizeHandle.BottomLeft;
                        case ResizeHandle.BottomLeft: return ResizeHandle.TopLeft;
                    }
                    break;
                case 3: // 270 CW inverse
                    switch (visualHandle)
                    {
                        case ResizeHandle.TopLeft: return ResizeHandle.BottomRight;
                        case ResizeHandle.TopRight: return ResizeHandle.BottomLeft;
                        case ResizeHandle.BottomRight: return ResizeHandle.TopLeft;
                        case ResizeHandle.BottomLeft: return ResizeHandle.TopRight;
                    }
                    break;
            }
            // Orientation 0 or any unlisted value, and ResizeHandle.None, fall through and return
            // the handle unchanged.
            return visualHandle;
        }

        private ResizeHandle GetResizeHandle(Rectangle buttonRect, Point point)
        {
            // The 8 px handle size must match the squares drawn in DrawPtsButtonSelectionBorder,
            // or the clickable area and the visible handle drift apart.
            int handleSize = 8;
            // Each handle is an 8x8 square centred on a corner. For rectangle (100,50,40,20), the
            // top-left square covers x 96..103 and y 46..53, because Rectangle.Contains excludes
            // the right and bottom edges.
            Rectangle topLeft = new Rectangle(buttonRect.Left - handleSize / 2, buttonRect.Top - handleSize / 2, handleSize, handleSize);
            // Corners are tested in the order top-left, top-right, bottom-left, bottom-right. On a
            // button smaller than 8 px, where squares overlap, the earlier corner wins.
            if (topLeft.Contains(point)) return ResizeHandle.TopLeft;

            Rectangle topRight = new Rectangle(buttonRect.Right - handleSize / 2, buttonRect.Top - handleSize / 2, handleSize, handleSize);
            if (topRight.Contains(point)) return ResizeHandle.TopRight;

            Rectangle bottomLeft = new Rectangle(buttonRect.Left - handleSize / 2, buttonRect.Bottom - handleSize / 2, handleSize, handleSize);
            if (bottomLeft.Contains(point)) return ResizeHandle.BottomLeft;

            Rectangle bottomRight = new Rectangle(buttonRect.Right - handleSize / 2, buttonRect.Bottom - handleSize / 2, handleSize, handleSize);
            if (bottomRight.Contains(point)) return ResizeHandle.BottomRight;

            return ResizeHandle.None;
        }

        private void SetResizeCursor(ResizeHandle handle)
        {
            // Opposite corners share a cursor because they resize along the same diagonal; None or
            // any other value restores the default cursor.
            switch (handle)
            {
                case ResizeHandle.TopLeft:
                case ResizeHandle.BottomRight:
                    GraphicBox.Cursor = Cursors.SizeNWSE; // Diagonal resize (top-left to bottom-right)
                    break;
                case ResizeHandle.TopRight:
                case ResizeHandle.BottomLeft:
                    GraphicBox.Cursor = Cursors.SizeNESW; // Diagonal resize (top-right to bottom-left)
                    break;
                default:
                    GraphicBox.Cursor = Cursors.Default;
                    break;
            }
        }

        private void DrawPtsButtonSelectionBorder(Graphics g)
        {
            // Uses the rectangle recorded in controlRectangles by the last layout. A selected
            // button that was not laid out, for example one on another screen, gets no border.
            var activeButton = selectedPtsButton;
            if (activeButton == null) return;
            
            // Find the button rectangle in controlRectangles
            var (selectedRect, _) = controlRectangles.FirstOrDefault(cr => cr.buttonModule == activeButton);
            if (selectedRect.IsEmpty) return;

            // Draw selection border
            using (Pen selectionPen = new Pen(Color.Red, 2))
            {
                selectionPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                g.DrawRectangle(selectionPen, selectedRect);
            }

            // Draw resize handles (small squares at corners)
            int handleSize = 8;
            // These squares must use the same size and centring as GetResizeHandle so that what is
            // drawn is exactly what can be grabbed.
            using (SolidBrush handleBrush = new SolidBrush(Color.Red))
            {
                // Top-left handle
                g.FillRectangle(handleBrush, selectedRect.Left - handleSize / 2, selectedRect.Top - handleSize / 2, handleSize, handleSize);
                // Top-right handle
                g.FillRectangle(handleBrush, selectedRect.Right - handleSize / 2, selectedRect.Top - handleSize / 2, handleSize, handleSize);
                // Bottom-left handle
                g.FillRectangle(handleBrush, selectedRect.Left - handleSize / 2, selectedRect.Bottom - handleSize / 2, handleSize, handleSize);
                // Bottom-right handle
                g.FillRectangle(handleBrush, selectedRect.Right - handleSize / 2, selectedRect.Bottom - handleSize / 2, handleSize, handleSize);
            }
        }

        private void ShowPtsButtonContextMenu(Point screenLocation)
        {
            // Builds the add menu for an empty spot on the PTS screen and records where it was
            // opened.
            if (Screen?.Module == null) return;

            // Convert screen position to native coords and store for position assignment
            if (currentScreenScaleX > 0 && currentScreenScaleY > 0)
                ptsButtonContextMenuLocation = ScreenToNativeCoords(screenLocation);
            else
                ptsButtonContextMenuLocation = screenLocation;

            // The strip is created once and reused: old items are cleared on every open, so
            // entries from a previous screen never carry over.
            if (ptsButtonContextMenu == null)
            {
                ptsButtonContextMenu = new ContextMenuStrip();
            }
            else
            {
                ptsButtonContextMenu.Items.Clear();
            }

            // Add header
            ToolStripMenuItem header = new ToolStripMenuItem("Add PTS Button");
            header.Enabled = false;
            // The disabled bold header only acts as a title and cannot be clicked.
            header.Font = new Font(header.Font, FontStyle.Bold);
            ptsButtonContextMenu.Items.Add(header);
            ptsButtonContextMenu.Items.Add(new ToolStripSeparator());

            // Add menu items for each PTS button type
            if (Screen.Module.contextMenuItems != null)
            {
                foreach (var menuItem in Screen.Module.contextMenuItems)
                {
                    // Only the screen's context entries of type BRANELOR_BS_PTS_Button become menu
                    // items; entries whose template lookup returns null are skipped.
                    if (menuItem.moduleType == (int)ModuleTypeEnum.BRANELOR_BS_PTS_Button)
                    {
                        var module = TextAsset.GetModuleByModuleTypeAndMode(menuItem.moduleType, menuItem.moduleMode);
                        if (module != null)
                        {
                            var item = new ToolStripMenuItem($"Add {module.moduleName} {module.moduleModeName}");
                            // The mode number in Tag is what the click handler receives to know
                            // which button variant to add.
                            item.Tag = module.moduleModeNum;
                            item.Click += PtsButtonContextMenuItem_Click;
                            
                            // Add icon
                            int iconIndex = getIconIndex(module.moduleIcon);
                            // An icon is attached only when the index is in range of the
                            // TreeviewIcons list; otherwise the item shows text only.
                            if (iconIndex >= 0 && TreeviewIcons != null && iconIndex < TreeviewIcons.Images.Count)
                            {
                                item.Image = TreeviewIcons.Images[iconIndex];
                            }
                            
                            ptsButtonContextMenu.Items.Add(item);
                        }
                    }
                }
            }

            // Add paste option if something is copied
            if (copiedPtsButton != null)
            {
                ptsButtonContextMenu.Items.Add(new ToolStripSeparator());
                ToolStripMenuItem pasteItem = new ToolStripMenuItem("Paste Button");
                pasteItem.Click += PtsButtonPaste_Click;
                ptsButtonContextMenu.Items.Add(pasteItem);
            }

            // screenLocation is in GraphicBox client coordinates, which is what Show expects when
            // given the control.
            ptsButtonContextMenu.Show(GraphicBox, screenLocation);
        }

        private void ShowPtsButtonEditContextMenu(Point screenLocation, Module button)
        {
            // The press position is stored here as well, so "Paste" from a button's menu places
            // the new button at the spot that was right-clicked.
            if (button == null || Screen?.Module == null) return;

            // Convert screen position to native coords and store for position assignment
            if (currentScreenScaleX > 0 && currentScreenScaleY > 0)
                ptsButtonContextMenuLocation = ScreenToNativeCoords(screenLocation);
            else
                ptsButtonContextMenuLocation = screenLocation;

            if (ptsButtonEditContextMenu == null)
            {
                ptsButtonEditContextMenu = new ContextMenuStrip();
            }
            else
            {
                ptsButtonEditContextMenu.Items.Clear();
            }

            // Add Copy option
            ToolStripMenuItem copyItem = new ToolStripMenuItem("Copy");
            copyItem.Tag = button;
            copyItem.Click += PtsButtonCopy_Click;
            ptsButtonEditContextMenu.Items.Add(copyItem);

            // Add Paste option
            ToolStripMenuItem pasteItem = new ToolStripMenuItem("Paste");
            // Paste ignores this Tag and always clones copiedPtsButton. It is disabled rather than
            // hidden when nothing is copied, so the menu layout stays the same.
            pasteItem.Tag = button;
            pasteItem.Click += PtsButtonPaste_Click;
            pasteItem.Enabled = copiedPtsButton != null;
            ptsButtonEditContextMenu.Items.Add(pasteItem);

            ptsButtonEditContextMenu.Items.Add(new ToolStripSeparator());

            // Add Delete option
            ToolStripMenuItem deleteItem = new ToolStripMenuItem("Delete");
            deleteItem.Tag = button;
            deleteItem.Click += PtsButtonDelete_Click;
            ptsButtonEditContextMenu.Items.Add(deleteItem);

            // Add Organize submenu
            ptsButtonEditContextMenu.Items.Add(new ToolStripSeparator());
            var organizeMenu = new ToolStripMenuItem("Organize");
            var bringToFrontItem = new ToolStripMenuItem("Bring to Front");
            bringToFrontItem.Tag = button;
            bringToFrontItem.Click += PtsButtonBringToFront_Click;
            organizeMenu.DropDownItems.Add(bringToFrontItem);
            var sendToBackItem = new ToolStripMenuItem("Send to Back");
            sendToBackItem.Tag = button;
            sendToBackItem.Click += PtsButtonSendToBack_Click;
            organizeMenu.DropDownItems.Add(sendToBackItem);
            ptsButtonEditContextMenu.Items.Add(organizeMenu);

            // Add Diagnostic items only when the creator is enabled
            if (Preferences.EnableDiagnosticButtonCreator)
            {
                ptsButtonEditContextMenu.Items.Add(new ToolStripSeparator());
                lastCtrl = button;

                ToolStripMenuItem txt = new ToolStripMenuItem("Text"); 
                txt.Tag = button;
                // Each of the four items adds one entry (index 0 to 3) for this button and then
                // disables itself, so one entry per slot can be added until the menu is rebuilt or
                // the items are re-enabled.
                txt.Click += (s, ev) => { 
                    diagnosticsAdd(0, button, null); 
                    DisableItem(s);
                    UpdateCreateDiagItemState();
                };
                ptsButtonEditContextMenu.Items.Add(txt);

                ToolStripMenuItem lamp1 = new ToolStripMenuItem("Lamp 1"); 
                lamp1.Tag = button;
                lamp1.Click += (s, ev) => { 
                    diagnosticsAdd(1, button, null); 
                    DisableItem(s);
                    UpdateCreateDiagItemState();
                };
                ptsButtonEditContextMenu.Items.Add(lamp1);

                ToolStripMenuItem lamp2 = new ToolStripMenuItem("Lamp 2"); 
                lamp2.Tag = button;
                lamp2.Click += (s, ev) => { 
                    diagnosticsAdd(2, button, null); 
                    DisableItem(s);
                    UpdateCreateDiagItemState();
                };
                ptsButtonEditContextMenu.Items.Add(lamp2);

                ToolStripMenuItem lamp3 = new ToolStripMenuItem("Lamp 3"); 
                lamp3.Tag = button;
                lamp3.Click += (s, ev) => { 
                    diagnosticsAdd(3, button, null); 
                    DisableItem(s);
                    UpdateCreateDiagItemState();
                };
                ptsButtonEditContextMenu.Items.Add(lamp3);

                // ptsCreateDiagItem is kept in a field so the other handlers can toggle it. It
                // starts enabled only when diagnosticLists holds exactly four entries, i.e. Text
                // and all three lamps were picked.
                ptsCreateDiagItem = new ToolStripMenuItem("Create Diagnostics Button"); 
                ptsCreateDiagItem.Enabled = (diagnosticLists.Count == 4); 
                // After creating, every edit-menu item is re-enabled and Create is disabled again.
                ptsCreateDiagItem.Click += (s, ev) => {
                    CreateDiagClick(button);
                    EnableAllPtsEditMenuItems();
                    ptsCreateDiagItem.Enabled = false;
                }; 
                ptsButtonEditContextMenu.Items.Add(ptsCreateDiagItem);

                ToolStripMenuItem clear = new ToolStripMenuItem("Clear"); 
                // Clear empties diagnosticLists and re-enables the items, so the four picks can
                // start over; Create stays off until four entries exist again.
                clear.Click += (s, ev) => { 
                    diagnosticLists.Clear();
                    EnableAllPtsEditMenuItems();
                    if (ptsCreateDiagItem != null)
                        ptsCreateDiagItem.Enabled = false;
                }; 
                ptsButtonEditContextMenu.Items.Add(clear);
            }

            ptsButtonEditContextMenu.Show(GraphicBox, screenLocation);
        }

        private void PtsButtonCopy_Click(object sender, EventArgs e)
        {
            // The menu item's Tag carries the button the menu was opened on; a missing item or a
            // non-Module tag does nothing.
            var menuItem = sender as ToolStripMenuItem;
            if (menuItem == null) return;

            var button = menuItem.Tag as Module;
            if (button == null) return;

            // Store as template
            copiedPtsButton = button;
        }

        /// <summary>
        /// Serves both the add menu and the edit menu. It always clones copiedPtsButton into the
        /// current Screen module at ptsButtonContextMenuLocation.
        /// </summary>
        private void PtsButtonPaste_Click(object sender, EventArgs e)
        {
            if (copiedPtsButton == null) return;
            Module screen = Screen?.Module;
            if (screen == null) return;

            // Create a new button module from the copied template using the factory method
            Module newButton = ClonePtsButton(copiedPtsButton);
            // Cloning fails when no template exists for the button's type and mode, or when
            // cloning returns null; the user is told and nothing is added.
            if (newButton == null)
            {
                MessageBox.Show("Could not paste button.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Set position to where the context menu was invoked
            var xSetting = newButton.Settings?.FirstOrDefault(x => x.ID == ConfigEnum.eID.PtsButton_X);
            var ySetting = newButton.Settings?.FirstOrDefault(x => x.ID == ConfigEnum.eID.PtsButton_Y);
            if (xSetting != null) xSetting.value = ptsButtonContextMenuLocation.X.ToString();
            if (ySetting != null) ySetting.value = ptsButtonContextMenuLocation.Y.ToString();

            // Process combo/enum settings for the new button
            generateEnumLists(newButton);

            // Add to the PTS screen module
            NamingHelpers.SetModuleAndModuleNodeName(null, newButton, screen.Children);
            screen.AddChild(newButton);

            // Create tree node
            var newButtonNode = GetTreeForModule(newButton, false);
            var screenNode = screen.TreeNode;
            if (screenNode != null)
            {
                // Insert before any ConsumerTreeNode so consumer nodes remain at the end
                int insertIdx = 0;
                // insertIdx ends just after the last node before the first ConsumerTreeNode. With
                // children [A, B, Consumer, C] it is 2. With no consumer node it equals the child
                // count, which appends.
                for (int i = 0; i < screenNode.Nodes.Count; i++)
                {
                    if (screenNode.Nodes[i] is ConsumerTreeNode) break;
                    insertIdx = i + 1;
                }
                screenNode.Nodes.Insert(insertIdx, newButtonNode);
                screenNode.Expand();
                newButtonNode.EnsureVisible();
                tvDevice.SelectedNode = newButtonNode;
            }

            // Add connections to existing SOURCE controls
            // Only propagate connections where the consumer is the copied button itself
            var copiedConnections = GetModuleConnections(copiedPtsButton);
            // Connections are copied only where the consumer config belongs to the copied button.
            // The new button's config with the same ID is wired to the same producer, so it
            // listens to the same sources, while connections the source produces are not copied.
            foreach (var connection in copiedConnections)
            {
                if (connection.consumer?.parentModule == copiedPtsButton)
                {
                    // This is a connection where the copied button is a consumer
                    // Replicate it on the new button's matching config
                    Config producer = connection.producer;
                    Config sourceCon = connection.consumer;
                    Config newBtnCon = newButton.Configs?.FirstOrDefault(x => x.ID == sourceCon.ID);
                    if (newBtnCon != null && producer != null)
                    {
                        AddConnectionToConsumer(producer, newBtnCon, false);
                    }
                }
            }

            ResetSavedFlag();
            // The pasted button becomes the selection so its border and handles show on the
            // redraw.
            selectedPtsButton = newButton;
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Builds a fresh module from the JSON template for the source's type and mode, then
        /// overwrites each setting that also exists in the template. Settings not in the template
        /// are dropped, and Configs come from the template alone, so connections must be added by
        /// the caller.
        /// </summary>
        private Module ClonePtsButton(Module sourceButton)
        {
            if (sourceButton == null) return null;

            // Get the JSON module template
            var jsonModule = TextAsset.GetModuleByModuleTypeAndMode(sourceButton.moduleType, sourceButton.moduleModeNum);
            if (jsonModule == null) return null;

            // Clone the module
            var newModule = cloneJsonModule(jsonModule, modules, false);
            if (newModule == null) return null;

            // Copy settings from source
            if (sourceButton.Settings != null && newModule.Settings != null)
            {
                foreach (var sourceSetting in sourceButton.Settings)
                {
                    var newSetting = newModule.Settings.FirstOrDefault(x => x.ID == sourceSetting.ID);
                    if (newSetting != null)
                    {
                        // Both the string value and valueObject are assigned, so code reading
                        // either form sees the source's setting.
                        newSetting.value = sourceSetting.value;
                        newSetting.valueObject = sourceSetting.valueObject;
                    }
                }
            }

            return newModule;
        }

        /// <summary>
        /// Deletes the button carried in the menu item's Tag from the current Screen module after a
        /// Yes/No confirmation.
        /// </summary>
        private void PtsButtonDelete_Click(object sender, EventArgs e)
        {
            var menuItem = sender as ToolStripMenuItem;
            if (menuItem == null) return;

            var button = menuItem.Tag as Module;
            if (button == null) return;

            Module screen = Screen?.Module;
            if (screen == null) return;

            var result = MessageBox.Show(
                $"Are you sure you want to delete '{button.FriendlyName}'?",
                "Delete Button",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (result != DialogResult.Yes) return;

            // Remove from tree and model
            if (button.TreeNode != null)
                button.TreeNode.Remove();
            
            screen.RemoveChild(button);
            modules.Remove(button);

            // Clear selection if this button was selected
            if (selectedPtsButton == button)
                selectedPtsButton = null;
            if (copiedPtsButton == button)
                copiedPtsButton = null;
            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Same removal steps as PtsButtonDelete_Click, but for the selected button; it does
        /// nothing when nothing is selected or no Screen module is loaded.
        /// </summary>
        private void DeleteSelectedPtsButton()
        {
            if (selectedPtsButton == null || Screen?.Module == null) return;

            var result = MessageBox.Show(
                $"Are you sure you want to delete '{selectedPtsButton.FriendlyName}'?",
                "Delete Button",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (result != DialogResult.Yes) return;

            // Kept in a local so the removal works on this button while the selection field is
            // being cleared.
            var button = selectedPtsButton;
            
            // Remove from tree and model
            if (button.TreeNode != null)
                button.TreeNode.Remove();
            
            Screen.Module.RemoveChild(button);
            modules.Remove(button);

            // Clear selection if this button was selected
            if (selectedPtsButton == button)
                selectedPtsButton = null;
            if (copiedPtsButton == button)
                copiedPtsButton = null;
            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Drawing order is taken from each button's position in modules, where a higher index is
        /// drawn later and so appears on top.
        /// </summary>
        private void PtsButtonBringToFront_Click(object sender, EventArgs e)
        {
            var menuItem = sender as ToolStripMenuItem;
            if (menuItem == null) return;

            var button = menuItem.Tag as Module;
            if (button == null) return;

            Module screen = Screen?.Module;
            if (screen == null) return;

            // PTS buttons of this screen
            List<Module> ptsButtons = screen.Children.Where(m => m.moduleType == (int)ModuleTypeEnum.BRANELOR_BS_PTS_Button).ToList();
            // With fewer than two PTS buttons on the screen there is nothing to reorder.
            if (ptsButtons.Count < 2) return;

            // Find the button with the highest index in modules (drawn last = on top).
            int topmostInListIdx = -1;
            Module topmostInList = null;
            // Finds the PTS button with the largest index in modules; buttons missing from modules
            // give IndexOf -1 and never win.
            foreach (var pb in ptsButtons)
            {
                int idxInList = modules.IndexOf(pb);
                if (idxInList > topmostInListIdx)
                {
                    topmostInListIdx = idxInList;
                    topmostInList = pb;
                }
            }

            // If button is already at the top, nothing to do
            if (topmostInList == button) return;

            // Move button to just after the topmost button in modules.
            if (topmostInListIdx >= 0)
            {
                // Asks modules to place the button right after the current topmost one. With
                // buttons at indices 3, 7 and 9 and the clicked one at 3, the call is Move(10,
                // button). If none of the buttons is found in modules, the index stays -1 and
                // nothing moves.
                modules.Move(topmostInListIdx + 1, button);
                ResetSavedFlag();
                GraphicBox.Invalidate();
            }
        }
    }
}
