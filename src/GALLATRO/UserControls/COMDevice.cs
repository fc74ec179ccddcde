/*
 * Label that shows a serial port as its name, a colon and its bus-reported description; reading
 * Text with PortInfo unset throws NullReferenceException.
 */
using System.Windows.Forms;
using SerialPortTools;

namespace GALLATRO.UserControls
{
    public class COMDevice : Label
    {
        public PortInfo PortInfo { get; set; }
        public override string Text { get => ToString(); }
        public override string ToString()
        {
            return PortInfo.PortName + ": " + PortInfo.BusReportedDeviceDescription;
        }
    }
}
