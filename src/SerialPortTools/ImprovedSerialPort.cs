/*
 * Wraps a SafeSerialPort together with a SerialPortMonitor, so that a chosen device can be opened
 * and closed as it comes and goes. MonitoredPortChanged from the monitor reaches
 * MonitoredDeviceChangedHandler, which sets the port name, opens the port when AutoConnect is set,
 * closes it on removal, and then forwards the event. PortsChanged from the monitor refreshes the
 * connection state and, once someone subscribes, is forwarded to PortsChanged. Received bytes
 * reach DataReceived through the virtual Receive. ConnectionChanged fires only when the open state
 * differs from the last one seen.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace SerialPortTools
{
    public class ImprovedSerialPort
    {
        private MonitorDevice? _MonitorDevice = null;
        private SerialPortMonitor SerialMonitor;

        private bool _saveConnected = false;

        public SafeSerialPort SerialPort;
        private Thread PollThread;
        public String Port
        {
            get { return SerialPort.PortName; }
            set
            {
                // Renaming is ignored while the port is open.
                if (!SerialPort.IsOpen)
                    SerialPort.PortName = value;
            }
        }

        public int BaudRate
        {
            get { return SerialPort.BaudRate; }
            set
            {
                // A new value on an open port closes and reopens it so the change takes effect.
                // Setting the same value does nothing, and the other setters below work the same
                // way.
                if (SerialPort.BaudRate != value)
                {
                    SerialPort.BaudRate = value;
                    if (SerialPort.IsOpen)
                    {
                        SerialPort.Close();
                        SerialPort.Open();
                    }
                }
            }
        }

        public StopBits StopBits
        {
            get { return SerialPort.StopBits; }
            set
            {
                if (SerialPort.StopBits != value)
                {
                    SerialPort.StopBits = value;
                    if (SerialPort.IsOpen)
                    {
                        SerialPort.Close();
                        SerialPort.Open();
                    }
                }
            }
        }

        public Parity Parity
        {
            get { return SerialPort.Parity; }
            set
            {
                if (SerialPort.Parity != value)
                {
                    SerialPort.Parity = value;
                    if (SerialPort.IsOpen)
                    {
                        SerialPort.Close();
                        SerialPort.Open();
                    }
                }
            }
        }

        public int DataBits
        {
            get { return SerialPort.DataBits; }
            set
            {
                if (SerialPort.DataBits != value)
                {
                    SerialPort.DataBits = value;
                    if (SerialPort.IsOpen)
                    {
                        SerialPort.Close();
                        SerialPort.Open();
                    }
                }
            }
        }

        public bool isOpen { get { return SerialPort.IsOpen; } }

        public MonitorDevice? MonitorDevice
        {
            get
            {
                return _MonitorDevice;
            }
            set
            {
                _MonitorDevice = value;
                // A non-null device triggers a rescan at once, and that rescan can set Port and
                // open the port before this setter returns. Setting null only clears the field.
                if (value != null)
                {
                    SerialMonitor.SetDeviceMonitor(_MonitorDevice?.Name, (MonitorType)_MonitorDevice?.Type);
                }
            }
        }

        public virtual event EventHandler<SerialDataEventArgs>? DataReceived;

        private event EventHandler<MonitoredPortChangedArgs>? _MonitoredPortChanged;
        private event EventHandler<PortsChangedArgs>? _PortsChanged;

        public event EventHandler<PortsChangedArgs>? PortsChanged
        {
            // Removing the forwarder before adding it keeps exactly one forwarder attached,
            // however many handlers subscribe. Removing a handler leaves the forwarder in place.
            add
            {
                _PortsChanged += value;
                if (SerialMonitor != null)
                {
                    SerialMonitor.PortsChanged -= ForwardPortsChanged;
                    SerialMonitor.PortsChanged += ForwardPortsChanged;
                }
            }
            remove
            {
                _PortsChanged -= value;
            }
        }

        public event EventHandler<MonitoredPortChangedArgs> MonitoredDeviceChanged
        {
            add
            {
                _MonitoredPortChanged += value;
                // Subscribing triggers a rescan, so new and existing handlers get the current
                // state at once, and the port may be opened or closed as a result.
                SerialMonitor.CheckMonitoredPortandFireEvent();
            }
            remove
            {
                _MonitoredPortChanged -= value;
            }
        }

        public ImprovedSerialPort()
        {
            SerialMonitor = new SerialPortMonitor();
            SerialMonitor.MonitoredPortChanged += new EventHandler<MonitoredPortChangedArgs>( MonitoredDeviceChangedHandler);
            SerialMonitor.PortsChanged += new EventHandler<PortsChangedArgs>( SerialMonitor_PortsChanged);

            SerialPort = new SafeSerialPort();
            SerialPort.DataReceived += new SerialDataReceivedEventHandler(Receive);
        }

        /// <summary>
        /// The port and its settings are set up first. MonitorDevice is assigned last, after the
        /// handlers are attached, because that assignment can already set the name and open the
        /// port.
        /// </summary>
        public ImprovedSerialPort(MonitorDevice monitordevice, int baudrate, StopBits stopbits, Parity parity, int databits)
        {
            SerialPort = new SafeSerialPort();
            BaudRate = baudrate;
            StopBits = stopbits;
            Parity = parity;
            DataBits = databits;
            SerialPort.DataReceived += new SerialDataReceivedEventHandler(Receive);

            SerialMonitor = new SerialPortMonitor();
            SerialMonitor.MonitoredPortChanged += new EventHandler<MonitoredPortChangedArgs>(MonitoredDeviceChangedHandler);
            SerialMonitor.PortsChanged += new EventHandler<PortsChangedArgs>(SerialMonitor_PortsChanged);
            MonitorDevice = monitordevice;
        }

        public event EventHandler? ConnectionChanged;

        /// <summary>
        /// SafeSerialPort.Open swallows exceptions, so a failed open only shows up as a false
        /// return. A port that is already open returns true.
        /// </summary>
        public bool Open()
        {
            if (!SerialPort.IsOpen)
            {
                SerialPort.Open();
                if (SerialPort.IsOpen)
                {
                    // Mono never raises DataReceived, so there the port is polled for bytes.
                    if (Type.GetType("Mono.Runtime") != null)
                        (PollThread = new Thread(PollReceive) { IsBackground = true }).Start();
                    UpdateConnectionState();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// On a closed port it calls Close and returns false. Write exceptions on an open port
        /// propagate to the caller.
        /// </summary>
        public bool Send(byte[] data)
        {
            if (SerialPort.IsOpen)
            {
                SerialPort.Write(data, 0, data.Length);
                return true;
            }
            else
            {
                Close();
                return false;
            }
        }

        public void Close()
        {
            SerialPort.Dispose();
            SerialPort.Close();
            UpdateConnectionState();
        }

        /// <summary>
        /// Also stops BaseMonitor's static WMI watchers, which every SerialPortMonitor instance
        /// shares.
        /// </summary>
        public virtual void Dispose()
        {
            SerialPort.Dispose();
            SerialPort.Close();
            SerialMonitor.CleanUp();
            UpdateConnectionState();
        }

        /// <summary>
        /// Returns each port's DeviceID rather than its PortName. In the non-WMI fallback the two
        /// are the same.
        /// </summary>
        public static string[] GetPorts()
        {
            List<string> ports = new List<string>();
            foreach (PortInfo info in GetPortInfos())
            {
                ports.Add(info.DeviceID);
            }
            return ports.ToArray();
        }

        public static PortInfo[] GetPortInfos()
        {
            return SerialPortMonitor.GetAvailableSerialPorts();
        }

        private void SerialMonitor_PortsChanged(object sender, PortsChangedArgs e)
        {
            UpdateConnectionState();
        }

        private void ForwardPortsChanged(object sender, PortsChangedArgs e)
        {
            _PortsChanged?.Invoke(sender, e);
        }

        private void MonitoredDeviceChangedHandler(object sender, MonitoredPortChangedArgs e)
        {
            if (_MonitorDevice != null)
            {
                // An Insertion points Port at the found device and opens it only when AutoConnect
                // is set. Any Removal closes the port, including the null-port Removal raised when
                // a rescan finds no match.
                if(e.EventType == MonitorEvent.Insertion)
                {
                    Port = e.SerialPort?.PortName;
                    if(_MonitorDevice?.AutoConnect == true)
                        Open();
                }
                else if(e.EventType == MonitorEvent.Removal)
                {
                    Close();
                }
                _MonitoredPortChanged?.Invoke(sender, e);
            }
        }

        private void UpdateConnectionState()
        {
            if (SerialPort.IsOpen != _saveConnected)
            {
                _saveConnected = SerialPort.IsOpen;
                ConnectionChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Runs until the port closes or a newer poll thread replaces this one.
        /// </summary>
        private void PollReceive()
        {
            try
            {
                // Checks every 2 ms or so while idle. It stops when the port closes, when
                // PollThread is replaced, or when an exception is thrown and swallowed.
                while (SerialPort.IsOpen && PollThread == Thread.CurrentThread)
                    if (SerialPort.BytesToRead > 0)
                        Receive(SerialPort, null);
                    else
                        Thread.Sleep(2);
            }
            catch { }
            // On Windows the device's removal after the program closed the port raised PortsChanged;
            // here the port stays listed, so the poll raises it once the port has closed.
            if (PollThread == Thread.CurrentThread)
                _PortsChanged?.Invoke(this, new PortsChangedArgs(MonitorEvent.Removal, new PortInfo[0], GetPortInfos()));
        }

        /// <summary>
        /// Uses the same 1001-byte chunking as the IMS override. If an exception is thrown it is
        /// swallowed, and the bytes gathered so far are not delivered.
        /// </summary>
        protected virtual void Receive(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                List<byte> fulldata = new List<byte>();
                while (SerialPort.BytesToRead > 0)
                {
                    byte data = (byte)SerialPort.ReadByte();
                    fulldata.Add(data);
                    if (fulldata.Count > 1000)
                    {
                        DataReceived?.Invoke(this, new SerialDataEventArgs(fulldata.ToArray()));
                        fulldata.Clear();
                    }
                }
                if (fulldata.Count > 0)
                    DataReceived?.Invoke(this, new SerialDataEventArgs(fulldata.ToArray()));
            }
            catch { }
        }
    }
}
