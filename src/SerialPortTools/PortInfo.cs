using System;

namespace SerialPortTools
{
    /// <summary>
    /// A snapshot of one serial port as the system lists it. Two snapshots are equal when every
    /// field is equal, so port lists taken at different times can be compared entry by entry.
    /// </summary>
    public struct PortInfo : IEquatable<PortInfo>
    {
        public string Caption { get; set; }
        public string Description { get; set; }
        public string DeviceID { get; set; }
        public string Name { get; set; }
        public string PortName { get; set; }
        public string PNPDeviceID { get; set; }
        public string BusReportedDeviceDescription { get; set; }

        public bool Equals(PortInfo other) =>
            Caption == other.Caption && Description == other.Description && DeviceID == other.DeviceID &&
            Name == other.Name && PortName == other.PortName && PNPDeviceID == other.PNPDeviceID &&
            BusReportedDeviceDescription == other.BusReportedDeviceDescription;

        public override bool Equals(object obj) => obj is PortInfo other && Equals(other);

        public override int GetHashCode() => (PortName ?? "").GetHashCode() ^ (PNPDeviceID ?? "").GetHashCode();

        public static bool operator ==(PortInfo a, PortInfo b) => a.Equals(b);
        public static bool operator !=(PortInfo a, PortInfo b) => !a.Equals(b);
    }
}
