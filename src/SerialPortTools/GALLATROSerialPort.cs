/*
 * Converts a serial byte stream to framed, checksummed packets and builds such packets for
 * sending. Receive drains the port, passes raw chunks to DataReceived and pushes each byte into
 * the shared rx_data queue, starting a search thread when none is alive. That thread runs a
 * two-stage state machine over the queue head and raises GALLATROPacketReceived when the start
 * byte, header CRC, length, end byte and body CRC all match. SendGALLATROPacket writes the same
 * layout, and failures go to ErrorOccurred with codes 0 to 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using System.Collections.Concurrent;

namespace SerialPortTools
{
    /// <summary>
    /// Serial port that frames outgoing data into checksummed packets and scans incoming bytes for
    /// such packets, raising GALLATROPacketReceived for each valid one.
    /// </summary>
    public class GALLATROSerialPort : ImprovedSerialPort
    {
        /// <summary>
        /// Receive starts a new searcher when this is null or no longer alive; SearchLock makes
        /// that check atomic with the searcher's decision to quit.
        /// </summary>
        private Thread PacketSearcherThread = null;
        private readonly object SearchLock = new object();

        public event EventHandler<GALLATROPacketEventArgs> GALLATROPacketReceived;
        /// <summary>
        /// Being a byte, it wraps from 255 to 0, so returned frame numbers repeat every 256
        /// packets.
        /// </summary>
        private byte tx_frame = 0;
        /// <summary>
        /// 0 while hunting for a valid header at the queue head, 1 while waiting for the rest of a
        /// packet of rx_length bytes.
        /// </summary>
        protected ushort rx_stage = 0;
        protected ushort rx_length = 0;
        private byte rx_frame = 0;
        protected ConcurrentQueue<byte> rx_data;
        /// <summary>
        /// Milliseconds the searcher keeps polling with fewer than six queued bytes before it
        /// exits.
        /// </summary>
        private const uint ThreadTimeout = 1000;

        /// <summary>
        /// Raised with raw bytes in chunks of at most 1001, regardless of packet boundaries.
        /// </summary>
        public override event EventHandler<SerialDataEventArgs> DataReceived;
        public event EventHandler<ErrorEventArgs> ErrorOccurred;
        public GALLATROSerialPort() : base()
        { }
        public GALLATROSerialPort(MonitorDevice monitordevice, int baudrate, StopBits stopbits, Parity parity, int databits) : base(monitordevice, baudrate, stopbits, parity, databits) { }


        protected override void Receive(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                List<byte> rxData = new List<byte>();
                if (rx_data == null)
                    rx_data = new ConcurrentQueue<byte>();

                bool bytesAvailable;
                // BytesToRead throws InvalidOperationException once the port is closed, and that
                // case counts as nothing left to read.
                try
                {
                    bytesAvailable = this.SerialPort.BytesToRead > 0;
                }
                catch (InvalidOperationException)
                {
                    bytesAvailable = false;
                }

                while (bytesAvailable)
                {

                    byte c = (byte)this.SerialPort.ReadByte();
                    rx_data.Enqueue(c);

                    // Checked for each byte, so a searcher that has just quit is replaced as soon
                    // as more data arrives.
                    lock (SearchLock)
                        if (!(PacketSearcherThread?.IsAlive == true))
                        {
                            PacketSearcherThread = new Thread(GALLATRO_Packet_Search);
                            PacketSearcherThread.Start();
                        }

                    rxData.Add(c);

                    // Flushing at 1001 bytes lets a steady stream reach DataReceived during the
                    // loop instead of only after it.
                    if (rxData.Count > 1000)
                    {
                        this.DataReceivedCall(rxData.ToArray()); rxData.Clear();
                    }

                    try
                    {
                        bytesAvailable = this.SerialPort.BytesToRead > 0;
                    }
                    catch (InvalidOperationException)
                    {
                        bytesAvailable = false;
                    }
                }
                if (rxData.Count > 0)
                {
                    this.DataReceivedCall(rxData.ToArray()); rxData.Clear();
                }
            }
            catch (Exception ex)
            {
                // Code 0 marks read failures; 1 and 2 mark exceptions from the DataReceived and
                // packet handlers, and 3 marks write failures.
                ErrorOccurred?.Invoke(this, new ErrorEventArgs(ex.Message, 0, ex));
            }
        }
        private void DataReceivedCall(byte[] data)
        {
            try
            {
                DataReceived?.Invoke(this, new SerialDataEventArgs(data));
            }
            catch (Exception ex)
            {
                ErrorOccurred?.Invoke(this, new ErrorEventArgs(ex.Message, 1, ex));
            }
        }

        /// <summary>
        /// Bytes are removed only here while Receive only appends, so ElementAt indexes counted
        /// from the queue head stay valid during a check.
        /// </summary>
        private void GALLATRO_Packet_Search()
        {
            bool ContinueSearching = true;
            // Tick of the last moment six or more bytes were queued; idle time is measured from
            // it.
            uint timeout = (uint)Environment.TickCount;
            byte tempchar;
            while (ContinueSearching)
                if (this.rx_data.Count > 5)
                {
                    timeout = (uint)Environment.TickCount;

                    switch (rx_stage)
                    {
                        case 0: // start from sync chars
                            while ((this.rx_data.Count > 5) && (rx_stage == 0))
                            {
                                if (this.rx_data.ElementAt(0) == 0x2)
                                {
                                    ushort crc = 0;
                                    // Running the CRC over frame, length and the stored header
                                    // CRC, which the sender appends low byte first, ends at zero
                                    // when the header is intact.
                                    for (byte i = 1; i < 6; i++)
                                    {
                                        byte c = this.rx_data.ElementAt(i);
                                        crc = crc_ccitt_update(crc, c);
                                    }
                                    if (crc == 0)
                                    {
                                        rx_frame = this.rx_data.ElementAt(1);
                                        rx_length = (ushort)(this.rx_data.ElementAt(2) + (this.rx_data.ElementAt(3) * 256));
                                        // Nine is a packet with no data: 0x02, frame, two length
                                        // bytes, two header CRC bytes, two body CRC bytes and
                                        // 0x03. A shorter length, like a failed check, drops only
                                        // the leading byte, so a real 0x02 just behind it is still
                                        // found.
                                        if (rx_length >= 9)
                                            this.rx_stage = 1;
                                        else
                                            this.rx_data.TryDequeue(out tempchar);
                                    }
                                    else
                                        this.rx_data.TryDequeue(out tempchar);
                                }
                                else
                                    this.rx_data.TryDequeue(out tempchar);
                            }
                            break;
                        case 1:
                            // Stays in stage 1 without dequeuing until the full declared length,
                            // counted from 0x02 to 0x03, is queued.
                            if (this.rx_data.Count >= rx_length) // all rx data received
                            {
                                if (this.rx_data.ElementAt(rx_length - 1) == 0x3)
                                {
                                    ushort crc = 0;
                                    // Covers header, header CRC, data and body CRC; the header
                                    // part leaves the CRC at zero, so the total is zero when the
                                    // data matches the body CRC the sender computed from a zero
                                    // start.
                                    for (int i = 1; i < rx_length - 1; i++)
                                    {
                                        byte c = this.rx_data.ElementAt(i);
                                        crc = crc_ccitt_update(crc, c);
                                    }
                                    if (crc == 0)
                                    {
                                        // Data lies after the six header bytes and before the two
                                        // CRC bytes and 0x03; for rx_length 12 that is three bytes
                                        // at indexes 6 to 8.
                                        byte[] data = new byte[rx_length - 3 - 6];
                                        for (int i = 0; i < rx_length - 3 - 6; i++)
                                        {
                                            data[i] = this.rx_data.ElementAt(i + 6);
                                        }

                                        // The handler runs on this search thread, and the packet
                                        // stays queued until it returns.
                                        GALLATROPacketReceivedCall(rx_frame, data);

                                        for (int i = 0; i < rx_length; i++)
                                            this.rx_data.TryDequeue(out tempchar);
                                        this.rx_stage = 0;

                                    }
                                    else
                                    {
                                        // Dropping one byte rather than the whole packet lets a
                                        // 0x02 inside a corrupt packet be tried as a new header.
                                        this.rx_data.TryDequeue(out tempchar);
                                        this.rx_stage = 0;
                                    }
                                }
                                else
                                {
                                    this.rx_data.TryDequeue(out tempchar);
                                    this.rx_stage = 0;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // The int minus uint is computed as long and truncated to uint, so the elapsed
                    // milliseconds stay right when TickCount wraps.
                    if ((uint)(Environment.TickCount - timeout) > ThreadTimeout)
                    {
                        // Under the lock, so bytes queued meanwhile either keep this search going
                        // or start a new one.
                        lock (SearchLock)
                            if (this.rx_data.Count <= 5)
                            {
                                ContinueSearching = false;
                                PacketSearcherThread = null;
                            }
                    }
                    else
                        Thread.Sleep(1);
                }

        }
        private void GALLATROPacketReceivedCall(byte Frame, byte[] data)
        {
            try
            {
                GALLATROPacketReceived?.Invoke(this, new GALLATROPacketEventArgs(Frame, data));
            }
            catch (Exception ex)
            {
                ErrorOccurred?.Invoke(this, new ErrorEventArgs(ex.Message, 2, ex));
            }
        }

        /// <summary>
        /// Layout is FF FF 02, frame, length low and high, header CRC low and high, data, body CRC
        /// low and high, 03; the length counts from 02 to 03, so three data bytes give 12. The
        /// receiver skips FF FF while hunting for 0x02.
        /// </summary>
        public byte SendGALLATROPacket(byte[] data)
        {
            ushort crc;
            List<byte> packet = new List<byte>();
            byte frame = tx_frame++;
            packet.Add(0xFF);
            packet.Add(0xFF);
            packet.Add(0x02);
            packet.Add(frame);
            // Only the low 16 bits of data.Length + 9 are stored across these two bytes.
            packet.Add((byte)(data.Length + 9));
            packet.Add((byte)((data.Length + 9) >> 8));
            crc = 0;
            // Header CRC starts at index 3, after FF FF 02, and covers the frame and both length
            // bytes.
            for (int i = 3; i < packet.Count; i++)
            {
                crc = crc_ccitt_update(crc, packet[i]);
            }
            packet.Add((byte)crc);
            packet.Add((byte)(crc >> 8));
            for (int i = 0; i < data.Length; i++)
            {
                packet.Add(data[i]);
            }
            crc = 0;
            // Body CRC starts fresh at index 8 and covers the data only; the receiver checks it by
            // running straight on from the header, which works because the header with its CRC
            // leaves zero.
            for (int i = 8; i < packet.Count; i++)
            {
                crc = crc_ccitt_update(crc, packet[i]);
            }
            packet.Add((byte)crc);
            packet.Add((byte)(crc >> 8));
            packet.Add(0x03);

            try
            {
                SerialPort.Write(packet.ToArray(), 0, packet.Count);
            }
            catch (Exception ex)
            {
                ErrorOccurred?.Invoke(this, new ErrorEventArgs(ex.Message, 3, ex));
            }
            // Returned even when the write failed and ErrorOccurred was raised with code 3.
            return frame;
        }


        /// <summary>
        /// Byte-wise reflected CCITT update: for crc 0 and data 0x01 the two XOR steps give 0x11,
        /// then 0x1100 ^ 0x01 ^ 0x88 = 0x1189. Appending a result low byte first makes a further
        /// pass end at zero.
        /// </summary>
        public static ushort crc_ccitt_update(ushort crc, byte data)
        {
            data ^= ((byte)(crc));
            data ^= ((byte)(data << 4));
            return (ushort)((((ushort)(data) << 8) | ((byte)(crc >> 8))) ^ ((byte)(data >> 4)) ^ ((ushort)(data) << 3));
        }
        public static byte xor_ccitt_update(byte xor, byte data)
        {
            return (byte)(xor ^ data);
        }
    }
    public class GALLATROPacketEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }
        public byte Frame { get; private set; }
        /// <summary>
        /// Data is the payload without framing or CRCs, and Frame is the sender's frame number from
        /// the header.
        /// </summary>
        public GALLATROPacketEventArgs(byte Frame, byte[] data)
        {
            this.Data = data;
            this.Frame = Frame;
        }
    }
}
