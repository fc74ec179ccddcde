using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>
    /// The lightbar preview of the Global Output Function Editor: one shape per LED output of the
    /// lightbar, in the order of its ioDetails. Clicking an LED assigns it to the output function
    /// selected in the editor on the selected channel, or takes that assignment off again.
    /// </summary>
    public class cntrlLightbarGUI : UserControl
    {
        private const int LEDsPerRow = 16;
        private const float Gap = 6;
        private readonly frmConfig frmConfig;
        private readonly Module lightbar;
        private readonly List<DrawnLED> leds = new List<DrawnLED>();
        private List<LightBarMaps.LightbarModules> w3Map = new List<LightBarMaps.LightbarModules>();

        /// <summary>"W3", "RAIDEN" or "SILVERBLADE" by the manufacturer code, empty for other bars.</summary>
        public string lightBarSeries { get; private set; } = "";
        public float LEDWidth { get; private set; }
        public float LEDHeight { get; private set; } = 40;

        public cntrlLightbarGUI(frmConfig _frmConfig, ref ModuleTreeNode node)
        {
            this.frmConfig = _frmConfig;
            this.lightbar = node.Module;
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Reads the series from the manufacturer code and collects the LED outputs: the children
        /// of type Controller that the lightbar's ioDetails name.
        /// </summary>
        public void Form1_Load(object sender, EventArgs e)
        {
            string code = this.lightbar.Settings.SingleOrDefault(setting => setting.name == "Manufacturer Code").value;
            switch (LightBarMaps.GetLightbarType(code))
            {
                case "1": lightBarSeries = "SILVERBLADE"; break;
                case "2": lightBarSeries = "RAIDEN"; break;
                case "3":
                    lightBarSeries = "W3";
                    // The second part of a W3 code is its module count, such as "5M"
                    w3Map = LightBarMaps.GetW3LightbarTypeCheck(code.Replace(" ", "").Split('-')[1]);
                    break;
            }

            leds.Clear();
            List<Module> children = new List<Module>(this.lightbar.Children);
            LightbarGUIType type = this.lightbar.moduleType == (int)ModuleType.SurfaceLightbarDisplay ? LightbarGUIType.Surface : LightbarGUIType.External;
            foreach (DeviceIO io in this.lightbar.ioDetails ?? new List<DeviceIO>())
            {
                Module led = children.FirstOrDefault(x => x.moduleType == io.moduleType && x.moduleModeNum == io.moduleMode && x.hardwareIndex == io.hardwareIndex);
                if (led?.moduleType == (int)ModuleType.Controller)
                {
                    leds.Add(new DrawnLED(this, PointF.Empty, 0, 0, type) { CorrespondingModule = led });
                }
            }
            LayoutLEDs();
        }

        /// <summary>
        /// Places the LEDs in rows of up to 16 across the control, labelled with their W3 module
        /// name or their hardware index.
        /// </summary>
        private void LayoutLEDs()
        {
            int perRow = Math.Max(1, Math.Min(LEDsPerRow, leds.Count));
            LEDWidth = Math.Max(10, (this.ClientSize.Width - Gap) / perRow - Gap);
            for (int i = 0; i < leds.Count; i++)
            {
                int hardwareIndex = leds[i].CorrespondingModule.hardwareIndex;
                string label = w3Map.FirstOrDefault(m => m.Output.Contains(hardwareIndex))?.Name ?? hardwareIndex.ToString();
                // The start point is the shape's bottom-left corner
                leds[i].StartPoint = new PointF(Gap + (i % perRow) * (LEDWidth + Gap), (i / perRow + 1) * (LEDHeight + Gap));
                leds[i].DrawLED(new SpecialTextIngredients(label, 4, 3));
            }
            this.Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutLEDs();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (DrawnLED led in leds.Where(x => x.GraphicsPath != null))
            {
                e.Graphics.FillPath(led.Selected ? Brushes.Gold : Brushes.White, led.GraphicsPath);
                e.Graphics.DrawPath(Pens.Black, led.GraphicsPath);
                if (led.TextPath != null)
                {
                    e.Graphics.FillPath(Brushes.Black, led.TextPath);
                }
            }
        }

        /// <summary>
        /// Toggles the clicked LED's assignment (setting 27) to the editor's selected output
        /// function on its selected channel. Without both selected, the status strip says so.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            DrawnLED clicked = leds.FirstOrDefault(x => x.LEDRegion != null && x.LEDRegion.IsVisible(e.Location));
            frmLightbarGUI editor = this.FindForm() as frmLightbarGUI;
            if (clicked == null || editor == null)
            {
                return;
            }

            if (editor.globOFlv.SelectedItems.Count == 0 || editor.selectedChannel < 0)
            {
                StatusStripTimer timer = new StatusStripTimer(4000, editor.statusStrip, "Select a global output function and a channel first", Color.Orange);
                timer.SynchronizingObject = editor;
                timer.Elapsed += editor.OnTimedEvent;
                return;
            }

            Module led = clicked.CorrespondingModule;
            Config opfuncIDChanSetting = led.Settings.SingleOrDefault(setting => setting.ID == 27);
            if (opfuncIDChanSetting == null)
            {
                this.frmConfig.PlaySound();
                return;
            }

            Module selectedGOF = editor.globOFlv.SelectedItems[0].Tag as Module;
            List<globalOPFuncIDChanType.opFuncModChan> chans = (opfuncIDChanSetting.valueObject as globalOPFuncIDChanType)?.GroupModChans.ToList() ?? new List<globalOPFuncIDChanType.opFuncModChan>();
            bool on = chans.RemoveAll(x => x.module == selectedGOF && x.channel == editor.selectedChannel) == 0;
            if (on)
            {
                chans.Add(new globalOPFuncIDChanType.opFuncModChan { module = selectedGOF, channel = (byte)editor.selectedChannel });
            }
            opfuncIDChanSetting.valueObject = new globalOPFuncIDChanType(chans);
            SelectLED(led, led.hardwareIndex, on);
        }

        public void SelectLED(Module led, int hardwareIndex, bool on)
        {
            foreach (DrawnLED drawn in leds.Where(x => x.CorrespondingModule == led && led.hardwareIndex == hardwareIndex))
            {
                drawn.Selected = on;
            }
            this.Invalidate();
        }

        public void DeselectAllLEDS()
        {
            leds.ForEach(x => x.Selected = false);
            this.Invalidate();
        }

        /// <summary>
        /// Reads an LED's assignments: whether it has any, a text naming them, the first of the
        /// display's flash pattern settings that is set (-1 for none), the first assigned channel,
        /// and the LED's place in this preview (777 when it is not drawn here).
        /// </summary>
        public (bool isAssigned, string gofStateString, int ledModeIndex, int channel, int selectedIndex, LightbarGUIType gofType) SelvavexPrepButtons(Module led, List<Config> flashPatternSettings, LightbarGUIType type)
        {
            globalOPFuncIDChanType.opFuncModChan[] chans = (led.Settings.SingleOrDefault(setting => setting.ID == 27)?.valueObject as globalOPFuncIDChanType)?.GroupModChans ?? new globalOPFuncIDChanType.opFuncModChan[0];
            string gofStateString = string.Join(", ", chans.Select(x => x.module.FriendlyName + " " + (char)('A' + x.channel)));
            int ledModeIndex = flashPatternSettings.FindIndex(x => !string.IsNullOrEmpty(x.value) && x.value != "0");
            int selectedIndex = leds.FindIndex(x => x.CorrespondingModule == led);
            return (chans.Length > 0, gofStateString, ledModeIndex, chans.Length > 0 ? chans[0].channel : -1, selectedIndex < 0 ? 777 : selectedIndex, type);
        }

        /// <summary>
        /// Turns the LED at index of this preview on or off; an index that holds another module
        /// (an LED of another lightbar) changes nothing.
        /// </summary>
        public void SetButton(Module led, int index, string gofState, int ledModeIndex, int channel, LightbarGUIType type, bool on, bool suppressRedraw)
        {
            DrawnLED drawn = leds.ElementAtOrDefault(index);
            if (drawn?.CorrespondingModule != led)
            {
                return;
            }
            drawn.Selected = on;
            if (!suppressRedraw)
            {
                this.Invalidate();
            }
        }

        /// <summary>Raiden LEDs are drawn the same way as the others.</summary>
        public void SetRaidenButton(Module led, int index, string gofState, int ledModeIndex, int channel, LightbarGUIType type, bool on, bool suppressRedraw)
        {
            SetButton(led, index, gofState, ledModeIndex, channel, type, on, suppressRedraw);
        }
    }
}
