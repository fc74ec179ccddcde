using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Text.Json;
using System.Data;
using ListViewEx;
using System.Net.Http;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Net.Http.Headers;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using System.Reflection;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;
using System.Media;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        private void Paint_Handset(Object sender, PaintEventArgs e)
        {
            PictureBox pb = sender as PictureBox;

            // The list is cleared on every paint so rectangles from the previous module or layout
            // are not used for hit-testing.
            controlRectangles.Clear();  // Clear last set of control rectangles

            if (selectedModule == null)
                return;

            // PTS Screen...
            if (!ptsButtonIsSelected && (selectedModule.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS || selectedModule.moduleType == (int)ModuleTypeEnum.NX_PTS24 || selectedModule.IsDescendantOf(ModuleTypeEnum.BRANELOR_PTS) || selectedModule.IsDescendantOf(ModuleTypeEnum.BRANELOR_PTS24)))
            {
                int off = 0;
                // A SCREEN can be selected directly or be an ancestor of the selected item. The
                // first case is checked so the module itself is used.
                var oScreen = selectedModule.moduleType == (int)ModuleTypeEnum.SCREEN ? selectedModule : selectedModule.AncestorWhere(x => x.moduleType == (int)ModuleTypeEnum.SCREEN);

                if (oScreen != null)
                {
                    Screen = new editorScreen(oScreen);
                    LastUsedScreen = oScreen;

                    var ptsModule = oScreen.ParentModule;
                    if (ptsModule != null && (ptsModule.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS || ptsModule.moduleType == (int)ModuleTypeEnum.NX_PTS24))
                    {
                        DrawPtsScreenAndButtons(e, pb, ptsModule, off, oScreen);
                        return;
                    }
                }
                else if (selectedModule.moduleType == (int)ModuleTypeEnum.BRANELOR_SCREEN)
                {
                    var parentBRANELORScreen = selectedModule.AncestorWhere(x => x.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS || x.moduleType == (int)ModuleTypeEnum.NX_PTS24);
                    if (parentBRANELORScreen != null)
                    {
                        DrawPtsScreenAndButtons(e, pb, parentBRANELORScreen, off);
                        return;
                    }
                }
                else if (selectedModule.moduleType == (int)ModuleTypeEnum.PTS_BUTTON)
                {
                    // If we are selecting on of the PTS_BUTTON elements, we need to draw the PTS screen with the buttons that belong to it.
                    var ptsModule = selectedModule.ParentModule;
                    if (ptsModule != null && (ptsModule.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS || ptsModule.moduleType == (int)ModuleTypeEnum.NX_PTS24))
                    {
                        // Where we have not explicitly selected a screen, we need to find
                        // first ptsModule child with moduleType = SCREEN
                        var selectedBranelorScreen = LastUsedScreen;
                        // A remembered screen is only reused if it belongs to this PTS. Otherwise
                        // the first SCREEN child is shown, which may be null.
                        if (selectedBranelorScreen == null || selectedBranelorScreen.ParentModule != ptsModule)
                        {
                            selectedBranelorScreen = ptsModule.Children?.FirstOrDefault(x => x.moduleType == (int)ModuleTypeEnum.SCREEN);
                        }
                        DrawPtsScreenAndButtons(e, pb, ptsModule, off, selectedBranelorScreen);
                        return;
                    }
                }
                else if (selectedModule.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS || selectedModule.moduleType == (int)ModuleTypeEnum.NX_PTS24)
                {
                    DrawPtsScreenAndButtons(e, pb, selectedModule, off);
                    return;
                }
                else
                {
                    // For other items under a PTS, the last drawn screen is shown. If there is
                    // none, nothing is painted.
                    if (LastUsedScreen != null)
                    {
                        Screen = new editorScreen(LastUsedScreen);
                    }
                    else
                    {
                        return;
                    }
                }

                e.Graphics.FillRectangle(Brushes.White, new Rectangle(0, 0, pb.Width, pb.Height));
                if (Screen == null) return;

                Image img = Screen.Draw();

                // The screen image is fitted to the box width minus the left offset and to the
                // full box height, then scaled by the user's zoom. For example, a 400x300 image in
                // a 800x450 box gives zoomX 2.0 and zoomY 1.5, so the fit zoom is 1.5.
                float zoomX = (float)(pb.Width - off) / (float)img.Width;
                float zoomY = (float)(pb.Height) / (float)img.Height;
                var fitZoom = Math.Min(zoomX, zoomY);
                var zoomFactor = fitZoom * handsetViewZoom;
                var w = (int)(img.Width * zoomFactor);
                var h = (int)(img.Height * zoomFactor);
                // Centring puts the image in the middle of the space right of the offset, then
                // shifts it by the user's pan. A 600-pixel-wide image in an 800-pixel box with no
                // offset or pan starts at x = 100.
                var centerX = (int)((pb.Width - off - w) / 2 + off + handsetViewPanOffset.X);
                var centerY = (int)(((pb.Height) - h) / 2 + handsetViewPanOffset.Y);

                // These are stored so later hit-testing and drawing can map points between image
                // and view coordinates, using the same scale on both axes and no rotation.
                currentZoomFactor = zoomFactor;
                currentScreenScaleX = zoomFactor;
                currentScreenScaleY = zoomFactor;
                currentScreenOffset = new Point(centerX, centerY);
                currentScreenOrientation = 0;

                // Control rectangles are recorded in image coordinates while Screen.Draw runs.
                // This maps them into box coordinates so they match the scaled image drawn below.
                // It must run after Draw, because the list was cleared at the start of the paint.
                controlRectangles = controlRectangles.Select(cr =>
                (new Rectangle((int)(cr.Item1.X * zoomFactor) + centerX, (int)(cr.Item1.Y * zoomFactor) + centerY, (int)(cr.Item1.Width * zoomFactor), (int)(cr.Item1.Height * zoomFactor)), cr.Item2)
                ).ToList();

                Screen.Location = new Point(centerX, centerY);
                e.Graphics.DrawImage(img, Screen.Location.X, Screen.Location.Y, w, h);
                DrawPtsButtonSelectionBorder(e.Graphics);
            }

            // If not PTS, then handle NX Handsets with fixed size buttons, if the selected module is a NX Handset or part of a NX Handset (and not part of a NX PTS)...
            else if (selectedModule.moduleType == (int)ModuleTypeEnum.NX_HANDSET || (selectedModule.IsDescendantOf(ModuleTypeEnum.NX_HANDSET) && !ptsButtonIsSelected))
            {
                // Pick off NX Handset module
                Module handset = null;
                if (selectedModule.moduleType == (int)ModuleTypeEnum.NX_HANDSET)
                {
                    handset = selectedModule;
                }
                else
                {
                    handset = selectedModule.AncestorWhere(x => x.moduleType == (int)ModuleTypeEnum.NX_HANDSET);
                }

                // FirstOrDefault is dereferenced directly, so the handset must have an
                // HS_BTN_STYLE_ID setting and a buttonDetails entry for its index, or this throws.
                string styleIndex = handset.Settings.Where(x => x.ID == SettingEnum.HS_BTN_STYLE_ID).FirstOrDefault().value;

                // Get the details of the button size to use
                Module tempModule = handset;
                List<string> bsize = (tempModule.buttonDetails.Where(x=>x.index==(int.Parse(styleIndex)))).FirstOrDefault().size;
                List<DrawableButton> drawable = (tempModule.buttonDetails.Where(x => x.index == (int.Parse(styleIndex)))).FirstOrDefault().drawable;

                // check that the request array is valid before trying to draw it.
                if (bsize != null && bsize.Count > 0)
                {
                    Paint_handset(e, pb, drawable, handset, bsize);
                }
            }
            // When a PTS button is selected, render the module in its selected style, with the buttons shown.
            else if (ptsButtonIsSelected)
            {
                // Use the parent module of a screen or PTS button
                Module handset = selectedModule;
                if (handset != null)
                {
                    if (handset.moduleType == (int)ModuleTypeEnum.BRANELOR_SCREEN || handset.moduleType == (int)ModuleTypeEnum.PTS_BUTTON)
                    {
                        handset = selectedModule.ParentModule;
                    }
                }

                if (handset != null)
                {
                    if (handset.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS || handset.moduleType == (int)ModuleTypeEnum.NX_PTS24)
                    {
                        DrawPtsScreenAndButtons(e, pb, handset, 0);
                        // The flag is cleared after one paint, so the next paint goes back to
                        // normal module-based selection.
                        ptsButtonIsSelected = false;
                        return;
                    }
                }

                if (handset != null && handset.buttonDetails != null && handset.buttonDetails.Count > 0)
                {
                    // Get the style index
                    // Use PTS style setting for PTS
                    bool isPts = handset.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS || handset.moduleType == (int)ModuleTypeEnum.NX_PTS24;
                    // isPts is always false here, because PTS modules already returned above, so
                    // the handset style setting is the one used.
                    int styleSettingId = isPts ? (int)SettingEnum.PTS_BTN_STYLE_ID : (int)SettingEnum.HS_BTN_STYLE_ID;
                    var styleSetting = handset.Settings?.FirstOrDefault(x => x.ID == styleSettingId);
                    int styleIdx = 0;
                    if (styleSetting != null)
                    {
                        // A missing or unparsable style value leaves the index at 0.
                        int.TryParse(styleSetting.value, out styleIdx);
                    }

                    // Get button details for selected style
                    var btnDetails = handset.buttonDetails.FirstOrDefault(x => x.index == styleIdx) ?? handset.buttonDetails[0];
                    List<string> bsizeSel;
                    List<DrawableButton> drawableSel;
                    if (btnDetails != null && btnDetails.size != null && btnDetails.size.Count > 0 && btnDetails.drawable != null)
                    {
                        bsizeSel = btnDetails.size;
                        drawableSel = btnDetails.drawable;
                        Paint_handset(e, pb, drawableSel, handset, bsizeSel);
                    }
                }

                ptsButtonIsSelected = false;
            }
        }

        /// <summary>
        /// Draw a PTS screen with its buttons below it.
        /// </summary>
        /// <param name="e">PaintEventArgs from Paint event</param>
        /// <param name="ptsModule">PTS module</param>
        /// <param name="panelWidth">left offset if a panel is present</param>
        /// <param name="selectedScreen">Optional: specific BRANELOR screen to draw instead of first child</param>
        private void DrawPtsScreenAndButtons(PaintEventArgs e, PictureBox picBox, Module ptsModule, int panelWidth, Module selectedScreen = null)
        {
            Image screenImage = null;

            // Find the BRANELOR screen to draw, prefer provided selectedScreen
            var branelorScreen = selectedScreen != null
                ? selectedScreen
                : ptsModule.Children.Where(x => x.moduleType == (int)ModuleTypeEnum.SCREEN).FirstOrDefault();

            // Draw the screen template
            if (branelorScreen != null)
            {
                Screen = new editorScreen(branelorScreen);
                LastUsedScreen = branelorScreen;

                // The active-button setting is temporarily set to 0 while the screen template is
                // drawn, then restored, so the preview does not show a button as active.
                // SetValueSilent is used for both the change and the restore, and the original
                // value is kept even when it is null.
                var actConfig = ptsModule.Settings?.FirstOrDefault(x => x.ID == SettingEnum.PTS_BTN_SELECTED_ACTIVE_BTN);
                string actConfigValue = actConfig?.value;
                if (actConfig != null)
                {
                    actConfig.SetValueSilent(0.ToString());
                }

                // The flag is held true only while Draw runs, so code reading it during drawing
                // sees the PTS context. It is false again as soon as Draw returns.
                ptsButtonIsSelected = true;
                screenImage = Screen.Draw();
                ptsButtonIsSelected = false;
                if (actConfig != null)
                {
                    actConfig.SetValueSilent(actConfigValue);
                }
            }

            // An BRANELOR_PTS in mode 2 gets no button cover, and neither does a module without button
            // details. Those cases fall through to drawing the screen alone.
            if (!(ptsModule.moduleType == (int)ModuleTypeEnum.BRANELOR_PTS && ptsModule.moduleModeNum == 2) && ptsModule.buttonDetails != null && ptsModule.buttonDetails.Count > 0)
            {
                // Draw the PTS cover
                // Determine selected style index (safe)
                var ptsStyleSetting = ptsModule.Settings?.FirstOrDefault(x => x.ID == SettingEnum.PTS_BTN_STYLE_ID);
                int styleIdx = 0;
                if (ptsStyleSetting != null)
                {
                    int.TryParse(ptsStyleSetting.value, out styleIdx);
                }

                // Pick details for the selected style or fallback to 0
                var btnDetails = ptsModule.buttonDetails.FirstOrDefault(x => x.index == styleIdx) ?? ptsModule.buttonDetails[0];

                if (btnDetails != null && btnDetails.size != null && btnDetails.size.Count > 0 && btnDetails.drawable != null)
                {
                    var bsizeSel = btnDetails.size;
                    var drawableSel = btnDetails.drawable;
                    Paint_handset(e, picBox, drawableSel, ptsModule, bsizeSel, screenImage);
                }
            }
            // Otherwise draw only the screen
            else if (screenImage!= null)
            {
                // With no buttons, the size list is the screen width and a zero height, so the
                // cover takes up no space below the screen.
                Paint_handset(e, picBox, new List<DrawableButton>(), ptsModule, new List<string>() { screenImage.Width.ToString(), "0" }, screenImage);
            }

            // Restore selected screen if we temporarily switched
            if (branelorScreen != null)
                Screen = new editorScreen(branelorScreen);
        }
    }
}
