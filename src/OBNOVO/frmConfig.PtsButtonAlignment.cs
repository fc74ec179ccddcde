/*
 * Rearranges and resizes the children of the current screen module whose moduleType is 86. It does
 * this either by reordering one of them in the modules collection or by rewriting numeric settings
 * stored as strings on each child. Every method first resolves Screen?.Module and collects those
 * children, returning with nothing changed when there is no screen module or fewer than two such
 * children. Settings are looked up by ID: the code treats 18 and 19 as X and Y and 20 and 21 as
 * width and height, reading them with int.Parse. After a change, each method calls ResetSavedFlag
 * and then GraphicBox.Invalidate.
 */
using System.Linq;

namespace OBNOVO {
    public partial class frmConfig : System.Windows.Forms.Form {
        /// <summary>
        /// Moves the module carried in the clicked menu item's Tag to the smallest index that any
        /// type-86 sibling holds in modules, so it comes first among them in that collection's
        /// order.
        /// </summary>
        private void PtsButtonSendToBack_Click(object sender, System.EventArgs e) {
            // Events from any sender that is not a ToolStripMenuItem, or whose Tag is not a
            // Module, end the handler with nothing changed.
            if (!(sender is System.Windows.Forms.ToolStripMenuItem ptMenuItem)) {
                return;
            }

            if (!(ptMenuItem.Tag is Module selectedModule)) {
                return;
            }

            Module screenModule = Screen?.Module;
            if (screenModule == null) {
                return;
            }

            // Get all PTS buttons
            System.Collections.Generic.List<Module> ptButtons = screenModule.Children.Where(m => m.moduleType == 86).ToList();
            // Reordering needs at least two buttons, since a single one already holds the lowest
            // slot.
            if (ptButtons.Count < 2) {
                return; // Not enough buttons to reorder
            }

            // Find the lowest index in the original modules collection
            int baseIndex = int.MaxValue;
            Module buttonAtBaseIndex = null;

            // Indexes come from the form-level modules collection, not from Children, so baseIndex
            // is the earliest slot any sibling occupies there. For example, siblings at indexes 7,
            // 3 and 12 give baseIndex 3 and record the module at 3.
            foreach (Module btn in ptButtons) {
                int btnIndex = modules.IndexOf(btn);
                if (btnIndex < baseIndex) {
                    baseIndex = btnIndex;
                    buttonAtBaseIndex = btn;
                }
            }

            // It's already in the lowest position, or no position was found
            if ((object)buttonAtBaseIndex == (object)selectedModule || baseIndex == int.MaxValue) {
                return;
            }

            // Move this module to the lowest PTS button position
            modules.Move(baseIndex, selectedModule);

            // These two calls are reached only after modules.Move has been given the new position;
            // every early return above leaves the saved flag and the canvas as they were.
            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Spreads the buttons between the leftmost left edge and the rightmost right edge so the
        /// horizontal gaps between neighbours are equal, changing only X.
        /// </summary>
        private void DistributePtsButtonsHorizontally() {
            Module screenModule = Screen?.Module;
            if (screenModule == null) {
                return;
            }

            System.Collections.Generic.List<Module> ptButtons = screenModule.Children.Where(m => m.moduleType == 86).ToList();
            if (ptButtons.Count < 2) {
                return; // Not enough buttons to align
            }

            // Sort by X position
            ptButtons = ptButtons.OrderBy(
                    b => {
                        // A button without setting 18 sorts as X 0, which puts it at the left end.
                        // OrderBy is stable, so buttons with equal X keep their Children order.
                        Config? configItem = b.Settings?.FirstOrDefault(x => x.ID == 18);
                        return configItem == null ? 0 : int.Parse(configItem.value);
                    }
            )
                 .ToList();

            // Calculate total width and available space
            int minX = int.MaxValue;
            int maxX = int.MinValue;

            // Builds the occupied span from buttons that have both X and width; a button missing
            // either is left out of minX and maxX.
            foreach (Module btn in ptButtons) {
                Config? configItem = btn.Settings?.FirstOrDefault(x => x.ID == 18);
                Config? configItem2 = btn.Settings?.FirstOrDefault(x => x.ID == 20);

                if (configItem == null || configItem2 == null) {
                    continue;
                }

                int x = int.Parse(configItem.value);
                int width = int.Parse(configItem2.value);
                minX = System.Math.Min(minX, x);
                maxX = System.Math.Max(maxX, x + width);
            }

            int totalSpace = maxX - minX;

            // Calculate total button width and gap
            int totalButtonWidth = ptButtons.Sum(b => {
                // This sum counts the width of every button that has setting 20, including one
                // skipped above for lacking X.
                Config? configItem = b.Settings?.FirstOrDefault(x => x.ID == 20);
                return configItem == null ? 0 : int.Parse(configItem.value);
            });

            // With buttons at X 0 (width 50), 100 (width 30) and 300 (width 40), the span is 340,
            // the widths sum to 120, and gap is (340 - 120) / 2 = 110.
            int gap = ptButtons.Count > 1 ? (totalSpace - totalButtonWidth) / (ptButtons.Count - 1) : 0;

            // Position buttons starting from left
            int currentX = minX;

            // Walks the buttons in X order, so each one is placed after the previous one's right
            // edge plus gap. Continuing the example gives X values 0, 160 and 300, so the last
            // button still ends at 340.
            foreach (Module btn in ptButtons) {
                Config? configItem = btn.Settings?.FirstOrDefault(x => x.ID == 18);
                Config? configItem2 = btn.Settings?.FirstOrDefault(x => x.ID == 20);

                if (configItem == null || configItem2 == null) {
                    continue;
                }

                // Only X is rewritten. Because gap is an integer division, a remainder is dropped,
                // and the last button can end a few units before the old maxX.
                configItem.value = currentX.ToString();

                int width = int.Parse(configItem2.value);
                currentX += width + gap;
            }

            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Works like the horizontal version on the vertical axis: it sorts by setting 19, measures
        /// the span with setting 21, and rewrites only Y.
        /// </summary>
        private void DistributePtsButtonsVertically() {
            Module screenModule = Screen?.Module;
            if (screenModule == null) {
                return;
            }

            System.Collections.Generic.List<Module> ptButtons = screenModule.Children.Where(m => m.moduleType == 86).ToList();
            if (ptButtons.Count < 2) {
                return; // Not enough buttons to align
            }

            // Sort by Y position
            ptButtons = ptButtons.OrderBy(
                    b => {
                        Config? configItem = b.Settings?.FirstOrDefault(x => x.ID == 19);
                        return configItem == null ? 0 : int.Parse(configItem.value);
                    }
            )
                 .ToList();

            // Calculate total height and available space
            int minY = int.MaxValue;
            int maxY = int.MinValue;

            foreach (Module btn in ptButtons) {
                Config? configItem = btn.Settings?.FirstOrDefault(x => x.ID == 19);
                Config? configItem2 = btn.Settings?.FirstOrDefault(x => x.ID == 21);

                if (configItem == null || configItem2 == null) {
                    continue;
                }

                int y = int.Parse(configItem.value);
                int height = int.Parse(configItem2.value);
                minY = System.Math.Min(minY, y);
                maxY = System.Math.Max(maxY, y + height);
            }

            // The span runs from the highest top edge to the lowest bottom edge; for tops 0 and
            // 200 with heights 40 and 60 it is 260.
            int totalSpace = maxY - minY;

            // Calculate total button height and gap
            int totalButtonHeight = ptButtons.Sum(b => {
                Config? configItem = b.Settings?.FirstOrDefault(x => x.ID == 21);
                return configItem == null ? 0 : int.Parse(configItem.value);
            });

            // Continuing that example, gap is (260 - 100) / 1 = 160, so the buttons are placed at
            // Y 0 and 200.
            int gap = ptButtons.Count > 1 ? (totalSpace - totalButtonHeight) / (ptButtons.Count - 1) : 0;

            // Position buttons starting from top
            int currentY = minY;

            foreach (Module btn in ptButtons) {
                Config? configItem = btn.Settings?.FirstOrDefault(x => x.ID == 19);
                Config? configItem2 = btn.Settings?.FirstOrDefault(x => x.ID == 21);

                if (configItem == null || configItem2 == null) {
                    continue;
                }

                configItem.value = currentY.ToString();

                int height = int.Parse(configItem2.value);
                currentY += height + gap;
            }

            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Sets every button's X to the smallest X found among them.
        /// </summary>
        private void AlignPtsButtonsLeft() {
            Module screenModule = Screen?.Module;
            if (screenModule == null) {
                return;
            }

            System.Collections.Generic.List<Module> ptButtons = screenModule.Children.Where(m => m.moduleType == 86).ToList();
            if (ptButtons.Count < 2) {
                return; // Not enough buttons to align
            }

            // Find the minimum X position (leftmost)
            int minX = ptButtons.Min(b => {
                // A button lacking setting 18 contributes 0 here, so its presence moves minX to 0
                // or lower.
                Config? configItem = b.Settings?.FirstOrDefault(x => x.ID == 18);
                return configItem == null ? 0 : int.Parse(configItem.value);
            });

            // Align all PTS buttons to this X position
            foreach (Module module in ptButtons) {
                Config? configItem = module.Settings?.FirstOrDefault(x => x.ID == 18);
                if (configItem == null) {
                    continue;
                }

                // Buttons without an X setting are skipped and keep their settings; widths are
                // never touched.
                configItem.value = minX.ToString();
            }

            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Right-aligns by moving each button so that X plus its own width equals the largest right
        /// edge among the buttons.
        /// </summary>
        private void AlignPtsButtonsRight() {
            Module screenModule = Screen?.Module;
            if (screenModule == null) {
                return;
            }

            System.Collections.Generic.List<Module> ptButtons = screenModule.Children.Where(m => m.moduleType == 86).ToList();
            if (ptButtons.Count < 2) {
                return; // Not enough buttons to align
            }

            // Find the maximum right edge (X + Width)
            int maxRight = ptButtons.Max(
                    b => {
                        Config? x = b.Settings?.FirstOrDefault(a => a.ID == 18);
                        Config? width = b.Settings?.FirstOrDefault(a => a.ID == 20);
                        // A button missing X or width counts as a right edge of 0 in the maximum.
                        return x == null || width == null ? 0 : int.Parse(x.value) + int.Parse(width.value);
                    }
            );

            // Align all buttons to the right edge
            foreach (Module module in ptButtons) {
                Config? x = module.Settings?.FirstOrDefault(a => a.ID == 18);
                Config? width = module.Settings?.FirstOrDefault(a => a.ID == 20);
                if (x == null || width == null) {
                    continue;
                }

                int buttonWidth = int.Parse(width.value);
                // With buttons at X 10 (width 50) and X 40 (width 30), maxRight is 70, so the new
                // X values are 20 and 40.
                x.value = (maxRight - buttonWidth).ToString();
            }

            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Sets every button's Y to the smallest Y among them; a button without setting 19 counts
        /// as 0 in the minimum and is left unchanged.
        /// </summary>
        private void AlignPtsButtonsTop() {
            Module screenModule = Screen?.Module;
            if (screenModule == null) {
                return;
            }

            System.Collections.Generic.List<Module> ptButtons = screenModule.Children.Where(m => m.moduleType == 86).ToList();
            if (ptButtons.Count < 2) {
                return;
            }

            int minY = ptButtons.Min(b => {
                Config? configItem = b.Settings?.FirstOrDefault(x => x.ID == 19);
                return configItem == null ? 0 : int.Parse(configItem.value);
            });

            foreach (Module module in ptButtons) {
                Config? configItem = module.Settings?.FirstOrDefault(x => x.ID == 19);
                if (configItem == null) {
                    continue;
                }

                configItem.value = minY.ToString();
            }

            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Bottom-aligns by setting each Y so that Y plus the button's own height equals the
        /// largest bottom edge found.
        /// </summary>
        private void AlignPtsButtonsBottom() {
            Module screenModule = Screen?.Module;
            if (screenModule == null) {
                return;
            }

            System.Collections.Generic.List<Module> ptButtons = screenModule.Children.Where(m => m.moduleType == 86).ToList();
            if (ptButtons.Count < 2) {
                return;
            }

            int maxY = ptButtons.Max(
                    b => {
                        Config? y = b.Settings?.FirstOrDefault(a => a.ID == 19);
                        Config? height = b.Settings?.FirstOrDefault(a => a.ID == 21);
                        return y == null || height == null ? 0 : int.Parse(y.value) + int.Parse(height.value);
                    }
            );

            foreach (Module module in ptButtons) {
                Config? y = module.Settings?.FirstOrDefault(a => a.ID == 19);
                Config? height = module.Settings?.FirstOrDefault(a => a.ID == 21);
                if (y == null || height == null) {
                    continue;
                }

                int buttonHeight = int.Parse(height.value);
                // With tops 10 and 50 and heights 40 and 20, maxY is 70, so the new tops are 30
                // and 50.
                y.value = (maxY - buttonHeight).ToString();
            }

            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Centres every button on the average of the buttons' horizontal centres rather than on
        /// the middle of their combined span.
        /// </summary>
        private void AlignPtsButtonsHorizontalCenter() {
            Module screenModule = Screen?.Module;
            if (screenModule == null) {
                return;
            }

            System.Collections.Generic.List<Module> ptButtons = screenModule.Children.Where(m => m.moduleType == 86).ToList();
            if (ptButtons.Count < 2) {
                return;
            }

            // Each centre is X plus half the width, using integer halving, and the double average
            // is truncated by the cast. For example, X 0 (width 40) and X 100 (width 60) give
            // centres 20 and 130, so avgCenter is 75.
            int avgCenter = (int)ptButtons.Average(
                    b => {
                        Config? x = b.Settings?.FirstOrDefault(a => a.ID == 18);
                        Config? width = b.Settings?.FirstOrDefault(a => a.ID == 20);
                        return x == null || width == null ? 0 : int.Parse(x.value) + (int.Parse(width.value) / 2);
                    }
            );

            foreach (Module module in ptButtons) {
                Config? x = module.Settings?.FirstOrDefault(a => a.ID == 18);
                Config? width = module.Settings?.FirstOrDefault(a => a.ID == 20);
                if (x == null || width == null) {
                    continue;
                }

                int buttonWidth = int.Parse(width.value);
                // Continuing the example, the new X values are 75 - 20 = 55 and 75 - 30 = 45. For
                // an odd width, the halving is one short of the exact half.
                x.value = (avgCenter - (buttonWidth / 2)).ToString();
            }

            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Centres every button vertically on the average of their vertical centres, where each
        /// centre is Y plus half the height; buttons missing either setting count as 0 in the
        /// average and are left in place.
        /// </summary>
        private void AlignPtsButtonsVerticalCenter() {
            Module screenModule = Screen?.Module;
            if (screenModule == null) {
                return;
            }

            System.Collections.Generic.List<Module> ptButtons = screenModule.Children.Where(m => m.moduleType == 86).ToList();
            if (ptButtons.Count < 2) {
                return;
            }

            int avgCenter = (int)ptButtons.Average(
                    b => {
                        Config? y = b.Settings?.FirstOrDefault(a => a.ID == 19);
                        Config? height = b.Settings?.FirstOrDefault(a => a.ID == 21);
                        return y == null || height == null ? 0 : int.Parse(y.value) + (int.Parse(height.value) / 2);
                    }
            );

            foreach (Module module in ptButtons) {
                Config? y = module.Settings?.FirstOrDefault(a => a.ID == 19);
                Config? height = module.Settings?.FirstOrDefault(a => a.ID == 21);
                if (y == null || height == null) {
                    continue;
                }

                int buttonHeight = int.Parse(height.value);
                y.value = (avgCenter - (buttonHeight / 2)).ToString();
            }

            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Lays the buttons out in a near-square grid inside their current bounding box, filling
        /// rows in Children order rather than by position.
        /// </summary>
        private void ArrangePtsButtonsInGrid() {
            Module screenModule = Screen?.Module;
            if (screenModule == null) {
                return;
            }

            System.Collections.Generic.List<Module> ptButtons = screenModule.Children.Where(m => m.moduleType == 86).ToList();
            if (ptButtons.Count < 2) {
                return;
            }

            // Calculate grid size
            int gridCols = (int)System.Math.Ceiling(System.Math.Sqrt(ptButtons.Count));
            // For 5 buttons, gridCols = ceil(sqrt 5) = 3 and gridRows = ceil(5 / 3) = 2; columns
            // are never fewer than rows.
            int gridRows = (int)System.Math.Ceiling((double)ptButtons.Count / gridCols);

            // Calculate available space
            int minX = ptButtons.Min(
                    b => {
                        Config? configItem = b.Settings?.FirstOrDefault(x => x.ID == 18);
                        return configItem == null ? 0 : int.Parse(configItem.value);
                    }
            );

            int minY = ptButtons.Min(
                    b => {
                        Config? configItem = b.Settings?.FirstOrDefault(x => x.ID == 19);
                        return configItem == null ? 0 : int.Parse(configItem.value);
                    }
            );

            int maxRight = ptButtons.Max(
                    b => {
                        Config? x = b.Settings?.FirstOrDefault(a => a.ID == 18);
                        Config? width = b.Settings?.FirstOrDefault(a => a.ID == 20);
                        return x == null || width == null ? 0 : int.Parse(x.value) + int.Parse(width.value);
                    }
            );

            int maxBottom = ptButtons.Max(
                    b => {
                        Config? y = b.Settings?.FirstOrDefault(a => a.ID == 19);
                        Config? height = b.Settings?.FirstOrDefault(a => a.ID == 21);
                        return y == null || height == null ? 0 : int.Parse(y.value) + int.Parse(height.value);
                    }
            );

            int avgWidth = (int)ptButtons.Average(
                    b => {
                        Config? configItem = b.Settings?.FirstOrDefault(x => x.ID == 20);
                        return configItem == null ? 0 : int.Parse(configItem.value);
                    }
            );

            int avgHeight = (int)ptButtons.Average(
                    b => {
                        Config? configItem = b.Settings?.FirstOrDefault(x => x.ID == 21);
                        return configItem == null ? 0 : int.Parse(configItem.value);
                    }
            );

            // Calculate spacing
            int totalWidth = maxRight - minX;
            int totalHeight = maxBottom - minY;

            // Each cell gets an equal share of the bounding box. A box 300 wide split across 3
            // columns gives spacingX 100, with any remainder dropped.
            int spacingX = totalWidth / gridCols;
            int spacingY = totalHeight / gridRows;

            // Add some padding
            int padding = 10;

            // Position buttons in a grid
            for (int i = 0; i < ptButtons.Count; i++) {
                // Index i fills row by row; for 3 columns, i = 4 lands in column 1 of row 1.
                int col = i % gridCols;
                int row = i / gridCols;

                // Padding shifts every button, including the first, so each lands 10 units right
                // of and below its cell corner. In the example, i = 4 gets X = 0 + 100 + 10 = 110.
                int newX = minX + (col * spacingX) + padding;
                int newY = minY + (row * spacingY) + padding;

                Module module = ptButtons[i];
                Config? xConfig = module.Settings?.FirstOrDefault(x => x.ID == 18);
                Config? yConfig = module.Settings?.FirstOrDefault(x => x.ID == 19);

                // X and Y are written independently, so a button with only one of the two settings
                // gets just that one.
                if (xConfig != null) {
                    xConfig.value = newX.ToString();
                }

                if (yConfig != null) {
                    yConfig.value = newY.ToString();
                }
            }

            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Sets every button's width to the average width, truncated to an integer, despite the
        /// variable name maxWidth.
        /// </summary>
        private void MakePtsButtonsSameWidth() {
            Module screenModule = Screen?.Module;
            if (screenModule == null) {
                return;
            }

            System.Collections.Generic.List<Module> ptButtons = screenModule.Children.Where(m => m.moduleType == 86).ToList();
            if (ptButtons.Count < 2) {
                return;
            }

            // A button without setting 20 counts as width 0 in the average. Widths 50, 60 and 75
            // average 61.67, which truncates to 61.
            int maxWidth = (int)ptButtons.Average(
                    b => {
                        Config? configItem = b.Settings?.FirstOrDefault(x => x.ID == 20);
                        return configItem == null ? 0 : int.Parse(configItem.value);
                    }
            );

            foreach (Module module in ptButtons) {
                Config? widthConfig = module.Settings?.FirstOrDefault(x => x.ID == 20);
                if (widthConfig != null) {
                    widthConfig.value = maxWidth.ToString();
                }
            }

            ResetSavedFlag();
            GraphicBox.Invalidate();
        }

        /// <summary>
        /// Sets every button's height to the truncated average height. A button without setting 21
        /// counts as 0 in the average and does not have its height written.
        /// </summary>
        private void MakePtsButtonsSameHeight() {
            Module screenModule = Screen?.Module;
            if (screenModule == null) {
                return;
            }

            System.Collections.Generic.List<Module> ptButtons = screenModule.Children.Where(m => m.moduleType == 86).ToList();
            if (ptButtons.Count < 2) {
                return;
            }

            int maxHeight = (int)ptButtons.Average(
                    b => {
                        Config? configItem = b.Settings?.FirstOrDefault(x => x.ID == 21);
                        return configItem == null ? 0 : int.Parse(configItem.value);
                    }
            );

            foreach (Module module in ptButtons) {
                Config? heightConfig = module.Settings?.FirstOrDefault(x => x.ID == 21);
                if (heightConfig != null) {
                    heightConfig.value = maxHeight.ToString();
                }
            }

            ResetSavedFlag();
            GraphicBox.Invalidate();
        }
    }
}
