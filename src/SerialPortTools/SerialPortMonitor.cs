/*
 * Turns BaseMonitor's bare signal into typed events and tracks one optional target device. Each
 * instance keeps a snapshot of the port list. On every signal PortsChangedHandler rescans,
 * compares the old list with the new one, and raises PortsChanged for added ports and for removed
 * ports. It also raises MonitoredPortChanged when the target is among them. SetDeviceMonitor picks
 * the target and rescans at once, and CheckMonitoredPortandFireEvent reports whether the target is
 * present right now.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;

namespace SerialPortTools
{
    /// <summary>
    /// Chooses which PortInfo field is compared with the search string.
    /// </summary>
    public enum MonitorType
    {
        COM = 0,
        PNPDeviceID,
        BusReportedDeviceDescription
    }

    public struct MonitorDevice
    {
        public string Name { get; set; }

        public MonitorType Type { get; set; }

        /// <summary>
        /// ImprovedSerialPort reads this to open the port on insertion.
        /// </summary>
        public bool AutoConnect { get; set; }

        public MonitorDevice(string name, MonitorType type, bool autoconnect)
        {
            Name = name;
            Type = type;
            AutoConnect = autoconnect;
        }
    }

    public class SerialPortMonitor
    {
        public event EventHandler<PortsChangedArgs>? PortsChanged;
        public event EventHandler<MonitoredPortChangedArgs>? MonitoredPortChanged;

        private PortInfo[] SerialPorts;
        private string? SearchPort;
        private MonitorType SearchType;

        public SerialPortMonitor()
        {
            // The snapshot is taken before subscribing, so the first signal is compared against
            // the ports present at construction. StartMonitor does nothing if another instance has
            // already started the watcher.
            SerialPorts = BaseMonitor.GetAvailableSerialPorts();
            BaseMonitor.PortsChanged += new EventHandler(PortsChangedHandler);
            BaseMonitor.StartMonitor();
        }

        public SerialPortMonitor(string SearchBy, MonitorType monitortype)
        {
            // Raises its first event before any handler can be attached, so no subscriber receives
            // it.
            SetDeviceMonitor(SearchBy, monitortype);
            SerialPorts = BaseMonitor.GetAvailableSerialPorts();
            BaseMonitor.PortsChanged += new EventHandler(PortsChangedHandler);
            BaseMonitor.StartMonitor();
        }

        public void CleanUp()
        {
            BaseMonitor.CleanUp();
        }

        public void SetDeviceMonitor(string? SearchBy, MonitorType Monitortype)
        {
            SearchPort = SearchBy;
            SearchType = Monitortype;
            CheckMonitoredPortandFireEvent();
        }

        public static PortInfo[] GetAvailableSerialPorts()
        {
            return BaseMonitor.GetAvailableSerialPorts();
        }

        /// <summary>
        /// Matching uses exact string equality on the field chosen by SearchType. Each matching
        /// port raises its own Insertion. If nothing matches, a single Removal with a null port is
        /// raised.
        /// </summary>
        public void CheckMonitoredPortandFireEvent()
        {
            PortInfo[] availableports = GetAvailableSerialPorts();
            bool foundport = false;
            foreach (PortInfo info in availableports)
            {
                if (SearchType == MonitorType.BusReportedDeviceDescription && info.BusReportedDeviceDescription == SearchPort)
                {
                    MonitoredPortChanged?.Invoke(this, new MonitoredPortChangedArgs(MonitorEvent.Insertion, info));
                    foundport = true;
                }
                else if (SearchType == MonitorType.COM && info.PortName == SearchPort)
                {
                    MonitoredPortChanged?.Invoke(this, new MonitoredPortChangedArgs(MonitorEvent.Insertion, info));
                    foundport = true;
                }
                else if (SearchType == MonitorType.PNPDeviceID && info.PNPDeviceID == SearchPort)
                {
                    MonitoredPortChanged?.Invoke(this, new MonitoredPortChangedArgs(MonitorEvent.Insertion, info));
                    foundport = true;
                }
            }
            if (!foundport)
            {
                MonitoredPortChanged?.Invoke(this, new MonitoredPortChangedArgs(MonitorEvent.Removal, null));
            }
        }

        private void PortsChangedHandler(object? sender, EventArgs e)
        {
            PortInfo[] oldinfo, newinfo;
            // The old snapshot is read and the new one stored in the same block, so the next
            // signal is compared against this rescan.
            lock (this.SerialPorts)
            {
                newinfo = GetAvailableSerialPorts();
                oldinfo = this.SerialPorts;
                this.SerialPorts = newinfo;
            }

            PortInfo[] addedinfo = GetNewPortInfos(oldinfo, newinfo);
            PortInfo[] removedinfo = GetRemovedPortInfos(oldinfo, newinfo);

            // For example, if COM3 is unplugged and COM5 plugged in between two signals, an
            // Insertion with COM5 is raised first, then a Removal with COM3.
            if (addedinfo.Length > 0)
            {
                PortsChanged?.Invoke(this, new PortsChangedArgs(MonitorEvent.Insertion, addedinfo, SerialPorts));
                PortInfo? info = CheckForMonitoredPort(addedinfo);
                if (info != null)
                    MonitoredPortChanged?.Invoke(this, new MonitoredPortChangedArgs(MonitorEvent.Insertion, info));
            }

            if (removedinfo.Length > 0)
            {
                PortsChanged?.Invoke(this, new PortsChangedArgs(MonitorEvent.Removal, removedinfo, SerialPorts));
                PortInfo? info = CheckForMonitoredPort(removedinfo);
                if (info != null)
                    MonitoredPortChanged?.Invoke(this, new MonitoredPortChangedArgs(MonitorEvent.Removal, info));
            }
        }

        /// <summary>
        /// Returns the first changed port that matches, or null. Unlike the full check, it raises
        /// nothing when there is no match.
        /// </summary>
        private PortInfo? CheckForMonitoredPort(PortInfo[] changedports)
        {
            foreach (PortInfo info in changedports)
            {
                if (this.SearchType == MonitorType.COM
                 && info.PortName == this.SearchPort)
                    return info;
                else if (this.SearchType == MonitorType.PNPDeviceID
                 && info.PNPDeviceID == this.SearchPort)
                    return info;
                else if (this.SearchType == MonitorType.BusReportedDeviceDescription
                 && info.BusReportedDeviceDescription == this.SearchPort)
                    return info;
            }
            return null;
        }

        /// <summary>
        /// Keeps the entries of newinfo that have no equal entry in oldinfo under PortInfo's ==
        /// operator, comparing every pair. GetRemovedPortInfos does the same with the two arrays
        /// swapped.
        /// </summary>
        private PortInfo[] GetNewPortInfos(PortInfo[] oldinfo, PortInfo[] newinfo)
        {
            List<PortInfo> plist = new List<PortInfo>();
            foreach (PortInfo portinfo in newinfo)
            {
                bool found = false;
                foreach (PortInfo tmp in oldinfo)
                {
                    if (portinfo == tmp)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    plist.Add(portinfo);
            }

            return plist.ToArray();
        }

        private PortInfo[] GetRemovedPortInfos(PortInfo[] oldinfo, PortInfo[] newinfo)
        {
            List<PortInfo> plist = new List<PortInfo>();

            foreach (PortInfo portinfo in oldinfo)
            {
                bool found = false;
                foreach (PortInfo tmp in newinfo)
                {
                    if (portinfo == tmp)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    plist.Add(portinfo);
            }

            return plist.ToArray();
        }
    }
}
