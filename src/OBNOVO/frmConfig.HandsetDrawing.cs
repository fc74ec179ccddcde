/*
 * Draws a handset into a PictureBox paint event as a case with bezels, an optional rotated
 * screenshot, and the device's buttons coloured from their matching child modules. When a
 * screenshot is present, the panel size from size is first trimmed to the button bounding box. A
 * rotation setting then decides whether the screen and panel sit side by side or stacked, and the
 * whole device is scaled to fit the box, multiplied by handsetViewZoom and shifted by
 * handsetViewPanOffset. One of three case styles is painted, then the screenshot, then the
 * buttons. Along the way it sets form fields such as currentCasingRect and the currentScreen
 * values, remaps existing controlRectangles entries into PictureBox coordinates when Screen is
 * set, and appends each positioned button's rectangle and module for hit testing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using System.Text.Json;
using System.Drawing;
using System.Reflection;
using System.Drawing.Drawing2D;
using System.Net.Http;
using System.Diagnostics.Eventing.Reader;
using Svg;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        /// <summary>
        /// size must hold at least two numeric strings, width then height, parsed with int.Parse,
        /// so any other text throws. A null screenImage selects the panel-only layout: no trimming
        /// and no screen area, and for handset modules an upright case with a stand.
        /// drawables.Count is read without a guard further down, so the list itself must not be
        /// null.
        /// </summary>
        private void Paint_handset(PaintEventArgs e, PictureBox picBox, List<DrawableButton> drawables, 
            Module selectedModule, List<string> size, Image screenImage = null)
        {
            // Set up graphics for high-quality rendering
            var oldSmoothing = e.Graphics.SmoothingMode;
            var oldPixelOffset = e.Graphics.PixelOffsetMode;
            var oldInterpolation = e.Graphics.InterpolationMode;
            // The three modes read just above are written back at the end of the method, so later
            // painting on the same Graphics keeps the caller's settings.
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            // Panel dimensions use the same units as the button positions and sizes. Both may
            // shrink in the trimming step below, and the trimmed values are the ones the button
            // rotation mapping uses later.
            int handsetScreenW = int.Parse(size[0]);
            int handsetScreenH = int.Parse(size[1]);
            // These record how far the panel was cut on the left and top. Every button position is
            // reduced by them in the drawing loop, so a button keeps its place relative to the
            // panel's new edge. They stay zero when nothing is trimmed.
            int halShiftX = 0;
            int halShiftY = 0;

            // If we have buttons, calculate the bounding box of buttons and adjust handset screen size to remove excess space
            if (drawables != null && drawables.Count > 0 && screenImage != null)
            {
                // Calculate min and max coordinates of buttons
                int minX = int.MaxValue;
                // These are sentinels. If no button gives parseable values on an axis, that axis
                // keeps MaxValue and MinValue and the checks below skip trimming it. Trimming
                // happens only when a screenshot is drawn, because the enclosing condition
                // requires screenImage.
                int maxX = int.MinValue;
                int minY = int.MaxValue;
                int maxY = int.MinValue;

                foreach (DrawableButton button in drawables)
                {
                    // Buttons with fewer than two size or position entries are ignored here. Each
                    // axis is measured on its own, so a button whose X and width parse but whose Y
                    // does not still widens the horizontal extent. TryParse keeps bad values out
                    // of this pass only, because the drawing loop later uses int.Parse.
                    if (button.size != null && button.position != null && button.size.Count >= 2 && button.position.Count >= 2)
                    {
                        // Calculate button bounding box
                        if (int.TryParse(button.position[0], out int buttonX) && int.TryParse(button.size[0], out int buttonWidth))
                        {
                            if (buttonX < minX) minX = buttonX;
                            if (buttonX + buttonWidth > maxX) maxX = buttonX + buttonWidth;
                        }
                        if (int.TryParse(button.position[1], out int buttonY) && int.TryParse(button.size[1], out int buttonHeight))
                        {
                            if (buttonY < minY) minY = buttonY;
                            if (buttonY + buttonHeight > maxY) maxY = buttonY + buttonHeight;
                        }
                    }
                }

                // Reduce handset screen size while preserving distance between main screen and buttons
                if (minX != int.MaxValue && maxX != int.MinValue)
                {
                    // Right side distance (remains unchanged)
                    int rightDistance = Math.Max(0, handsetScreenW - maxX);
                    // Calculate left reduction: reduce so right side distance remains unchanged
                    int leftReduction = minX - rightDistance;
                    // Only the left side is cut, by as much as makes the left gap equal to the
                    // right gap. Example: width 400 with buttons from 120 to 360 gives
                    // rightDistance 40 and leftReduction 80, so the panel becomes 320 wide and the
                    // leftmost button lands at 40. If minX is not larger than the right gap,
                    // nothing is cut, and buttons past the right edge make the right gap count as
                    // 0.
                    if (leftReduction > 0)
                    {
                        halShiftX = leftReduction;
                        handsetScreenW = handsetScreenW - leftReduction;
                    }
                }

                // The same rule applies vertically: only the top is cut, so the top gap matches
                // the bottom gap. Example: height 300 with buttons from 90 to 260 gives
                // bottomDistance 40, topReduction 50 and a new height of 250.
                if (minY != int.MaxValue && maxY != int.MinValue)
                {
                    // Bottom distance (remains unchanged)
                    int bottomDistance = Math.Max(0, handsetScreenH - maxY);
                    // Calculate top reduction: reduce so bottom distance remains unchanged
                    int topReduction = minY - bottomDistance;
                    if (topReduction > 0)
                    {
                        halShiftY = topReduction;
                        handsetScreenH = handsetScreenH - topReduction;
                    }
                }
            }

            // Screen rotation comes from the module itself or, failing that, from its parent
            int rotation = 0;
            // The setting with ID 11 holds the rotation, and the parent is consulted only when the
            // module has no such setting at all. A value that does not parse leaves rotation at 0.
            // Below, values 1 and 2 act as quarter turns and 3 as a half turn for both screenshot
            // and buttons, while any other value is drawn unturned.
            Config rotationConfig = selectedModule.Settings?.FirstOrDefault(x => x.ID == 11);
            if (rotationConfig == null && selectedModule.ParentModule != null)
            {
                rotationConfig = selectedModule.ParentModule.Settings?.FirstOrDefault(x => x.ID == 11);
            }
            if (rotationConfig != null && int.TryParse(rotationConfig.value, out int rot))
            {
                rotation = rot;
            }
            bool isRotated = rotation == 1 || rotation == 2; // 90° or 270°

            // Without a screenshot, 7" displays and handset descendants are drawn horizontally
            bool treatAsHorizontal = screenImage == null &&
                (selectedModule.moduleType == (int)ModuleTypeEnum.NX_HANDSET || frmConfigExtensions.IsDescendantOf(selectedModule, ModuleTypeEnum.NX_HANDSET));

            // Size of the button panel
            int w = (!treatAsHorizontal && isRotated)
                        ? handsetScreenH : handsetScreenW;
            // w and h are the panel size as drawn, swapped for quarter turns. They are not swapped
            // when treatAsHorizontal is set, which happens only without a screenshot and only for
            // NX_HANDSET modules or their descendants; those panels are stood upright further down
            // instead.
            int h = (!treatAsHorizontal && isRotated)
                        ? handsetScreenW : handsetScreenH;

            // Size of the screen content and the gap between screen and button panel
            int contentW = 0, contentH = 0, contentGap = 0;
            int vAContentW = 0, vAContentH = 0;
            // vAFlipped means the screenshot is stacked above the panel, and it is used only for
            // quarter turns with a screenshot; otherwise the screen goes to the left of the panel.
            // The vAContent values are the unturned content size, taken from Screen when it exists
            // and otherwise from the image, and they stay zero without a screenshot.
            bool vAFlipped   = isRotated && screenImage != null && !treatAsHorizontal;
            if (screenImage != null)
            {
                if (Screen != null)
                { 
                    vAContentW = Screen.Size.Width;
                    vAContentH = Screen.Size.Height;
                }
                else
                {
                    vAContentW = screenImage.Width;
                    vAContentH = screenImage.Height;
                }

                // In the stacked case the screen takes the panel width and the height that matches
                // the turned content. Example: content 800x480 with w 300 gives contentH 300 /
                // (480/800) = 500, a 300x500 area matching the 480x800 turned image, and a gap of
                // 15 (5% of w).
                if (vAFlipped)
                {
                    // Screen is drawn above the buttons with the width of the button panel
                    float portraitToScreenAR = (float)vAContentH / vAContentW;
                    contentW = w;
                    contentH = (int)(w / portraitToScreenAR);
                    contentGap = (int)(w * 0.05f);
                }
                else
                {
                    // Screen is drawn beside the buttons with the height of the button panel
                    float portraitToScreenAR = (float)vAContentW / vAContentH;
                    // In the side-by-side case the screen takes the panel height and the content's
                    // own aspect ratio. Example: content 800x480 with h 200 gives contentW 333 and
                    // a gap of 10. Rotation 3 also lands here, because a half turn keeps the
                    // aspect.
                    contentW = (int)(h * portraitToScreenAR);
                    contentH = h;
                    contentGap = (int)(h * 0.05f);
                }
            }
            
            // Calculate frame dimensions based on orientation
            int frameContentW, frameContentH;
            // The frame content is the screen, gap and panel together. Without a screenshot,
            // contentW, contentH and contentGap are 0, so the frame equals the panel.
            if (vAFlipped)
            {
                // Screen stacked above the button panel
                frameContentW = Math.Max(contentW, w);
                frameContentH = contentH + contentGap + h;
            }
            else
            {
                // Screen to the left of the button panel
                frameContentW = contentW + contentGap + w;
                frameContentH = h;
            }

            // Horizontal devices stand upright and reserve room at the bottom for the stand
            float standReserve = 0f;
            bool panelTurned = false;
            // A horizontal frame that is wider than tall is turned upright by swapping both the
            // frame and the panel sizes, and panelTurned then makes the button loop turn positions
            // the same way. The frame height is then grown so the old height is 94 percent of it;
            // for example, 400 becomes 425.
            if (treatAsHorizontal)
            {
                if (frameContentW > frameContentH)
                {
                    int swapFrame = frameContentW;
                    frameContentW = frameContentH;
                    frameContentH = swapFrame;
                    int swapPanel = w;
                    w = h;
                    h = swapPanel;
                    panelTurned = true;
                }
                standReserve = 0.06f;
                frameContentH = (int)(frameContentH / (1f - standReserve));
            }

            // Bezels are added on both sides: 6% of the frame width left and right, and 10% of the
            // frame height top and bottom, or 3% for horizontal devices. Example: a 300x500 frame
            // gives a 336x600 device.
            float bezelW = frameContentW * 0.06f;
            float bezelH = treatAsHorizontal ? frameContentH * 0.03f : frameContentH * 0.1f;
            float deviceW = frameContentW + 2f * bezelW;
            float deviceH = frameContentH + 2f * bezelH;

            // Get PictureBox dimensions for mapping handset screen to PictureBox
            int pictureBoxW         = picBox.Width;
            int pictureBoxH         = picBox.Height;

            // Scale factor to fit handset screen (+ bezel) into PictureBox
            float handsetScaleX = pictureBoxW / deviceW;
            // The fit scale is the smaller of the two ratios, so the whole device fits, and it is
            // then multiplied by the view zoom. Example: a 336x600 device in a 600x600 box gives
            // ratios of about 1.786 and 1.0, so the scale is 1.0 before zoom.
            float handsetScaleY = pictureBoxH / deviceH;
            float scale         = Math.Min(handsetScaleX, handsetScaleY);
            scale              *= handsetViewZoom;
            float casePW        = deviceW * scale;
            float casePH        = deviceH * scale;

            // Calculate offset to center handset screen in PictureBox
            float handsetOffsetX = (pictureBoxW - casePW) / 2f + handsetViewPanOffset.X;
            // The device is centred in the box and then moved by the pan offset. With a zoom above
            // 1, the case can extend past the box edges.
            float handsetOffsetY = (pictureBoxH - casePH) / 2f + handsetViewPanOffset.Y;

            // Position of the button panel within the frame
            int controlAreaX, controlAreaY;
            // This is the panel origin in PictureBox pixels: below the screen and gap when
            // stacked, and to the right of them otherwise. The screen-only branch below recomputes
            // scale and offset but has no buttons to place, so these values only serve the button
            // loop.
            if (vAFlipped)
            {
                controlAreaX = (int)(handsetOffsetX + bezelW * scale);
                controlAreaY = (int)(handsetOffsetY + (bezelH + contentH + contentGap) * scale);
            }
            else
            {
                controlAreaX = (int)(handsetOffsetX + (bezelW + contentW + contentGap) * scale);
                controlAreaY = (int)(handsetOffsetY + bezelH * scale);
            }
            int controlArea_W = (int)(w * scale);
            int controlAreaH  = (int)(h * scale);

            // A screenshot without buttons is drawn as a screen-only device
            bool screenOnly = drawables.Count == 0 && screenImage != null && !treatAsHorizontal;

            // Check for wear handset
            Module Wear_HANDSET = selectedModule;
            // The module checked for the watch look is the selected module itself if it is an
            // NX_HANDSET_ADD or NX_HANDSET; otherwise it is the ancestor that AncestorWhere finds.
            // A null result is handled on the next line. Only an NX_HANDSET_ADD with moduleModeNum
            // 2 counts, so reaching an NX_HANDSET first rules the watch look out.
            if (Wear_HANDSET.moduleType != (int)ModuleTypeEnum.NX_HANDSET_ADD && Wear_HANDSET.moduleType != (int)ModuleTypeEnum.NX_HANDSET)
                Wear_HANDSET = selectedModule.AncestorWhere(x => x.moduleType == (int)ModuleTypeEnum.NX_HANDSET_ADD || x.moduleType == (int)ModuleTypeEnum.NX_HANDSET);
            bool isAddHandset = Wear_HANDSET != null && Wear_HANDSET.moduleType == (int)ModuleTypeEnum.NX_HANDSET_ADD && Wear_HANDSET.moduleModeNum == 2;

            // screenOnly holds when a screenshot is given and there are no buttons. The panel and
            // gap then drop out, the frame is exactly the content size (swapped for quarter
            // turns), and the layout is redone with its own bezels.
            if (screenOnly)
            {
                // The frame holds only the screen content
                int onlyW = vAContentW;
                int onlyH = vAContentH;
                if (isRotated)
                {
                    onlyW = vAContentH;
                    onlyH = vAContentW;
                }
                contentW = onlyW;
                contentH = onlyH;
                contentGap = 0;
                w = 0;
                h = 0;
                frameContentW = onlyW;
                frameContentH = onlyH;

                if (isAddHandset)
                {
                    // Watch: thin top bezel, thick bottom bezel for the crown
                    bezelW = frameContentW * 0.08f;
                    // The watch layout uses side bezels of 8% of the width, a top of 12% and a
                    // bottom of 40% of the height, the bottom leaving room for the crown. Example:
                    // 240x240 content gives a device of about 278x365. bezelH keeps only the top
                    // bezel, because the screen's y offset is computed from it.
                    float topBezel = frameContentH * 0.12f;
                    float bottomBezel = frameContentH * 0.4f;
                    bezelH = topBezel;
                    deviceW = frameContentW + 2f * bezelW;
                    deviceH = frameContentH + topBezel + bottomBezel;
                }
                else
                {
                    // The plain screen-only layout uses 10% bezels on every side; for example,
                    // 480x800 content gives a 576x960 device.
                    bezelW = frameContentW * 0.1f;
                    bezelH = frameContentH * 0.1f;
                    deviceW = frameContentW + 2f * bezelW;
                    deviceH = frameContentH + 2f * bezelH;
                }

                // Scale and offset are recomputed with the same formulas as before, because the
                // device size changed.
                handsetScaleX = pictureBoxW / deviceW;
                handsetScaleY = pictureBoxH / deviceH;
                scale = Math.Min(handsetScaleX, handsetScaleY) * handsetViewZoom;
                casePW = deviceW * scale;
                casePH = deviceH * scale;
                handsetOffsetX = (pictureBoxW - casePW) / 2f + handsetViewPanOffset.X;
                handsetOffsetY = (pictureBoxH - casePH) / 2f + handsetViewPanOffset.Y;
            }
        
            // Color scheme for the case - classic silver/stainless steel tones
            Color caseOuterBorder = Color.FromArgb(228, 228, 230); // outer frame - bright platinum silver
            Color caseBorderAccent = Color.FromArgb(170, 172, 175);  // outer accent - classic platinum gray
            Color caseInnerFrame = Color.FromArgb(243, 243, 245); // inner frame - very bright silver
            Color caseInnerBorder = Color.FromArgb(198, 198, 202); // inner accent - classic silver

            // The case corner radius is 7% of the smaller scaled case side, at least 4 pixels, and
            // the inner frame's radius is 3 smaller, at least 2. Only the general style uses these
            // two radii.
            int caseCornerRadius = Math.Max(4, (int)(Math.Min(casePW, casePH) * 0.07f));
            int innerCornerRadius = Math.Max(2, caseCornerRadius - 3);

            Rectangle casingRec = new Rectangle((int)handsetOffsetX, (int)handsetOffsetY, (int)casePW, (int)casePH);
            // The case rectangle and module are kept in form fields, so after this call they
            // describe the last case painted.
            currentCasingRect = casingRec;

            // Draw bezel
            currentCasingModule = selectedModule;
            // The watch style is used only for a screen-only NX_HANDSET_ADD in mode 2. Each style
            // draws its shadow first, then the body, then the outlines, so later strokes sit on
            // top.
            if (screenOnly && isAddHandset)
            {
                Color watchOuterBorder = Color.FromArgb(235, 235, 237);
                Color watchBorderAccent = Color.FromArgb(160, 162, 165);
                Color watchInnerFrame = Color.FromArgb(190, 192, 195);
                Color watchInnerBorder = Color.FromArgb(155, 157, 160);
                Color crownColor = Color.FromArgb(210, 212, 215);
                Color crownAccent = Color.FromArgb(175, 178, 182);
                Color strapColor = Color.FromArgb(228, 228, 232);
                Color strapAccent = Color.FromArgb(185, 187, 190);
                // This radius is half the general one (3.5% of the smaller side, at least 4),
                // which gives the watch a squarer case.
                int wCaseCornerRadius = Math.Max(4, (int)(Math.Min(casePW, casePH) * 0.035f));

                // The shadow is the case rectangle moved 3 pixels right and down, drawn at low
                // alpha before the body so only its offset edge shows.
                Rectangle dropShadow = new Rectangle((int)handsetOffsetX + 3, (int)handsetOffsetY + 3, (int)casePW, (int)casePH);

                using (SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(25, 0, 0, 0)))
                {
                    screenEditorExtensions.FillRoundedRectangle(e.Graphics, shadowBrush, dropShadow, wCaseCornerRadius);
                }

                // case body
                using (SolidBrush watchBodyBrush = new SolidBrush(watchOuterBorder))
                {
                    screenEditorExtensions.FillRoundedRectangle(e.Graphics, watchBodyBrush, casingRec, wCaseCornerRadius);
                }

                // The border width and inner inset grow with the case size but never go below 1.5
                // and 3 pixels.
                float borderWidth = Math.Max(1.5f, Math.Min(casePW, casePH) * 0.005f);
                float innerBezel = Math.Max(3f, Math.Min(casePW, casePH) * 0.012f);
                using (Pen watchBorderPen = new Pen(watchBorderAccent, borderWidth))
                {
                    screenEditorExtensions.DrawRoundedRectangle(e.Graphics, watchBorderPen, casingRec, wCaseCornerRadius);
                }

                // inner frame line
                Rectangle innerFrameRect = new Rectangle(
                    casingRec.X + (int)innerBezel,
                    casingRec.Y + (int)innerBezel,
                    casingRec.Width - 2 * (int)innerBezel,
                    casingRec.Height - 2 * (int)innerBezel);
                // The inner line's radius is reduced by 60% of the inset, so the two outlines stay
                // roughly parallel at the corners, with a minimum of 3 pixels.
                int innerFrameRadius = Math.Max(3, wCaseCornerRadius - (int)(innerBezel * 0.6f));
                using (Pen innerFramePen = new Pen(watchInnerFrame, Math.Max(1f, borderWidth * 0.7f)))
                {
                    screenEditorExtensions.DrawRoundedRectangle(e.Graphics, innerFramePen, innerFrameRect, innerFrameRadius);
                }

                // Watch strap loops / lugs
                float strapButtonRadius = Math.Max(4f, Math.Min(casePW, casePH) * 0.022f);
                // Lug centres sit half the scaled side bezel from the left and right edges, and
                // 55% of the scaled top bezel from both the top and bottom edges. The lower pair
                // therefore uses the top measure even though the bottom bezel is taller.
                float lugOffsetX = bezelW * scale * 0.5f;
                float lugOffsetY = bezelH * scale * 0.55f;

                PointF[] lugPoints = new[]
                {
                    new PointF(handsetOffsetX + lugOffsetX, handsetOffsetY + lugOffsetY),
                    new PointF(handsetOffsetX + casePW - lugOffsetX, handsetOffsetY + lugOffsetY),
                    new PointF(handsetOffsetX + lugOffsetX, handsetOffsetY + casePH - lugOffsetY),
                    new PointF(handsetOffsetX + casePW - lugOffsetX, handsetOffsetY + casePH - lugOffsetY)
                };

                foreach (PointF lug in lugPoints)
                {
                    // Each lug is a filled circle with an outer ring, an inner ring at 55% of the
                    // radius and a small cross at 40%. Pen widths scale with the radius and have
                    // small minimums.
                    RectangleF loop = new RectangleF(lug.X - strapButtonRadius, lug.Y - strapButtonRadius, strapButtonRadius * 2f, strapButtonRadius * 2f);
                    using (SolidBrush loopBrush = new SolidBrush(crownColor))
                    {
                        e.Graphics.FillEllipse(loopBrush, loop);
                    }
                    using (Pen loopPen = new Pen(watchInnerBorder, Math.Max(1f, strapButtonRadius * ZoomStep)))
                    {
                        e.Graphics.DrawEllipse(loopPen, loop);
                    }

                    float loopInner = strapButtonRadius * 0.55f;
                    RectangleF loopInnerRect = new RectangleF(
                        lug.X - loopInner,
                        lug.Y - loopInner,
                        loopInner * 2f,
                        loopInner * 2f);
                    using (Pen loopPen2 = new Pen(watchInnerBorder, Math.Max(0.6f, strapButtonRadius * 0.08f)))
                    {
                        e.Graphics.DrawEllipse(loopPen2, loopInnerRect);
                    }

                    // tiny hole
                    float innerRadius = strapButtonRadius * 0.4f;
                    using (Pen loopPen = new Pen(watchInnerBorder, Math.Max(0.6f, strapButtonRadius * 0.1f)))
                    {
                        e.Graphics.DrawLine(loopPen, lug.X - innerRadius, lug.Y, lug.X + innerRadius, lug.Y);
                        e.Graphics.DrawLine(loopPen, lug.X, lug.Y - innerRadius, lug.X, lug.Y + innerRadius);
                    }
                }

                // Screen face outline
                int screenX = (int)(handsetOffsetX + bezelW * scale);
                // The screen sits just inside the bezels at the scaled content size. The outline
                // is drawn outside it by screenFaceRadius on every side, so it does not overlap
                // the screenshot drawn later.
                int screenY = (int)(handsetOffsetY + bezelH * scale);
                int screenW = (int)(contentW * scale);
                int screenH = (int)(contentH * scale);

                int screenFaceRadius = Math.Max(2, (int)(Math.Min(screenW, screenH) * 0.03f));
                Rectangle screenFaceRect = new Rectangle(
                    screenX - screenFaceRadius,
                    screenY - screenFaceRadius,
                    screenW + screenFaceRadius * 2,
                    screenH + screenFaceRadius * 2);
                int screenCornerRadius = Math.Max(2, (int)(Math.Min(screenFaceRect.Width, screenFaceRect.Height) * 0.02f));

                using (Pen screenRecPen = new Pen(crownAccent, Math.Max(1f, screenFaceRadius * 0.5f)))
                {
                    screenEditorExtensions.DrawRoundedRectangle(e.Graphics, screenRecPen, screenFaceRect, screenCornerRadius);
                }
                
                // crown
                float crownY = screenY + screenH + screenFaceRadius + casePH * 0.03f;
                // The crown fills the space from just below the screen outline, plus 3% of the
                // case height, down to 4% above the inner bezel. It spans the width inside the
                // inner bezel, less 2% on each side.
                float crownBottomY = handsetOffsetY + casePH - (int)innerBezel - casePH * 0.04f;
                float crownLeftX = handsetOffsetX + (int)innerBezel + casePW * 0.02f;
                float crownRightX = handsetOffsetX + casePW - (int)innerBezel - casePW * 0.02f;
                float crownHeight = crownBottomY - crownY;
                float crownWidth = crownRightX - crownLeftX;
                // The crown is skipped unless both sides exceed 4 pixels, which keeps very small
                // zoom levels from producing empty or negative rectangles.
                if (crownHeight > 4f && crownWidth > 4f)
                {
                    int crownPad = Math.Max(3, (int)(Math.Min(crownWidth, crownHeight) * 0.06f));
                    Rectangle crownHole = new Rectangle((int)crownLeftX, (int)crownY, (int)crownWidth, (int)crownHeight);
                    using (SolidBrush crownBrush = new SolidBrush(strapColor))
                    {
                        screenEditorExtensions.FillRoundedRectangle(e.Graphics, crownBrush, crownHole, crownPad);
                    }
                    using (Pen crownPen = new Pen(strapAccent, Math.Max(1f, borderWidth * 0.8f)))
                    {
                        screenEditorExtensions.DrawRoundedRectangle(e.Graphics, crownPen, crownHole, crownPad);
                    }
                    int innerCrownPad = Math.Max(2, (int)(Math.Min(crownWidth, crownHeight) * 0.04f));
                    // The inner outline is inset by 4% of the crown's smaller side, at least 2
                    // pixels, and its radius is 2 less than the outer one, with the same minimum.
                    Rectangle innerCrownHole = new Rectangle(crownHole.X + innerCrownPad, crownHole.Y + innerCrownPad, crownHole.Width - innerCrownPad * 2, crownHole.Height - innerCrownPad * 2);
                    int innerCrownPad2 = Math.Max(2, crownPad - 2);
                    using (Pen crownPen = new Pen(watchInnerFrame, Math.Max(0.8f, borderWidth * 0.5f)))
                    {
                        screenEditorExtensions.DrawRoundedRectangle(e.Graphics, crownPen, innerCrownHole, innerCrownPad2);
                    }

                    // Grip lines across the crown
                    int gripCount = 5;
                    // Five grips share the inner width with six equal pads of 4% each. Example: a
                    // width of 200 gives pads of 8, grips of 30.4, and grip lefts at 8, 46.4, 84.8
                    // and so on from the inner edge. Grip height is 65% of the inner height,
                    // centred.
                    float gripPad = innerCrownHole.Width * 0.04f;
                    float totalGripWidth = gripPad * (gripCount + 1);
                    float gripW = (innerCrownHole.Width - totalGripWidth) / gripCount;
                    float gripH = innerCrownHole.Height * 0.65f;
                    float gripY = innerCrownHole.Y + (innerCrownHole.Height - gripH) / 2f;
                    int gripCorner = Math.Max(2, (int)(Math.Min(gripW, gripH) * 0.1f));
                    for (int g = 0; g < gripCount; g++)
                    {
                        float gripX = innerCrownHole.X + gripPad + g * (gripW + gripPad);
                        Rectangle gripRect = new Rectangle((int)gripX, (int)gripY, (int)gripW, (int)gripH);
                        using (Pen gripPen = new Pen(strapAccent, Math.Max(0.8f, borderWidth * 0.6f)))
                        {
                            screenEditorExtensions.DrawRoundedRectangle(e.Graphics, gripPen, gripRect, gripCorner);
                        }
                    }
                }

                // Draw the strap
                float strapWidth = casePW * 0.12f;
                // The strap is a bar 12% of the case width and 2% of its height, centred
                // horizontally and placed so half of it hangs below the case's bottom edge.
                float strapHeight = casePH * 0.02f;
                float strapX = handsetOffsetX + (casePW - strapWidth) / 2f;
                float strapY = handsetOffsetY + casePH - strapHeight * 0.5f;
                int strapCorner = Math.Max(2, (int)(strapWidth * ZoomStep));
                Rectangle strapRec = new Rectangle((int)strapX, (int)strapY, (int)strapWidth, (int)strapHeight);
                using (SolidBrush strapBrush = new SolidBrush(watchOuterBorder))
                {
                    screenEditorExtensions.FillRoundedRectangle(e.Graphics, strapBrush, strapRec, strapCorner);
                }
                using (Pen strapPen = new Pen(watchBorderAccent, Math.Max(0.8f, borderWidth * 0.7f)))
                {
                    screenEditorExtensions.DrawRoundedRectangle(e.Graphics, strapPen, strapRec, strapCorner);
                }
            }
            else if (screenOnly)
            {
                // Screen-only device: flat body + inner frame line + corner screws + screen outline
                Color oBorderPrim   = Color.FromArgb(235, 235, 237);
                // This style uses the same body, border and inner line as the watch, but with
                // screws in place of lugs and no crown. The corner radius is 5% of the smaller
                // side, at least 6.
                Color oBorderAccent = Color.FromArgb(160, 162, 165);
                Color oBorderInner  = Color.FromArgb(190, 192, 195);
                Color oBorderInAcn  = Color.FromArgb(155, 157, 160);
                Color oScrewFill    = Color.FromArgb(210, 212, 215);
                Color oScreenAccent = Color.FromArgb(175, 178, 182);

                int oCornerRadius = Math.Max(6, (int)(Math.Min(casePW, casePH) * 0.05f));
                Rectangle oDropShadow = new Rectangle((int)handsetOffsetX + 3, (int)handsetOffsetY + 3, (int)casePW, (int)casePH);

                using (SolidBrush oShadow = new SolidBrush(Color.FromArgb(25, 0, 0, 0)))
                {
                    screenEditorExtensions.FillRoundedRectangle(e.Graphics, oShadow, oDropShadow, oCornerRadius);
                }

                using (SolidBrush oBodyBrush = new SolidBrush(oBorderPrim))
                {
                    screenEditorExtensions.FillRoundedRectangle(e.Graphics, oBodyBrush, casingRec, oCornerRadius);
                }
                float oBorderWidth = Math.Max(1.5f, Math.Min(casePW, casePH) * 0.005f);
                float oInnerBezel = Math.Max(3f, Math.Min(casePW, casePH) * 0.012f);
                using (Pen oBorderPen = new Pen(oBorderAccent, oBorderWidth))
                {
                    screenEditorExtensions.DrawRoundedRectangle(e.Graphics, oBorderPen, casingRec, oCornerRadius);
                }
                Rectangle oScreenRect = new Rectangle(
                    casingRec.X + (int)oInnerBezel,
                    casingRec.Y + (int)oInnerBezel,
                    casingRec.Width - 2 * (int)oInnerBezel,
                    casingRec.Height - 2 * (int)oInnerBezel);
                int oScreenRadius = Math.Max(4, oCornerRadius - (int)(oInnerBezel * 0.6f));
                using (Pen oInnerPen = new Pen(oBorderInner, Math.Max(1f, oBorderWidth * 0.7f)))
                {
                    screenEditorExtensions.DrawRoundedRectangle(e.Graphics, oInnerPen, oScreenRect, oScreenRadius);
                }

                // Corner screws, inset slightly from corner.
                float oscrewRadius = Math.Max(4f, Math.Min(casePW, casePH) * 0.025f);
                // Screw centres are inset 42% of the scaled bezel from each edge. Like the lugs,
                // each screw gets a ring, an inner ring and a cross.
                float oInsetX = bezelW * scale * 0.42f;
                float oInsetY = bezelH * scale * 0.42f;
                PointF[] oScrewPoints = new[]
                {
                    new PointF(handsetOffsetX + oInsetX, handsetOffsetY + oInsetY),
                    new PointF(handsetOffsetX + casePW - oInsetX, handsetOffsetY + oInsetY),
                    new PointF(handsetOffsetX + oInsetX, handsetOffsetY + casePH - oInsetY),
                    new PointF(handsetOffsetX + casePW - oInsetX, handsetOffsetY + casePH - oInsetY)
                };
                foreach (PointF oScrewPt in oScrewPoints)
                {
                    RectangleF oScrewRect = new RectangleF(oScrewPt.X - oscrewRadius, oScrewPt.Y - oscrewRadius, oscrewRadius * 2f, oscrewRadius * 2f);
                    using (SolidBrush oScrewBrush = new SolidBrush(oScrewFill))
                    {
                        e.Graphics.FillEllipse(oScrewBrush, oScrewRect);
                    }
                    using (Pen oScrewPen = new Pen(oBorderInAcn, Math.Max(1f, oscrewRadius * ZoomStep)))
                    {
                        e.Graphics.DrawEllipse(oScrewPen, oScrewRect);
                    }
                    float oInnerR = oscrewRadius * 0.55f;
                    RectangleF oInnerRect = new RectangleF(oScrewPt.X - oInnerR, oScrewPt.Y - oInnerR, oInnerR * 2f, oInnerR * 2f);
                    using (Pen oScrewInner = new Pen(oBorderInAcn, Math.Max(0.6f, oscrewRadius * 0.08f)))
                    {
                        e.Graphics.DrawEllipse(oScrewInner, oInnerRect);
                    }
                    float oSlotLen = oscrewRadius * 0.4f;
                    using (Pen oScrewSlot = new Pen(oBorderInAcn, Math.Max(0.6f, oscrewRadius * 0.1f)))
                    {
                        e.Graphics.DrawLine(oScrewSlot, oScrewPt.X - oSlotLen, oScrewPt.Y, oScrewPt.X + oSlotLen, oScrewPt.Y);
                        e.Graphics.DrawLine(oScrewSlot, oScrewPt.X, oScrewPt.Y - oSlotLen, oScrewPt.X, oScrewPt.Y + oSlotLen);
                    }
                }

                // Screen outline
                int screenX = (int)(handsetOffsetX + bezelW * scale);
                // The screen outline works as in the watch style, with a slightly smaller gap of
                // 2.5% of the smaller screen side.
                int screenY = (int)(handsetOffsetY + bezelH * scale);
                int screenW = (int)(contentW * scale);
                int screenH = (int)(contentH * scale);
                int screenFrameRadius = Math.Max(2, (int)(Math.Min(screenW, screenH) * 0.025f));
                Rectangle screenFrameRect = new Rectangle(
                    screenX - screenFrameRadius,
                    screenY - screenFrameRadius,
                    screenW + screenFrameRadius * 2,
                    screenH + screenFrameRadius * 2);
                int screenCornerRadius = Math.Max(2, (int)(Math.Min(screenFrameRect.Width, screenFrameRect.Height) * 0.02f));
                using (Pen screenFramePen = new Pen(oScreenAccent, Math.Max(1f, screenFrameRadius * 0.5f)))
                {
                    screenEditorExtensions.DrawRoundedRectangle(e.Graphics, screenFramePen, screenFrameRect, screenCornerRadius);
                }
            }
            else
            {
                // The general style is used whenever buttons exist or there is no screenshot. It
                // uses the silver palette declared above and fixed thin pen widths.
                Color caseLighter = caseOuterBorder;
                Color caseBorder = caseBorderAccent;
                Color caseInner = caseInnerFrame;
                Color caseInnerOutline = caseInnerBorder;

                // Flat body with mini screws in the corners
                Rectangle dropShadow = new Rectangle((int)handsetOffsetX + 3, (int)handsetOffsetY + 3, (int)casePW, (int)casePH);

                using (SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(30, 0, 0, 0)))
                {
                    screenEditorExtensions.FillRoundedRectangle(e.Graphics, shadowBrush, dropShadow, caseCornerRadius);
                }

                using (SolidBrush casingBrush = new SolidBrush(caseLighter))
                {
                    screenEditorExtensions.FillRoundedRectangle(e.Graphics, casingBrush, casingRec, caseCornerRadius);
                }
                using (Pen casingPen = new Pen(caseBorder, 1.5f))
                {
                    screenEditorExtensions.DrawRoundedRectangle(e.Graphics, casingPen, casingRec, caseCornerRadius);
                }

                // corner screws
                float screwRadius = Math.Min(casePW, casePH) * 0.03f;
                // The screw radius is 3% of the smaller case side, and centres are inset 45% of
                // the scaled bezels from each edge. Each screw gets a ring and a single horizontal
                // slot.
                float screwInsetX = bezelW * scale * 0.45f;
                float screwInsetY = bezelH * scale * 0.45f;
                PointF[] screwPoints = new[]
                {
                    new PointF(handsetOffsetX + screwInsetX, handsetOffsetY + screwInsetY),
                    new PointF(handsetOffsetX + casePW - screwInsetX, handsetOffsetY + screwInsetY),
                    new PointF(handsetOffsetX + screwInsetX, handsetOffsetY + casePH - screwInsetY),
                    new PointF(handsetOffsetX + casePW - screwInsetX, handsetOffsetY + casePH - screwInsetY)
                };

                foreach (PointF screwPt in screwPoints)
                {
                    RectangleF screw = new RectangleF(screwPt.X - screwRadius, screwPt.Y - screwRadius, screwRadius * 2f, screwRadius * 2f);
                    using (Pen screwPen = new Pen(caseBorder, 1.2f))
                    {
                        e.Graphics.DrawEllipse(screwPen, screw);
                    }
                    float inner = screwRadius * 0.55f;
                    using (Pen innerPen = new Pen(caseBorder, 0.8f))
                    {
                        e.Graphics.DrawLine(innerPen, screwPt.X - inner, screwPt.Y, screwPt.X + inner, screwPt.Y);
                    }
                }

                // Inner frame
                int innerInset = Math.Max(2, (int)(Math.Min(casePW, casePH) * 0.035f));
                // The inner frame is inset 3.5% of the smaller case side, at least 2 pixels. It
                // forms the lighter area beneath the screenshot and buttons, which are drawn after
                // it.
                Rectangle innerFrameRect = new Rectangle((int)handsetOffsetX + innerInset, (int)handsetOffsetY + innerInset, (int)casePW - 2 * innerInset, (int)casePH - 2 * innerInset);
                using (SolidBrush innerBrush = new SolidBrush(caseInner))
                {
                    screenEditorExtensions.FillRoundedRectangle(e.Graphics, innerBrush, innerFrameRect, innerCornerRadius);
                }
                using (Pen innerPen = new Pen(caseInnerOutline, 1f))
                {
                    screenEditorExtensions.DrawRoundedRectangle(e.Graphics, innerPen, innerFrameRect, innerCornerRadius);
                }

                // Horizontal devices get a stand with a cable below the case
                if (treatAsHorizontal)
                {
                    float standW = casePW * 0.14f;
                    float standH = casePH * 0.06f;
                    float standCenterX = handsetOffsetX + casePW / 2f;
                    float standTopY = handsetOffsetY + casePH - 1f;
                    RectangleF standRect = new RectangleF(standCenterX - standW / 2f, standTopY, standW, standH);
                    int standCorner = Math.Max(2, (int)(standW * ZoomStep));
                    using (SolidBrush standBrush = new SolidBrush(caseLighter))
                    {
                        screenEditorExtensions.FillRoundedRectangle(e.Graphics, standBrush, Rectangle.Round(standRect), standCorner);
                    }
                    using (Pen standPen = new Pen(caseBorder, 1.2f))
                    {
                        screenEditorExtensions.DrawRoundedRectangle(e.Graphics, standPen, Rectangle.Round(standRect), standCorner);
                    }

                    float cableX = standCenterX;
                    float cableTopY = standTopY + standH;
                    float cableBottomY = cableTopY + casePH * 0.08f;
                    using (Pen cablePen = new Pen(caseBorder, Math.Max(2f, standW * 0.2f)))
                    {
                        cablePen.StartCap = LineCap.Round;
                        cablePen.EndCap = LineCap.Round;
                        e.Graphics.DrawLine(cablePen, cableX, cableTopY, cableX, cableBottomY);
                    }
                }
            }

            if (screenImage != null)
            {
                // Screen placement repeats the case styles' formula: just inside the scaled
                // bezels, at the scaled content size.
                int screenDrawX = (int)(handsetOffsetX + bezelW * scale);
                int screenDrawY = (int)(handsetOffsetY + bezelH * scale);
                int screenW = (int)(contentW * scale);
                int screenH = (int)(contentH * scale);

                // Drop shadow behind screenshot
                if (!screenOnly)
                {
                    // This dark surround is 4% of the smaller screen side, at least 2 pixels.
                    // Screen-only styles skip it because they have already drawn their own
                    // outline.
                    int screenPaddingX = Math.Max(2, (int)(Math.Min(screenW, screenH) * 0.04f));
                    Rectangle dropShadow = new Rectangle(screenDrawX - screenPaddingX, screenDrawY - screenPaddingX, screenW + 2 * screenPaddingX, screenH + 2 * screenPaddingX);
                    using (SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(55, 55, 60)))
                    {
                        int shadowCorner = Math.Max(2, (int)(Math.Min(dropShadow.Width, dropShadow.Height) * 0.04f));
                        screenEditorExtensions.FillRoundedRectangle(e.Graphics, shadowBrush, dropShadow, shadowCorner);
                    }
                }

                // Copy the visible part of the screen image and rotate it to the mounting orientation
                Bitmap rotated = new Bitmap(vAContentW, vAContentH);
                using (Graphics copyGraphics = Graphics.FromImage(rotated))
                {
                    copyGraphics.DrawImage(screenImage, 0, 0, new Rectangle(0, 0, vAContentW, vAContentH), GraphicsUnit.Pixel);
                }
                if (isRotated)
                {
                    if (rotation == 1)
                        rotated.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    else
                        rotated.RotateFlip(RotateFlipType.Rotate270FlipNone);
                }
                else if (rotation == 3)
                {
                    rotated.RotateFlip(RotateFlipType.Rotate180FlipNone);
                }

                // Calculate rectangle for drawing
                Rectangle screenRect = new Rectangle(screenDrawX, screenDrawY, screenW, screenH);

                // The turned bitmap is stretched into the screen rectangle, whose aspect was
                // chosen above to match it, and the temporary bitmap is disposed right after.
                e.Graphics.DrawImage(rotated, 
                    screenRect,
                    new Rectangle(0, 0, rotated.Width, rotated.Height),
                    GraphicsUnit.Pixel);
                    
                rotated.Dispose();

                // Emulated screen dimensions considering rotation
                int emulatedScreenW = isRotated ? vAContentH : vAContentW;
                int emulatedScreenH = isRotated ? vAContentW : vAContentH;

                // Scaling factors based on emulated screen dimensions
                float scrScaleX = (float)screenW / (float)emulatedScreenW;
                float scrScaleY = (float)screenH / (float)emulatedScreenH;

                // These fields describe the screen as just drawn: the device scale, the
                // content-to-screen scales, the drawn rectangle, the rotation and the unturned
                // content size.
                currentZoomFactor = scale;
                currentScreenScaleX = scrScaleX;
                currentScreenScaleY = scrScaleY;
                currentScreenOffset = new Point(screenDrawX, screenDrawY);
                currentScreenDrawRect = new Rectangle(screenDrawX, screenDrawY, screenW, screenH);
                currentScreenOrientation = rotation;
                currentScreenContentW = vAContentW;
                currentScreenContentH = vAContentH;

                // When Screen is set, every entry already in controlRectangles is taken to be in
                // unturned content coordinates and is replaced by its drawn position. Button
                // rectangles are appended only later, in the loop, so they are not transformed
                // here.
                if (Screen != null)
                {
                    Screen.Location = new Point(screenDrawX, screenDrawY);

                    // Transform control rectangles from screen content coordinates to the drawn screen
                    if (isRotated)
                    {
                        // Rotation 1 maps content point (x, y) to (H - y, x), and rotation 2 maps
                        // it to (y, W - x), with width and height swapped. The rectangle's far
                        // edge is subtracted so its new left or top is correct. Example for
                        // rotation 1 with 800x480 content and a rectangle at 100,50 sized 200x40:
                        // before scaling, the turned rectangle is at 390,100 and sized 40x200.
                        if(rotation == 1)
                        {
                            // x = height - y, y = x, width = height, height = width
                            controlRectangles = controlRectangles.Select(cr => (
                                new Rectangle(
                                    (int)((vAContentH - cr.Item1.Y - cr.Item1.Height) * scrScaleX) + screenDrawX,
                                    (int)(cr.Item1.X * scrScaleY) + screenDrawY,
                                    (int)(cr.Item1.Height * scrScaleX),
                                    (int)(cr.Item1.Width * scrScaleY)
                                ),
                                cr.Item2
                            )).ToList();
                        }
                        else
                        {
                            // x = y, y = width - x, width = height, height = width
                            controlRectangles = controlRectangles.Select(cr => (
                                new Rectangle(
                                    (int)(cr.Item1.Y * scrScaleX) + screenDrawX,                                    
                                    (int)((vAContentW - cr.Item1.X - cr.Item1.Width) * scrScaleY) + screenDrawY,
                                    (int)(cr.Item1.Height * scrScaleX),
                                    (int)(cr.Item1.Width * scrScaleY)
                                ),
                                cr.Item2
                            )).ToList();
                        }
                    }
                    else if (rotation == 3)
                    {
                        // A half turn mirrors both axes and leaves the size unchanged; for
                        // example, the same rectangle in 800x480 content lands at 500,390 before
                        // scaling.
                        controlRectangles = controlRectangles.Select(cr => (
                            new Rectangle(
                                (int)((vAContentW - cr.Item1.X - cr.Item1.Width) * scrScaleX) + screenDrawX,
                                (int)((vAContentH - cr.Item1.Y - cr.Item1.Height) * scrScaleY) + screenDrawY,
                                (int)(cr.Item1.Width * scrScaleX),
                                (int)(cr.Item1.Height * scrScaleY)
                            ),
                            cr.Item2
                        )).ToList();
                    }
                    else
                    {                        
                        // With no turn, only scaling and the screen offset apply.
                        controlRectangles = controlRectangles.Select(cr => (
                            new Rectangle(
                                (int)(cr.Item1.X * scrScaleX) + screenDrawX,
                                (int)(cr.Item1.Y * scrScaleY) + screenDrawY,
                                (int)(cr.Item1.Width * scrScaleX),
                                (int)(cr.Item1.Height * scrScaleY)
                            ),
                            cr.Item2
                        )).ToList();
                    }
                    // This runs after the remap and before the buttons are drawn, and only when
                    // Screen is set.
                    DrawPtsButtonSelectionBorder(e.Graphics);
                }
            }
            // Calculate proportional corner radius: 12% of button width (minimum 2 pixels)
            int cornerRadius = 3;
            // One corner radius is shared by every button: 12% of the scaled smaller side of the
            // first button that has a size, at least 2. Without buttons it stays 3. Example: a
            // 60x40 button at scale 1.5 gives 90x60 and a radius of 7.
            if (drawables.Count > 0)
            {
                DrawableButton firstButton = drawables.FirstOrDefault(b => b.size != null);
                if (firstButton != null)
                {
                    int buttonWidth = (int)(int.Parse(firstButton.size[0]) * scale);
                    int buttonHeight = (int)(int.Parse(firstButton.size[1]) * scale);
                    cornerRadius = Math.Max(2, (int)(Math.Min(buttonWidth, buttonHeight) * 0.12f));
                }
            }
            
            // Buttons missing size or position are skipped. The rest are parsed with int.Parse, so
            // non-numeric values throw here.
            foreach (DrawableButton button in drawables)
            {
                if (button.size == null || button.position == null)
                    continue;

                int bW = int.Parse(button.size[0]);
                int bH = int.Parse(button.size[1]);
                // Positions move by the trimmed amounts, so they are relative to the trimmed
                // panel.
                int rawX = int.Parse(button.position[0]) - halShiftX;
                int rawY = int.Parse(button.position[1]) - halShiftY;

                int renderW = bW;
                int renderH = bH;
                int rX = rawX;
                int rY = rawY;
                if (!treatAsHorizontal)
                {
                    // Button positions get the same turn as the screen inside the trimmed panel.
                    // For example, rotation 1 with panel height 300, rawY 50 and bH 40 gives rX
                    // 210. Devices drawn horizontally are turned only when their frame is stood upright.
                    switch(rotation)
                    {
                        case 1:
                            rX = handsetScreenH - rawY - bH;
                            rY = rawX;
                            renderW = bH;
                            renderH = bW;
                            break;
                        // Rotation 2 mirrors along the panel width after the turn; for example,
                        // panel width 400, rawX 30 and bW 60 give rY 310.
                        case 2:
                            rX = rawY;
                            rY = handsetScreenW - rawX - bW;
                            renderW = bH;
                            renderH = bW;
                            break;
                        // Rotation 3 mirrors both axes within the trimmed panel and keeps the
                        // button size.
                        case 3:
                            rX = handsetScreenW - rawX - bW;
                            rY = handsetScreenH - rawY - bH;
                            break;
                    }
                }
                else if (panelTurned)
                {
                    // This is the same mapping as rotation 1, applied when a horizontal frame was
                    // stood upright, so the buttons follow the swapped panel.
                    rX = handsetScreenH - rawY - bH;
                    rY = rawX;
                    renderW = bH;
                    renderH = bW;
                }

                // Positions and sizes scale with the device and are offset from the panel origin.
                int bX = (int)(controlAreaX + rX * scale);
                int bY = (int)(controlAreaY + rY * scale);

                int B_W = (int)(renderW * scale);
                int B_H = (int)(renderH * scale);

                // Clamp button to control area so edge buttons are not clipped.
                int ctrlMargin = 2;
                // Example: a panel at x 100 that is 300 wide, with a 50-wide button, holds bX
                // between 102 and 348. If a button is wider than the panel minus the margins,
                // Math.Max wins and the button sits at the left margin.
                bX = Math.Max(controlAreaX + ctrlMargin, Math.Min(controlAreaX + controlArea_W - ctrlMargin - B_W, bX));
                bY = Math.Max(controlAreaY + ctrlMargin, Math.Min(controlAreaY + controlAreaH - ctrlMargin - B_H, bY));
                
                // Find matching module from selectedModule.Children by hardwareIndex
                Module matchedModule = selectedModule.Children?.FirstOrDefault(x => x.hardwareIndex == button.id);

                if(selectedModule.moduleType == (int)ModuleTypeEnum.NX_HANDSET_WEAR_TEMPLATE)
                {
                    // For NX_HANDSET_WEAR_TEMPLATE modules, the button is matched among the
                    // parent's children instead, by the same hardwareIndex. If indexes repeat, the
                    // first match wins.
                    matchedModule = selectedModule.ParentModule.Children.FirstOrDefault(x => x.hardwareIndex == button.id);
                }

                // Remember the button area and its module for hit testing
                Rectangle matchedRectangle = new Rectangle(bX, bY, B_W, B_H);
                // The rectangle is recorded even when no module matched, so hit testing can get
                // entries with a null module for buttons that are not painted.
                controlRectangles.Add((matchedRectangle, matchedModule));
                
                if(selectedModule.moduleType == (int)ModuleTypeEnum.NX_HANDSET_WEAR_TEMPLATE)
                {
                    matchedModule = selectedModule.ParentModule.Children.FirstOrDefault(x => x.hardwareIndex == button.id);
                }

                // A button is painted only when a module matched and that module has a status
                // setting (ID 1). Status 0 draws the disabled look and any other number draws the
                // two-colour look. A non-numeric status throws in int.Parse.
                if (matchedModule != null)
                {
                    // Get Status setting
                    Config? statusConfig = matchedModule.Settings.FirstOrDefault(x => x.ID == 1);
                    if (statusConfig != null)
                    {
                        string statusValue = statusConfig.value;
                        // This compares against the static frmConfig.selectedModule, not the
                        // parameter of the same name.
                        bool isButtonSelected = frmConfig.selectedModule == matchedModule;
                        Rectangle rect = new Rectangle(bX, bY, B_W, B_H);
                        
                        // Status 0 = Disabled: grey RoundedRectangle
                        if (int.Parse(statusValue) == 0)
                        {
                            // Disabled buttons get a fixed grey fill and a darker grey border,
                            // whatever their colour settings.
                            using (SolidBrush greyBrush = new SolidBrush(Color.FromArgb(185, 185, 190)))
                            {
                                screenEditorExtensions.FillRoundedRectangle(e.Graphics, greyBrush, rect, cornerRadius);
                            }
                            using (Pen borderPen = new Pen(Color.FromArgb(145, 145, 150), 1.5f))
                            {
                                screenEditorExtensions.DrawRoundedRectangle(e.Graphics, borderPen, rect, cornerRadius);
                            }
                            using (Font nameFont = new Font("Arial", 10f))
                            {
                                using (StringFormat stringFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                                {
                                    PointF textPos = new PointF(bX + B_W / 2f, bY + B_H / 2f);
                                    string text = matchedModule.FriendlyName;
                                    var textSize = e.Graphics.MeasureString(text, nameFont, new PointF(0, 0), stringFormat);
                                    
                                    Font fontToUse = nameFont;
                                    // The font shrinks from 10 pt by 1 pt until the measured
                                    // friendly name fits the button or the size reaches 1 pt. Each
                                    // replaced font except the original is disposed, and the
                                    // original is disposed by its using block. Example: if 10 pt
                                    // is too wide but 8 pt fits, a 9 pt font is created, disposed,
                                    // and 8 pt is used. The size found is then used to draw the
                                    // word Disabled.
                                    while ((textSize.Width > B_W || textSize.Height > B_H) && fontToUse.Size > 1f)
                                    {
                                        Font oldFont = fontToUse;
                                        fontToUse = new Font(fontToUse.FontFamily, fontToUse.Size - 1f, fontToUse.Style);
                                        if (oldFont != nameFont) oldFont.Dispose();
                                        textSize = e.Graphics.MeasureString(text, fontToUse, new PointF(0, 0), stringFormat);
                                    }
                                    
                                    e.Graphics.DrawString("Disabled", fontToUse, Brushes.White, textPos, stringFormat);
                                    if (fontToUse != nameFont) fontToUse.Dispose();
                                }
                            }
                        }
                        else
                        {
                            // Status 1 = Custom: split diagonally with Color1 (top-right) and Color2 (bottom-left)
                            Config? color1Config = matchedModule.Settings.FirstOrDefault(x => x.ID == 2);
                            // Colour settings ID 2 and 3 are both needed for the two-colour look.
                            // Without both, a button with a non-zero status gets no fill, only the
                            // selection outline if it is selected.
                            Config? color2Config = matchedModule.Settings.FirstOrDefault(x => x.ID == 3);
                            
                            if (color1Config != null && color2Config != null)
                            {
                                // Parse ARGB color strings
                                int color1Argb = Convert.ToInt32(color1Config.valueObject.ToString().TrimStart('#'), 16);
                                // Values are hex strings with an optional leading '#', parsed in
                                // base 16 into a 32-bit ARGB value. Eight digits with a high first
                                // byte come out as a negative int but keep their channels. A
                                // malformed string throws here, unlike in the selection check
                                // below.
                                int color2Argb = Convert.ToInt32(color2Config.valueObject.ToString().TrimStart('#'), 16);
                                // Colour 1 is forced opaque, so six-digit values without alpha
                                // still show. Colour 2's alpha has no effect, because the darker
                                // shade below is built from RGB only; for example, 200,30,120
                                // becomes 150,0,70.
                                Color color1 = Color.FromArgb(255, Color.FromArgb(color1Argb)); // Force opaque
                                Color color2 = Color.FromArgb(color2Argb);
                                
                                // Create a darker version of color2 for bottom-left triangle
                                Color color2Dark = Color.FromArgb(
                                    Math.Max(0, color2.R - 50),
                                    Math.Max(0, color2.G - 50),
                                    Math.Max(0, color2.B - 50));
                                
                                // Create rounded rectangle clip path
                                using (GraphicsPath clipPath = screenEditorExtensions.RoundedRect(rect, cornerRadius))
                                {
                                    // Save current graphics state
                                    var state = e.Graphics.Save();
                                    
                                    // Set clipping region to rounded rectangle
                                    e.Graphics.SetClip(clipPath, CombineMode.Intersect);
                                    
                                    // Draw top-right triangle in color1 (top-left, top-right, bottom-right)
                                    using (System.Drawing.Drawing2D.GraphicsPath topRightTriangle = new System.Drawing.Drawing2D.GraphicsPath())
                                    {
                                        // Both triangles share the top-left to bottom-right
                                        // diagonal, so together they cover the rectangle, with
                                        // colour 1 above it and the darker colour 2 below. The
                                        // rounded clip set just above trims their square corners,
                                        // and the Restore after them removes the clip before the
                                        // border is drawn.
                                        Point[] topRightPoints = new Point[]
                                        {
                                            new Point(bX, bY),           // top-left
                                            new Point(bX + B_W, bY),     // top-right
                                            new Point(bX + B_W, bY + B_H) // bottom-right
                                        };
                                        topRightTriangle.AddPolygon(topRightPoints);
                                        
                                        using (SolidBrush color1Brush = new SolidBrush(color1))
                                        {
                                            e.Graphics.FillPath(color1Brush, topRightTriangle);
                                        }
                                    }
                                    
                                    // Draw bottom-left triangle in darker color2 (top-left, bottom-right, bottom-left)
                                    using (System.Drawing.Drawing2D.GraphicsPath bottomLeftTriangle = new System.Drawing.Drawing2D.GraphicsPath())
                                    {
                                        Point[] bottomLeftPoints = new Point[]
                                        {
                                            new Point(bX, bY),           // top-left
                                            new Point(bX + B_W, bY + B_H), // bottom-right
                                            new Point(bX, bY + B_H)      // bottom-left
                                        };
                                        bottomLeftTriangle.AddPolygon(bottomLeftPoints);
                                        
                                        using (SolidBrush color2Brush = new SolidBrush(color2Dark))
                                        {
                                            e.Graphics.FillPath(color2Brush, bottomLeftTriangle);
                                        }
                                    }
                                    
                                    // Restore graphics state
                                    e.Graphics.Restore(state);
                                }
                                
                                // The border is drawn after the clip is removed, so the full
                                // rounded outline shows.
                                using (Pen borderPen = new Pen(Color.FromArgb(105, 105, 110), 1.5f))
                                {
                                    screenEditorExtensions.DrawRoundedRectangle(e.Graphics, borderPen, rect, cornerRadius);
                                }
                                
                                using (Font nameFont = new Font("Arial", 10f))
                                {
                                    using (StringFormat stringFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                                    {
                                        // The name text is black and centred, shrunk with the same
                                        // loop as the disabled label.
                                        PointF textPos = new PointF(bX + B_W / 2f, bY + B_H / 2f);
                                        Brush textBrush = Brushes.Black;
                                        string text = matchedModule.FriendlyName;
                                        var textSize = e.Graphics.MeasureString(text, nameFont, new PointF(0, 0), stringFormat);
                                        
                                        Font fontToUse = nameFont;
                                        while ((textSize.Width > B_W || textSize.Height > B_H) && fontToUse.Size > 1f)
                                        {
                                            Font oldFont = fontToUse;
                                            fontToUse = new Font(fontToUse.FontFamily, fontToUse.Size - 1f, fontToUse.Style);
                                            if (oldFont != nameFont) oldFont.Dispose();
                                            textSize = e.Graphics.MeasureString(text, fontToUse, new PointF(0, 0), stringFormat);
                                        }
                                        
                                        e.Graphics.DrawString(text, fontToUse, textBrush, textPos, stringFormat);
                                        if (fontToUse != nameFont) fontToUse.Dispose();
                                    }
                                }
                            }
                        }
                        
                        // Red or orange outline thicker inside border if this button is selected
                        if (isButtonSelected)
                        {
                            // The selection outline is 4 pixels wide and inset, so it stays inside
                            // the button. It turns orange when either colour is strongly red (R
                            // above 200, G and B below 100); for example, #E03020 gives 224,48,32
                            // and so orange.
                            int selectBorderWidth = 4;
                            Color borderColor = Color.Red;
                            
                            // Check if either color is red/orange spectrum (high R, low G and B)
                            Config? color1Config = matchedModule.Settings.FirstOrDefault(x => x.ID == 2);
                            Config? color2Config = matchedModule.Settings.FirstOrDefault(x => x.ID == 3);
                            
                            if (color1Config != null && color2Config != null)
                            {
                                // Parse errors are ignored here, which leaves the outline red.
                                try
                                {
                                    int color1Argb = Convert.ToInt32(color1Config.valueObject.ToString().TrimStart('#'), 16);
                                    int color2Argb = Convert.ToInt32(color2Config.valueObject.ToString().TrimStart('#'), 16);
                                    Color color1 = Color.FromArgb(color1Argb);
                                    Color color2 = Color.FromArgb(color2Argb);
                                    
                                    // Check if either color is red/orange (R > 200, G < 100, B < 100)
                                    bool color1IsRed = color1.R > 200 && color1.G < 100 && color1.B < 100;
                                    bool color2IsRed = color2.R > 200 && color2.G < 100 && color2.B < 100;
                                    
                                    if (color1IsRed || color2IsRed)
                                    {
                                        borderColor = Color.Orange;
                                    }
                                }
                                catch { }
                            }
                            
                            using (Pen selectedPen = new Pen(borderColor, selectBorderWidth))
                            {
                                selectedPen.Alignment = PenAlignment.Inset;
                                screenEditorExtensions.DrawRoundedRectangle(e.Graphics, selectedPen, rect, cornerRadius);
                            }

                        }
                    }
                }
            }
            
            // Restore original graphics settings
            e.Graphics.SmoothingMode = oldSmoothing;
            // This restores the modes saved at the top of the method.
            e.Graphics.PixelOffsetMode = oldPixelOffset;
            e.Graphics.InterpolationMode = oldInterpolation;
        }
    }
}
