using System.Management;

namespace SerialPortTools
{
    public enum MonitorEvent { Insertion, Removal }
    /// <summary>
    /// Property by which a port is identified when it is monitored.
    /// </summary>
    public enum MonitorType { COM, PNPDeviceID, BusReportedDeviceDescription }
}
