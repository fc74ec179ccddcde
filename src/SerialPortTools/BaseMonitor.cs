/*
 * Collects Windows device arrival and removal notices into one static PortsChanged signal and
 * builds the list of serial ports. StartMonitor connects two WMI watchers to
 * ArrivedRemovedEventHandler, and that handler restarts a one-shot 100 ms timer. The timer's
 * Elapsed handler raises PortsChanged, so a burst of device events produces a single signal. All
 * state here is static, so every SerialPortMonitor shares one pair of watchers and one timer. Each
 * listener then works out what changed by comparing the port lists it gets from
 * GetAvailableSerialPorts.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Timers;

namespace SerialPortTools
{
    public static class BaseMonitor
    {
        /// <summary>
        /// Raised with a null sender and empty args. It carries no port data, so each handler has
        /// to rescan the ports itself.
        /// </summary>
        public static event EventHandler? PortsChanged;

        private static ManagementEventWatcher? arrival;
        private static ManagementEventWatcher? removal;
        private static System.Timers.Timer? ArrRemTimer;
        private static int counter;

        /// <summary>
        /// Makes StartMonitor idempotent. The first call sets up the watchers or the poll timer,
        /// and later calls return at once.
        /// </summary>
        private static bool isRunning = false;

        public static void StartMonitor()
        {
            if (!isRunning)
            {
                try
                {
                    // The arrival watcher watches EventType 2 and the removal watcher watches
                    // EventType 3. Both feed the same handler, so the kind of change is only known
                    // later, when listeners compare port lists.
                    WqlEventQuery query1 = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
                    query1.WithinInterval = new System.TimeSpan(0, 0, 1);
                    WqlEventQuery query2 = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");

                    arrival = new ManagementEventWatcher(query1);
                    removal = new ManagementEventWatcher(query2);

                    arrival.EventArrived += new EventArrivedEventHandler(ArrivedRemovedEventHandler);
                    removal.EventArrived += new EventArrivedEventHandler(ArrivedRemovedEventHandler);

                    arrival.Start();
                    removal.Start();

                    // The timer is not started here. With AutoReset false it is a one-shot timer,
                    // and only ArrivedRemovedEventHandler starts it.
                    ArrRemTimer = new System.Timers.Timer();
                    ArrRemTimer.Elapsed += new ElapsedEventHandler(ArrivedRemovedTimerHandler);
                    ArrRemTimer.Interval = 100;
                    ArrRemTimer.AutoReset = false;

                    isRunning = true;
                }
                catch (Exception ex) when (ex is ManagementException || ex is NotImplementedException)
                {
                    // No WMI (Mono), or its watchers failed to start: the timer polls once a second
                    // instead, and each monitor diffs the port list it gets.
                    ArrRemTimer = new System.Timers.Timer(1000);
                    ArrRemTimer.Elapsed += new ElapsedEventHandler(ArrivedRemovedTimerHandler);
                    ArrRemTimer.Start();
                    isRunning = true;
                }
            }
        }

        public static void CleanUp()
        {
            arrival?.Stop();
            removal?.Stop();
        }

        public static PortInfo[] GetAvailableSerialPorts()
        {
            ManagementObjectCollection collection;
            try
            {
                ManagementObjectSearcher searcher =
                    new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE ClassGuid = '{4d36e978-e325-11ce-bfc1-08002be10318}'");

                collection = searcher.Get();
            }
            catch (NotImplementedException)
            {
                // No WMI (Mono): the runtime's own list of port names, without descriptions.
                return SerialPort.GetPortNames().Select(n => new PortInfo { Caption = n, DeviceID = n, Name = n, PortName = n }).ToArray();
            }

            List<long> memoryDevices = new List<long>();
            List<PortInfo> infolist = new List<PortInfo>();

            foreach (var devices in collection)
            {
                PortInfo info = new PortInfo();

                info.Caption = (string)devices["Caption"];
                info.Description = (string)devices["Description"];
                info.DeviceID = (string)devices["DeviceID"];
                info.Name = (string)devices["Name"];
                string caption = info.Caption;
                try
                {
                    // The port name is the text after the first '(' up to the next ')'. For
                    // example, "USB Serial Device (COM3)" splits into ["USB Serial Device ",
                    // "COM3", ""], which gives "COM3". A caption without parentheses has no second
                    // element, so the exception is swallowed and PortName stays unset.
                    info.PortName = caption.Split('(',')')[1];
                }
                catch
                {

                }
                info.PNPDeviceID = (string)devices["PNPDeviceID"];
                
                // The SetupAPI lookup only runs on NT version 6.0 or later. On other systems the
                // field gets a fixed text instead of a device description.
                if (SerialPortDeviceInfo.IsOSVistaOrHiger)
                    info.BusReportedDeviceDescription = SerialPortDeviceInfo.GetBusReportedDescription(info.PNPDeviceID);
                else
                    info.BusReportedDeviceDescription = "Windows version error";

                infolist.Add(info);
            }

            return infolist.ToArray();
        }

        /// <summary>
        /// Restarting the timer on every event debounces the events. For example, events at 0, 50
        /// and 120 ms lead to one PortsChanged at about 220 ms.
        /// </summary>
        private static void ArrivedRemovedEventHandler(object sender, EventArrivedEventArgs e)
        {
            ArrRemTimer.Stop();
            ArrRemTimer.Interval = 100;
            ArrRemTimer.Start();
        }

        private static void ArrivedRemovedTimerHandler(object sender, ElapsedEventArgs e)
        {
            counter++;
            PortsChanged?.Invoke(null, new EventArgs());
        }
    }
}
