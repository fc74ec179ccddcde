/*
 * Adds a framed packet protocol on top of ImprovedSerialPort's raw byte stream. Receive empties
 * the port into the rx_data queue, raises DataReceived with raw chunks, and makes sure a searcher
 * thread is running. That thread calls IMS_Packet_Search again and again, and it raises
 * IMSPacketReceived for every frame whose header and frame CRCs both check. SearchLock,
 * SearcherRunning and SearchPending let at most one searcher run while still giving every enqueued
 * byte a later search pass. SendIMSPacket writes packets in the same layout, and handler or I/O
 * failures go to ErrorOccurred instead of being thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace SerialPortTools
{
    /// <summary>
    /// ChangePorts holds only the added or removed ports, and AllPorts holds the whole list after
    /// the change. The Mono poll loop passes an empty ChangePorts.
    /// </summary>
    public class PortsChangedArgs : EventArgs
    {
        public MonitorEvent EventType { get; internal set; }

        public PortInfo[] ChangePorts { get; internal set; }

        public PortInfo[] AllPorts { get; internal set; }

        public PortsChangedArgs(MonitorEvent eventType, PortInfo[] changedports, PortInfo[] allports)
        {
            this.EventType = eventType;
            this.ChangePorts = changedports;
            this.AllPorts = allports;
        }
    }

    /// <summary>
    /// SerialPort is null when a rescan finds the monitored device absent.
    /// </summary>
    public class MonitoredPortChangedArgs : EventArgs
    {
        public MonitorEvent EventType { get; internal set; }

        public PortInfo? SerialPort { get; internal set; }

        public MonitoredPortChangedArgs(MonitorEvent eventType, PortInfo? serialPort)
        {
            this.EventType = eventType;
            this.SerialPort = serialPort;
        }
    }

    public class SerialDataEventArgs : EventArgs
    {
        public byte[] Data { get; internal set; }

        public SerialDataEventArgs(byte[] data)
        {
            this.Data = data;
        }
    }

    public class ErrorEventArgs : EventArgs
    {
        public String Message { get; internal set; }

        public int ErrorCode { get; internal set; }

        public Exception Exception { get; internal set; }

        public ErrorEventArgs(string Message, int ErrorCode, Exception Exception) { this.Message = Message; this.ErrorCode = ErrorCode; this.Exception = Exception; }
    }

    public class IMSSerialPort : ImprovedSerialPort
    {
        public event EventHandler<SerialDataEventArgs>? IMSPacketReceived;
        /// <summary>
        /// This override has its own handler list. This class raises it only through
        /// DataReceivedCall.
        /// </summary>
        public override event EventHandler<SerialDataEventArgs>? DataReceived;
        public event EventHandler<ErrorEventArgs>? ErrorOccurred;
        private Thread PacketSearcherThread;
        private readonly object SearchLock = new object();
        /// <summary>
        /// Becomes true when Receive starts a searcher thread, and false when ContinueSearch finds
        /// no pending work. It is only changed while holding SearchLock.
        /// </summary>
        private bool SearcherRunning;
        private bool SearchPending;

        const uint ThreadTimeout = 1000;

        public IMSSerialPort() : base() { }

        public IMSSerialPort(MonitorDevice monitordevice, int baudrate, StopBits stopbits, Parity parity, int databits) : base(monitordevice, baudrate, stopbits, parity, databits) { }

        /// <summary>
        /// Runs on the port's event thread, or on the Mono poll thread. Each byte goes into rx_data
        /// for packet parsing and also into a raw chunk for DataReceived. Chunks are flushed at
        /// 1001 bytes and at the end, so 2500 waiting bytes arrive as 1001, 1001 and 498.
        /// </summary>
        protected override void Receive(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                List<byte> fulldata = new List<byte>();


                // The queue is created once and then kept, so a partial packet carries over
                // between calls.
                if (rx_data == null)
                    rx_data = new System.Collections.Concurrent.ConcurrentQueue<byte>();

                bool BytesToRead;
                // BytesToRead throws InvalidOperationException on a closed port. That is treated
                // as "no data", so the loop ends quietly.
                try
                {
                    BytesToRead = SerialPort.BytesToRead > 0;
                }
                catch (InvalidOperationException) { BytesToRead = false; }
                while (BytesToRead)
                {
                    byte data = (byte)SerialPort.ReadByte();
                    rx_data.Enqueue(data);
                    // SearcherRunning is checked under the same lock that ContinueSearch uses. So
                    // a byte that arrives just as the searcher finishes either starts a new thread
                    // or forces one more pass.
                    lock (SearchLock)
                    {
                        if (!SearcherRunning)
                        {
                            PacketSearcherThread = new Thread(PacketSearchLoop);
                            PacketSearcherThread.Start();
                            SearcherRunning = true;
                        }
                        else SearchPending = true;
                    }
                    fulldata.Add(data);
                    if (fulldata.Count > 1000)
                    {
                        DataReceivedCall(fulldata.ToArray());
                        fulldata.Clear();
                    }

                    try
                    {
                        BytesToRead = SerialPort.BytesToRead > 0;
                    }
                    catch (InvalidOperationException) { BytesToRead = false; }
                }
                if (fulldata.Count > 0)
                {
                    DataReceivedCall(fulldata.ToArray());
                    fulldata.Clear();
                }
            }
            catch (Exception ex) { ErrorOccurred?.Invoke(this, new ErrorEventArgs(ex.Message, 0, ex)); }
        }

        /// <summary>
        /// Handler exceptions are reported through ErrorOccurred. Code 1 marks raw data, 2 marks
        /// packets, 0 comes from Receive itself, and 3 from a failed SendIMSPacket.
        /// </summary>
        private void DataReceivedCall(byte[] data)
        {
            try { DataReceived?.Invoke(this, new SerialDataEventArgs(data)); }
            catch (Exception ex) { ErrorOccurred?.Invoke(this, new ErrorEventArgs(ex.Message, 1, ex)); }
        }

        private void PacketSearchLoop()
        {
            do { IMS_Packet_Search(); } while (ContinueSearch());
        }

        /// <summary>
        /// If bytes arrived during the last pass, it clears the flag and returns true. Otherwise it
        /// marks the searcher stopped and returns false. Because this happens under SearchLock, the
        /// thread only exits at a point where Receive will start a new one for the next byte.
        /// </summary>
        private bool ContinueSearch()
        {
            lock (SearchLock)
            {
                if (SearchPending) { SearchPending = false; return true; }
                SearcherRunning = false;
                return false;
            }
        }

        /// <summary>
        /// Value 0 means it is hunting for a valid header. Value 1 means a header has been accepted
        /// and its frame length is in rx_length. Both values persist between passes, so a frame can
        /// be completed on a later call.
        /// </summary>
        protected ushort rx_stage;
        protected ushort rx_length;
        private byte rx_frame;
        private byte tx_frame;
        protected ConcurrentQueue<byte> rx_data;

        /// <summary>
        /// Parses as many packets as the queue holds and returns when too few bytes remain. It
        /// expects 0x02, dest, src, flags, length low, length high, header CRC low, header CRC
        /// high, then the frame, two frame CRC bytes and 0x03. The 0xFF preamble and postamble
        /// bytes are dropped as non-headers. Each rejection drops only one byte, so parsing resyncs
        /// on the next 0x02.
        /// </summary>
        private void IMS_Packet_Search()
        {
            bool sentinel = true;
            while (sentinel)
            {
                if (rx_data.Count > 7)
                {
                    byte temp;
                    switch (rx_stage)
                    {
                        case 0:
                            while ((rx_data.Count > 7) && (rx_stage == 0))
                            {
                                if (rx_data.ElementAt(0) == 2) // Check Header
                                {
                                    ushort crc = 0;
                                    // Runs the CRC over the five header bytes plus the stored CRC,
                                    // low byte first. The result is 0 exactly when the stored CRC
                                    // matches.
                                    for (byte i = 1; i < 8; i++)  // Validate Header
                                    {
                                        byte data = rx_data.ElementAt(i);
                                        crc = crc_ccitt_update(crc, data);
                                    }

                                    if (crc == 0)
                                    {
                                        // The length is little-endian: the bytes 0x2C, 0x01 give
                                        // 44 + 256 = 300.
                                        rx_length = (ushort)(rx_data.ElementAt(4) + (rx_data.ElementAt(5) * 256));
                                        if (rx_length > 0)
                                        {
                                            rx_stage = 1;
                                        }
                                        else
                                        {
                                            rx_data.TryDequeue(out temp);
                                        }
                                    }
                                    else
                                    {
                                        rx_data.TryDequeue(out temp);
                                    }
                                }
                                else
                                {
                                    rx_data.TryDequeue(out temp);
                                }
                            }
                            break;
                        case 1:
                            // A frame with rx_length 300 needs 311 queued bytes, with the footer
                            // at index 310. Until they have arrived, the pass ends and stage 1 is
                            // kept.
                            if (rx_data.Count >= (rx_length + 8 + 3)) // Need 8 byte header + rx_length byte frame + 3 byte footer
                            {
                                if (rx_data.ElementAt(rx_length + 8 + 3 - 1) == 3) // Check footer
                                {
                                    ushort crc = 0;
                                    // Covers indices 8 to rx_length + 9, which are the frame plus
                                    // its two CRC bytes, so a match again ends at 0.
                                    for (int i = 8; i < (rx_length + 8 + 3 - 1); i++) // Start of frame
                                    {
                                        byte data = rx_data.ElementAt(i);
                                        crc = crc_ccitt_update(crc, data);
                                    }
                                    if (crc == 0)
                                    {
                                        byte[] data = new byte[rx_length];
                                        for (ushort i = 0; i < rx_length; i++)
                                        {
                                            data[i] = rx_data.ElementAt(i + 8);
                                        }
                                        // The handler runs on the searcher thread before the
                                        // packet's bytes are dequeued.
                                        IMSPacketReceivedCall(data);

                                        // Removes the whole packet, including the footer. The
                                        // trailing 0xFF is dropped later in stage 0.
                                        for (int i = 0; i < (rx_length + 8 + 3); i++) rx_data.TryDequeue(out temp);

                                        rx_stage = 0;
                                    }
                                    else
                                    {
                                        // A bad frame CRC or a missing footer drops only the 0x02
                                        // byte, because the accepted header may have been a false
                                        // match.
                                        rx_data.TryDequeue(out temp);
                                        rx_stage = 0;
                                        break;
                                    }
                                }
                                else
                                {
                                    rx_data.TryDequeue(out temp);
                                    rx_stage = 0;
                                    break;
                                }
                            }
                            else
                            {
                                sentinel = false;
                                break;
                            }
                            break;
                    }
                }
                else
                {
                    sentinel = false;
                    break;
                }
            }
        }

        private void IMSPacketReceivedCall(byte[] data)
        {
            try { IMSPacketReceived?.Invoke(this, new SerialDataEventArgs(data)); }
            catch (Exception ex) { ErrorOccurred?.Invoke(this, new ErrorEventArgs(ex.Message, 2, ex)); }
        }

        /// <summary>
        /// The output is data.Length + 14 bytes: FF FF 02, dest, 0x00, flags, the length, the
        /// header CRC, the data, the frame CRC, 03 and FF. For example, 2 data bytes give a 16-byte
        /// packet.
        /// </summary>
        public void SendIMSPacket(byte[] data, byte flags, byte destaddress)
        {
            ushort crc;
            byte[] packetdata = new byte[data.Length + 8 + 6];
            packetdata[0] = 0xFF;   // Packet Preamble
            packetdata[1] = 0xFF;   // Packet Preamble
            packetdata[2] = 0x02;   // Header Start
            packetdata[3] = destaddress;   // Target Address
            packetdata[4] = 0x00;   // Source Address
            packetdata[5] = flags;  // Frame Flags
            // Only the low 16 bits of the length are stored. For example, 300 is written as 0x2C,
            // 0x01.
            packetdata[6] = (byte)(data.Length);             // Frame LSB
            packetdata[7] = (byte)(data.Length >> 8);        // Frame MSB

            // Header CRC
            crc = 0;
            // The header CRC covers dest, source, flags and both length bytes, which is the span
            // the receiver checks right after 0x02.
            for (int i = 3; i < 8; i++)
            {
                crc = crc_ccitt_update(crc, packetdata[i]);
            }
            // The CRC is stored low byte first. That order is what makes the receiver's running
            // CRC over data plus CRC come out as 0.
            packetdata[8] = (byte)crc;
            packetdata[9] = (byte)(crc >> 8);
            data.CopyTo(packetdata, 10);

            // Frame CRC
            crc = 0;
            for (int i = 0; i < data.Length; i++)
            {
                crc = crc_ccitt_update(crc, data[i]);
            }
            packetdata[10 + data.Length] = (byte)crc;
            packetdata[11 + data.Length] = (byte)(crc >> 8);

            packetdata[12 + data.Length] = 0x03; // Footer Start
            packetdata[13 + data.Length] = 0xFF; // Packet Postamble

            // Write failures, including a closed port, are reported through ErrorOccurred.
            try { SerialPort.Write(packetdata, 0, packetdata.Length); }
            catch (Exception ex) { ErrorOccurred?.Invoke(this, new ErrorEventArgs(ex.Message, 3, ex)); }
        }

        /// <summary>
        /// Performs one byte step of a reflected 16-bit CCITT CRC with no final XOR. Starting from
        /// 0, feeding a message and then its CRC low byte first returns 0.
        /// </summary>
        public static ushort crc_ccitt_update(ushort crc, byte data)
        {
            data ^= (byte)crc;
            data ^= (byte)(data << 4);

            return (ushort)(((data << 8) | (byte)(crc >> 8)) ^ (byte)(data >> 4) ^ (data << 3));
        }

        public static byte xor_ccitt_update(byte xor, byte data)
        {
            return (byte)(xor ^ data);
        }

    }
}
