using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;

using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using Pen = System.Drawing.Pen;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Svg;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        /// <summary>
        /// Handles one mouse move in a fixed priority: panning, then handset swap hover, then PTS
        /// resize, then PTS drag, then hover cursor hints. Each active mode returns early, so only
        /// one of them acts per move.
        /// </summary>
        void GraphicBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Handle view panning — update offset AND invalidate so the view moves
            if (isPanningView)
            {
                // The pan offset is the offset at pan start plus the total mouse travel since
                // then, not an accumulation of per-move deltas. Starting at offset (10,0) and
                // moving 25 px right from the start point gives (35,0) however many events arrive.
                handsetViewPanOffset = new PointF(
                    panViewStartOffset.X + (e.X - panViewStartPoint.X),
                    panViewStartOffset.Y + (e.Y - panViewStartPoint.Y)
                );
                GraphicBox.Invalidate();
                return;
            }

            // Handle handset button swap mode — navigate to Handset(26) buttons only
            if (isSwappingHandsetButtons)
            {
                Point point = e.Location;
                bool foundHandsetButton = false;

                // Only the hit test for the cursor happens here; the swap itself is not performed
                // on mouse move.
                foreach (var (rect, module) in controlRectangles)
                {
                    if (module == null) continue;

                    // LEVEL 1: Only navigate to Handset button types, not HardKey sub-buttons
                    if (module.moduleType == 26 && rect.Contains(point))
                    {
                        foundHandsetButton = true;
                        break;
                    }
                }
                GraphicBox.Cursor = foundHandsetButton ? Cursors.Hand : Cursors.Cross;
                return;
            }

            // Handle resize mouse move

            if (isResizingPtsButton && resizingPtsButton != null && Screen != null)
            {
                // Deltas are measured from the press point, not the previous event, so throttled
                // or skipped moves lose no travel.
                int deltaX = e.X - resizeStartPoint.X;
                int deltaY = e.Y - resizeStartPoint.Y;

                // Once the 3 px threshold is crossed the flag stays set until mouse up, so moving
                // back within 3 px still resizes.
                if (!ptsButtonResizeOccurred)
                {
                    // Use higher threshold to distinguish single-click from resize
                    if (Math.Abs(deltaX) > 3 || Math.Abs(deltaY) > 3)
                    {
                        ptsButtonResizeOccurred = true;
                    }
                }

                if (!ptsButtonResizeOccurred) return;

                // Throttle: only apply resize if 16ms have passed since last update
                TimeSpan elapsed = DateTime.Now - lastDragUpdateTime;
                // Moves closer than 16 ms to the last applied update are dropped, which caps
                // updates at about 60 per second. The next applied move still lands on the true
                // position because the delta is cumulative. This timestamp is shared with
                // dragging.
                if (elapsed.TotalMilliseconds < 16)
                {
                    return;
                }
                lastDragUpdateTime = DateTime.Now;

                // Apply inverse DPI scaling to convert screen delta back to native delta
                if (currentScreenScaleX > 0 && currentScreenScaleY > 0)
                {
                    // Converts the visual delta to native screen units. The guard above skips all
                    // work while either scale is zero or negative.
                    Point nativeDelta = ScreenDeltaToNativeDelta(deltaX, deltaY);
                    int nativeDeltaX = nativeDelta.X;
                    int nativeDeltaY = nativeDelta.Y;

                    // Remap visual handle to native coordinates for correct resize direction
                    ResizeHandle nativeHandle = RemapResizeHandleToNative(activeResizeHandle);

                    // Starts from the geometry captured at mouse down. Each handle case only
                    // overwrites the edges that handle moves, so the opposite edges stay fixed.
                    int x = resizeStartButtonLocation.X;
                    int y = resizeStartButtonLocation.Y;
                    int width = resizeStartSize.Width;
                    int height = resizeStartSize.Height;

                    // Calculate new dimensions based on which handle is being dragged
                    switch (nativeHandle)
                    {
                        case ResizeHandle.TopLeft:
                            x = resizeStartButtonLocation.X + nativeDeltaX;
                            y = resizeStartButtonLocation.Y + nativeDeltaY;
                            width = resizeStartSize.Width - nativeDeltaX;
                            height = resizeStartSize.Height - nativeDeltaY;
                            break;
                        case ResizeHandle.TopRight:
                            y = resizeStartButtonLocation.Y + nativeDeltaY;
                            width = resizeStartSize.Width + nativeDeltaX;
                            height = resizeStartSize.Height - nativeDeltaY;
                            break;
                        case ResizeHandle.BottomLeft:
                            x = resizeStartButtonLocation.X + nativeDeltaX;
                            width = resizeStartSize.Width - nativeDeltaX;
                            height = resizeStartSize.Height + nativeDeltaY;
                            break;
                        case ResizeHandle.BottomRight:
                            width = resizeStartSize.Width + nativeDeltaX;
                            height = resizeStartSize.Height + nativeDeltaY;
                            break;
                    }

                    // Ensure minimum dimensions (prevent inversion on any side)
                    if (width < 20)
                    {
                        // When dragging a left handle, x is recomputed from the fixed right edge,
                        // so the right edge stays put at the 20 px minimum. Example: start x=100,
                        // width=50 and a drag of +45 gives width 5. That becomes width 20 at
                        // x=130, leaving the right edge at 150.
                        if (nativeHandle == ResizeHandle.TopLeft || nativeHandle == ResizeHandle.BottomLeft)
                        {
                            x = resizeStartButtonLocation.X + resizeStartSize.Width - 20;
                        }
                        width = 20;
                    }
                    if (height < 20)
                    {
                        if (nativeHandle == ResizeHandle.TopLeft || nativeHandle == ResizeHandle.TopRight)
                        {
                            y = resizeStartButtonLocation.Y + resizeStartSize.Height - 20;
                        }
                        height = 20;
                    }

                    // Snap resized size to align with other button sizes when close
                    Size snappedSize = GetSnapSize(width, height, resizingPtsButton);
                    // Snapping runs after the minimum clamp, so it can pick a neighbour size below
                    // 20 if that size is within 5 px.
                    int snappedWidth = snappedSize.Width;
                    int snappedHeight = snappedSize.Height;

                    // If snap was applied, adjust position to keep dragged edge stationary
                    if (snappedWidth != width)
                    {
                        // When a left edge is dragged, x moves by the snap difference so the right
                        // edge holds. Example: x=130, width=48 snapped to 50 gives sizeDiff 2 and
                        // x 128, keeping the right edge at 178.
                        int sizeDiff = snappedWidth - width;
                        if (nativeHandle == ResizeHandle.TopLeft || nativeHandle == ResizeHandle.BottomLeft)
                        {
                            // Dragging left edge - keep right edge stationary, reduce X
                            x -= sizeDiff;
                        }
                        // For Right edges (TopRight, BottomRight): X stationary, right edge moves
                        width = snappedWidth;
                    }

                    if (snappedHeight != height)
                    {
                        int sizeDiff = snappedHeight - height;
                        if (nativeHandle == ResizeHandle.TopLeft || nativeHandle == ResizeHandle.TopRight)
                        {
                            // Dragging top edge - keep bottom edge stationary, reduce Y
                            y -= sizeDiff;
                        }
                        // For Bottom edges (BottomLeft, BottomRight): Y stationary, bottom edge moves
                        height = snappedHeight;
                    }

                    // Clamp to screen boundaries
                    x = Math.Max(0, x);
                    // The left and top clamp only move the origin and do not shrink the size, so
                    // the opposite edge can shift outward. The right and bottom overflow is then
                    // removed by shrinking width and height, which can take them below 20.
                    y = Math.Max(0, y);

                    // Shrink width/height so the button stays within the screen
                    if (x + width > Screen.Size.Width)
                    {
                        width = Screen.Size.Width - x;
                    }
                    if (y + height > Screen.Size.Height)
                    {
                        height = Screen.Size.Height - y;
                    }

                    // Settings 18, 19, 20 and 21 hold X, Y, width and height as strings. Nothing
                    // is written unless all four exist, so a partial button never gets a mixed
                    // update.
                    var resX = resizingPtsButton.Settings?.FirstOrDefault(s => s.ID == 18);
                    var resY = resizingPtsButton.Settings?.FirstOrDefault(s => s.ID == 19);
                    var resW = resizingPtsButton.Settings?.FirstOrDefault(s => s.ID == 20);
                    var resH = resizingPtsButton.Settings?.FirstOrDefault(s => s.ID == 21);

                    if (resX != null && resY != null && resW != null && resH != null)
                    {
                        resX.value = x.ToString();
                        resY.value = y.ToString();
                        resW.value = width.ToString();
                        resH.value = height.ToString();
                    }

                    // Only the settings values change during the drag. The undo record is built
                    // once on mouse up from the original and final values.
                    GraphicBox.Invalidate();
                }

                return;
            }

            // Handle PTS Button dragging
            if (isDraggingPtsButton && draggedPtsButton != null && Screen != null)
            {
                int deltaX = e.X - dragStartPoint.X;
                int deltaY = e.Y - dragStartPoint.Y;

                if (!ptsButtonDragOccurred)
                {
                    // The drag threshold is 5 px, larger than the 3 px resize threshold. A press
                    // that never passes it is treated as a click on mouse up.
                    if (Math.Abs(deltaX) > 5 || Math.Abs(deltaY) > 5)  // pixel threshold for single-click detection
                    {
                        ptsButtonDragOccurred = true;
                    }
                }

                if (!ptsButtonDragOccurred) return;

                // Throttle: only apply drag if 16ms have passed since last update
                TimeSpan elapsed = DateTime.Now - lastDragUpdateTime;
                if (elapsed.TotalMilliseconds < 16)
                {
                    return;
                }
                lastDragUpdateTime = DateTime.Now;

                // Apply inverse DPI scaling to convert screen delta back to native delta
                if (currentScreenScaleX > 0 && currentScreenScaleY > 0)
                {
                    Point nativeDelta = ScreenDeltaToNativeDelta(deltaX, deltaY);
                    int nativeDeltaX = nativeDelta.X;
                    int nativeDeltaY = nativeDelta.Y;

                    int newX = dragStartButtonLocation.X + nativeDeltaX;
                    int newY = dragStartButtonLocation.Y + nativeDeltaY;

                    // Get button dimensions for snap calculation
                    var resW = draggedPtsButton.Settings?.FirstOrDefault(x => x.ID == 20);
                    var resH = draggedPtsButton.Settings?.FirstOrDefault(x => x.ID == 21);
                    // A missing size setting counts as 0, which reduces snapping to matching the
                    // left and top edges only.
                    int draggedWidth = resW != null ? int.Parse(resW.value) : 0;
                    int draggedHeight = resH != null ? int.Parse(resH.value) : 0;

                    // Snap to align with other buttons if close
                    Point snappedPos = GetSnapPosition(newX, newY, draggedWidth, draggedHeight, draggedPtsButton);
                    // Snapping runs before the screen clamp, so the clamp wins if a snap target
                    // lies off screen.
                    newX = snappedPos.X;
                    newY = snappedPos.Y;

                    // Clamp to screen boundaries
                    newX = Math.Max(0, Math.Min(newX, Screen.Size.Width - 10));  // keep within screen bounds with 10px margin
                    // Keeps the origin at least 10 px inside the right and bottom edges so the
                    // button stays grabbable. The width is not considered here, so most of the
                    // button may extend past the screen.
                    newY = Math.Max(0, Math.Min(newY, Screen.Size.Height - 10));

                    var resX = draggedPtsButton.Settings?.FirstOrDefault(x => x.ID == 18);
                    var resY = draggedPtsButton.Settings?.FirstOrDefault(x => x.ID == 19);

                    if (resX != null && resY != null)
                    {
                        resX.value = newX.ToString();
                        resY.value = newY.ToString();
                    }

                    GraphicBox.Invalidate();
                }

                return;
            }

            // Handle cursor hints when not dragging/resizing/panning — shows resize cursors near selected PTS buttons
            // Skip when dragging or resizing
            if (Screen != null && !isDraggingPtsButton && !isResizingPtsButton)
            {
                Point point = e.Location;
                bool isNearResizeEdge = false;
                bool isOverButton = false;

                // Only show resize cursors on the currently selected PTS button
                // This prevents cursor from changing on hover before user clicks to select
                if (selectedPtsButton != null)
                {
                    // FirstOrDefault on a tuple list returns a default tuple with an empty
                    // rectangle when nothing matches. IsEmpty detects that case.
                    var btn = controlRectangles.FirstOrDefault(cr => cr.Item2 == selectedPtsButton);
                    if (!btn.Item1.IsEmpty)
                    {
                        ResizeHandle borderHandle = GetResizeHandle(btn.Item1, point);
                        if (borderHandle != ResizeHandle.None)
                        {
                            SetResizeCursor(borderHandle);
                            isNearResizeEdge = true;
                        }
                    }
                }

                if (isNearResizeEdge)
                {
                    // Cursor already set inside the block above; early exit to avoid fighting
                    return;
                }

                // Check if over a PTS button (for move cursor hint)
                foreach (var (rect, module) in controlRectangles)
                {
                    if (module == null) continue;

                    // LEVEL 1: Only check PTS Button type (moduleType == 86)
                    if (module.moduleType == 86 && rect.Contains(point))
                    {
                        isOverButton = true;
                        break;
                    }
                }

                if (isOverButton)
                {
                    GraphicBox.Cursor = Cursors.Hand;
                }
                else if (isSwappingHandsetButtons)
                {
                    GraphicBox.Cursor = Cursors.Cross;
                }
                else
                {
                    GraphicBox.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Calculates snapped position to align dragged button edges with nearby button edges.
        /// </summary>
        private Point GetSnapPosition(int newX, int newY, int draggedWidth, int draggedHeight, Module draggedButton)
        {
            int snappedX = newX;
            int snappedY = newY;
            // Starting at 6 with the rule "<= 5" means only edge gaps of 0 to 5 px can snap. The
            // smallest gap over all buttons wins, and on a tie the first one found is kept.
            int bestDistanceX = 6;  // pixels — closest edge distance found so far on X
            int bestDistanceY = 6;  // pixels — closest edge distance found so far on Y

            // Early exit: no screen selected or no PTS buttons
            if (Screen?.Module == null)
            {
                return new Point(newX, newY);
            }

            // Compares against the other PTS buttons only; the moving button is excluded so it
            // cannot snap to itself.
            var ptsButtons = Screen.Module.Children?
                .Where(b => b.moduleType == 86 && b != draggedButton)
                .ToList();
            if (ptsButtons == null || ptsButtons.Count == 0)
            {
                return new Point(newX, newY);
            }

            // Calculate dragged button edges
            int draggedLeft = newX;
            int draggedRight = newX + draggedWidth;
            int draggedTop = newY;
            int draggedBottom = newY + draggedHeight;

            foreach (var otherButton in ptsButtons)
            {
                var resX = otherButton.Settings?.FirstOrDefault(x => x.ID == 18);
                var resY = otherButton.Settings?.FirstOrDefault(x => x.ID == 19);
                var resW = otherButton.Settings?.FirstOrDefault(x => x.ID == 20);
                var resH = otherButton.Settings?.FirstOrDefault(x => x.ID == 21);

                // A button without X or Y is skipped. A missing width or height counts as 0, so
                // its left and right edges coincide.
                if (resX == null || resY == null) continue;

                int otherX = int.Parse(resX.value);
                int otherY = int.Parse(resY.value);
                int otherW = resW != null ? int.Parse(resW.value) : 0;
                int otherH = resH != null ? int.Parse(resH.value) : 0;

                // Other button edges
                int otherLeft = otherX;
                int otherRight = otherX + otherW;
                int otherTop = otherY;
                int otherBottom = otherY + otherH;

                // Check X-axis snap: dragged left/right edge against other left/right edge
                int[] xDistances =
                {
                    Math.Abs(draggedLeft - otherLeft),
                    Math.Abs(draggedLeft - otherRight),
                    Math.Abs(draggedRight - otherLeft),
                    Math.Abs(draggedRight - otherRight)
                };
                // Each target is the origin that makes the matching edge pair line up. Index 2
                // puts the dragged right edge on the other left edge: other left 200 with dragged
                // width 50 gives x=150.
                int[] xTargets = { otherLeft, otherRight, otherLeft - draggedWidth, otherRight - draggedWidth };
                for (int i = 0; i < xDistances.Length; i++)
                {
                    // The X and Y axes are chosen independently, so a button can snap horizontally
                    // to one neighbour and vertically to another.
                    if (xDistances[i] < bestDistanceX && xDistances[i] <= 5)
                    {
                        bestDistanceX = xDistances[i];
                        snappedX = xTargets[i];
                    }
                }

                // Check Y-axis snap: dragged top/bottom edge against other top/bottom edge
                int[] yDistances =
                {
                    Math.Abs(draggedTop - otherTop),
                    Math.Abs(draggedTop - otherBottom),
                    Math.Abs(draggedBottom - otherTop),
                    Math.Abs(draggedBottom - otherBottom)
                };
                int[] yTargets = { otherTop, otherBottom, otherTop - draggedHeight, otherBottom - draggedHeight };
                for (int i = 0; i < yDistances.Length; i++)
                {
                    if (yDistances[i] < bestDistanceY && yDistances[i] <= 5)
                    {
                        bestDistanceY = yDistances[i];
                        snappedY = yTargets[i];
                    }
                }
            }

            return new Point(snappedX, snappedY);
        }

        /// <summary>
        /// Calculates snapped size to match the width and height of nearby buttons.
        /// </summary>
        private Size GetSnapSize(int newWidth, int newHeight, Module resizingButton)
        {
            int snappedWidth = newWidth;
            int snappedHeight = newHeight;
            // Same 0 to 5 px window as position snapping. Width and height are matched
            // independently against any other button's size.
            int bestWidthDistance = 6;   // pixels — closest width difference found so far
            int bestHeightDistance = 6;  // pixels — closest height difference found so far

            // Early exit: no screen selected or no PTS buttons
            if (Screen?.Module == null)
            {
                return new Size(newWidth, newHeight);
            }

            var ptsButtons = Screen.Module.Children?
                .Where(b => b.moduleType == 86 && b != resizingButton)
                .ToList();
            if (ptsButtons == null || ptsButtons.Count == 0)
            {
                return new Size(newWidth, newHeight);
            }

            foreach (var otherButton in ptsButtons)
            {
                var resW = otherButton.Settings?.FirstOrDefault(x => x.ID == 20);
                var resH = otherButton.Settings?.FirstOrDefault(x => x.ID == 21);

                // Unlike position snapping, a button missing either size is skipped entirely.
                if (resW == null || resH == null) continue;

                int otherW = int.Parse(resW.value);
                int otherH = int.Parse(resH.value);

                // Check width alignment
                int widthTolerance = Math.Abs(newWidth - otherW);
                if (widthTolerance < bestWidthDistance && widthTolerance <= 5)
                {
                    bestWidthDistance = widthTolerance;
                    snappedWidth = otherW;
                }

                // Check height alignment
                int heightTolerance = Math.Abs(newHeight - otherH);
                if (heightTolerance < bestHeightDistance && heightTolerance <= 5)
                {
                    bestHeightDistance = heightTolerance;
                    snappedHeight = otherH;
                }
            }

            return new Size(snappedWidth, snappedHeight);
        }

        /// <summary>
        /// Release order mirrors the move handler: pan first, then resize, then drag. Each branch
        /// clears its own state so the next press starts clean.
        /// </summary>
        void GraphicBox_MouseUp(object sender, MouseEventArgs e)
        {
            // Handle view panning release
            if (isPanningView)
            {
                isPanningView = false;
                GraphicBox.Cursor = Cursors.Default;
                return;
            }

            // Handle PTS Button resize release
            if (isResizingPtsButton && resizingPtsButton != null)
            {
                // Undo was suspended while the values changed live. It is resumed before
                // recording, so the whole gesture becomes one composite undo step instead of one
                // step per move.
                UndoRedoManager.IsSuspended = false;

                if (ptsButtonResizeOccurred)
                {
                    // Record CompositeAction for batch undo (resize can change X, Y, W, H)
                    var resX = resizingPtsButton.Settings?.FirstOrDefault(x => x.ID == 18);
                    var resY = resizingPtsButton.Settings?.FirstOrDefault(x => x.ID == 19);
                    var resW = resizingPtsButton.Settings?.FirstOrDefault(x => x.ID == 20);
                    var resH = resizingPtsButton.Settings?.FirstOrDefault(x => x.ID == 21);

                    var actions = new List<IUndoableAction>();
                    // The old values come from the ptsDragOrig fields, which the resize path
                    // shares with dragging. They must have been captured at mouse down for this
                    // button.
                    if (resX != null) actions.Add(new SettingValueChangedAction(resX, ptsDragOrigX, resX.value));
                    if (resY != null) actions.Add(new SettingValueChangedAction(resY, ptsDragOrigY, resY.value));
                    if (resW != null) actions.Add(new SettingValueChangedAction(resW, ptsDragOrigW, resW.value));
                    if (resH != null) actions.Add(new SettingValueChangedAction(resH, ptsDragOrigH, resH.value));

                    if (actions.Count > 0)
                        UndoRedoManager.RecordAction(new CompositeAction("Resize PTS button", actions));

                    // Marks the configuration as unsaved only when geometry actually changed. A
                    // plain click records nothing and leaves the flag alone.
                    ResetSavedFlag();

                    // Update settings panel if this is the selected module
                    if (selectedModule == resizingPtsButton)
                    {
                        settingsViewUserControl.reloadSettingsView();
                    }
                }

                isResizingPtsButton = false;
                ptsButtonResizeOccurred = false;
                resizingPtsButton = null;
                activeResizeHandle = ResizeHandle.None;
                GraphicBox.Cursor = Cursors.Default;
                GraphicBox.Invalidate();
                return;
            }

            // Handle PTS Button drag release
            if (!isDraggingPtsButton || draggedPtsButton == null)
            {
                // With no drag in progress this only resets state. The undo suspension is not
                // touched on this path.
                isDraggingPtsButton = false;
                draggedPtsButton = null;
                GraphicBox.Cursor = Cursors.Default;
                return;
            }

            if (ptsButtonDragOccurred)
            {
                // Only X and Y are recorded for a move, since dragging never changes the size.
                UndoRedoManager.IsSuspended = false;

                // Record CompositeAction for batch undo
                var resX = draggedPtsButton.Settings?.FirstOrDefault(x => x.ID == 18);
                var resY = draggedPtsButton.Settings?.FirstOrDefault(x => x.ID == 19);

                var actions = new List<IUndoableAction>();
                if (resX != null) actions.Add(new SettingValueChangedAction(resX, ptsDragOrigX, resX.value));
                if (resY != null) actions.Add(new SettingValueChangedAction(resY, ptsDragOrigY, resY.value));

                if (actions.Count > 0)
                    UndoRedoManager.RecordAction(new CompositeAction("Move PTS button", actions));

                ResetSavedFlag();

                // Update settings panel if this is the selected module
                if (selectedModule == draggedPtsButton)
                {
                    settingsViewUserControl.reloadSettingsView();
                }
            }
            else
            {
                // Un-suspend undo if no actual drag
                UndoRedoManager.IsSuspended = false;
            }

            isDraggingPtsButton = false;
            ptsButtonDragOccurred = false;
            draggedPtsButton = null;
            GraphicBox.Cursor = Cursors.Default;
            GraphicBox.Invalidate();
        }

        void DisableItem(object sender)
        {
            // Disable the clicked menu item
            if (sender is ToolStripMenuItem item)
            {
                // Prevents the same diagnostics menu entry being picked twice. EnableAllItems
                // reopens them.
                item.Enabled = false;
            }
        }

        void EnableAllItems()
        {
            if (diagMenu == null) return;
            foreach (var item in diagMenu.Items)
            {
                if (item is ToolStripMenuItem menuItem)
                {
                    menuItem.Enabled = true;
                }
            }
        }

        void EnableAllPtsEditMenuItems()
        {
            if (ptsButtonEditContextMenu == null) return;
            foreach (var item in ptsButtonEditContextMenu.Items)
            {
                if (item is ToolStripMenuItem menuItem)
                {
                    menuItem.Enabled = true;
                }
            }
        }

        void UpdateCreateDiagItemState()
        {
            // The create entries only turn on once lamps 0 to 3 are all assigned. This method
            // never disables them again.
            if (diagnosticLists.ContainsKey(0) && diagnosticLists.ContainsKey(1) && diagnosticLists.ContainsKey(2) && diagnosticLists.ContainsKey(3))
            {
                if (createDiagItem != null) createDiagItem.Enabled = true;
                if (ptsCreateDiagItem != null) ptsCreateDiagItem.Enabled = true;
            }
        }

        public void diagnosticsAdd(int lamp, Module mod, MouseEventArgs e = null)
        {
            // A null module falls back to lastCtrl. Reassigning a lamp replaces its earlier
            // module.
            diagnosticLists[lamp] = mod ?? lastCtrl;
            if (diagnosticLists.ContainsKey(0) && diagnosticLists.ContainsKey(1) && diagnosticLists.ContainsKey(2) && diagnosticLists.ContainsKey(3))
            {
                // Unlike UpdateCreateDiagItemState, this does not touch ptsCreateDiagItem.
                if (createDiagItem != null) createDiagItem.Enabled = true;
            }

        }
    }
}
