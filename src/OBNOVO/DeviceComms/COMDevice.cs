/*
 * Wraps a serial port's details and shows them as port name plus bus-reported description.
 */
using SerialPortTools;

namespace OBNOVO.DeviceComms
{
    class COMDevice
    {
        public PortInfo PortInfo { get; set; }

        public override string ToString()
        {
            return PortInfo.PortName + ": " + PortInfo.BusReportedDeviceDescription;
        }
    }
}
