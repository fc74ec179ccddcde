using DeviceComms.Structures;
using GALLATRO.Extensions;
using SerialPortTools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Resources;

namespace DeviceComms.Device
{
    /// <summary>
    /// Holds only static members and keeps no per-connection state between calls; each operation's
    /// protocol state lives in locals captured by the handlers it registers. Because every
    /// subscriber to an event receives each raised packet, two operations running at once on the
    /// same port would each see the other's replies.
    /// </summary>
    class Device
    {
        public const int MAXPACKETSIZE = 300;

        // Check if connected
        public static bool IsConnected(GALLATROSerialPort SerialPort)
        {
            return SerialPort.isOpen;
        }

        // Disconnect port
        public static bool DisconnectPort(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            // Close is only called on an open port, and the method returns true either way, so its
            // result never signals a failure.
            if (SerialPort.isOpen == true)
            {
                host.ReportProgress(0, "*O*Disconnecting...");
                SerialPort.Close();
            }

            return true;
        }

        // Get Device Information
        public static DeviceInfo GetDeviceInfo(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            // Adapts the BackgroundWorker form onto the Action overload by forwarding each
            // (percent, message) pair to ReportProgress. CancellationToken.None is passed, so
            // CancelAsync on the worker has no effect on these retries.
            return GetDeviceInfo((prog, info) => { host.ReportProgress(prog, info); }, System.Threading.CancellationToken.None, SerialPort);
        }
        /// <summary>
        /// Sends pktDevInfoReq up to 5 times, 500 ms apart, and decodes the first pktDevInfo reply
        /// into a DeviceInfo holding the UID, three firmware records, the serial number and the
        /// hardware code.
        /// </summary>
        public static DeviceInfo GetDeviceInfo(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort)
        {
            // Stays null unless a pktDevInfo reply with status byte 1 arrives; it is returned as
            // it stands on every exit, so callers must treat null as no information.
            DeviceInfo info = null;

            // Progress may be null; every report in these Action overloads goes through ?.Invoke,
            // so a null delegate simply suppresses reporting.
            Progress?.Invoke(0, "*O*Getting device info...");

            // Set by the handler for any pktDevInfo packet. Being manual-reset it stays set once
            // signalled, which lets both the retry wait and the final WaitOne(0) test observe it.
            var HaveInfoEvent = new System.Threading.ManualResetEvent(false);

            // Layout after the ID and status byte: UID at 2..13, then three 23-byte firmware
            // records (primary boot from 14, secondary boot from 37, application from 60), each 2
            // product-code bytes, 2 version bytes, 11 date characters and 8 time characters;
            // serial number at 83..85, hardware code at 86.
            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktDevInfo))
                {
                    // Only status 1 fills info. Any other status byte leaves info null but still
                    // reaches HaveInfoEvent.Set below, so the retries stop and 'Device info
                    // received' is reported while null is returned.
                    if (ee.Data[1] == 1)
                    {
                        info = new DeviceInfo();

                        info.UID = new byte[12];
                        // Copies the 12 UID bytes from offsets 2 to 13.
                        Array.Copy(ee.Data, 2, info.UID, 0, 12);

                        // Scratch buffers reused for all three firmware records; each Array.Copy
                        // overwrites them completely with 11 date bytes and 8 time bytes, so
                        // nothing carries over from one record to the next.
                        byte[] tmp = new byte[11];
                        byte[] time = new byte[8];

                        Array.Copy(ee.Data, 18, tmp, 0, 11);
                        // Encoding.Default depends on the platform's default encoding; the date
                        // and time fields are decoded separately and joined with a single space
                        // before parsing.
                        string buildDate = Encoding.Default.GetString(tmp);

                        Array.Copy(ee.Data, 29, time, 0, 8);
                        buildDate += " " + Encoding.Default.GetString(time);

                        DateTime? date;
                        try
                        {
                            // Convert.ToDateTime parses with the current culture. Text it cannot
                            // parse throws, and the catch turns that into a null date, so one bad
                            // date never discards the rest of the reply.
                            date = Convert.ToDateTime(buildDate);
                        }
                        catch
                        {
                            date = null;
                        }
                        // ProductCode receives the byte at offset 15 before the byte at 14, the
                        // reverse of wire order, while Version takes offsets 16 and 17 in order.
                        info.PrimaryBoot = new Firmware(new ProductCode(ee.Data[15], ee.Data[14]), new Version(ee.Data[16], ee.Data[17]), date);

                        Array.Copy(ee.Data, 41, tmp, 0, 11);
                        buildDate = Encoding.Default.GetString(tmp);

                        Array.Copy(ee.Data, 52, time, 0, 8);
                        buildDate += " " + Encoding.Default.GetString(time);

                        try
                        {
                            date = Convert.ToDateTime(buildDate);
                        }
                        catch
                        {
                            date = null;
                        }
                        // Secondary boot record: same 23-byte shape as the primary one, starting
                        // at offset 37; the date variable is reused after being overwritten by the
                        // parse above.
                        info.SecondaryBoot = new Firmware(new ProductCode(ee.Data[38], ee.Data[37]), new Version(ee.Data[39], ee.Data[40]), date);

                        Array.Copy(ee.Data, 64, tmp, 0, 11);
                        buildDate = Encoding.Default.GetString(tmp);

                        Array.Copy(ee.Data, 75, time, 0, 8);
                        buildDate += " " + Encoding.Default.GetString(time);

                        try
                        {
                            date = Convert.ToDateTime(buildDate);
                        }
                        catch
                        {
                            date = null;
                        }
                        // Application record, starting at offset 60 and ending at 82, directly
                        // before the serial number.
                        info.Application = new Firmware(new ProductCode(ee.Data[61], ee.Data[60]), new Version(ee.Data[62], ee.Data[63]), date);
                        // 24-bit little-endian serial number. Example: bytes 0x01, 0x02, 0x03 at
                        // 83..85 give 0x030201, which is 197121.
                        info.SerialNumber = ee.Data[83] + (ee.Data[84] << 8) + (ee.Data[85] << 16);

                        // A plain enum cast does not validate, so a byte with no named member of
                        // DeviceInfo.OptionsEnum is kept as its numeric value.
                        info.HardwareCode = (DeviceInfo.OptionsEnum)ee.Data[86];
                    }

                    // Reached for every pktDevInfo packet regardless of status, ending the retry
                    // loop at once.
                    HaveInfoEvent.Set();
                }
            });
            // Attached before the first request is sent, so a fast reply cannot slip past
            // unobserved; it is removed again just before the method returns.
            SerialPort.GALLATROPacketReceived += EvtRes;

            // Port errors become a 100% progress message and are written to the log through
            // OBNOVO.Logging with the exception; they do not interrupt the retry loop.
            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            // At most 5 attempts with a 500 ms wait each, so an unresponsive device costs about
            // 2.5 s; the token is only checked between attempts.
            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                // The request is the single byte pktDevInfoReq with no arguments.
                byte[] command = new byte[1] { (byte)pkt.pktDevInfoReq };
                SerialPort.SendGALLATROPacket(command);
                retry++;

                // retry has already been incremented, so the attempt shown counts from 1.
                Progress?.Invoke(0, "*C*Requesting information (" + retry.ToString() + ")...");

                // WaitAny(pktDevInfo)
                if (System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveInfoEvent }, 500) == 0)
                {
                    // WaitAny returns 0 once the handler set HaveInfoEvent; a timeout returns
                    // WaitHandle.WaitTimeout and the loop sends another request.
                    break;
                }
            }

            // Cancellation is reported ahead of any result, yet info is still returned, so a reply
            // that arrived before cancellation is not thrown away.
            if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Request Cancelled");
            }
            else if (!HaveInfoEvent.WaitOne(0))
            {
                // Tested with a zero timeout: the event still unset after the loop means no
                // pktDevInfo packet arrived in any attempt.
                Progress?.Invoke(100, "*E*Device Unresponsive");
            }
            else
            {
                Progress?.Invoke(100, "*O*Device info received");
            }

            // Removing both handlers keeps this call's lambdas from reacting to packets meant for
            // later operations on the same port.
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return info;
        }

        // Get Flash Information
        public static FlashInfo GetFlashInfo(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            // Null until a pktFlashInfo reply is decoded; returned unchanged on cancellation or
            // when the device never answers.
            FlashInfo info = null;

            host.ReportProgress(0, "*O*Getting flash info...");

            // Polling design: the timer's Elapsed event sets Timeout on a thread-pool thread, and
            // the wait loop below sleeps 1 ms between checks of the flags the packet handler sets.
            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            // AutoReset false makes the timer fire once per Start, so each attempt re-arms it for
            // a fresh 500 ms.
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler((sndr, ee) => { Timeout = true; });

            // IsProcessing is true while the handler is decoding a packet; the wait loop keeps
            // waiting past the timeout during that window so a reply being parsed is not lost to
            // the timeout.
            bool IsProcessing = false;
            bool HaveInfo = false;
            bool HaveNACK = false;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;
                // A NACK names the rejected packet in byte 1; only a NACK for pktFlashInfoReq is
                // taken, and it ends the current wait so the request is sent again without waiting
                // out the 500 ms.
                if (ee.Data[0] == (byte)pkt.pktNACK && ee.Data[1] == (byte)pkt.pktFlashInfoReq)
                {
                    HaveNACK = true;
                    host.ReportProgress(0, "*E*NACK");
                }
                // pktFlashInfo layout: state at 1, 24-bit ID at 2..4, 32-bit size at 5..8, 16-bit
                // page size at 9..10, 32-bit sector size at 11..14, then five partitions of 8
                // bytes each (4-byte address, 4-byte length) from 15 to 54.
                if (ee.Data[0] == (byte)(pkt.pktFlashInfo))
                {
                    info = new FlashInfo();

                    info.state = (FlashInfo.StateEnum)ee.Data[1];
                    // 24-bit little-endian ID. Example: bytes 0xEF, 0xBE, 0x01 give 0x01BEEF.
                    info.ID = ee.Data[2] + (ee.Data[3] << 8) + (ee.Data[4] << 16);
                    // Evaluated in int arithmetic with byte 8 shifted left 24, so a top byte of
                    // 0x80 or more yields a negative sum.
                    info.Size = ee.Data[5] + (ee.Data[6] << 8) + (ee.Data[7] << 16) + (ee.Data[8] << 24);
                    info.PageSize = ((ushort)ee.Data[9]) + (((ushort)ee.Data[10]) << 8);
                    info.SectorSize = ee.Data[11] + (ee.Data[12] << 8) + (ee.Data[13] << 16) + (ee.Data[14] << 24);

                    info.Firmware = new FlashPartition();
                    // Wire order of the partitions is Firmware, Settings, Config1, Config2,
                    // Logging, the same order SetFlashPartitions writes them in.
                    info.Firmware.Address = ee.Data[15] + (ee.Data[16] << 8) + (ee.Data[17] << 16) + (ee.Data[18] << 24);
                    info.Firmware.Length = ee.Data[19] + (ee.Data[20] << 8) + (ee.Data[21] << 16) + (ee.Data[22] << 24);

                    info.Settings = new FlashPartition();
                    info.Settings.Address = ee.Data[23] + (ee.Data[24] << 8) + (ee.Data[25] << 16) + (ee.Data[26] << 24);
                    info.Settings.Length = ee.Data[27] + (ee.Data[28] << 8) + (ee.Data[29] << 16) + (ee.Data[30] << 24);

                    info.Config1 = new FlashPartition();
                    info.Config1.Address = ee.Data[31] + (ee.Data[32] << 8) + (ee.Data[33] << 16) + (ee.Data[34] << 24);
                    info.Config1.Length = ee.Data[35] + (ee.Data[36] << 8) + (ee.Data[37] << 16) + (ee.Data[38] << 24);

                    info.Config2 = new FlashPartition();
                    info.Config2.Address = ee.Data[39] + (ee.Data[40] << 8) + (ee.Data[41] << 16) + (ee.Data[42] << 24);
                    info.Config2.Length = ee.Data[43] + (ee.Data[44] << 8) + (ee.Data[45] << 16) + (ee.Data[46] << 24);

                    info.Logging = new FlashPartition();
                    info.Logging.Address = ee.Data[47] + (ee.Data[48] << 8) + (ee.Data[49] << 16) + (ee.Data[50] << 24);
                    info.Logging.Length = ee.Data[51] + (ee.Data[52] << 8) + (ee.Data[53] << 16) + (ee.Data[54] << 24);

                    // Assigned after every field of info is filled, so the waiting loop only
                    // leaves once the object has been completely built by the handler.
                    HaveInfo = true;
                }
                // Cleared after every packet, matched or not, so an unrelated packet only holds
                // off the timeout while it is being examined.
                IsProcessing = false;
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Repeats until info arrives, 5 attempts are spent or the worker is cancelled; an
            // attempt that ends in a NACK still counts toward the 5.
            while (!HaveInfo && retry < 5 && !host.CancellationPending)
            {
                retry++;
                host.ReportProgress(0, "*C*Requesting information (" + retry.ToString() + ")...");

                // Send pktFlashInfoReq
                byte[] command = new byte[1] { (byte)pkt.pktFlashInfoReq };
                SerialPort.SendGALLATROPacket(command);

                // Set Timeout Timer
                Timeout = false;
                timer.Interval = 500;
                timer.Start();

                // Cleared per attempt so that a NACK from the previous attempt does not end this
                // attempt's wait immediately.
                HaveNACK = false;
                // Leaves on info, on a NACK, or once the 500 ms have passed while no packet is
                // being decoded.
                while (!HaveInfo && !HaveNACK && (!Timeout || IsProcessing))
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            // Cancellation is reported before success; info is still returned even when it arrived
            // before the cancel.
            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            // Five timeouts and five NACKs end the same way: no info, reported as unresponsive.
            if (!HaveInfo)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
            }
            else
            {
                host.ReportProgress(100, "*O*Flash info received");
            }

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return info;
        }
         /// <summary>
         /// Event-based form of GetFlashInfo with the same request and reply layout; it blocks on
         /// ManualResetEvents instead of polling and reports through an optional Action.
         /// </summary>
         public static FlashInfo GetFlashInfo(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort)
        {
            FlashInfo info = null;

            Progress?.Invoke(0, "*O*Getting flash info...");

            // HaveInfoEvent stays set once a reply is decoded; HaveNACKEvent is reset before every
            // attempt so each NACK only ends the wait of the attempt it answers.
            var HaveInfoEvent = new System.Threading.ManualResetEvent(false);
            var HaveNACKEvent = new System.Threading.ManualResetEvent(false);

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)pkt.pktNACK && ee.Data[1] == (byte)pkt.pktFlashInfoReq)
                {
                    HaveNACKEvent.Set();

                    Progress?.Invoke(0, "*E*NACK");
                }
                if (ee.Data[0] == (byte)(pkt.pktFlashInfo))
                {
                    // Decoding repeats the BackgroundWorker overload byte for byte, so a change to
                    // the reply layout has to be made in both places.
                    info = new FlashInfo();

                    info.state = (FlashInfo.StateEnum)ee.Data[1];
                    info.ID = ee.Data[2] + (ee.Data[3] << 8) + (ee.Data[4] << 16);
                    info.Size = ee.Data[5] + (ee.Data[6] << 8) + (ee.Data[7] << 16) + (ee.Data[8] << 24);
                    info.PageSize = ((ushort)ee.Data[9]) + (((ushort)ee.Data[10]) << 8);
                    info.SectorSize = ee.Data[11] + (ee.Data[12] << 8) + (ee.Data[13] << 16) + (ee.Data[14] << 24);

                    info.Firmware = new FlashPartition();
                    info.Firmware.Address = ee.Data[15] + (ee.Data[16] << 8) + (ee.Data[17] << 16) + (ee.Data[18] << 24);
                    info.Firmware.Length = ee.Data[19] + (ee.Data[20] << 8) + (ee.Data[21] << 16) + (ee.Data[22] << 24);

                    info.Settings = new FlashPartition();
                    info.Settings.Address = ee.Data[23] + (ee.Data[24] << 8) + (ee.Data[25] << 16) + (ee.Data[26] << 24);
                    info.Settings.Length = ee.Data[27] + (ee.Data[28] << 8) + (ee.Data[29] << 16) + (ee.Data[30] << 24);

                    info.Config1 = new FlashPartition();
                    info.Config1.Address = ee.Data[31] + (ee.Data[32] << 8) + (ee.Data[33] << 16) + (ee.Data[34] << 24);
                    info.Config1.Length = ee.Data[35] + (ee.Data[36] << 8) + (ee.Data[37] << 16) + (ee.Data[38] << 24);

                    info.Config2 = new FlashPartition();
                    info.Config2.Address = ee.Data[39] + (ee.Data[40] << 8) + (ee.Data[41] << 16) + (ee.Data[42] << 24);
                    info.Config2.Length = ee.Data[43] + (ee.Data[44] << 8) + (ee.Data[45] << 16) + (ee.Data[46] << 24);

                    info.Logging = new FlashPartition();
                    info.Logging.Address = ee.Data[47] + (ee.Data[48] << 8) + (ee.Data[49] << 16) + (ee.Data[50] << 24);
                    info.Logging.Length = ee.Data[51] + (ee.Data[52] << 8) + (ee.Data[53] << 16) + (ee.Data[54] << 24);

                    // Signalled only after all fields are assigned, which the final
                    // HaveInfoEvent.WaitOne(0) test relies on when deciding to report success.
                    HaveInfoEvent.Set();
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                // Reset before sending so a NACK for the previous attempt is not mistaken for this
                // attempt's answer.
                HaveNACKEvent.Reset();

                // retry is incremented after the send, so the attempt shown here counts from 0.
                Progress?.Invoke(0, "*C*Requesting information (" + retry.ToString() + ")...");

                // Send pktFlashInfoReq
                byte[] command = new byte[1] { (byte)pkt.pktFlashInfoReq };
                SerialPort.SendGALLATROPacket(command);

                retry++;

                // WaitAny(pktFlashInfo, pktFlashInfoReq)
                if (System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveInfoEvent, HaveNACKEvent }, 500) == 0)
                {
                    // Only index 0, the info event, ends the loop; a NACK returns 1 and a timeout
                    // returns WaitHandle.WaitTimeout, and both lead to another request, a NACK
                    // without waiting out the 500 ms.
                    break;
                }
            }

            if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Request Cancelled");
            }
            else if (!HaveInfoEvent.WaitOne(0))
            {
                // A NACK on the last attempt also leaves info null, so it ends up under this same
                // unresponsive message.
                Progress?.Invoke(100, "*E*Device Unresponsive");
            }
            else
            {
                Progress?.Invoke(100, "*O*Flash info received");
            }

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return info;
        }

        // Get Flash Files Information
        public static FlashFilesInfo[] GetFlashFilesInfo(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            // Assigned only from a completely parsed pktFlashFilesInfo reply; stays null on
            // cancellation, NACKs or silence.
            FlashFilesInfo[] info = null;

            host.ReportProgress(0, "*O*Getting flash files info...");

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler((sndr, ee) => { Timeout = true; });

            bool IsProcessing = false;
            bool HaveInfo = false;
            bool HaveNACK = false;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;
                // A NACK for pktFlashFilesInfoReq ends the current wait so the request is sent
                // again at once.
                if (ee.Data[0] == (byte)pkt.pktNACK && ee.Data[1] == (byte)pkt.pktFlashFilesInfoReq)
                {
                    HaveNACK = true;
                    host.ReportProgress(0, "*E*NACK");
                }
                // Version 1 listing, all entries in one packet: byte 1 is the entry count and
                // entries start at byte 2. Each entry is a 4-byte flash address and a type byte,
                // followed by fields whose size depends on the type.
                if (ee.Data[0] == (byte)(pkt.pktFlashFilesInfo))
                {
                    // Sized from the one-byte count, so at most 255 entries; a count of 0 gives an
                    // empty array, which still counts as a successful reply.
                    FlashFilesInfo[] inf = new FlashFilesInfo[ee.Data[1]];
                    // Running read position. Each case must advance it by exactly its own field
                    // sizes, or every entry after it is read from the wrong bytes.
                    ushort index = 2;

                    for (int i = 0; i < inf.Length; i++)
                    {
                        // All Files
                        uint flsAddress = ((uint)ee.Data[index]) + (((uint)ee.Data[index + 1]) << 8) + (((uint)ee.Data[index + 2]) << 16) + (((uint)ee.Data[index + 3]) << 24);
                        index += 4;

                        // The type byte is read with a post-increment, so index already points at
                        // the first type-specific byte when the switch runs.
                        FlashFilesInfo.TypeEnum tp = (FlashFilesInfo.TypeEnum)ee.Data[index++];
                        switch (tp)
                        {
                            // Configuration: 4-byte config size, then original and modified 16-bit
                            // CRCs, 8 bytes after the type byte; 13 bytes for the whole entry.
                            case FlashFilesInfo.TypeEnum.Configuration:
                                {
                                    FlashFilesInfoConfig cfg = new FlashFilesInfoConfig();
                                    inf[i] = cfg;

                                    cfg.FlashAddress = flsAddress;
                                    cfg.Type = tp;

                                    cfg.configSize = ((uint)ee.Data[index]) + (((uint)ee.Data[index + 1]) << 8) + (((uint)ee.Data[index + 2]) << 16) + (((uint)ee.Data[index + 3]) << 24);
                                    index += 4;

                                    cfg.OriginalCRC = (ushort)(ee.Data[index] + (ee.Data[index + 1] << 8));
                                    index += 2;

                                    cfg.ModifiedCRC = (ushort)(ee.Data[index] + (ee.Data[index + 1] << 8));
                                    index += 2;
                                }
                                break;
                            // FirmwareEbin: 2 product-code bytes handed to ProductCode higher
                            // offset first, then 2 version bytes in order; 9 bytes for the whole
                            // entry.
                            case FlashFilesInfo.TypeEnum.FirmwareEbin:
                                {
                                    FlashFilesInfoEbin ebin = new FlashFilesInfoEbin();
                                    inf[i] = ebin;

                                    ebin.FlashAddress = flsAddress;
                                    ebin.Type = tp;

                                    ebin.ProductCode = new ProductCode(ee.Data[index + 1], ee.Data[index]);
                                    index += 2;

                                    ebin.Version = new Version(ee.Data[index], ee.Data[index + 1]);
                                    index += 2;
                                }
                                break;
                            // AudioFile: one byte follows the type and is skipped without being
                            // stored, so the entry spans 6 bytes.
                            case FlashFilesInfo.TypeEnum.AudioFile:
                                {
                                    inf[i] = new FlashFilesInfo();
                                    inf[i].FlashAddress = flsAddress;
                                    inf[i].Type = tp;
                                    index++;
                                }
                                break;
                            // Image: 2-byte index read through the ToUshort extension; 7 bytes for
                            // the whole entry.
                            case FlashFilesInfo.TypeEnum.Image:
                                {
                                    FlashFilesImage img = new FlashFilesImage();
                                    inf[i] = img;

                                    img.FlashAddress = flsAddress;
                                    img.Type = tp;

                                    img.Index = ee.Data.ToUshort(index, false);
                                    index += 2;
                                }
                                break;
                            // DeviceConfig: 1-byte version, then a 16-bit little-endian module ID;
                            // 8 bytes for the whole entry.
                            case FlashFilesInfo.TypeEnum.DeviceConfig:
                                {
                                    FlashFilesDeviceConfig model = new FlashFilesDeviceConfig();
                                    inf[i] = model;

                                    model.FlashAddress = flsAddress;
                                    model.Type = tp;

                                    model.Version = ee.Data[index++];
                                    model.ModuleID = (ushort)(ee.Data[index] + (ee.Data[index + 1] << 8));
                                    index += 2;
                                }
                                break;

                            // The default branch reads nothing after the type byte, so any type
                            // not listed above must have no extra fields for the entries after it
                            // to decode correctly.
                            default:
                                inf[i] = new FlashFilesInfo();
                                inf[i].FlashAddress = flsAddress;
                                inf[i].Type = tp;
                                break;
                        }

                    }
                    // Assigned only after the loop completes, so the method never returns a partly
                    // built listing.
                    info = inf;

                    HaveInfo = true;
                }
                IsProcessing = false;
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Up to 5 attempts of 500 ms; a NACK ends an attempt early and uses one of the 5.
            while (!HaveInfo && retry < 5 && !host.CancellationPending)
            {
                retry++;
                host.ReportProgress(0, "*C*Requesting information (" + retry.ToString() + ")...");

                // Send pktFlashFilesReq
                byte[] command = new byte[1]{(byte)pkt.pktFlashFilesInfoReq};
                SerialPort.SendGALLATROPacket(command);

                // Set Timeout Timer
                Timeout = false;
                timer.Interval = 500;
                timer.Start();

                HaveNACK = false;
                // Leaves on the listing, a NACK, or once 500 ms have passed while no packet is
                // being decoded.
                while (!HaveInfo && !HaveNACK && (!Timeout || IsProcessing))
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            // No listing was received in any attempt, so info is still null here.
            if (!HaveInfo)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            host.ReportProgress(100, "*O*Flash info received");

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;

            return info;
        }
        /// <summary>
        /// Event-based form of the version 1 listing request; entry decoding is identical to the
        /// BackgroundWorker overload.
        /// </summary>
        public static FlashFilesInfo[] GetFlashFilesInfo(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort)
        {
            Progress?.Invoke(0, "*O*Getting flash files info...");

            // HaveInfoEvent stays set once the listing is decoded; HaveNACKEvent is reset before
            // every attempt.
            var HaveInfoEvent = new System.Threading.ManualResetEvent(false);
            var HaveNACKEvent = new System.Threading.ManualResetEvent(false);

            FlashFilesInfo[] info = null;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if(ee.Data[0] == (byte)pkt.pktNACK && ee.Data[1] == (byte)pkt.pktFlashFilesInfoReq)
                {
                    HaveNACKEvent.Set();

                    Progress?.Invoke(0, "*E*NACK");
                }
                if (ee.Data[0] == (byte)(pkt.pktFlashFilesInfo))
                {
                    // Same layout as the BackgroundWorker overload: count at byte 1, entries from
                    // byte 2, each a 4-byte address and type byte, then type-specific fields.
                    FlashFilesInfo[] inf = new FlashFilesInfo[ee.Data[1]];
                    ushort index = 2;

                    for (int i = 0; i < inf.Length; i++)
                    {
                        // All Files
                        uint flsAddress = ((uint)ee.Data[index]) + (((uint)ee.Data[index + 1]) << 8) + (((uint)ee.Data[index + 2]) << 16) + (((uint)ee.Data[index + 3]) << 24);
                        index += 4;

                        FlashFilesInfo.TypeEnum tp = (FlashFilesInfo.TypeEnum)ee.Data[index++];
                        switch (tp)
                        {
                            case FlashFilesInfo.TypeEnum.Configuration:
                                {
                                    FlashFilesInfoConfig cfg = new FlashFilesInfoConfig();
                                    inf[i] = cfg;

                                    cfg.FlashAddress = flsAddress;
                                    cfg.Type = tp;

                                    cfg.configSize = ((uint)ee.Data[index]) + (((uint)ee.Data[index + 1]) << 8) + (((uint)ee.Data[index + 2]) << 16) + (((uint)ee.Data[index + 3]) << 24);
                                    index += 4;

                                    cfg.OriginalCRC = (ushort)(ee.Data[index] + (ee.Data[index + 1] << 8));
                                    index += 2;

                                    cfg.ModifiedCRC = (ushort)(ee.Data[index] + (ee.Data[index + 1] << 8));
                                    index += 2;
                                }
                                break;
                            case FlashFilesInfo.TypeEnum.FirmwareEbin:
                                {
                                    FlashFilesInfoEbin ebin = new FlashFilesInfoEbin();
                                    inf[i] = ebin;

                                    ebin.FlashAddress = flsAddress;
                                    ebin.Type = tp;

                                    ebin.ProductCode = new ProductCode(ee.Data[index + 1], ee.Data[index]);
                                    index += 2;

                                    ebin.Version = new Version(ee.Data[index], ee.Data[index + 1]);
                                    index += 2;
                                }
                                break;
                            case FlashFilesInfo.TypeEnum.AudioFile:
                                {
                                    inf[i] = new FlashFilesInfo();
                                    inf[i].FlashAddress = flsAddress;
                                    inf[i].Type = tp;
                                    index++;
                                }
                                break;
                            case FlashFilesInfo.TypeEnum.Image:
                                {
                                    FlashFilesImage img = new FlashFilesImage();
                                    inf[i] = img;

                                    img.FlashAddress = flsAddress;
                                    img.Type = tp;

                                    img.Index = ee.Data.ToUshort(index, false);
                                    index+=2;
                                }
                                break;
                            case FlashFilesInfo.TypeEnum.DeviceConfig:
                                {
                                    FlashFilesDeviceConfig model = new FlashFilesDeviceConfig();
                                    inf[i] = model;

                                    model.FlashAddress = flsAddress;
                                    model.Type = tp;

                                    model.Version = ee.Data[index++];
                                    model.ModuleID = (ushort)(ee.Data[index] + (ee.Data[index + 1] << 8));
                                    index += 2;
                                }
                                break;

                            default:
                                inf[i] = new FlashFilesInfo();
                                inf[i].FlashAddress = flsAddress;
                                inf[i].Type = tp;
                                break;
                        }

                    }
                    // Assigned before HaveInfoEvent is set, so the array is in place by the time
                    // the waiting loop sees the event.
                    info = inf;

                    // FlashFilesInfo received
                    HaveInfoEvent.Set();
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                // Reset before sending so a NACK for the previous attempt does not end this one's
                // wait.
                HaveNACKEvent.Reset();

                // retry is incremented after the send, so the first attempt is shown as 0.
                Progress?.Invoke(0, "*C*Requesting information (" + retry.ToString() + ")...");

                // Send pktFlashFilesReq
                byte[] command = new byte[1] { (byte)pkt.pktFlashFilesInfoReq };
                SerialPort.SendGALLATROPacket(command);

                retry++;

                // WaitAny(pktFlashFilesInfo, pktFlashFilesInfoReq)
                if (System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveInfoEvent, HaveNACKEvent }, 500) == 0)
                {
                    // Only a decoded listing breaks out; a NACK resends immediately and a timeout
                    // resends after 500 ms.
                    break;
                }
            }

            if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Request Cancelled");
            }
            else if (!HaveInfoEvent.WaitOne(0))
            {
                // Covers both silence and NACKs on every attempt; info is null in either case.
                Progress?.Invoke(100, "*E*Device Unresponsive");
            }
            else
            {
                Progress?.Invoke(100, "*O*Flash info received");
            }

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return info;
        }

        /// <summary>
        /// Paged version 2 listing: each request carries the index of the first entry wanted and
        /// each reply holds as many entries as the device put in it, so a long listing is collected
        /// over several request and reply rounds.
        /// </summary>
        public static FlashFilesInfo[] GetFlashFilesInfoV2(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            // info is never assigned in this method, so the cancelled and unresponsive exits
            // return null; only the success exit returns fileInfo.
            FlashFilesInfo[] info = null;

            host.ReportProgress(0, "*O*Getting flash files info...");

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler((sndr, ee) => { Timeout = true; });

            bool IsProcessing = false;
            bool HaveInfo = false;
            bool HaveNACK = false;

            // Paging state owned by the handler: fileInfo is allocated from the first reply, total
            // is taken from its count byte, and filIdx is both the next slot to fill and the index
            // sent in each request.
            FlashFilesInfo[] fileInfo = null;
            // UInt32.MaxValue means no reply yet, which keeps the request loop running until the
            // first listing packet supplies the real count.
            uint total = UInt32.MaxValue;
            // A byte, so paging addresses entries 0 to 255, the same range as the count byte.
            byte filIdx = 0;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;
                if (ee.Data[0] == (byte)pkt.pktNACK && ee.Data[1] == (byte)pkt.pktFlashFilesInfoReq)
                {
                    HaveNACK = true;
                    host.ReportProgress(0, "*E*NACK");
                }
                // Reply layout: byte 1 total entry count, byte 2 index of the first entry carried,
                // entries from byte 3.
                if (ee.Data[0] == (byte)(pkt.pktFlashFilesInfo))
                {
                    // Allocated once from the first reply's count; the count bytes of later
                    // replies are not looked at.
                    if (fileInfo == null)
                        fileInfo = new FlashFilesInfo[ee.Data[1]];
                    if (total == UInt32.MaxValue)
                        total = ee.Data[1];
                    // A packet starting at any index other than filIdx, such as a late reply to an
                    // earlier request, is dropped; IsProcessing is cleared first so the waiting
                    // loop is not held up.
                    if (ee.Data[2] != filIdx) { IsProcessing = false; return; }

                    ushort index = 3;
                    // Decodes whole entries until the array is full or the packet is used up; the
                    // length test only runs between entries, so a packet must end on an entry
                    // boundary.
                    while (filIdx < fileInfo.Length && index < ee.Data.Length)
                    {
                        // Every version 2 entry opens with a 4-byte address, a 4-byte length and a
                        // 16-bit CRC, 10 bytes before the type byte.
                        uint flsAddress = ((uint)ee.Data[index]) + (((uint)ee.Data[index + 1]) << 8) + (((uint)ee.Data[index + 2]) << 16) + (((uint)ee.Data[index + 3]) << 24);
                        index += 4;

                        uint fileLen = ((uint)ee.Data[index]) + (((uint)ee.Data[index + 1]) << 8) + (((uint)ee.Data[index + 2]) << 16) + (((uint)ee.Data[index + 3]) << 24);
                        index += 4;

                        ushort fileCRC = ee.Data.ToUshort(index, false);
                        index += 2;

                        FlashFilesInfo.TypeEnum tp = (FlashFilesInfo.TypeEnum)ee.Data[index++];
                        switch (tp)
                        {
                            // Configuration: config size and two CRCs follow, 8 bytes, making 19
                            // bytes for the entry.
                            case FlashFilesInfo.TypeEnum.Configuration:
                                {
                                    FlashFilesInfoConfig cfg = new FlashFilesInfoConfig();
                                    fileInfo[filIdx] = cfg;

                                    cfg.FlashAddress = flsAddress;
                                    cfg.Type = tp;
                                    cfg.Length = fileLen;
                                    cfg.CRC = fileCRC;

                                    cfg.configSize = ee.Data.ToUInt32(index, false);
                                    index += 4;

                                    cfg.OriginalCRC = ee.Data.ToUshort(index, false);
                                    index += 2;

                                    cfg.ModifiedCRC = ee.Data.ToUshort(index, false);
                                    index += 2;
                                }
                                break;
                            // FirmwareEbin: product-code bytes reversed into ProductCode, then the
                            // version; 15 bytes for the entry.
                            case FlashFilesInfo.TypeEnum.FirmwareEbin:
                                {
                                    FlashFilesInfoEbin ebin = new FlashFilesInfoEbin();
                                    fileInfo[filIdx] = ebin;

                                    ebin.FlashAddress = flsAddress;
                                    ebin.Type = tp;
                                    ebin.Length = fileLen;
                                    ebin.CRC = fileCRC;

                                    ebin.ProductCode = new ProductCode(ee.Data[index + 1], ee.Data[index]);
                                    index += 2;

                                    ebin.Version = new Version(ee.Data[index], ee.Data[index + 1]);
                                    index += 2;
                                }
                                break;
                            // Resource: the 2 bytes after the type byte are skipped without being
                            // stored; 13 bytes for the entry.
                            case FlashFilesInfo.TypeEnum.Resource:
                                {
                                    fileInfo[filIdx] = new FlashFilesInfo();
                                    fileInfo[filIdx].FlashAddress = flsAddress;
                                    fileInfo[filIdx].Type = tp;
                                    fileInfo[filIdx].Length = fileLen;
                                    fileInfo[filIdx].CRC = fileCRC;

                                    index += 2;
                                }
                                break;
                            // AudioFile keeps its 1-byte index in a FlashFilesAudio, where the
                            // version 1 layout skipped that byte; 12 bytes for the entry.
                            case FlashFilesInfo.TypeEnum.AudioFile:
                                {
                                    FlashFilesAudio audio = new FlashFilesAudio();
                                    fileInfo[filIdx] = audio;

                                    audio.FlashAddress = flsAddress;
                                    audio.Type = tp;
                                    audio.Length = fileLen;
                                    audio.CRC = fileCRC;

                                    audio.Index = ee.Data[index++];
                                }
                                break;
                            // Image: 2-byte index; 13 bytes for the entry.
                            case FlashFilesInfo.TypeEnum.Image:
                                {
                                    FlashFilesImage img = new FlashFilesImage();
                                    fileInfo[filIdx] = img;

                                    img.FlashAddress = flsAddress;
                                    img.Type = tp;
                                    img.Length = fileLen;
                                    img.CRC = fileCRC;

                                    img.Index = ee.Data.ToUshort(index, false);
                                    index += 2;
                                }
                                break;
                            // DeviceConfig: version byte, then 16-bit module ID; 14 bytes for the
                            // entry.
                            case FlashFilesInfo.TypeEnum.DeviceConfig:
                                {
                                    FlashFilesDeviceConfig model = new FlashFilesDeviceConfig();
                                    fileInfo[filIdx] = model;

                                    model.FlashAddress = flsAddress;
                                    model.Type = tp;

                                    model.Length = fileLen;
                                    model.CRC = fileCRC;

                                    model.Version = ee.Data[index++];
                                    model.ModuleID = ee.Data.ToUshort(index, false);
                                    index += 2;
                                }
                                break;

                            // Types not listed consume nothing after the type byte, so their
                            // entries are 11 bytes long.
                            default:
                                fileInfo[filIdx] = new FlashFilesInfo();
                                fileInfo[filIdx].FlashAddress = flsAddress;
                                fileInfo[filIdx].Type = tp;
                                fileInfo[filIdx].Length = fileLen;
                                fileInfo[filIdx].CRC = fileCRC;
                                break;
                        }

                        // Moves the paging cursor, so the next request asks for the entry after
                        // the last one decoded. Example: with 20 entries and 12 in the first
                        // packet, filIdx becomes 12 and the next request carries 12.
                        filIdx++;
                    }
                    // Marks one page received; the request loop clears this flag before each wait.
                    HaveInfo = true;
                }
                IsProcessing = false;
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Runs until filIdx reaches total, 5 attempts in a row fail, or the worker is
            // cancelled; retry is zeroed after every page, so only consecutive failures count.
            while (retry < 5 && !host.CancellationPending && filIdx < total)
            {
                retry++;
                host.ReportProgress(0, "*C*Requesting information (" + retry.ToString() + ")...");

                // Send pktFlashFilesReq
                byte[] command = new byte[2] { (byte)pkt.pktFlashFilesInfoReq, filIdx };
                // Two-byte request: pktFlashFilesInfoReq followed by filIdx, the first entry
                // wanted. A retry after a lost reply repeats the same index.
                SerialPort.SendGALLATROPacket(command);

                // Set Timeout Timer
                Timeout = false;
                timer.Interval = 500;
                timer.Start();

                HaveNACK = false;
                // Cleared per attempt so the wait below only ends on a new page, a NACK or the
                // timeout.
                HaveInfo = false;
                while (!HaveInfo && !HaveNACK && (!Timeout || IsProcessing))
                {
                    System.Threading.Thread.Sleep(1);
                }
                // A received page restores the full budget of 5 attempts for the next page.
                if (HaveInfo)
                    retry = 0;
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            // HaveInfo describes only the last attempt: true when the loop ended because the final
            // page arrived, false when 5 attempts in a row failed.
            if (!HaveInfo)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            host.ReportProgress(100, "*O*Flash info received");

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;

            // Reached only after the final page, so filIdx equals total and every slot of fileInfo
            // has been filled.
            return fileInfo;
        }

        /// <summary>
        /// Event-based paged listing with the same reply layout as the BackgroundWorker version 2
        /// form, but 10 attempts of 100 ms, auto-reset events and a 1 s pause after a NACK.
        /// </summary>
        public static FlashFilesInfo[] GetFlashFilesInfoV2(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort)
        {
            Progress?.Invoke(0, "*O*Getting flash files info...");

            // AutoResetEvent: a successful WaitAny consumes the signal, and both events are also
            // reset before each request, so each wait only concerns the current request.
            var HaveInfoEvent = new System.Threading.AutoResetEvent(false);
            FlashFilesInfo[] fileInfo = null;
            uint total = UInt32.MaxValue;
            byte filIdx = 0;

            var HaveNACKEvent = new System.Threading.AutoResetEvent(false);

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)pkt.pktNACK && ee.Data[1] == (byte)pkt.pktFlashFilesInfoReq)
                {
                    HaveNACKEvent.Set();

                    Progress?.Invoke(0, "*E*NACK");
                }
                if (ee.Data[0] == (byte)(pkt.pktFlashFilesInfo))
                {
                    // Allocated once from the first reply's count byte; later count bytes are
                    // ignored.
                    if (fileInfo == null)
                        fileInfo = new FlashFilesInfo[ee.Data[1]];
                    if (total == UInt32.MaxValue)
                        total = ee.Data[1];
                    // A page that does not start at filIdx is ignored without signalling, so that
                    // attempt ends by timeout and the same index is asked for again.
                    if (ee.Data[2] != filIdx) return;

                    ushort index = 3;
                    while (filIdx < fileInfo.Length && index < ee.Data.Length)
                    {
                        // All Files
                        uint flsAddress = ((uint)ee.Data[index]) + (((uint)ee.Data[index + 1]) << 8) + (((uint)ee.Data[index + 2]) << 16) + (((uint)ee.Data[index + 3]) << 24);
                        index += 4;

                        uint fileLen = ((uint)ee.Data[index]) + (((uint)ee.Data[index + 1]) << 8) + (((uint)ee.Data[index + 2]) << 16) + (((uint)ee.Data[index + 3]) << 24);
                        index += 4;

                        ushort fileCRC = ee.Data.ToUshort(index, false);
                        index += 2;

                        FlashFilesInfo.TypeEnum tp = (FlashFilesInfo.TypeEnum)ee.Data[index++];
                        switch (tp)
                        {
                            case FlashFilesInfo.TypeEnum.Configuration:
                                {
                                    FlashFilesInfoConfig cfg = new FlashFilesInfoConfig();
                                    fileInfo[filIdx] = cfg;

                                    cfg.FlashAddress = flsAddress;
                                    cfg.Type = tp;
                                    cfg.Length = fileLen;
                                    cfg.CRC = fileCRC;

                                    cfg.configSize = ee.Data.ToUInt32(index, false);
                                    index += 4;

                                    cfg.OriginalCRC = ee.Data.ToUshort(index, false);
                                    index += 2;

                                    cfg.ModifiedCRC = ee.Data.ToUshort(index, false);
                                    index += 2;
                                }
                                break;
                            case FlashFilesInfo.TypeEnum.FirmwareEbin:
                                {
                                    FlashFilesInfoEbin ebin = new FlashFilesInfoEbin();
                                    fileInfo[filIdx] = ebin;

                                    ebin.FlashAddress = flsAddress;
                                    ebin.Type = tp;
                                    ebin.Length = fileLen;
                                    ebin.CRC = fileCRC;

                                    ebin.ProductCode = new ProductCode(ee.Data[index + 1], ee.Data[index]);
                                    index += 2;

                                    ebin.Version = new Version(ee.Data[index], ee.Data[index + 1]);
                                    index += 2;
                                }
                                break;
                            case FlashFilesInfo.TypeEnum.Resource:
                                {
                                    fileInfo[filIdx] = new FlashFilesInfo();
                                    fileInfo[filIdx].FlashAddress = flsAddress;
                                    fileInfo[filIdx].Type = tp;
                                    fileInfo[filIdx].Length = fileLen;
                                    fileInfo[filIdx].CRC = fileCRC;

                                    index += 2;
                                }
                                break;
                            case FlashFilesInfo.TypeEnum.AudioFile:
                                {
                                    FlashFilesAudio audio = new FlashFilesAudio();
                                    fileInfo[filIdx] = audio;

                                    audio.FlashAddress = flsAddress;
                                    audio.Type = tp;
                                    audio.Length = fileLen;
                                    audio.CRC = fileCRC;

                                    audio.Index = ee.Data[index++];
                                }
                                break;
                            case FlashFilesInfo.TypeEnum.Image:
                                {
                                    FlashFilesImage img = new FlashFilesImage();
                                    fileInfo[filIdx] = img;

                                    img.FlashAddress = flsAddress;
                                    img.Type = tp;
                                    img.Length = fileLen;
                                    img.CRC = fileCRC;

                                    img.Index = ee.Data.ToUshort(index, false);
                                    index += 2;
                                }
                                break;
                            case FlashFilesInfo.TypeEnum.DeviceConfig:
                                {
                                    FlashFilesDeviceConfig model = new FlashFilesDeviceConfig();
                                    fileInfo[filIdx] = model;

                                    model.FlashAddress = flsAddress;
                                    model.Type = tp;

                                    model.Length = fileLen;
                                    model.CRC = fileCRC;

                                    model.Version = ee.Data[index++];
                                    model.ModuleID = ee.Data.ToUshort(index, false);
                                    index += 2;
                                }
                                break;

                            default:
                                fileInfo[filIdx] = new FlashFilesInfo();
                                fileInfo[filIdx].FlashAddress = flsAddress;
                                fileInfo[filIdx].Type = tp;
                                fileInfo[filIdx].Length = fileLen;
                                fileInfo[filIdx].CRC = fileCRC;
                                break;
                        }

                        filIdx++;
                    }
                    // Signals that this page was stored and filIdx advanced.
                    HaveInfoEvent.Set();
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Up to 10 consecutive 100 ms attempts; retry returns to 0 after every page, so a long
            // listing may take any number of rounds as long as 10 in a row do not fail.
            while (retry < 10 && !cancel.IsCancellationRequested && filIdx < total)
            {
                HaveNACKEvent.Reset();
                HaveInfoEvent.Reset();

                // retry is incremented after the send, so attempts are shown from 0.
                Progress?.Invoke(0, "*C*Requesting information (" + retry.ToString() + ")...");

                // Send pktFlashFilesReq
                byte[] command = new byte[2] { (byte)pkt.pktFlashFilesInfoReq, filIdx };
                // The request repeats filIdx, so after a lost reply the same page is asked for
                // again.
                SerialPort.SendGALLATROPacket(command);

                retry++;

                // WaitAny(pktFlashFilesInfo, pktFlashFilesInfoReq)
                int res = System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] { HaveInfoEvent, HaveNACKEvent }, 100);
                // Result 0 is a page and resets the attempt budget; 1 is a NACK and pauses 1 s;
                // WaitHandle.WaitTimeout matches neither case and the loop resends at once.
                switch(res)
                {
                    case 0:
                        retry = 0;
                        break;
                    case 1:
                        // Blocks this thread for 1 s before the next attempt; the NACK still uses
                        // one of the 10 attempts.
                        System.Threading.Tasks.Task.Delay(1000).Wait();
                        break;
                }
            }

            if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Request Cancelled");
            }
            else if (total == UInt32.MaxValue || filIdx != total)
            {
                // Success is judged from the paging state rather than an event: no reply at all
                // leaves total at UInt32.MaxValue, and a stalled listing leaves filIdx short of
                // total.
                Progress?.Invoke(100, "*E*Device Unresponsive");
            }
            else
            {
                Progress?.Invoke(100, "*O*Flash info received");
            }

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            // Returned on every path, so after cancellation or a stall the caller may receive null
            // or an array whose slots from filIdx onward are null.
            return fileInfo;
        }

        /// <summary>
        /// Version 3 listing: paged like version 2 but requested with pktFlashFilesInfoReqV3; each
        /// entry carries a 16-byte MD5 where version 2 had a CRC, and its leading 4-byte field is
        /// stored as FileID.
        /// </summary>
        public static FlashFilesInfo[] GetFlashFilesInfoV3(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort)
        {
            // Stays null; it is returned on the cancelled and unresponsive exits, while the
            // success exit returns fileInfo.
            FlashFilesInfo[] info = null;
            Progress?.Invoke(0, "*O*Getting flash files info...");

            var HaveInfoEvent = new System.Threading.ManualResetEvent(false);
            var HaveNACKEvent = new System.Threading.ManualResetEvent(false);

            FlashFilesInfo[] fileInfo = null;
            uint total = UInt32.MaxValue;
            byte filIdx = 0;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                // NACKs are accepted whether they name the version 3 request or the older
                // pktFlashFilesInfoReq.
                if (ee.Data[0] == (byte)pkt.pktNACK && (ee.Data[1] == (byte)pkt.pktFlashFilesInfoReq || ee.Data[1] == (byte)pkt.pktFlashFilesInfoReqV3))
                {
                    HaveNACKEvent.Set();
                }
                // Replies are accepted under either packet ID and decoded with the version 3 entry
                // layout in both cases.
                if (ee.Data[0] == (byte)(pkt.pktFlashFilesInfoV3) || ee.Data[0] == (byte)(pkt.pktFlashFilesInfo))
                {
                    if (fileInfo == null)
                        fileInfo = new FlashFilesInfo[ee.Data[1]];
                    if (total == UInt32.MaxValue)
                        total = ee.Data[1];
                    // A page that does not start at filIdx is dropped without signalling, so the
                    // attempt ends by timeout.
                    if (ee.Data[2] != filIdx) return;

                    ushort index = 3;
                    while (filIdx < fileInfo.Length && index < ee.Data.Length)
                    {
                        // Entry header: 4-byte ID, 4-byte length, 16-byte MD5, then the type byte,
                        // 25 bytes before any type-specific fields.
                        uint flsAddress = ((uint)ee.Data[index]) + (((uint)ee.Data[index + 1]) << 8) + (((uint)ee.Data[index + 2]) << 16) + (((uint)ee.Data[index + 3]) << 24);
                        index += 4;

                        uint fileLen = ((uint)ee.Data[index]) + (((uint)ee.Data[index + 1]) << 8) + (((uint)ee.Data[index + 2]) << 16) + (((uint)ee.Data[index + 3]) << 24);
                        index += 4;

                        // A new array for every entry, so each entry object keeps its own checksum
                        // bytes.
                        byte[] fileMD5 = new byte[16];
                        Array.Copy(ee.Data, index, fileMD5, 0, 16);
                        index += 16;

                        FlashFilesInfo.TypeEnum tp = (FlashFilesInfo.TypeEnum)ee.Data[index++];
                        switch (tp)
                        {
                            // Configuration: 8 more bytes after the type, 33 for the entry.
                            case FlashFilesInfo.TypeEnum.Configuration:
                                {
                                    FlashFilesInfoConfig cfg = new FlashFilesInfoConfig();
                                    fileInfo[filIdx] = cfg;

                                    // The leading 4-byte field is stored as FileID here, where
                                    // versions 1 and 2 stored it as FlashAddress.
                                    cfg.FileID = flsAddress;
                                    cfg.Type = tp;
                                    cfg.Length = fileLen;
                                    cfg.MD5Checksum = fileMD5;

                                    cfg.configSize = ee.Data.ToUInt32(index, false);
                                    index += 4;

                                    cfg.OriginalCRC = ee.Data.ToUshort(index, false);
                                    index += 2;

                                    cfg.ModifiedCRC = ee.Data.ToUshort(index, false);
                                    index += 2;
                                }
                                break;
                            // FirmwareEbin: reversed product code then version, 29 bytes for the
                            // entry.
                            case FlashFilesInfo.TypeEnum.FirmwareEbin:
                                {
                                    FlashFilesInfoEbin ebin = new FlashFilesInfoEbin();
                                    fileInfo[filIdx] = ebin;

                                    ebin.FileID = flsAddress;
                                    ebin.Type = tp;
                                    ebin.Length = fileLen;
                                    ebin.MD5Checksum = fileMD5;

                                    ebin.ProductCode = new ProductCode(ee.Data[index + 1], ee.Data[index]);
                                    index += 2;

                                    ebin.Version = new Version(ee.Data[index], ee.Data[index + 1]);
                                    index += 2;
                                }
                                break;
                            // AudioFile: 1-byte index, 26 bytes for the entry.
                            case FlashFilesInfo.TypeEnum.AudioFile:
                                {
                                    FlashFilesAudio audio = new FlashFilesAudio();
                                    fileInfo[filIdx] = audio;

                                    audio.FileID = flsAddress;
                                    audio.Type = tp;
                                    audio.Length = fileLen;
                                    audio.MD5Checksum = fileMD5;

                                    audio.Index = ee.Data[index++];
                                }
                                break;
                            // Image: 2-byte index, 27 bytes for the entry.
                            case FlashFilesInfo.TypeEnum.Image:
                                {
                                    FlashFilesImage img = new FlashFilesImage();
                                    fileInfo[filIdx] = img;

                                    img.FileID = flsAddress;
                                    img.Type = tp;
                                    img.Length = fileLen;
                                    img.MD5Checksum = fileMD5;

                                    img.Index = ee.Data.ToUshort(index, false);
                                    index += 2;
                                }
                                break;
                            // Resource: 2 bytes skipped without being stored, 27 bytes for the
                            // entry.
                            case FlashFilesInfo.TypeEnum.Resource:
                                {
                                    fileInfo[filIdx] = new FlashFilesInfo();
                                    fileInfo[filIdx].FileID = flsAddress;
                                    fileInfo[filIdx].Type = tp;
                                    fileInfo[filIdx].Length = fileLen;
                                    fileInfo[filIdx].MD5Checksum = fileMD5;

                                    index += 2;
                                }
                                break;
                            // DeviceConfig: version byte and 16-bit module ID, 28 bytes for the
                            // entry.
                            case FlashFilesInfo.TypeEnum.DeviceConfig:
                                {
                                    FlashFilesDeviceConfig model = new FlashFilesDeviceConfig();
                                    fileInfo[filIdx] = model;

                                    model.FileID = flsAddress;
                                    model.Type = tp;

                                    model.Length = fileLen;
                                    model.MD5Checksum = fileMD5;

                                    model.Version = ee.Data[index++];
                                    model.ModuleID = ee.Data.ToUshort(index, false);
                                    index += 2;
                                }
                                break;

                            // Unlisted types have no fields after the type byte, 25 bytes for the
                            // entry.
                            default:
                                fileInfo[filIdx] = new FlashFilesInfo();
                                fileInfo[filIdx].FileID = flsAddress;
                                fileInfo[filIdx].Type = tp;
                                fileInfo[filIdx].Length = fileLen;
                                fileInfo[filIdx].MD5Checksum = fileMD5;
                                break;
                        }

                        // Advances the paging cursor so the next request asks for the entry after
                        // the last one decoded.
                        filIdx++;
                    }

                    // FlashFilesInfo received
                    HaveInfoEvent.Set();
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Up to 10 consecutive 100 ms attempts, with the budget reset after each page; ends
            // early once filIdx reaches total.
            while (retry < 10 && !cancel.IsCancellationRequested && filIdx < total)
            {
                HaveInfoEvent.Reset();
                HaveNACKEvent.Reset();

                // Incremented before the message here, so attempts are shown from 1.
                retry++;
                Progress?.Invoke(0, "*C*Requesting information (" + retry.ToString() + ")...");

                // Send pktFlashFilesReq
                byte[] command = new byte[2] { (byte)pkt.pktFlashFilesInfoReqV3, filIdx };
                // Two bytes: pktFlashFilesInfoReqV3 and the index of the first entry wanted.
                SerialPort.SendGALLATROPacket(command);

                // WaitAny(pktFlashFilesInfo, pktFlashFilesInfoReq)
                int res = System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveInfoEvent, HaveNACKEvent }, 100);
                // 0 is a page and resets the budget of 10; 1 is a NACK and pauses 1 s before
                // resending; a timeout resends at once.
                if(res == 0)
                {
                    // Success
                    retry = 0;
                }
                else if(res == 1)
                {
                    // NACK
                    System.Threading.Tasks.Task.Delay(1000).Wait();
                }
            }

            if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            // HaveInfoEvent is reset at the start of each attempt, so this tests whether the last
            // attempt brought a page, which holds when the loop ended on filIdx reaching total.
            if (!HaveInfoEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            Progress?.Invoke(100, "*O*Flash info received");

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;

            return fileInfo;
        }

        // Get current scheduler configuration
        public static ConfigInfo GetConfigInfo(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            // Null until a reply; a NACK produces a ConfigInfo marked Invalid instead of leaving
            // it null.
            ConfigInfo info = null;

            host.ReportProgress(0, "*O*Getting config info...");

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler((sndr, ee) => { Timeout = true; });

            bool IsProcessing = false;
            bool HaveInfo = false;
            // A NACK ends the retries for good here, unlike the flash info requests, where a NACK
            // only ends one attempt.
            bool HaveNack = false;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;
                // The NACK becomes a ConfigInfo with state Invalid, which the caller receives
                // together with the 'Config info received' message.
                if (ee.Data[0] == (byte)pkt.pktNACK && ee.Data[1] == (byte)pkt.pktConfigInfoReq)
                {
                    HaveNack = true;
                    info = new ConfigInfo();
                    info.state = ConfigInfo.StateEnum.Invalid;
                }
                if (ee.Data[0] == (byte)(pkt.pktConfigInfo))
                {
                    info = new ConfigInfo();
                    // The state byte is cast to ConfigInfo.StateEnum and tested with HasFlag, so
                    // bits other than Valid may be set alongside it.
                    info.state = (ConfigInfo.StateEnum)ee.Data[1];

                    // Name, size and CRCs are only present when the Valid flag is set; otherwise
                    // only state is filled.
                    if(info.state.HasFlag(ConfigInfo.StateEnum.Valid))
                    {
                        // Layout when valid: zero-terminated ASCII name from byte 2, then a 4-byte
                        // size and two 16-bit CRCs. Example: name 'AB' occupies bytes 2 and 3, the
                        // zero byte 4, size 5..8, original CRC 9..10 and modified CRC 11..12.
                        List<byte> configName = new List<byte>();

                        int index = 2;
                        while(ee.Data[index] != 0)
                        {
                            configName.Add(ee.Data[index]);
                            index++;
                        }
                        // Steps over the zero terminator so index points at the size field.
                        index++;
                        // Encoding.ASCII turns any byte above 0x7F into '?'.
                        info.Name = Encoding.ASCII.GetString(configName.ToArray());
                        info.Size = ee.Data[index] + (ee.Data[index + 1] << 8) + (ee.Data[index + 2] << 16) + (ee.Data[index + 3] << 24);
                        info.OriginalCRC = (ushort)(ee.Data[index + 4] + (ee.Data[index + 5] << 8));
                        info.ModifiedCRC = (ushort)(ee.Data[index + 6] + (ee.Data[index + 7] << 8));
                    }

                    HaveInfo = true;
                }
                IsProcessing = false;
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Stops on info, a NACK, 5 attempts or cancellation.
            while (!HaveInfo && !HaveNack && retry < 5 && !host.CancellationPending)
            {
                retry++;
                host.ReportProgress(0, "*C*Requesting information (" + retry.ToString() + ")...");

                // Send pktConfigInfoReq
                byte[] command = new byte[1] { (byte)pkt.pktConfigInfoReq};
                SerialPort.SendGALLATROPacket(command);

                // Set Timeout Timer
                Timeout = false;
                timer.Interval = 500;
                timer.Start();

                // Leaves on a NACK, on info, or once 500 ms have passed while no packet is being
                // decoded.
                while (!HaveNack && !HaveInfo && (!Timeout || IsProcessing))
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            // A NACK counts as an answer, so only the absence of both is reported as unresponsive.
            if (!HaveInfo && !HaveNack)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            host.ReportProgress(100, "*O*Config info received");

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return info;
        }

        // Get Log Information
        public static LoggingInfo GetLoggingInfo(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            // Null unless a pktLogsLogsInfo reply arrives.
            LoggingInfo info = null;

            host.ReportProgress(0, "*O*Getting logging info...");

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler((sndr, ee) => { Timeout = true; });

            // No NACK or IsProcessing flag is kept here; each wait ends only on the reply or the
            // 500 ms timeout.
            bool HaveInfo = false;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                // The reply carries one 32-bit little-endian count at bytes 1..4.
                if (ee.Data[0] == (byte)(pkt.pktLogsLogsInfo))
                {
                    info = new LoggingInfo();
                    // Evaluated as int, so a top byte of 0x80 or more gives a negative count.
                    info.Count = ee.Data[1] + (ee.Data[2] << 8) + (ee.Data[3] << 16) + (ee.Data[4] << 24);
                    HaveInfo = true;
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (!HaveInfo && retry < 5 && !host.CancellationPending)
            {
                retry++;
                host.ReportProgress(0, "*C*Requesting information (" + retry.ToString() + ")...");

                // Send pktLogsLogsInfoReq
                byte[] command = new byte[1] { (byte)pkt.pktLogsLogsInfoReq };
                SerialPort.SendGALLATROPacket(command);

                // Set Timeout Timer
                Timeout = false;
                timer.Interval = 500;
                timer.Start();

                // Only the reply or the timeout ends this wait.
                while (!HaveInfo && !Timeout)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            if (!HaveInfo)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            host.ReportProgress(100, "*O*Logging info received");

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return info;
        }

        // Get Flash Firmware Information
        public static FlashFirmwareInfo GetFlashFirmwareInfo(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            // Non-null both after a full reply and after a NACK, which carries only a state;
            // callers tell them apart by State.
            FlashFirmwareInfo info = null;

            host.ReportProgress(0, "*O*Getting flash firmware info...");

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler((sndr, ee) => { Timeout = true; });

            bool IsProcessing = false;
            bool HaveInfo = false;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;
                // Layout: state 1, version 2..3, product code 4..5 passed to ProductCode higher
                // offset first, 32-bit length 6..9, 16-bit CRC 10..11, and from 12 an optional
                // 16-byte MD5.
                if (ee.Data[0] == (byte)(pkt.pktFlashFirmwareInfo))
                {
                    info = new FlashFirmwareInfo();

                    info.State = (FlashFirmwareInfo.StateEnum)ee.Data[1];
                    info.Version = new Version(ee.Data[2], ee.Data[3]);
                    info.Product = new ProductCode(ee.Data[5], ee.Data[4]);
                    info.Length = ((uint)ee.Data[6]) + (((uint)ee.Data[7]) << 8) + (((uint)ee.Data[8]) << 16) + (((uint)ee.Data[9]) << 24);

                    info.CRC = (UInt16)(ee.Data[10] + (ee.Data[11] << 8));
                    // The MD5 is read only when the packet has at least 28 bytes, 12 header bytes
                    // plus 16; shorter replies leave MD5Checksum unset.
                    if (ee.Data.Length >= 28)
                    {
                        info.MD5Checksum = new byte[16];
                        Array.Copy(ee.Data, 12, info.MD5Checksum, 0, 16);
                    }
                    HaveInfo = true;
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)(pkt.pktFlashFirmwareInfoReq))
                {
                    // A NACK for the request carries a state at byte 2; it is stored and treated
                    // as a complete answer, which ends the retries.
                    info = new FlashFirmwareInfo();
                    info.State = (FlashFirmwareInfo.StateEnum)ee.Data[2];
                    HaveInfo = true;
                }
                IsProcessing = false;
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Up to 5 attempts of 500 ms; a NACK ends them just like a full reply.
            while (!HaveInfo && retry < 5 && !host.CancellationPending)
            {
                retry++;
                host.ReportProgress(0, "*C*Requesting information (" + retry.ToString() + ")...");

                // Send pktFlashFirmwareInfoReq
                byte[] command = new byte[1] { (byte)pkt.pktFlashFirmwareInfoReq };
                SerialPort.SendGALLATROPacket(command);

                // Set Timeout Timer
                Timeout = false;
                timer.Interval = 500;
                timer.Start();

                // Waits past the timeout only while a packet is being decoded.
                while (!HaveInfo && (!Timeout || IsProcessing))
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            if (!HaveInfo)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return info;
            }

            host.ReportProgress(100, "*O*Flash firmware info received");

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return info;
        }
        /// <summary>
        /// Event-based form; a NACK also ends the retries here because any signalled event, not
        /// only index 0, leaves the loop.
        /// </summary>
        public static FlashFirmwareInfo GetFlashFirmwareInfo(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort)
        {
            FlashFirmwareInfo info = null;

            Progress?.Invoke(0, "*O*Getting flash firmware info...");

            // Either event being set counts as an answer; a NACK still fills info with its state.
            var HaveInfoEvent = new System.Threading.ManualResetEvent(false);
            var HaveNACKEvent = new System.Threading.ManualResetEvent(false);

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)pkt.pktFlashFirmwareInfo)
                {
                    info = new FlashFirmwareInfo();

                    info.State = (FlashFirmwareInfo.StateEnum)ee.Data[1];
                    info.Version = new Version(ee.Data[2], ee.Data[3]);
                    info.Product = new ProductCode(ee.Data[5], ee.Data[4]);
                    info.Length = ((uint)ee.Data[6]) + (((uint)ee.Data[7]) << 8) + (((uint)ee.Data[8]) << 16) + (((uint)ee.Data[9]) << 24);

                    info.CRC = (UInt16)(ee.Data[10] + (ee.Data[11] << 8));
                    if (ee.Data.Length >= 28)
                    {
                        info.MD5Checksum = new byte[16];
                        Array.Copy(ee.Data, 12, info.MD5Checksum, 0, 16);
                    }

                    HaveInfoEvent.Set();
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)(pkt.pktFlashFirmwareInfoReq))
                {
                    // NACK state is read from byte 2, as in the BackgroundWorker overload.
                    info = new FlashFirmwareInfo();
                    info.State = (FlashFirmwareInfo.StateEnum)ee.Data[2];
                    HaveNACKEvent.Set();
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                // retry is incremented after the send, so attempts are shown from 0.
                Progress?.Invoke(0, "*C*Requesting information (" + retry.ToString() + ")...");

                // Send pktFlashFirmwareInfoReq
                byte[] command = new byte[1] { (byte)pkt.pktFlashFirmwareInfoReq };
                SerialPort.SendGALLATROPacket(command);

                retry++;

                // WaitAny(pktFlashFirmwareInfo, pktNACK)
                if (System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveInfoEvent, HaveNACKEvent }, 500) != (int)System.Threading.WaitHandle.WaitTimeout)
                {
                    // WaitAny returns 0 for the reply and 1 for a NACK, both final; only
                    // WaitHandle.WaitTimeout leads to another attempt.
                    break;
                }
            }

            if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Request Cancelled");
            }
            else if (!HaveInfoEvent.WaitOne(0) && !HaveNACKEvent.WaitOne(0))
            {
                // Reported unresponsive only when neither event fired; a NACK result is reported
                // as received.
                Progress?.Invoke(100, "*E*Device Unresponsive");
            }
            else
            {
                Progress?.Invoke(100, "*O*Flash firmware info received");
            }

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return info;
        }

        // Write File
        public static bool WriteFile(BackgroundWorker host, GALLATROSerialPort SerialPort, int address, byte[] file)
        {
            //
            // Initialisation
            //
            bool Timeout = false;
            // One timer serves all phases at different intervals: 500 ms per header attempt, then
            // 10 s restarted by every data request and every chunk sent.
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler((sndr, ee) => { Timeout = true; });

            // Header answer flags; a NACK ends the header retries at the next loop check.
            bool HaveHdrACK = false;
            bool HaveHdrNACK = false;
            // NACK reason from byte 3; -1 means no NACK has been received.
            int HdrNACKValue = -1;

            // Device-driven transfer state: the handler stores the latest requested range
            // [startOffset, endOffset) and sets newData, and the send loop takes the range and
            // clears the flag.
            bool newData = false;
            int startOffset = -1;
            int endOffset = -1;
            // Stays -1 until the device sends pktFileEOT; then 0 means success and any other code
            // a failure, as the final checks treat it.
            int EOT = -1;
            int EOTErroInfo = -1;

            //
            // Event Handler
            //
            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                // Header acknowledged: the device accepted the address and length and will start
                // requesting data.
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktFileHdr)
                {
                    HaveHdrACK = true;
                    host.ReportProgress(200, "*C*RX: pktACK + pktFileHdr");
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)pkt.pktFileHdr)
                {
                    // NACK reason at byte 3; the final message names code 1 as Busy and prints any
                    // other code as a number.
                    HdrNACKValue = ee.Data[3];
                    HaveHdrNACK = true;
                    host.ReportProgress(200, "*C*RX: pktNACK + pktFileHdr (Code: " + ee.Data[3].ToString() + ")");
                }
                else if (ee.Data[0] == (byte)(pkt.pktFileDataReq))
                {
                    // Each data request restarts the 10 s countdown, so the device may take that
                    // long between requests or after the last chunk before the transfer is
                    // abandoned.
                    timer.Interval = 10000;
                    timer.Start();
                    Timeout = false;

                    // Request layout: 4-byte start offset at 1..4 and 4-byte length at 5..8.
                    // Example: start 0x200 and length 0x100 give the range 0x200 up to 0x300.
                    startOffset = ee.Data[1] + (ee.Data[2] << 8) + (ee.Data[3] << 16) + (ee.Data[4] << 24);
                    // endOffset is exclusive: start plus length.
                    endOffset = startOffset + (ee.Data[5] + (ee.Data[6] << 8) + (ee.Data[7] << 16) + (ee.Data[8] << 24));
                    // Set after both offsets are stored; a newer request replaces one that has not
                    // been fully sent, and the send loop starts over from the new start.
                    newData = true;

                    host.ReportProgress(200, "*C*RX: pktFileDataReq (Start: 0x" + startOffset.ToString("X8") + " - 0x" + endOffset.ToString() + ")");
                }
                else if (ee.Data[0] == (byte)(pkt.pktFileEOT))
                {
                    // EOT code at byte 1; up to 4 bytes of error detail may follow it.
                    EOT = ee.Data[1];
                    if (ee.Data.Length >= 5)
                        EOTErroInfo = ee.Data[2] + (ee.Data[3] << 8) + (ee.Data[4] << 16) + (ee.Data[5] << 24);

                    // The EOT is acknowledged from inside the handler with pktACK followed by the
                    // EOT packet ID.
                    byte[] command = new byte[2] { (byte)pkt.pktACK, ee.Data[0] };
                    SerialPort.SendGALLATROPacket(command);
                    host.ReportProgress(200, "*C*RX: pktFileEOT (Code: " + EOT.ToString() + " Value: " + EOTErroInfo.ToString() + ")");
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Up to 5 header attempts of 500 ms each; an ACK, a NACK or cancellation stops them.
            while (!HaveHdrACK && retry < 5 && !host.CancellationPending && !HaveHdrNACK)
            {
                retry++;
                // pktFileHdr layout: target address then file length, each 4 bytes little-endian,
                // 9 bytes in all. Example: address 0x10000 and length 1000 are sent as 00 00 01 00
                // and E8 03 00 00.
                byte[] command = new byte[] { (byte)pkt.pktFileHdr, (byte)address, (byte)(address >> 8), (byte)(address >> 16), (byte)(address >> 24), (byte)(file.Length), (byte)(file.Length >> 8), (byte)(file.Length >> 16), (byte)(file.Length >> 24) };
                SerialPort.SendGALLATROPacket(command);
                host.ReportProgress(0, "*C*TX: pktFileHdr (" + retry.ToString() + ")...");

                Timeout = false;
                timer.Interval = 500;
                timer.Start();

                // Only the ACK or the timeout ends this wait; a NACK is seen by the loop test
                // after the current 500 ms.
                while (!HaveHdrACK && !Timeout)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            // A NACK is checked first and fails the write even if an ACK was also received.
            if (HaveHdrNACK)
            {
                string retVal = "*C*NACK: ";
                if (HdrNACKValue == 1) // Busy
                {
                    retVal += "Busy";
                }
                else
                {
                    retVal += HdrNACKValue.ToString();
                }
                host.ReportProgress(100, retVal);
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }
            else if (!HaveHdrACK)
            {
                host.ReportProgress(100, "*O*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            // The 500 ms countdown started here keeps running: HaveHdrACK is already true so the
            // wait below returns at once, and the first pktFileDataReq must arrive before the
            // countdown ends or the send loop stops on Timeout.
            Timeout = false;
            timer.Interval = 500;
            timer.Start();
            int progress = 0;
            while (!HaveHdrACK && !Timeout)
            {
                System.Threading.Thread.Sleep(1);
            }

            // HaveHdrACK is true here, so this repeats until an EOT arrives or the worker is
            // cancelled, unless the timeout check below breaks out first.
            while (!HaveHdrACK || (EOT == -1 && !host.CancellationPending))
            {
                // Both start at 0, so a pass with no new request sends nothing and goes straight
                // to the timeout check.
                int offset = 0;
                int end = 0;

                if (newData)
                {
                    newData = false;
                    offset = startOffset;
                    end = endOffset;
                }

                // Sends the range in order; a new request sets newData and cuts this range short
                // so the newer one is served from its own start.
                while (offset < end && !host.CancellationPending && !newData)
                {
                    // Chunks are capped at 280 bytes. Example: a 1000-byte range goes out as 280,
                    // 280, 280 and 160.
                    int payloadLength = end - offset;
                    if (payloadLength > 280)
                        payloadLength = 280;

                    // pktFileDataSend layout: ID, 4-byte offset, 2-byte payload length, then the
                    // payload, 7 header bytes.
                    byte[] command = new byte[payloadLength + 7];

                    command[0] = (byte)pkt.pktFileDataSend;
                    command[1] = (byte)(offset);
                    command[2] = (byte)(offset >> 8);
                    command[3] = (byte)(offset >> 16);
                    command[4] = (byte)(offset >> 24);
                    command[5] = (byte)(payloadLength);
                    command[6] = (byte)(payloadLength >> 8);

                    // offset is advanced as each byte is copied, so after this loop it points at
                    // the start of the next chunk.
                    for (int i = 0; i < payloadLength; i++)
                        command[7 + i] = file[offset++];
                    SerialPort.SendGALLATROPacket(command);

                    // Percent of the file sent up to the end of this chunk. Example: a 1000-byte
                    // file with offset 560 gives 56.
                    progress = (offset * 100) / file.Length;
                    host.ReportProgress(progress, "*C*TX: pktFileDataSend (offset: 0x" + offset.ToString("X8") + " Length: " + payloadLength.ToString() + ")");

                    // Each chunk restarts the 10 s countdown, so the timeout measures silence
                    // after the last chunk sent.
                    timer.Interval = 10000;
                    timer.Start();
                    Timeout = false;

                    // A 1 ms pause between chunks.
                    System.Threading.Thread.Sleep(1);
                }

                // Device is not responding or appears to have completed the transfer
                // Exit and terminate the transfer
                if (Timeout)
                    break;
            }

            // An EOT decides the result even when cancellation or a timeout also occurred.
            if (EOT >= 0)
            {
                if (EOT == 0)
                {
                    host.ReportProgress(100, "*O*File write complete");
                }
                else
                {
                    host.ReportProgress(100, "*E*File write error. Code: " + EOT.ToString() + " Value: " + EOTErroInfo.ToString());
                }
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                // True only for EOT code 0.
                return EOT == 0 ? true : false;
            }
            else if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*File write cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }
            else if (Timeout)
            {
                host.ReportProgress(100, "*O*Device unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return true;
        }
        /// <summary>
        /// Event-based form of the same header-then-device-driven transfer; data requests signal
        /// HaveDataReqEvent and the end signals HaveEOTEvent, each waited on for up to 10 s.
        /// </summary>
        public static bool WriteFile(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort, int address, byte[] file)
        {
            //
            // Initialisation
            //
            var HaveAckEvent = new System.Threading.ManualResetEvent(false);
            // NackVal and the other nullable fields stay null until the handler sees the matching
            // packet; EOT.HasValue decides between the result and the failure messages at the end.
            var HaveNackEvent = new System.Threading.ManualResetEvent(false);
            int? NackVal = null;

            // Set by each pktFileDataReq together with startOffset and endOffset.
            var HaveDataReqEvent = new System.Threading.ManualResetEvent(false);
            int? startOffset = null;
            int? endOffset = null;

            // Set by pktFileEOT; EOT holds the code and EOTErroInfo the optional detail.
            var HaveEOTEvent = new System.Threading.ManualResetEvent(false);
            int? EOT = null;
            int? EOTErroInfo = null;

            //
            // Event Handler
            //
            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktFileHdr)
                {
                    HaveAckEvent.Set();
                    Progress?.Invoke(200, "*C*RX: pktACK + pktFileHdr");
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)pkt.pktFileHdr)
                {
                    NackVal = ee.Data[3];
                    HaveNackEvent.Set();
                    Progress?.Invoke(200, "*C*RX: pktNACK + pktFileHdr (Code: " + ee.Data[3].ToString() + ")");
                }
                else if (ee.Data[0] == (byte)(pkt.pktFileDataReq))
                {
                    // Bytes are cast to int before shifting; start at 1..4, length at 5..8,
                    // endOffset exclusive.
                    startOffset = ((int)ee.Data[1]) + (((int)ee.Data[2]) << 8) + (((int)ee.Data[3]) << 16) + (((int)ee.Data[4]) << 24);
                    endOffset = startOffset + (((int)ee.Data[5]) + ((int)(ee.Data[6]) << 8) + (((int)ee.Data[7]) << 16) + (((int)ee.Data[8]) << 24));
                    // Set after both offsets are stored, so the send loop reads a matching pair.
                    HaveDataReqEvent.Set();

                    Progress?.Invoke(200, "*C*RX: pktFileDataReq (Start: 0x" + startOffset?.ToString("X8") + " - 0x" + endOffset.ToString() + ")");
                }
                else if (ee.Data[0] == (byte)(pkt.pktFileEOT))
                {
                    EOT = ee.Data[1];
                    if (ee.Data.Length >= 5)
                        EOTErroInfo = ee.Data[2] + (ee.Data[3] << 8) + (ee.Data[4] << 16) + (ee.Data[5] << 24);

                    // Signalled before the ACK goes out, so the main loop may already be leaving
                    // while the handler sends it.
                    HaveEOTEvent.Set();

                    byte[] command = new byte[2] { (byte)pkt.pktACK, ee.Data[0] };
                    SerialPort.SendGALLATROPacket(command);

                    Progress?.Invoke(200, "*C*RX: pktFileEOT (Code: " + EOT.ToString() + " Value: " + EOTErroInfo.ToString() + ")");
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                // Reset before each header so a NACK from the previous attempt does not end this
                // wait.
                HaveNackEvent.Reset();

                byte[] command = new byte[] { (byte)pkt.pktFileHdr, (byte)address, (byte)(address >> 8), (byte)(address >> 16), (byte)(address >> 24), (byte)(file.Length), (byte)(file.Length >> 8), (byte)(file.Length >> 16), (byte)(file.Length >> 24) };
                SerialPort.SendGALLATROPacket(command);
                retry++;

                Progress?.Invoke(0, "*C*TX: pktFileHdr (" + retry.ToString() + ")...");

                // WaitAny(pktACK, pktNACK)
                if (System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveAckEvent, HaveNackEvent }, 500) == 0)
                {
                    // Only an ACK, index 0, ends the header retries; a NACK resends at once.
                    break;
                }
            }

            // A NACK from the last attempt fails the write; it is checked before the ACK.
            if (HaveNackEvent.WaitOne(0))
            {
                string retVal = "*C*NACK: ";
                if (NackVal == 1) // Busy
                {
                    retVal += "Busy";
                }
                else
                {
                    retVal += NackVal.ToString();
                }
                Progress?.Invoke(100, retVal);
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }
            else if (!HaveAckEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*O*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            // Device-driven phase: each pass waits up to 10 s for an EOT or a data request, and
            // that much silence ends the transfer.
            while (!cancel.IsCancellationRequested)
            {
                // WaitAny(pktEOT, pktDataReq)
                int wres = System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveEOTEvent, HaveDataReqEvent }, 10000);
                // EOT has index 0, so when both events are set the EOT is taken first.
                if(wres == (int)System.Threading.WaitHandle.WaitTimeout)
                {
                    // Timeout
                    break;
                }
                else if(wres == 0)
                {
                    // EOT
                    break;
                }
                else
                {
                    // Block Req

                    HaveDataReqEvent.Reset();

                    // The event was reset before these reads, so a request arriving while this
                    // range is being sent sets it again, ends the inner loop, and is picked up by
                    // the next WaitAny.
                    int offset = startOffset.Value;
                    int end = endOffset.Value;

                    // Stops at the range end, on cancellation, or when a newer request has been
                    // signalled.
                    while (offset < end && !cancel.IsCancellationRequested && !HaveDataReqEvent.WaitOne(0))
                    {
                        int payloadLength = end - offset;
                        if (payloadLength > 280)
                            payloadLength = 280;

                        byte[] command = new byte[payloadLength + 7];

                        command[0] = (byte)pkt.pktFileDataSend;
                        command[1] = (byte)(offset);
                        command[2] = (byte)(offset >> 8);
                        command[3] = (byte)(offset >> 16);
                        command[4] = (byte)(offset >> 24);
                        command[5] = (byte)(payloadLength);
                        command[6] = (byte)(payloadLength >> 8);

                        // Copies from offset + i without moving offset, which is advanced by the
                        // whole chunk after sending.
                        for (int i = 0; i < payloadLength; i++)
                            command[7 + i] = file[offset + i];

                        SerialPort.SendGALLATROPacket(command);

                        offset += payloadLength;
                        // Example: 560 of 1000 bytes sent gives 56.
                        int progress = (offset * 100) / file.Length;
                        Progress?.Invoke(progress, "*C*TX: pktFileDataSend (offset: 0x" + offset.ToString("X8") + " Length: " + payloadLength.ToString() + ")");

                        System.Threading.Thread.Sleep(1);
                    }
                }
            }

            // An EOT decides the result even if the token was also cancelled.
            if (EOT.HasValue)
            {
                if (EOT.Value == 0)
                {
                    Progress?.Invoke(100, "*O*File write complete");
                }
                else
                {
                    Progress?.Invoke(100, "*E*File write error. Code: " + EOT.ToString() + " Value: "+ EOTErroInfo.ToString());
                }
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                // True only for EOT code 0.
                return EOT == 0 ? true : false;
            }
            else if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*File write cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }
            else
            {
                Progress?.Invoke(100, "*O*Device unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }
        }

        /// <summary>
        /// Starts a transfer with pktFileHdrV2 and, once the device acknowledges with a transfer
        /// ID, hands the data to DTPProvide and maps its result onto DeviceResultEnum.
        /// </summary>
        public static DeviceResultEnum WriteFileDTP(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort, int address, byte[] file)
        {
            //
            // Initialisation
            //
            var HaveAckEvent = new System.Threading.ManualResetEvent(false);
            // HaveAckEvent stays set once seen; HaveNackEvent is reset before every header
            // attempt.
            var HaveNackEvent = new System.Threading.ManualResetEvent(false);
            // NACK reason from byte 3 as a MemoryResultEnum; only Busy and NoSpace map to specific
            // results.
            MemoryResultEnum? NackVal = null;
            // Transfer ID from byte 3 of the ACK; DTPProvide tags every data packet with it and
            // ignores device packets carrying another ID.
            byte? dtpID = null;

            //
            // Event Handler
            //
            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktFileHdrV2)
                {
                    dtpID = ee.Data[3];
                    HaveAckEvent.Set();
                    Progress?.Invoke(200, "*C*RX: pktACK + pktFileHdr");
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)pkt.pktFileHdrV2)
                {
                    NackVal = (MemoryResultEnum)ee.Data[3];
                    HaveNackEvent.Set();
                    Progress?.Invoke(200, "*C*RX: pktNACK + pktFileHdr (Code: " + ee.Data[3].ToString() + ")");
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                // Reset so only a NACK for this attempt is seen by the final check.
                HaveNackEvent.Reset();

                /* FileHdr V2
                 *  Packet ID (1)
                 *  File Size (4)
                 *  Permitted Start Address (4)
                 */
                byte[] command = new byte[] {
                    (byte)pkt.pktFileHdrV2,
                    (byte)file.Length, (byte)(file.Length >> 8), (byte)(file.Length >> 16), (byte)(file.Length >> 24),
                    (byte)address, (byte)(address >> 8), (byte)(address >> 16), (byte)(address >> 24)
                };
                // Field order here is size then address, the reverse of pktFileHdr in WriteFile.
                SerialPort.SendGALLATROPacket(command);
                retry++;

                Progress?.Invoke(0, "*C*TX: pktFileHdrV2 (" + retry.ToString() + ")...");

                // WaitAny(pktACK, pktNACK)
                if (System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveAckEvent, HaveNackEvent }, 500) == 0)
                {
                    // Only an ACK ends the retries; a NACK resends at once.
                    break;
                }
            }

            // A NACK fails the call only if no ACK arrived; an ACK from any attempt takes
            // precedence.
            if (!HaveAckEvent.WaitOne(0) && HaveNackEvent.WaitOne(0))
            {
                // Any NACK reason other than Busy or NoSpace becomes UNKNOWN.
                DeviceResultEnum retVal = DeviceResultEnum.UNKNOWN;
                if (NackVal == MemoryResultEnum.Busy) // Busy
                {
                    retVal = DeviceResultEnum.BUSY;
                }
                else if (NackVal == MemoryResultEnum.NoSpace) // NoSpace
                {
                    retVal = DeviceResultEnum.NOSPACE;
                }
                string info = "*C*NACK: " + NackVal.ToString();
                Progress?.Invoke(100, info);
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return retVal;
            }
            else if (!HaveAckEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*O*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return DeviceResultEnum.TIMEOUT;
            }

            // Removed before DTPProvide attaches its own handlers, so no header-phase lambda
            // reacts to packets during the transfer.
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;

            // dtpID is assigned before HaveAckEvent is set, so it has a value once the ACK check
            // above has passed.
            DTPResultEnum dtpRes = DTPProvide(Progress, cancel, SerialPort, dtpID.Value, file);
            if (dtpRes != DTPResultEnum.OK)
            {
                Progress?.Invoke(100, "*E*Transfer error (" + dtpRes.ToString() + ")");
            }

            // Cancelled and any DTPResultEnum value not listed map to UNKNOWN.
            switch (dtpRes)
            {
                case DTPResultEnum.OK:
                    return DeviceResultEnum.OK;
                case DTPResultEnum.CRCInvalid:
                    return DeviceResultEnum.CRCFAIL;
                case DTPResultEnum.Timeout:
                    return DeviceResultEnum.TIMEOUT;
                case DTPResultEnum.Busy:
                    return DeviceResultEnum.BUSY;
                default:
                    return DeviceResultEnum.UNKNOWN;
            }
        }

        /// <summary>
        /// Same exchange as the overload above without an address; the header is only the ID and a
        /// 4-byte size, 5 bytes.
        /// </summary>
        public static DeviceResultEnum WriteFileDTP(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort, byte[] file)
        {
            //
            // Initialisation
            //
            var HaveAckEvent = new System.Threading.ManualResetEvent(false);
            var HaveNackEvent = new System.Threading.ManualResetEvent(false);
            MemoryResultEnum? NackVal = null;
            byte? dtpID = null;

            //
            // Event Handler
            //
            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktFileHdrV2)
                {
                    dtpID = ee.Data[3];
                    HaveAckEvent.Set();
                    Progress?.Invoke(200, "*C*RX: pktACK + pktFileHdr");
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)pkt.pktFileHdrV2)
                {
                    NackVal = (MemoryResultEnum)ee.Data[3];
                    HaveNackEvent.Set();
                    Progress?.Invoke(200, "*C*RX: pktNACK + pktFileHdr (Code: " + ee.Data[3].ToString() + ")");
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                HaveNackEvent.Reset();

                /* FileHdr V2
                 *  Packet ID (1)
                 *  File Size (4)
                 */
                byte[] command = new byte[] {
                    (byte)pkt.pktFileHdrV2,
                    (byte)file.Length, (byte)(file.Length >> 8), (byte)(file.Length >> 16), (byte)(file.Length >> 24)
                };
                // Five bytes: pktFileHdrV2 and the 4-byte little-endian file length.
                SerialPort.SendGALLATROPacket(command);
                retry++;

                Progress?.Invoke(0, "*C*TX: pktFileHdrV2 (" + retry.ToString() + ")...");

                // WaitAny(pktACK, pktNACK)
                if (System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveAckEvent, HaveNackEvent }, 500) == 0)
                {
                    break;
                }
            }

            if (!HaveAckEvent.WaitOne(0) && HaveNackEvent.WaitOne(0))
            {
                DeviceResultEnum retVal = DeviceResultEnum.UNKNOWN;
                if(NackVal == MemoryResultEnum.Busy) // Busy
                {
                    retVal =  DeviceResultEnum.BUSY;
                }
                else if(NackVal == MemoryResultEnum.NoSpace) // NoSpace
                {
                    retVal = DeviceResultEnum.NOSPACE;
                }
                // The message shows the mapped DeviceResultEnum, where the overload above shows
                // the raw NACK value.
                string info = "*C*NACK: " + retVal.ToString();
                Progress?.Invoke(100, info);
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return retVal;
            }
            else if (!HaveAckEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*O*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return DeviceResultEnum.TIMEOUT;
            }

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;

            DTPResultEnum dtpRes = DTPProvide(Progress, cancel, SerialPort, dtpID.Value, file);
            if (dtpRes != DTPResultEnum.OK)
            {
                Progress?.Invoke(100, "*E*Transfer error (" + dtpRes.ToString() + ")");
            }

            switch(dtpRes)
            {
                case DTPResultEnum.OK:
                    return DeviceResultEnum.OK;
                case DTPResultEnum.CRCInvalid:
                    return DeviceResultEnum.CRCFAIL;
                case DTPResultEnum.Timeout:
                    return DeviceResultEnum.TIMEOUT;
                case DTPResultEnum.Busy:
                    return DeviceResultEnum.BUSY;
                default:
                    return DeviceResultEnum.UNKNOWN;
            }
        }

        // Erase Flash Sectors (Size of Block)
        public static bool EraseSectors(BackgroundWorker host, GALLATROSerialPort SerialPort, int address, int sectors)
        {
            // One timer covers both phases with a 5 s limit, and busy reports push that limit back
            // while the erase runs.
            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler((sndr, ee) => { Timeout = true; });

            // HaveEraseACK ends the request phase, HaveDone the erase phase, and HaveError records
            // a non-zero done status.
            bool HaveEraseACK = false;
            bool HaveDone = false;
            bool HaveError = false;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktFlashSectorsEraseReq)
                {
                    HaveEraseACK = true;
                    host.ReportProgress(200, "*C*RX: pktACK + pktFlashSectorsEraseReq");
                }
                else if (ee.Data[0] == (byte)(pkt.pktFlashSectorsEraseBsy))
                {
                    // Setting Interval on a running System.Timers.Timer restarts its countdown, so
                    // each busy report gives the device another 5 s before Timeout is set.
                    timer.Interval = 5000;
                    if (ee.Data.Length > 1)
                    {
                        // Busy packets longer than one byte carry current and total counts, 16
                        // bits each at 1..2 and 3..4. Example: 3 of 12 is reported as 25%.
                        int curr = ee.Data[1] + (ee.Data[2] << 8);
                        int max = ee.Data[3] + (ee.Data[4] << 8);
                        int prog = (curr * 100) / max;

                        host.ReportProgress(prog, "*C*RX: pktFlashSectorsEraseBsy");
                    }
                    else
                    {
                        host.ReportProgress(200, "*C*RX: pktFlashSectorsEraseBsy");
                    }
                }
                else if (ee.Data[0] == (byte)(pkt.pktFlashSectorsEraseDone))
                {
                    // Any non-zero status byte marks the erase as failed.
                    HaveError = ee.Data[1] > 0;
                    HaveDone = true;
                    host.ReportProgress(200, "*C*RX: pktFlashSectorsEraseDone");
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Up to 5 attempts of 5 s each; only an ACK ends them early.
            while (!HaveEraseACK && retry < 5 && !host.CancellationPending)
            {
                retry++;
                host.ReportProgress(200, "*C*Sending erase request (" + retry.ToString() + ")...");

                // Request layout: ID, 4-byte start address, 2-byte sector count, 7 bytes; only the
                // low 16 bits of sectors are sent. Example: 300 sectors goes out as 2C 01.
                byte[] command = new byte[] { (byte)pkt.pktFlashSectorsEraseReq, (byte)address, (byte)(address >> 8), (byte)(address >> 16), (byte)(address >> 24), (byte)(sectors), (byte)(sectors >> 8) };
                SerialPort.SendGALLATROPacket(command);
                host.ReportProgress(200, "*C*TX: pktFlashSectorsEraseReq (" + retry.ToString() + ")...");

                Timeout = false;
                timer.Interval = 5000;
                timer.Start();

                // Only the ACK or the 5 s timeout ends each wait.
                while (!HaveEraseACK && !Timeout)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Cancelling...");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            if (!HaveEraseACK)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            // Second phase: the countdown is restarted for the done packet, and busy reports keep
            // extending it.
            Timeout = false;
            timer.Interval = 5000;
            timer.Start();

            while (!HaveDone && !Timeout)
            {
                System.Threading.Thread.Sleep(1);
            }

            if (!HaveDone)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            // The done packet arrived with a non-zero status.
            if (HaveError)
            {
                host.ReportProgress(100, "*E*Memory Erase Error");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }
            host.ReportProgress(100, "*O*Erase Done");
            host.ReportProgress(100, "*O*Flash sectors erased");

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return true;
        }
        /// <summary>
        /// Event-based erase: after the ACK, busy reports with progress keep the wait alive in 5 s
        /// steps until the done packet arrives.
        /// </summary>
        public static bool EraseSectors(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort, int address, int sectors)
        {
            var HaveAckEvent = new System.Threading.ManualResetEvent(false);
            var HaveNackEvent = new System.Threading.ManualResetEvent(false);
            var HaveBusyEvent = new System.Threading.ManualResetEvent(false);
            var HaveCompleteEvent = new System.Threading.ManualResetEvent(false);
            // Null means success; a non-zero status from the done packet is kept here and fails
            // the call.
            byte? error = null;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktFlashSectorsEraseReq)
                {
                    HaveAckEvent.Set();
                    Progress?.Invoke(200, "*C*RX: pktACK + pktFlashSectorsEraseReq");
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)pkt.pktFlashSectorsEraseReq)
                {
                    HaveNackEvent.Set();
                    Progress?.Invoke(200, "*C*RX: pktNACK + pktFlashSectorsEraseReq");
                }
                else if (ee.Data[0] == (byte)(pkt.pktFlashSectorsEraseBsy))
                {
                    if (ee.Data.Length > 1)
                    {
                        // Only busy packets carrying progress signal the event, so a bare one-byte
                        // busy packet does not extend the wait.
                        HaveBusyEvent.Set();
                        int curr = ee.Data[1] + (ee.Data[2] << 8);
                        int max = ee.Data[3] + (ee.Data[4] << 8);
                        // Example: current 3 of 12 gives 25.
                        int prog = (curr * 100) / max;
                        Progress?.Invoke(prog, "*C*RX: pktFlashSectorsEraseBsy");
                    }
                    else
                    {
                        Progress?.Invoke(200, "*C*RX: pktFlashSectorsEraseBsy");
                    }
                }
                else if (ee.Data[0] == (byte)(pkt.pktFlashSectorsEraseDone))
                {
                    // Zero status is stored as null, any other value as the error code.
                    error = ee.Data[1] > 0 ? (byte?)ee.Data[1] : null;
                    HaveCompleteEvent.Set();
                    Progress?.Invoke(200, "*C*RX: pktFlashSectorsEraseDone");
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                HaveNackEvent.Reset();
                // retry is shown before being incremented, so attempts are shown from 0.
                Progress?.Invoke(200, "*C*Sending erase request (" + retry.ToString() + ")...");

                // Same 7-byte layout as the BackgroundWorker overload.
                byte[] command = new byte[] { (byte)pkt.pktFlashSectorsEraseReq, (byte)address, (byte)(address >> 8), (byte)(address >> 16), (byte)(address >> 24), (byte)(sectors), (byte)(sectors >> 8) };
                SerialPort.SendGALLATROPacket(command);
                Progress?.Invoke(200, "*C*TX: pktFlashSectorsEraseReq (" + retry.ToString() + ")...");
                retry++;

                // WaitAny(pktACK, pktNACK)
                if (System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveAckEvent, HaveNackEvent }, 500) == 0)
                {
                    // Only an ACK ends the retries; a NACK leads to an immediate resend, and after
                    // 5 attempts without an ACK the call reports 'Device Unresponsive'.
                    break;
                }
            }

            if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Cancelling...");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            if(!HaveAckEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            // The busy event is reset before each wait so only a fresh report counts; this loop
            // does not consult the token and ends only on the done packet or 5 s with neither.
            while(true)
            {
                HaveBusyEvent.Reset();

                int wres = System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveCompleteEvent, HaveBusyEvent }, 5000);

                if(wres == 0 || wres == (int)System.Threading.WaitHandle.WaitTimeout)
                {
                    // Completed or Timeout
                    break;
                }
            }

            // Checked again because the loop above also ends on timeout.
            if(!HaveCompleteEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            if(error.HasValue)
            {
                Progress?.Invoke(100, "*E*Memory Erase Error");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            Progress?.Invoke(100, "*O*Flash sectors erased");

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return true;
        }

        /// <summary>
        /// Asks the device to delete the file with the given ID and waits for an ACK, or a NACK
        /// carrying an error code.
        /// </summary>
        public static bool MarkFileAsErased(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort, uint fileID)
        {

            var HaveAckEvent = new System.Threading.ManualResetEvent(false);
            var HaveNackEvent = new System.Threading.ManualResetEvent(false);
            // NACK reason from byte 3; null until a NACK arrives.
            byte? error = null;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktFileDelete)
                {
                    HaveAckEvent.Set();
                    Progress?.Invoke(200, "*C*RX: pktACK + pktFileDelete");
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)pkt.pktFileDelete)
                {
                    error = ee.Data[3];
                    HaveNackEvent.Set();
                    Progress?.Invoke(200, "*C*RX: pktNACK + pktFileDelete");
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                HaveNackEvent.Reset();
                Progress?.Invoke(200, "*C*Sending file erase request (" + retry.ToString() + ")...");

                // Request: pktFileDelete and the 4-byte little-endian file ID, 5 bytes.
                byte[] command = new byte[] { (byte)pkt.pktFileDelete, (byte)fileID, (byte)(fileID >> 8), (byte)(fileID >> 16), (byte)(fileID >> 24) };
                SerialPort.SendGALLATROPacket(command);
                Progress?.Invoke(200, "*C*TX: pktFileDelete (" + retry.ToString() + ")...");
                retry++;

                // WaitAny(pktACK, pktNACK)
                if (System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveAckEvent, HaveNackEvent }, 500) == 0)
                {
                    // Only an ACK ends the retries; a NACK resends at once.
                    break;
                }
            }

            // Outcome priority: ACK, then cancellation, then a NACK reason, then no answer at all.
            bool res = false;
            if(HaveAckEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*O*File erased");
                res = true;
            }
            else if(cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Cancelling...");
                res = false;
            }
            else if(error.HasValue)
            {
                Progress?.Invoke(100, "*E*File erase error - " + error.ToString());
                res = false;
            }
            else
            {
                Progress?.Invoke(100, "*E*Device Unresponsive");
                res = false;
            }
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return res;
        }

        // Read File
        public static GALLATROFile ReadFile(BackgroundWorker host, GALLATROSerialPort SerialPort, uint address)
        {
            // Null unless the whole file was assembled and the GALLATROFile constructor accepted
            // it.
            GALLATROFile retVal = null;

            // Starts the progress at 0 with no message.
            host.ReportProgress(0);

            // Received ranges, kept sorted by offset, non-overlapping and merged when adjacent, so
            // once the file is complete it is one block covering all of it.
            List<FileBlock> blockList = new List<FileBlock>();

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler((sndr, ee) => { Timeout = true; });

            // True while the handler is decoding a packet; the waiting loops keep waiting past a
            // timeout in that window.
            bool IsProcessing = false;
            // Set by the error handler when the port reports an InvalidOperationException; every
            // loop below stops on it.
            bool IsPortClosed = false;

            // Size from the device's pktFileHdr; it bounds the gap search and is the target of the
            // completion test.
            int Filesize = 0;
            bool HaveHdr = false;
            int HdrNACKValue = -1;
            bool HaveHdrNACK = false;

            // Holds only the newest data packet; the main loop copies it into blockList when
            // HaveData is set.
            FileBlock received = new FileBlock();
            // Counts requests without data in between; the handler zeros it on every data packet,
            // so the data phase ends after 5 requests in a row go unanswered.
            int RequestCounter = 0;
            bool HaveData = false;
            bool HaveEOTACK = false;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;

                // ACK of the final pktFileEOT, which ends the closing phase.
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktFileEOT)
                {
                    HaveEOTACK = true;
                    host.ReportProgress(200, "*C*RX: pktACK + pktFileEOT");
                }
                // A NACK for pktFileReq carries its reason at byte 3.
                if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)pkt.pktFileReq)
                {
                    HdrNACKValue = ee.Data[3];
                    HaveHdrNACK = true;
                    host.ReportProgress(200, "*C*RX: pktACK + pktFileReq (Code: " + ee.Data[3].ToString() + ")");
                }
                if (ee.Data[0] == (byte)(pkt.pktFileHdr))
                {
                    // Received File Header, store and send ACK
                    Filesize = ((int)ee.Data[5]) + (((int)ee.Data[6]) << 8) + (((int)ee.Data[7]) << 16) + (((int)ee.Data[8]) << 24);
                    // The header is acknowledged from the handler before the main loop is told
                    // through HaveHdr.
                    byte[] command = new byte[] { (byte)pkt.pktACK, (byte)pkt.pktFileHdr };
                    SerialPort.SendGALLATROPacket(command);
                    host.ReportProgress(200, "*C*RX: pktFileHdr (Size: " + Filesize.ToString() + ")");
                    HaveHdr = true;
                }
                else if (ee.Data[0] == (byte)(pkt.pktFileDataSend))
                {
                    // Received Data, Store and check what is missing.
                    timer.Interval = 1000;
                    // Each data packet restarts a 1 s countdown and zeros RequestCounter, so new
                    // requests only go out after a second of silence or when a request has been
                    // served.
                    timer.Start();
                    Timeout = false;
                    RequestCounter = 0;

                    FileBlock block = new FileBlock();
                    // Data packet layout: 4-byte offset at 1..4, 2-byte length at 5..6, payload
                    // from 7.
                    block.offset = ((uint)ee.Data[1]) + (((uint)ee.Data[2]) << 8) + (((uint)ee.Data[3]) << 16) + (((uint)ee.Data[4]) << 24);
                    block.length = (ushort)(ee.Data[5] + (ee.Data[6] << 8));
                    block.data = new byte[ee.Data[5] + (ee.Data[6] << 8)];
                    Buffer.BlockCopy(ee.Data, 7, block.data, 0, (int)block.length);
                    // Overwrites any block the main loop has not taken yet; a block lost this way
                    // remains a gap and is asked for again later.
                    received = block;
                    HaveData = true;

                    host.ReportProgress(200, "*C*RX: pktFileData (Offset: " + received.offset.ToString("X8") +
                        "Length: " + received.length.ToString() + ")");
                }
                IsProcessing = false;
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                // An InvalidOperationException from the port is treated as the port having closed,
                // which ends every waiting loop.
                if (ee.Exception is System.InvalidOperationException)
                    IsPortClosed = true;

                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            RequestCounter = 0;
            // Header phase: up to 5 file requests, each waiting up to 10 s.
            while (!HaveHdr && RequestCounter < 5 && !host.CancellationPending && !HaveHdrNACK && !IsPortClosed)
            {
                RequestCounter++;
                // pktFileReq layout: ID and 4-byte address, 5 bytes.
                byte[] command = new byte[] { (byte)pkt.pktFileReq, (byte)address, (byte)(address >> 8), (byte)(address >> 16), (byte)(address >> 24) };
                SerialPort.SendGALLATROPacket(command);
                host.ReportProgress(0, "*C*TX: pktFileReq (" + RequestCounter.ToString() + ")...");

                Timeout = false;
                timer.Interval = 10000;
                timer.Start();

                // A NACK does not end this wait; the loop checks HaveHdrNACK only before the next
                // attempt.
                while (!HaveHdr && (!Timeout || IsProcessing))
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return retVal;
            }
            if (!HaveHdr)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return retVal;
            }
            // Reason codes: 1 is reported as busy, 2 as an invalid file, anything else as a
            // number.
            if (HaveHdrNACK)
            {
                if (HdrNACKValue == 1)
                {
                    host.ReportProgress(100, "*E*Device busy");
                }
                else if (HdrNACKValue == 2)
                {
                    host.ReportProgress(100, "*E*Requested file invalid");
                }
                else
                {
                    host.ReportProgress(100, "*O*NACK: " + HdrNACKValue.ToString());
                }
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return retVal;
            }


            // Data-phase state: req is the range last asked for, firstRequest triggers the next
            // request, progReceiving counts unique bytes stored and progReceivingPrev the last
            // percent reported.
            RequestCounter = 0;
            bool FileRequestComplete = false;
            bool firstRequest = true;
            int progReceiving = 0;
            int progReceivingPrev = 0;
            FileBlock req = new FileBlock() { offset = 0, length = 0 };

            // Runs until the file is complete, 5 requests in a row bring no data, the worker is
            // cancelled, or the port closes.
            while (!FileRequestComplete && RequestCounter < 5 && !host.CancellationPending && !IsPortClosed)
            {
                // Takes the newest block only when the handler is not writing to it.
                if(HaveData && !IsProcessing)
                {
                    HaveData = false;
                    FileBlock rx = received;

                    // Store Data if not already received
                    bool IsInsertItem = true;
                    int Idx = 0;
                    // Finds the first block starting after rx, or marks rx as a duplicate if it
                    // starts inside an existing block. Example: with blocks [0,280) and [560,840),
                    // a block at 280 is inserted at index 1 and one at 100 is skipped.
                    for (; Idx < blockList.Count; Idx++)
                    {
                        uint end = blockList[Idx].offset + blockList[Idx].length;

                        if (rx.offset < blockList[Idx].offset) // IsInsert
                            break;
                        else if (rx.offset < end) // Elem Skip
                        {
                            IsInsertItem = false;
                            break;
                        }
                    }

                    // A block that starts inside an existing one is dropped whole, even if it runs
                    // past it.
                    if (IsInsertItem)
                    {
                        FileBlock tmp = new FileBlock();
                        tmp.offset = rx.offset;
                        tmp.length = rx.length;
                        tmp.data = new byte[rx.data.Length];
                        Buffer.BlockCopy(rx.data, 0, tmp.data, 0, tmp.data.Length);
                        blockList.Insert(Idx, tmp);

                        // Update Count of bytes read
                        progReceiving += tmp.data.Length;
                    }

                    // Merge blocks if continuous
                    int i = 1;
                    // Merges touching neighbours: [0,280) and [280,560) become [0,560). i stays
                    // put after a merge so the grown block can absorb the next one too.
                    while (i < blockList.Count)
                    {
                        uint end = blockList[i - 1].offset + blockList[i - 1].length;
                        if (blockList[i].offset == end)
                        {
                            byte[] merge = new byte[blockList[i].length + blockList[i - 1].length];
                            Buffer.BlockCopy(blockList[i - 1].data, 0, merge, 0, (int)blockList[i - 1].length);
                            Buffer.BlockCopy(blockList[i].data, 0, merge, (int)blockList[i - 1].length, (int)blockList[i].length);

                            blockList[i - 1].data = merge;
                            blockList[i - 1].length += blockList[i].length;
                            blockList.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }


                    // Update connection streaming progress
                    int progTest = progReceiving * 100 / Filesize;
                    // Progress only moves up. Example: 5600 of 10000 bytes gives 56.
                    if (progTest > progReceivingPrev)
                    {
                        progReceivingPrev = progTest;
                        host.ReportProgress(progReceivingPrev);
                    }

                    // Check if Finished
                    if (blockList[0].length == Filesize)
                    {
                        // Blocks are merged, so a first block of Filesize bytes means the whole
                        // file is present.
                        FileRequestComplete = true;
                    }
                    else if (req.offset + req.length == rx.offset + rx.length)
                    {
                        // The newest block ending where the last request ended means that request
                        // was fully served, so the next gap is asked for at once instead of after
                        // the timeout.
                        firstRequest = true;
                    }
                }

                // A request goes out the first time through, after a request is served, or after 1
                // s without data.
                if ((firstRequest || Timeout) && !FileRequestComplete)
                {
                    firstRequest = false;

                    // Finds the first gap by walking the sorted, merged blocks from offset 0.
                    // Example: Filesize 1000 with [0,400) and [600,800) gives offset 400 length
                    // 200; with only [0,400) it gives 400 and 600.
                    req.offset = 0;
                    req.length = (uint)Filesize;
                    for (int i = 0; i < blockList.Count; i++)
                    {
                        if (blockList[i].offset == req.offset)
                        {
                            req.offset += blockList[i].length;
                            req.length -= blockList[i].length;
                        }
                        else
                        {
                            req.length = blockList[i].offset - req.offset;
                            break;
                        }
                    }

                    // Capped at REQSIZE, 200000 bytes, so a larger gap is fetched over several
                    // requests.
                    if (req.length > REQSIZE)
                        req.length = REQSIZE;

                    // pktFileDataReq layout: ID, 4-byte offset, 4-byte length, 9 bytes.
                    byte[] command = new byte[]{ (byte)pkt.pktFileDataReq,
                        (byte)(req.offset), (byte)(req.offset >> 8), (byte)(req.offset >> 16), (byte)(req.offset >> 24),
                        (byte)(req.length), (byte)(req.length >> 8), (byte)(req.length >> 16), (byte)(req.length >> 24) };
                    SerialPort.SendGALLATROPacket(command);
                    host.ReportProgress(progReceivingPrev, "*C*TX: pktFileDataReq (" + (req.offset).ToString("X8") + " - " + (req.offset + req.length).ToString("X8") + ")...");
                    // Counts this request; the next data packet zeros the count again.
                    RequestCounter++;

                    // 1 s for the first data of this request to arrive.
                    timer.Interval = 1000;
                    timer.Start();
                    Timeout = false;
                }

                // Leaves on completion, on new data, or after the timeout while nothing is being
                // decoded.
                while (!FileRequestComplete && !HaveData && (!Timeout || IsProcessing))
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return null;
            }

            // EOT code sent to the device: 0 for success, 2 when the data did not form a valid
            // GALLATROFile, 1 when the transfer stopped incomplete with no data pending.
            int eotRetVal = 0;
            if (FileRequestComplete)
            {
                try
                {
                    // blockList[0] holds the whole file; the constructor may reject it, which is
                    // reported and sent as code 2.
                    retVal = new GALLATROFile(blockList[0].data);
                    host.ReportProgress(100, "*O*Read Succeeded");
                    eotRetVal = 0;
                }
                catch(Exception ex)
                {
                    host.ReportProgress(100, "*E*" + ex.Message);
                    eotRetVal = 2;
                }
            }
            else if (!HaveData)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                eotRetVal = 1;
            }

            // Send File EOT
            RequestCounter = 0;
            // Closing phase: up to 5 attempts of 1 s, each waiting for the ACK of pktFileEOT.
            while (!HaveEOTACK && RequestCounter < 5 && !host.CancellationPending && !IsPortClosed)
            {

                RequestCounter++;
                // pktFileEOT here is the ID and the one-byte result code.
                byte[] command = new byte[] { (byte)pkt.pktFileEOT, (byte)eotRetVal };
                SerialPort.SendGALLATROPacket(command);
                host.ReportProgress(0, "*C*TX: pktFileEOT (" + RequestCounter.ToString() + ")...");

                Timeout = false;
                timer.Interval = 1000;
                timer.Start();

                while (!HaveEOTACK && (!Timeout || IsProcessing))
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                // The file is returned only when it was assembled and accepted, even though the
                // EOT was not confirmed.
                return (eotRetVal==0) ? retVal : null;
            }
            if (!HaveEOTACK)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                // Same rule as for cancellation: a good file is still returned without the EOT
                // acknowledgement.
                return (eotRetVal == 0) ? retVal : null;
            }
            host.ReportProgress(100, "*O*Read complete");

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return retVal;
        }

        /// <summary>
        /// A received range: offset and length in bytes within the file, with its bytes; ReadFile
        /// and DTPReceive use it to track what has arrived.
        /// </summary>
        private class FileBlock
        {
            uint _offset;
            uint _length;
            byte[] _data;

            public uint offset { get => _offset; set => _offset = value; }
            public uint length { get => _length; set => _length = value; }
            public byte[] data { get => _data; set => _data = value; }

            /// <summary>
            /// Copies data into a new array, so the clone shares no bytes with the original.
            /// </summary>
            public FileBlock Clone()
            {
                FileBlock tmp = new FileBlock();
                tmp.offset = this.offset;
                tmp.length = this.length;
                tmp.data = new byte[this.data.Length];
                Array.Copy(this.data, tmp.data, tmp.data.Length);
                return tmp;
            }
        }
        /// <summary>
        /// Largest range asked for in one data request, in bytes; bigger gaps are fetched over
        /// several requests.
        /// </summary>
        private static uint REQSIZE = 200000;
        /// <summary>
        /// Version byte sent second in pktTransHdr by the BackgroundWorker DTPProvide.
        /// </summary>
        private static byte DTPVERSION = 1;

        // Restart Device
        public static bool RestartDevice(BackgroundWorker host, GALLATROSerialPort SerialPort, UInt16 maxWaitSeconds, UInt16 minWaitMilliseconds)
        {
            // Sends pktDevReset up to 5 times, 100 ms apart, until the device acknowledges it.
            host.ReportProgress(0, "*O*Restarting Device...");

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler((sndr, ee) => { Timeout = true; });

            // Set by the ACK for pktDevReset; the only answer this exchange looks at.
            bool HaveResetACK = false;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktDevReset)
                    HaveResetACK = true;
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Up to 5 attempts of 100 ms; cancellation stops the attempts but is then reported as
            // unresponsive.
            while (!HaveResetACK && retry < 5 && !host.CancellationPending)
            {
                retry++;
                host.ReportProgress(0, "*C*Sending device reset (" + retry.ToString() + ")...");

                // pktDevReset layout: ID, 16-bit maxWaitSeconds, 16-bit minWaitMilliseconds, both
                // little-endian, 5 bytes. Example: 30 seconds and 500 ms go out as 1E 00 F4 01.
                byte[] command = new byte[] { (byte)pkt.pktDevReset, (byte)maxWaitSeconds, (byte)(maxWaitSeconds >> 8), (byte)minWaitMilliseconds, (byte)(minWaitMilliseconds >> 8) };
                SerialPort.SendGALLATROPacket(command);

                Timeout = false;
                timer.Interval = 100;
                timer.Start();

                while (!HaveResetACK && !Timeout)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (!HaveResetACK)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            host.ReportProgress(100, "*O*Done");
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return true;
        }
        /// <summary>
        /// Event-based form with the same packet and 100 ms per attempt; cancellation ends the
        /// attempts and is likewise reported as unresponsive.
        /// </summary>
        public static bool RestartDevice(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort, UInt16 maxWaitSeconds, UInt16 minWaitMilliseconds)
        {
            Progress?.Invoke(0, "*O*Restarting Device...");

            var HaveACKEvent = new System.Threading.ManualResetEvent(false);

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktDevReset)
                {
                    HaveACKEvent.Set();
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                retry++;
                Progress?.Invoke(0, "*C*Sending device reset (" + retry.ToString() + ")...");

                byte[] command = new byte[] { (byte)pkt.pktDevReset, (byte)maxWaitSeconds, (byte)(maxWaitSeconds >> 8), (byte)minWaitMilliseconds, (byte)(minWaitMilliseconds >> 8) };
                SerialPort.SendGALLATROPacket(command);

                // Returns true once the ACK was handled, ending the attempts.
                if (HaveACKEvent.WaitOne(100))
                {
                    break;
                }
            }

            if (!HaveACKEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            Progress?.Invoke(100, "*O*Done");
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return true;
        }

        // Delete Logs
        public static bool DeleteLogs(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            return false;
        }

        /// <summary>
        /// Sends the five partitions of a FlashInfo to the device and waits up to 1 s per attempt
        /// for an ACK or NACK.
        /// </summary>
        public static bool SetFlashPartitions(BackgroundWorker host, GALLATROSerialPort SerialPort, FlashInfo partitions)
        {
            host.ReportProgress(0, "*O*Adjusting flash partitions...");

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler((sndr, ee) => { Timeout = true; });

            // Either flag ends the attempts.
            bool HaveNACK = false;
            bool HaveACK = false;

            // Event Handler
            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)(pkt.pktFlashPartitionsSet))
                {
                    HaveNACK = true;
                }
                else if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)(pkt.pktFlashPartitionsSet))
                {
                    HaveACK = true;
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;


            int retry = 0;
            // Ends on an ACK, a NACK, 5 attempts or cancellation.
            while (!HaveACK && retry < 5 && !host.CancellationPending && !HaveNACK)
            {
                retry++;
                host.ReportProgress(0, "*C*Sending partitions (" + retry.ToString() + ")...");

                // 41 bytes: ID, then Firmware, Settings, Config1, Config2 and Logging, each as
                // 4-byte address and 4-byte length, the order GetFlashInfo decodes them in.
                byte[] command = new byte[]{ (byte)pkt.pktFlashPartitionsSet,
                (byte)partitions.Firmware.Address, (byte)(partitions.Firmware.Address >> 8), (byte)(partitions.Firmware.Address >> 16), (byte)(partitions.Firmware.Address >> 24),
                (byte)partitions.Firmware.Length, (byte)(partitions.Firmware.Length >> 8), (byte)(partitions.Firmware.Length >> 16), (byte)(partitions.Firmware.Length >> 24),

                (byte)partitions.Settings.Address, (byte)(partitions.Settings.Address >> 8), (byte)(partitions.Settings.Address >> 16), (byte)(partitions.Settings.Address >> 24),
                (byte)partitions.Settings.Length, (byte)(partitions.Settings.Length >> 8), (byte)(partitions.Settings.Length >> 16), (byte)(partitions.Settings.Length >> 24),

                (byte)partitions.Config1.Address, (byte)(partitions.Config1.Address >> 8), (byte)(partitions.Config1.Address >> 16), (byte)(partitions.Config1.Address >> 24),
                (byte)partitions.Config1.Length, (byte)(partitions.Config1.Length >> 8), (byte)(partitions.Config1.Length >> 16), (byte)(partitions.Config1.Length >> 24),

                (byte)partitions.Config2.Address, (byte)(partitions.Config2.Address >> 8), (byte)(partitions.Config2.Address >> 16), (byte)(partitions.Config2.Address >> 24),
                (byte)partitions.Config2.Length, (byte)(partitions.Config2.Length >> 8), (byte)(partitions.Config2.Length >> 16), (byte)(partitions.Config2.Length >> 24),

                (byte)partitions.Logging.Address, (byte)(partitions.Logging.Address >> 8), (byte)(partitions.Logging.Address >> 16), (byte)(partitions.Logging.Address >> 24),
                (byte)partitions.Logging.Length, (byte)(partitions.Logging.Length >> 8), (byte)(partitions.Logging.Length >> 16), (byte)(partitions.Logging.Length >> 24),
                };
                SerialPort.SendGALLATROPacket(command);

                Timeout = false;
                // 1 s per attempt.
                timer.Interval = 1000;
                timer.Start();

                while (!HaveACK && !HaveNACK && !Timeout)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }
            // A NACK fails the call; no reason code is read from it.
            if (HaveNACK)
            {
                host.ReportProgress(100, "*O*NACK");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }
            if (!HaveACK)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            host.ReportProgress(100, "*O*Flash partitions set");

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return true;
        }
        /// <summary>
        /// Event-based form; a NACK here leads to another attempt and only decides the result if
        /// the last attempt drew one.
        /// </summary>
        public static bool SetFlashPartitions(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort, FlashInfo partitions)
        {
            Progress?.Invoke(0, "*O*Adjusting flash partitions...");

            var HaveNackEvent = new System.Threading.ManualResetEvent(false);
            var HaveAckEvent = new System.Threading.ManualResetEvent(false);

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)(pkt.pktFlashPartitionsSet))
                {
                    HaveNackEvent.Set();
                }
                else if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)(pkt.pktFlashPartitionsSet))
                {
                    HaveAckEvent.Set();
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;


            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                // Reset so the final check sees only a NACK for the last attempt.
                HaveNackEvent.Reset();

                // retry is incremented after the send, so attempts are shown from 0.
                Progress?.Invoke(0, "*C*Sending partitions (" + retry.ToString() + ")...");

                byte[] command = new byte[]{ (byte)pkt.pktFlashPartitionsSet,
                (byte)partitions.Firmware.Address, (byte)(partitions.Firmware.Address >> 8), (byte)(partitions.Firmware.Address >> 16), (byte)(partitions.Firmware.Address >> 24),
                (byte)partitions.Firmware.Length, (byte)(partitions.Firmware.Length >> 8), (byte)(partitions.Firmware.Length >> 16), (byte)(partitions.Firmware.Length >> 24),

                (byte)partitions.Settings.Address, (byte)(partitions.Settings.Address >> 8), (byte)(partitions.Settings.Address >> 16), (byte)(partitions.Settings.Address >> 24),
                (byte)partitions.Settings.Length, (byte)(partitions.Settings.Length >> 8), (byte)(partitions.Settings.Length >> 16), (byte)(partitions.Settings.Length >> 24),

                (byte)partitions.Config1.Address, (byte)(partitions.Config1.Address >> 8), (byte)(partitions.Config1.Address >> 16), (byte)(partitions.Config1.Address >> 24),
                (byte)partitions.Config1.Length, (byte)(partitions.Config1.Length >> 8), (byte)(partitions.Config1.Length >> 16), (byte)(partitions.Config1.Length >> 24),

                (byte)partitions.Config2.Address, (byte)(partitions.Config2.Address >> 8), (byte)(partitions.Config2.Address >> 16), (byte)(partitions.Config2.Address >> 24),
                (byte)partitions.Config2.Length, (byte)(partitions.Config2.Length >> 8), (byte)(partitions.Config2.Length >> 16), (byte)(partitions.Config2.Length >> 24),

                (byte)partitions.Logging.Address, (byte)(partitions.Logging.Address >> 8), (byte)(partitions.Logging.Address >> 16), (byte)(partitions.Logging.Address >> 24),
                (byte)partitions.Logging.Length, (byte)(partitions.Logging.Length >> 8), (byte)(partitions.Logging.Length >> 16), (byte)(partitions.Logging.Length >> 24),
                };
                SerialPort.SendGALLATROPacket(command);
                retry++;

                // WaitAny(pktACK, pktNACK)
                if (System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveAckEvent, HaveNackEvent }, 1000) == 0)
                {
                    // Only an ACK ends the retries.
                    break;
                }
            }

            // Priority: cancellation, then a NACK on the last attempt, then a missing ACK, then
            // success.
            bool res = true;
            if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Request Cancelled");
                res = false;
            }
            else if (HaveNackEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*O*NACK");
                res = false;
            }
            else if (!HaveAckEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*E*Device Unresponsive");
                res = false;
            }
            else
            {
                Progress?.Invoke(100, "*O*Flash partitions set");
                res = true;
            }

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return res;
        }

        /// <summary>
        /// Sends pktSettingsLoadDefaults and waits up to 1 s per attempt for an ACK or NACK naming
        /// it.
        /// </summary>
        public static bool LoadDefaultSettings(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            // Kept in a local so the handler can match ACK and NACK against the same ID.
            pkt command = pkt.pktSettingsLoadDefaults;

            host.ReportProgress(0, "*O*Requesting load default settings...");

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler((sndr, ee) => { Timeout = true; });

            bool HaveNACK = false;
            bool HaveACK = false;

            // Event Handler
            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)command)
                {
                    HaveNACK = true;
                }
                else if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)command)
                {
                    HaveACK = true;
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;


            int retry = 0;
            // Ends on an ACK, a NACK, 5 attempts or cancellation.
            while (!HaveACK && retry < 5 && !host.CancellationPending && !HaveNACK)
            {
                retry++;
                host.ReportProgress(0, "*C*Sending request (" + retry.ToString() + ")...");

                // One-byte request with no arguments.
                byte[] commandBuf = new byte[]{ (byte)command};
                SerialPort.SendGALLATROPacket(commandBuf);

                Timeout = false;
                timer.Interval = 1000;
                timer.Start();

                while (!HaveACK && !HaveNACK && !Timeout)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }
            if (HaveNACK)
            {
                host.ReportProgress(100, "*O*NACK");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }
            if (!HaveACK)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return false;
            }

            host.ReportProgress(100, "*O*Default settings loaded");

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return true;
        }

        // Receive DTP
        public static byte[] DTPReceive(BackgroundWorker host, GALLATROSerialPort SerialPort, byte DTPID)
        {
            // Starts the progress at 0 with no message.
            host.ReportProgress(0);

            // Size from the pktTransHdr, passed to the Action overload as the number of bytes to
            // receive.
            int DataSize = 0;
            var HaveHdrEvent = new System.Threading.ManualResetEvent(false);

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                // Header layout: transfer ID at byte 2, 32-bit size at 3..6; headers for other
                // transfers are ignored.
                if (ee.Data[0] == (byte)(pkt.pktTransHdr))
                {
                    if (ee.Data[2] != DTPID)
                    {
                        return;
                    }
                    DataSize = ee.Data[3] + (ee.Data[4] << 8) + (ee.Data[5] << 16) + (ee.Data[6] << 24);

                    // Send ACK
                    byte[] command = new byte[] { (byte)pkt.pktACK, (byte)pkt.pktTransHdr, DTPID };
                    // ACK layout: pktACK, pktTransHdr, transfer ID.
                    SerialPort.SendGALLATROPacket(command);

                    host.ReportProgress(0, "*C*File header received (FRAME: " + ee.Frame.ToString() + ")");
                    HaveHdrEvent.Set();
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            // Adapter so the transfer reports through the worker.
            Action<int, string> progress = (prog, info) => { host.ReportProgress(prog, info); };

            // Nothing is sent to prompt the header: the device must send it within 1 s of the
            // handler being attached.
            if (!HaveHdrEvent.WaitOne(1000))
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                return null;
            }

            // Removed before delegating, since the Action overload attaches its own handler;
            // CancellationToken.None means cancelling the worker does not stop the transfer.
            SerialPort.GALLATROPacketReceived -= EvtRes;
            return DTPReceive(progress, System.Threading.CancellationToken.None, SerialPort, DTPID, DataSize);
        }
        /// <summary>
        /// Receives Size bytes of transfer DTPID by asking for the first missing range, storing the
        /// blocks that arrive, and repeating until every byte is present or 5 requests in a row
        /// bring nothing; then sends pktTransEOT with the result.
        /// </summary>
        public static byte[] DTPReceive(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort, byte DTPID, int Size)
        {
            Progress?.Invoke(0, null);

            // Sorted by offset and never overlapping; unlike ReadFile, adjacent blocks are not
            // merged, and the gap search walks across them.
            List<FileBlock> blockList = new List<FileBlock>();
            FileBlock received = new FileBlock();
            // Auto-reset, so each successful wait consumes one data signal; received holds only
            // the newest block.
            var HaveDataEvent = new System.Threading.AutoResetEvent(false);
            // Manual-reset so the ACK stays visible across the EOT retries.
            var HaveEOTACKEvent = new System.Threading.ManualResetEvent(false);

            int progress = 0;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                // EOT ACK layout: pktACK, pktTransEOT, transfer ID at byte 2.
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktTransEOT)
                {
                    if (ee.Data[2] != DTPID)
                    {
                        return;
                    }
                    Progress?.Invoke(0, "*C*ACK (EOT) (FRAME: " + ee.Frame.ToString() + ")");
                    HaveEOTACKEvent.Set();
                    return;
                }

                // Data layout: transfer ID at byte 1, 4-byte offset at 2..5, 2-byte length at
                // 6..7, payload from 8.
                if (ee.Data[0] == (byte)(pkt.pktTransData))
                {
                    if (ee.Data[1] != DTPID)
                    {
                        return;
                    }
                    // Packets too short for the 8-byte header are dropped.
                    if (ee.Data.Length < 8)
                    {
                        return;
                    }
                    uint blockOffset = ((uint)ee.Data[2]) + (((uint)ee.Data[3]) << 8) + (((uint)ee.Data[4]) << 16) + (((uint)ee.Data[5]) << 24);
                    int blockLength = ee.Data[6] + (ee.Data[7] << 8);
                    // Drops a packet whose payload is shorter than its length field or that would
                    // reach past Size; the sum is taken in long so a large offset cannot wrap.
                    // Example: Size 1000, offset 900, length 200 is dropped.
                    if (ee.Data.Length < 8 + blockLength || (long)blockOffset + blockLength > Size)
                    {
                        return;
                    }
                    FileBlock block = new FileBlock();
                    block.offset = blockOffset;
                    block.length = (ushort)blockLength;
                    block.data = new byte[blockLength];
                    Buffer.BlockCopy(ee.Data, 8, block.data, 0, (int)block.length);
                    // Replaces any block the main loop has not yet taken; a block lost this way
                    // stays a gap and is asked for again.
                    received = block;
                    HaveDataEvent.Set();

                    Progress?.Invoke(progress, "*C*File data received " + block.offset.ToString() + " - " + (block.offset + block.length).ToString() + "(FRAME: " + ee.Frame.ToString() + ")");
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            // Port closed event
            bool IsPortClosed = false;
            // An InvalidOperationException from the port ends the transfer loop through
            // IsPortClosed.
            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                if (ee.Exception is System.InvalidOperationException)
                    IsPortClosed = true;

                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            // Counts down once per request and is reset to 5 by each data block; a timeout with no
            // budget left ends the transfer.
            int retry = 5;
            // True when a request should be sent: at start, after a request is fully served, and
            // after 500 ms without data.
            bool requestCompleted = true;
            // Unique bytes stored; since blocks are disjoint and inside Size, reaching Size means
            // every byte is present.
            int receivedLength = 0;
            FileBlock req = new FileBlock() { offset = 0, length = 0 };


            while (!cancel.IsCancellationRequested && !IsPortClosed)
            {
                if (requestCompleted)
                {
                    // First-gap search over unmerged blocks. Example: Size 1000 with [0,280) and
                    // [280,560) gives offset 560, length 440.
                    req.offset = 0;
                    req.length = (uint)Size;
                    for (int i = 0; i < blockList.Count; i++)
                    {
                        if (blockList[i].offset == req.offset)
                        {
                            req.offset += blockList[i].length;
                            req.length -= blockList[i].length;
                        }
                        else
                        {
                            req.length = blockList[i].offset - req.offset;
                            break;
                        }
                    }

                    // No gap left means the transfer is complete.
                    if (req.length == 0)
                        break;
                    else if (req.length > REQSIZE)
                        req.length = REQSIZE;

                    // pktDataReq layout: ID, transfer ID, 4-byte offset, 4-byte length, 10 bytes;
                    // the byte SendGALLATROPacket returns is shown as the frame.
                    byte SendFrame = SerialPort.SendGALLATROPacket(new byte[] { (byte)pkt.pktDataReq, DTPID,
                        (byte)(req.offset), (byte)(req.offset >> 8), (byte)(req.offset >> 16), (byte)(req.offset >> 24),
                        (byte)(req.length), (byte)(req.length >> 8), (byte)(req.length >> 16), (byte)(req.length >> 24) });

                    Progress?.Invoke(progress, "*C*Sending data request " + req.offset.ToString() + " - " + (req.offset + req.length).ToString() + " (FRAME: " + SendFrame.ToString() + ")...");
                    // Uses one of the 5 requests allowed without data in between.
                    retry--;
                    requestCompleted = false;

                }
                else if (HaveDataEvent.WaitOne(500))
                {
                    // A block arrived: the request budget is restored, and the block is cloned so
                    // later packets cannot change the stored copy.
                    retry = 5;
                    FileBlock tmp = received.Clone();

                    int Idx = 0;
                    // Idx becomes the first block whose offset is not below the new one, the
                    // insert point that keeps the list sorted.
                    while (Idx < blockList.Count && blockList[Idx].offset < tmp.offset)
                    {
                        Idx++;
                    }
                    // Skip blocks that overlap data already received
                    bool overlaps = (Idx > 0 && (long)blockList[Idx - 1].offset + blockList[Idx - 1].length > tmp.offset)
                        || (Idx < blockList.Count && (long)tmp.offset + tmp.length > blockList[Idx].offset)
                        || (Idx < blockList.Count && blockList[Idx].offset == tmp.offset);
                    // The previous block must end by the new start, the next must start at or
                    // after the new end, and no block may share its start. Example: existing
                    // [0,280) and new [140,420) overlap, so the new block is dropped and [280,420)
                    // stays a gap.
                    if (!overlaps)
                    {
                        blockList.Insert(Idx, tmp);
                        receivedLength += (int)tmp.length;
                    }

                    // Progress only moves up. Example: 560 of 1000 bytes gives 56.
                    int testProg = (receivedLength * 100) / Size;
                    if (testProg > progress)
                    {
                        progress = testProg;
                        Progress?.Invoke(progress, null);
                    }

                    // A block ending where the request ends means the request is served, so the
                    // next gap is asked for.
                    if (tmp.offset + tmp.length == req.offset + req.length)
                    {
                        requestCompleted = true;
                    }
                }
                else
                {
                    // Timeout
                    if (retry <= 0)
                        break;

                    // After 500 ms without data the next request asks again for the first gap,
                    // which includes anything lost.
                    requestCompleted = true;
                }
            }

            // A cancelled transfer returns null without sending an EOT.
            if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Transfer Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return null;
            }
            if (IsPortClosed)
            {
                Progress?.Invoke(100, "*O*Transfer Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return null;
            }

            // Send EOT
            int endRet = 0;
            // endRet 1 tells the device the data is incomplete; the method then returns null.
            if (receivedLength < Size)
            {
                Progress?.Invoke(100, "*E*Device Unresponsive");
                endRet = 1;
            }
            retry = 5;
            // Up to 5 EOT attempts of 500 ms, each waiting for the ACK with this transfer ID.
            while (retry > 0 && !cancel.IsCancellationRequested && !IsPortClosed)
            {
                // pktTransEOT layout: ID, transfer ID, result code.
                byte SendFrame = SerialPort.SendGALLATROPacket(new byte[] { (byte)pkt.pktTransEOT, DTPID, (byte)endRet });
                Progress?.Invoke(progress, "*C*Sending file EOT (REQ: " + (5 - retry).ToString() + ")(FRAME: " + SendFrame.ToString() + ")...");
                retry--;

                if (HaveEOTACKEvent.WaitOne(500))
                {
                    break;
                }
            }

            if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Transfer Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return null;
            }

            byte[] retVal = null;
            // Data is assembled for a complete transfer even when the EOT was never acknowledged.
            if (endRet == 0)
            {
                retVal = new byte[receivedLength];
                for (int i = 0; i < blockList.Count; i++)
                {
                    // Each block is copied to its own offset; since the blocks cover 0..Size
                    // without overlap, every byte of retVal is written exactly once.
                    Array.Copy(blockList[i].data, 0, retVal, blockList[i].offset, blockList[i].data.Length);
                }
            }

            // Reported on every path that reaches here; a null return marks an incomplete
            // transfer.
            Progress?.Invoke(100, "*O*Transfer complete");
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return retVal;
        }

        // DTP Transfer
        public static DTPResultEnum DTPProvide(BackgroundWorker host, GALLATROSerialPort SerialPort, byte DTPID, byte[] Data)
        {
            // Starts the progress at 0 with no message.
            host.ReportProgress(0);

            // Polling design as in WriteFile: one timer, 500 ms per header attempt, then 10 s
            // restarted by each data request and each chunk.
            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            System.Timers.ElapsedEventHandler elHand = new ElapsedEventHandler((sndr, ee) => { Timeout = true; });
            timer.Elapsed += elHand;

            bool HaveHdrACK = false;
            bool HaveCancelled = false;
            bool newData = false;
            int startOffset = -1;
            int endOffset = -1;
            // Null until the device sends pktTransEOT; its code byte, cast to DTPResultEnum,
            // becomes the result.
            DTPResultEnum? EOT = null;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                // Header ACK layout: pktACK, pktTransHdr, transfer ID at byte 2.
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktTransHdr)
                {
                    if (ee.Data[2] != DTPID)
                    {
                        return;
                    }
                    host.ReportProgress(0, "*C*ACK (pktTransHdr)(FRAME: " + ee.Frame.ToString() + ")");
                    HaveHdrACK = true;
                }
                else if (ee.Data[0] == (byte)(pkt.pktDataReq))
                {
                    if (ee.Data[1] != DTPID)
                    {
                        return;
                    }
                    // Requests shorter than 10 bytes are dropped.
                    if (ee.Data.Length < 10)
                    {
                        return;
                    }
                    uint reqStart = ((uint)ee.Data[2]) + (((uint)ee.Data[3]) << 8) + (((uint)ee.Data[4]) << 16) + (((uint)ee.Data[5]) << 24);
                    uint reqLength = ((uint)ee.Data[6]) + (((uint)ee.Data[7]) << 8) + (((uint)ee.Data[8]) << 16) + (((uint)ee.Data[9]) << 24);
                    // A range reaching past Data is dropped; the ulong sum cannot wrap. Example:
                    // 1000 bytes of Data with start 900 and length 200 is ignored.
                    if ((ulong)reqStart + reqLength > (ulong)Data.Length)
                    {
                        return;
                    }

                    // Each accepted request restarts the 10 s countdown.
                    timer.Interval = 10000;
                    timer.Start();
                    Timeout = false;

                    startOffset = (int)reqStart;
                    // endOffset is exclusive; both values fit in int because the range lies inside
                    // Data.
                    endOffset = (int)(reqStart + reqLength);
                    host.ReportProgress(0, "*C*Data request received " + startOffset.ToString() + " - " + endOffset.ToString() + "(FRAME: " + ee.Frame.ToString() + ")");

                    // Set last, after both offsets, so the send loop reads a complete range.
                    newData = true;
                }
                else if (ee.Data[0] == (byte)(pkt.pktTransEOT))
                {
                    if (ee.Data[1] != DTPID)
                    {
                        return;
                    }
                    // Result code at byte 2; the EOT is acknowledged with pktACK and the EOT
                    // packet ID, without the transfer ID.
                    EOT = (DTPResultEnum)ee.Data[2];
                    host.ReportProgress(0, "*C*Transfer EOT received (FRAME: " + ee.Frame.ToString() + ")");
                    SerialPort.SendGALLATROPacket(new byte[2] { (byte)pkt.pktACK, ee.Data[0] });
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Up to 5 header attempts of 500 ms; only the ACK or cancellation ends them early.
            while (!HaveHdrACK && retry < 5 && !host.CancellationPending && !HaveCancelled)
            {
                // pktTransHdr layout: ID, DTPVERSION, transfer ID, 4-byte data length, 7 bytes.
                byte[] command = new byte[] { (byte)pkt.pktTransHdr, DTPVERSION, DTPID, (byte)(Data.Length), (byte)(Data.Length >> 8), (byte)(Data.Length >> 16), (byte)(Data.Length >> 24) };
                byte SendFrame = SerialPort.SendGALLATROPacket(command);
                host.ReportProgress(0, "*C*Sending file header (REQ: " + retry.ToString() + ")(FRAME: " + SendFrame.ToString() + "...");
                retry++;

                Timeout = false;
                timer.Interval = 500;
                timer.Start();

                while (!HaveHdrACK && !Timeout)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (!HaveHdrACK)
            {
                host.ReportProgress(100, "*O*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed += elHand;
                return DTPResultEnum.Timeout;
            }

            // As in WriteFile, this countdown keeps running because HaveHdrACK is already true, so
            // the first data request must arrive within 500 ms or the loop below stops on Timeout.
            Timeout = false;
            timer.Interval = 500;
            timer.Start();
            int progress = 0;
            while (!HaveHdrACK && !Timeout)
            {
                System.Threading.Thread.Sleep(1);
            }

            // HaveHdrACK is true here, so this runs until an EOT, cancellation, or the timeout
            // check below.
            while (!HaveHdrACK || (EOT == null && !host.CancellationPending))
            {
                // A pass without a new request sends nothing and goes straight to the timeout
                // check.
                int offset = 0;
                int end = 0;

                if (newData)
                {
                    newData = false;
                    offset = startOffset;
                    end = endOffset;
                }

                // Sends the range in order; a newer request sets newData and cuts this one short.
                while (offset < end && !host.CancellationPending && !newData)
                {
                    int payloadLength = end - offset;
                    if (payloadLength > 280)
                        payloadLength = 280;

                    // pktTransData layout: ID, transfer ID, 4-byte offset, 2-byte length, payload,
                    // 8 header bytes, the layout DTPReceive parses; chunks are capped at 280
                    // bytes.
                    byte[] command = new byte[payloadLength + 8];

                    command[0] = (byte)pkt.pktTransData;
                    command[1] = (byte)(DTPID);
                    command[2] = (byte)(offset);
                    command[3] = (byte)(offset >> 8);
                    command[4] = (byte)(offset >> 16);
                    command[5] = (byte)(offset >> 24);
                    command[6] = (byte)(payloadLength);
                    command[7] = (byte)(payloadLength >> 8);

                    for (int i = 0; i < payloadLength; i++)
                        command[8 + i] = Data[offset++];
                    byte SendFrame = SerialPort.SendGALLATROPacket(command);

                    // Example: 560 of 1000 bytes sent gives 56.
                    progress = (offset * 100) / Data.Length;
                    host.ReportProgress(progress, "*C*Sending file data " + (offset - payloadLength).ToString() + " - " + offset.ToString() + "(FRAME: " + SendFrame.ToString() + ")...");

                    // Each chunk restarts the 10 s countdown, so the timeout measures silence
                    // after the last chunk.
                    timer.Interval = 10000;
                    timer.Start();
                    Timeout = false;

                    System.Threading.Thread.Sleep(1);
                }

                // Device is not responding or appears to have completed the transfer
                // Exit and terminate the transfer
                if (Timeout)
                    break;
            }

            // The device's EOT code is the result, even if cancellation or a timeout also
            // occurred.
            if (EOT != null)
            {
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed += elHand;
                return (DTPResultEnum)EOT;
            }
            else if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Transfer cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed += elHand;
                return DTPResultEnum.Cancelled;
            }
            else if (Timeout)
            {
                host.ReportProgress(100, "*O*Device unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed += elHand;
                return DTPResultEnum.Timeout;
            }

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            timer.Elapsed += elHand;
            return DTPResultEnum.OK;
        }
        /// <summary>
        /// Serves the device's data requests for transfer DTPID; it sends no header and starts by
        /// waiting for the first request, ending when the device sends pktTransEOT or stays silent
        /// for 10 s.
        /// </summary>
        public static DTPResultEnum DTPProvide(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort, byte DTPID, byte[] Data)
        {
            Progress?.Invoke(0, null);

            int prog = 0;
            var HaveDataEvent = new System.Threading.ManualResetEvent(false);
            // Keep-alive: each pktTransMaintain for this transfer starts a new 10 s wait, so the
            // device can pause longer than 10 s without the transfer ending.
            var HaveMaintainEvent = new System.Threading.ManualResetEvent(false);
            int startOffset = -1;
            int endOffset = -1;

            var HaveEOTEvent = new System.Threading.ManualResetEvent(false);
            DTPResultEnum? EOT = null;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktDataReq))
                {
                    if (ee.Data[1] != DTPID)
                    {
                        return;
                    }
                    if (ee.Data.Length < 10)
                    {
                        return;
                    }
                    // Offset from bytes 2..5 and length from 6..9, read through the ToUInt32
                    // extension.
                    uint reqStart = ee.Data.ToUInt32(2, false);
                    uint reqLength = ee.Data.ToUInt32(6, false);
                    if ((ulong)reqStart + reqLength > (ulong)Data.Length)
                    {
                        return;
                    }
                    // The int casts hold because the range was checked against Data.Length above.
                    startOffset = (int)reqStart;
                    endOffset = (int)(reqStart + reqLength);

                    // Set after both offsets are stored.
                    HaveDataEvent.Set();
                    Progress?.Invoke(prog, "*C*Data request received " + startOffset.ToString() + " - " + endOffset.ToString() + "(FRAME: " + ee.Frame.ToString() + ")");
                }
                else if (ee.Data[0] == (byte)(pkt.pktTransMaintain))
                {
                    if (ee.Data[1] != DTPID)
                    {
                        return;
                    }
                    HaveMaintainEvent.Set();
                    Progress?.Invoke(prog, "*C*Data maintain connection received " + startOffset.ToString() + " - " + endOffset.ToString() + "(FRAME: " + ee.Frame.ToString() + ")");
                }
                else if (ee.Data[0] == (byte)(pkt.pktTransEOT))
                {
                    if (ee.Data[1] != DTPID)
                    {
                        return;
                    }
                    // Result code from byte 2.
                    EOT = (DTPResultEnum)ee.Data[2];
                    HaveEOTEvent.Set();
                    Progress?.Invoke(prog, "*C*Transfer EOT received (FRAME: " + ee.Frame.ToString() + ")");
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            // Each pass waits up to 10 s; silence that long ends the transfer.
            while (!cancel.IsCancellationRequested)
            {
                // WaitAny(pktEOT, pktDataReq, pktTransMaintain)
                int wres = System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveEOTEvent, HaveDataEvent, HaveMaintainEvent }, 10000);
                // Index order sets priority: EOT first, then a data request, then a keep-alive.
                if(wres == (int)System.Threading.WaitHandle.WaitTimeout)
                {
                    // Timeout
                    break;
                }
                else if(wres == 0)
                {
                    // EOT
                    SerialPort.SendGALLATROPacket(new byte[] { (byte)pkt.pktACK, (byte)pkt.pktTransEOT });
                    // The EOT was acknowledged with pktACK and pktTransEOT just above; the method
                    // then returns the device's code.
                    break;
                }
                else if(wres == 2)
                {
                    // Keep alive
                    HaveMaintainEvent.Reset();
                }
                else
                {
                    // Block Req

                    HaveDataEvent.Reset();

                    // The event was reset before these reads, so a request arriving during the
                    // send loop ends it and is served next.
                    int offset = startOffset;
                    int end = endOffset;

                    // Stops at the range end, on cancellation, or when a newer request has been
                    // signalled.
                    while (offset < end && !cancel.IsCancellationRequested && !HaveDataEvent.WaitOne(0))
                    {
                        int payloadLength = end - offset;
                        if (payloadLength > 280)
                            payloadLength = 280;

                        // Same 8-byte header layout as the BackgroundWorker overload; chunks are
                        // capped at 280 bytes.
                        byte[] command = new byte[payloadLength + 8];

                        command[0] = (byte)pkt.pktTransData;
                        command[1] = (byte)(DTPID);

                        command[2] = (byte)(offset);
                        command[3] = (byte)(offset >> 8);
                        command[4] = (byte)(offset >> 16);
                        command[5] = (byte)(offset >> 24);
                        command[6] = (byte)(payloadLength);
                        command[7] = (byte)(payloadLength >> 8);

                        for (int i = 0; i < payloadLength; i++)
                            command[8 + i] = Data[offset + i];

                        byte SendFrame = SerialPort.SendGALLATROPacket(command);

                        offset += payloadLength;
                        // prog is also used by the handler's messages. Example: 560 of 1000 bytes
                        // sent gives 56.
                        prog = (offset * 100) / Data.Length;
                        Progress?.Invoke(prog, "*C*Sending file data " + (offset - payloadLength).ToString() + " - " + offset.ToString() + "(FRAME: " + SendFrame.ToString() + ")...");

                        System.Threading.Thread.Sleep(1);
                    }
                }
            }

            // The EOT code decides the result even if the token was also cancelled.
            if (EOT.HasValue)
            {
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return (DTPResultEnum)EOT;
            }
            else if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Transfer cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return DTPResultEnum.Cancelled;
            }
            else
            {
                Progress?.Invoke(100, "*O*Device unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return DTPResultEnum.Timeout;
            }
        }

        // Screenshot
        public static byte Screenshot(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            // Requests a screenshot and returns the transfer ID from the device's ACK, from which
            // the image data can then be received.
            host.ReportProgress(0);

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            System.Timers.ElapsedEventHandler elHand = new ElapsedEventHandler((sndr, ee) => { Timeout = true; });
            timer.Elapsed += elHand;

            bool IsProcessing = false;
            bool HaveCapACK = false;
            // Starting value 255 is returned unchanged when no ACK arrives; otherwise the transfer
            // ID from byte 3 of the ACK.
            byte DTPID = 255;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktScreenShotReq)
                {
                    host.ReportProgress(0, "*C*ACK (pktScreenShotReq)");
                    DTPID = ee.Data[3];
                    HaveCapACK = true;
                }
                IsProcessing = false;
            });

            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Up to 5 one-byte requests with a 1 s wait each; only the ACK ends them early.
            while (!HaveCapACK && retry < 5 && !host.CancellationPending)
            {
                // retry is shown before being incremented, so attempts are shown from 0.
                host.ReportProgress(0, "*C*Sending capture request (REQ:" + retry.ToString() + ")...");
                retry++;

                byte[] command = new byte[] { (byte)pkt.pktScreenShotReq };
                SerialPort.SendGALLATROPacket(command);

                Timeout = false;
                timer.Interval = 1000;
                timer.Start();

                while (!HaveCapACK && (!Timeout || IsProcessing))
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            // Returns DTPID as it stands, which may already hold an ID if the ACK arrived before
            // cancellation.
            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return DTPID;
            }
            if (!HaveCapACK)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return DTPID;
            }

            host.ReportProgress(100);
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return DTPID;
        }

        /// <summary>
        /// Asks for the module hierarchy and returns the transfer ID from the ACK, or 255 when the
        /// request is rejected or unanswered.
        /// </summary>
        public static byte GetModuleHierarchy(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            host.ReportProgress(0);

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            System.Timers.ElapsedEventHandler elHand = new ElapsedEventHandler((sndr, ee) => { Timeout = true; });
            timer.Elapsed += elHand;

            bool IsProcessing = false;
            bool HaveACK = false;
            bool HaveNACK = false;
            byte DTPID = 255;
            // NACK reason from byte 3.
            byte NACKVal = 0;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktModuleHierarchyReq)
                {
                    host.ReportProgress(0, "*C*ACK (pktModuleHierarchyReq)");
                    DTPID = ee.Data[3];
                    HaveACK = true;
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)pkt.pktModuleHierarchyReq)
                {
                    host.ReportProgress(0, "*C*NACK (pktModuleHierarchyReq) (ERROR: " + ee.Data[2].ToString() + ")");
                    NACKVal = ee.Data[3];
                    HaveNACK = true;
                }
                IsProcessing = false;
            });

            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Ends on an ACK, a NACK, 5 attempts or cancellation.
            while (!HaveACK && retry < 5 && !host.CancellationPending && !HaveNACK)
            {
                // One-byte request; the byte SendGALLATROPacket returns is shown as the frame.
                byte SendFrame = SerialPort.SendGALLATROPacket(new byte[] { (byte)pkt.pktModuleHierarchyReq });
                host.ReportProgress(0, "*C*Sending module hierarchy request (REQ:" + retry.ToString() + ")(FRAME: " + SendFrame.ToString() + ")...");
                retry++;

                Timeout = false;
                timer.Interval = 1000;
                timer.Start();

                while (!HaveACK && (!Timeout || IsProcessing) && !HaveNACK)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return DTPID;
            }

            // Reason codes: 1 is reported as an allocation error, 2 as no configuration; other
            // codes add no text.
            if (HaveNACK)
            {
                string errVal = "*E*NACK";
                if(NACKVal == 1)
                {
                    errVal += ": Allocation Error";
                }
                else if (NACKVal == 2)
                {
                    errVal += ": No Configuration";
                }
                host.ReportProgress(100, errVal);
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                // A rejected request always yields 255, whatever DTPID held.
                return 255;
            }

            if (!HaveACK)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return DTPID;
            }

            host.ReportProgress(100);
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            timer.Elapsed -= elHand;
            return DTPID;
        }

        /// <summary>
        /// Asks for the data of one module and returns the transfer ID from the ACK, or 255 when
        /// rejected or unanswered.
        /// </summary>
        public static byte GetModuleData(BackgroundWorker host, GALLATROSerialPort SerialPort, ushort moduleID)
        {
            host.ReportProgress(0);

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            System.Timers.ElapsedEventHandler elHand = new ElapsedEventHandler((sndr, ee) => { Timeout = true; });
            timer.Elapsed += elHand;

            bool IsProcessing = false;
            bool HaveACK = false;
            bool HaveNACK = false;
            byte DTPID = 255;
            byte NACKVal = 0;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktModuleReq)
                {
                    host.ReportProgress(0, "*C*ACK (pktModuleReq)");
                    DTPID = ee.Data[3];
                    HaveACK = true;
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)pkt.pktModuleReq)
                {
                    host.ReportProgress(0, "*C*NACK (pktModuleReq) (ERROR: " + ee.Data[2].ToString() + ")");
                    NACKVal = ee.Data[3];
                    HaveNACK = true;
                }
                IsProcessing = false;
            });

            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (!HaveACK && retry < 5 && !host.CancellationPending && !HaveNACK)
            {
                // Request: ID and 16-bit little-endian module ID, 3 bytes.
                byte SendFrame = SerialPort.SendGALLATROPacket(new byte[] { (byte)pkt.pktModuleReq, (byte)moduleID, (byte)(moduleID >> 8) });
                host.ReportProgress(0, "*C*Sending module data request (REQ:" + retry.ToString() + ")(FRAME: " + SendFrame.ToString() + ")...");
                retry++;

                Timeout = false;
                timer.Interval = 1000;
                timer.Start();

                while (!HaveACK && (!Timeout || IsProcessing) && !HaveNACK)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return DTPID;
            }

            // Reason codes: 1 is reported as no configuration, 2 as module ID not found.
            if (HaveNACK)
            {
                string errVal = "*E*NACK";
                if (NACKVal == 1)
                {
                    errVal += ": No Configuration";
                }
                else if (NACKVal == 2)
                {
                    errVal += ": Module ID not found";
                }
                host.ReportProgress(100, errVal);
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return 255;
            }

            if (!HaveACK)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return DTPID;
            }

            host.ReportProgress(100);
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            timer.Elapsed -= elHand;
            return DTPID;
        }

        /// <summary>
        /// Same exchange as GetModuleData, but with the one-byte pktModuleJSONReq and no module ID.
        /// </summary>
        public static byte GetJSONModuleData(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            host.ReportProgress(0);

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            System.Timers.ElapsedEventHandler elHand = new ElapsedEventHandler((sndr, ee) => { Timeout = true; });
            timer.Elapsed += elHand;

            bool IsProcessing = false;
            bool HaveACK = false;
            bool HaveNACK = false;
            byte DTPID = 255;
            byte NACKVal = 0;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktModuleJSONReq)
                {
                    host.ReportProgress(0, "*C*ACK (pktModuleJSONReq)");
                    DTPID = ee.Data[3];
                    HaveACK = true;
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)pkt.pktModuleJSONReq)
                {
                    host.ReportProgress(0, "*C*NACK (pktModuleJSONReq) (ERROR: " + ee.Data[2].ToString() + ")");
                    NACKVal = ee.Data[3];
                    HaveNACK = true;
                }
                IsProcessing = false;
            });

            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (!HaveACK && retry < 5 && !host.CancellationPending && !HaveNACK)
            {
                // One-byte request; the byte SendGALLATROPacket returns is shown as the frame.
                byte SendFrame = SerialPort.SendGALLATROPacket(new byte[] { (byte)pkt.pktModuleJSONReq });
                host.ReportProgress(0, "*C*Sending module data request (REQ:" + retry.ToString() + ")(FRAME: " + SendFrame.ToString() + ")...");
                retry++;

                Timeout = false;
                timer.Interval = 1000;
                timer.Start();

                while (!HaveACK && (!Timeout || IsProcessing) && !HaveNACK)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return DTPID;
            }

            if (HaveNACK)
            {
                string errVal = "*E*NACK";
                if (NACKVal == 1)
                {
                    errVal += ": No Configuration";
                }
                else if (NACKVal == 2)
                {
                    errVal += ": Module ID not found";
                }
                host.ReportProgress(100, errVal);
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return 255;
            }

            if (!HaveACK)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return DTPID;
            }

            host.ReportProgress(100);
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            timer.Elapsed -= elHand;
            return DTPID;
        }

        /// <summary>
        /// Sends pktLogsClear with argument 0 and returns true without waiting for a reply.
        /// </summary>
        public static bool EraseLogs(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            host.ReportProgress(0);
            
            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;


            // Second byte 0 here; EraseLogInfo sends 1 and Log sends 2 under the same packet ID.
            SerialPort.SendGALLATROPacket(new byte[] { (byte)pkt.pktLogsClear, 0 });

            host.ReportProgress(100);
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;

            return true;
        }

        /// <summary>
        /// Same as EraseLogs with argument byte 1; no reply is awaited and the result is always
        /// true.
        /// </summary>
        public static bool EraseLogInfo(BackgroundWorker host, GALLATROSerialPort SerialPort)
        {
            host.ReportProgress(0);
            
            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            // Second byte 1, where EraseLogs sends 0.
            SerialPort.SendGALLATROPacket(new byte[] { (byte)pkt.pktLogsClear, 1 });

            host.ReportProgress(100);
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;

            return true;
        }

        /// <summary>
        /// Requests up to count unread log entries: first waits for the request to be acknowledged,
        /// then up to 10 s for the pktLogsRet packet holding the entries.
        /// </summary>
        public static LogEntry[] GetUnReadLogs(BackgroundWorker host, GALLATROSerialPort SerialPort, byte count)
        {
            host.ReportProgress(0);

            // Null until a pktLogsRet packet is decoded.
            LogEntry[] unreadLogs = null;
            int progress = 0;

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            System.Timers.ElapsedEventHandler elHand = new ElapsedEventHandler((sndr, ee) => { Timeout = true; });
            timer.Elapsed += elHand;

            // IsACK ends the request phase, IsNACK fails the call, IsLogsRet ends the data phase.
            bool IsACK = false;
            bool IsNACK = false;
            bool IsLogsRet = false;
            bool IsProcessing = false;

            // Event Handler
            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)(pkt.pktLogsReq))
                {
                    host.ReportProgress(progress, "*C*ACK (pktLogsReq)");
                    IsACK = true;
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)(pkt.pktLogsReq))
                {
                    host.ReportProgress(progress, "*C*NACK (pktLogsReq) (ERROR: "+ ee.Data[2].ToString() + ")");
                    IsNACK = true;
                }
                else if (ee.Data[0] == (byte)(pkt.pktLogsRet))
                {
                    host.ReportProgress(progress, "*C*pktLogsRet");

                    int logIndex = 0;
                    // pktLogsRet layout: entry count at byte 1, entries from byte 2. Each entry
                    // holds its own total length in its sixth byte, and that many bytes, length
                    // byte included, are copied into the entry.
                    unreadLogs = new LogEntry[ee.Data[1]];
                    int idx = 2;
                    while(idx < ee.Data.Length)
                    {
                        // Example: an entry starting at index 2 whose byte 7 is 12 spans bytes
                        // 2..13, and the next entry starts at 14.
                        byte Length = ee.Data[idx + 5];
                        unreadLogs[logIndex] = new LogEntry(Length);
                        Array.Copy(ee.Data, idx, unreadLogs[logIndex].Data, 0, Length);
                        idx += Length;
                        logIndex++;
                    }

                    // Set after every entry is copied and never cleared, so a reply arriving with
                    // or before the ACK is still used.
                    IsLogsRet = true;
                }
                IsProcessing = false;
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Stops on an ACK, cancellation or 5 attempts; once a NACK has arrived IsNACK stays
            // set, so each remaining attempt sends without waiting.
            while (retry < 5 && !host.CancellationPending && !IsACK)
            {
                // Request: ID, count and a zero byte, 3 bytes.
                byte SendFrame = SerialPort.SendGALLATROPacket(new byte[]{ (byte)pkt.pktLogsReq, (byte)count, (byte)0});
                host.ReportProgress(progress, "*C*Sending logs request (REQ:" + retry.ToString() + ")(FRAME: " + SendFrame.ToString() + ")...");
                retry++;

                Timeout = false;
                timer.Interval = 1000;
                timer.Start();

                while (!IsACK && (!Timeout || IsProcessing) && !IsNACK)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            // Any NACK fails the call with null and is checked before anything else.
            if (IsNACK)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return null;
            }
            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*E*Log request cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return null;
            }

            // Second phase: up to 10 s for the log packet, counted from the end of the request
            // phase.
            Timeout = false;
            timer.Interval = 10000;
            timer.Start();

            // Waits past the timeout only while a packet is being decoded.
            while (!host.CancellationPending && !IsLogsRet && (!Timeout || IsProcessing))
            {
                System.Threading.Thread.Sleep(1);
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*E*Log request cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return null;
            }
            if (!IsLogsRet)
            {
                host.ReportProgress(100, "*E*Log request timeout");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return null;
            }

            host.ReportProgress(100);
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            timer.Elapsed -= elHand;
            return unreadLogs;
        }

        /// <summary>
        /// Sends one log record to the device and returns true without waiting for a reply.
        /// </summary>
        public static bool Log(GALLATROSerialPort serialPort, ushort moduleID, byte moduleType, byte[] logData)
        {
            // Layout: pktLogsClear, 2, data length, 16-bit module ID, module type, then logData, 6
            // header bytes; the length byte holds only the low 8 bits of logData.Length. Example:
            // 10 bytes for module 0x0102 start 0A 02 01 before the type byte.
            byte[] buf = new byte[6 + logData.Length];
            buf[0] = (byte)pkt.pktLogsClear;
            buf[1] = (byte)2;
            buf[2] = (byte)(logData.Length);
            buf[3] = (byte)moduleID;
            buf[4] = (byte)(moduleID >> 8);
            buf[5] = moduleType;
            for (int i = 0; i < logData.Length; i++)
                buf[6 + i] = logData[i];

            serialPort.SendGALLATROPacket(buf);

            return true;
        }

        /// <summary>
        /// Asks the device to mark the given log IDs as read and waits for an ACK, or a NACK with a
        /// reason code.
        /// </summary>
        public static bool MarkLogsAsRead(BackgroundWorker host, GALLATROSerialPort SerialPort, uint[] ids)
        {
            host.ReportProgress(0);
            int progress = 0;

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            System.Timers.ElapsedEventHandler elHand = new ElapsedEventHandler((sndr, ee) => { Timeout = true; });
            timer.Elapsed += elHand;

            bool IsACK = false;
            bool IsNACK = false;
            byte NACKVal = 0;
            bool IsProcessing = false;

            // Event Handler
            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)(pkt.pktLogsRead))
                {
                    host.ReportProgress(progress, "*C*ACK (pktLogsMarkRead)");
                    IsACK = true;
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)(pkt.pktLogsRead))
                {
                    host.ReportProgress(progress, "*C*NACK (pktLogsMarkRead) (FRAME: "+ ee.Data[2].ToString() + ") (ERROR: " + ee.Data[3].ToString() + ")");
                    NACKVal = ee.Data[3];
                    IsNACK = true;
                }
                IsProcessing = false;
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Ends on an ACK, a NACK, 5 attempts or cancellation.
            while (retry < 5 && !host.CancellationPending && !IsACK && !IsNACK)
            {
                // Buffer: ID, count, then each ID as 4 little-endian bytes; 3 IDs make 14 bytes,
                // and the count byte holds only the low 8 bits of ids.Length.
                byte[] buffer = new byte[ids.Length * 4 + 2];

                int index = 0;
                buffer[index++] = (byte)(pkt.pktLogsRead);
                buffer[index++] = (byte)(ids.Length);
                for (int i = 0; i < ids.Length; i++)
                {
                    buffer[index++] = (byte)(ids[i] >> 0);
                    buffer[index++] = (byte)(ids[i] >> 8);
                    buffer[index++] = (byte)(ids[i] >> 16);
                    buffer[index++] = (byte)(ids[i] >> 24);
                }

                byte sndframe = SerialPort.SendGALLATROPacket(buffer);

                host.ReportProgress(progress, "*C*Sending mark request (REQ:" + retry.ToString() + ")(FRAME: " + sndframe.ToString() + ")...");
                retry++;

                Timeout = false;
                timer.Interval = 1000;
                timer.Start();

                while (!IsACK && (!Timeout || IsProcessing) && !IsNACK)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            // Reason codes: 1 busy, 2 request zero, 3 no unmarked logs; any other code fails
            // without a message.
            if(IsNACK)
            {
                // Busy
                if(NACKVal == 1)
                {
                    host.ReportProgress(100, "*E*Mark Control Busy");
                }
                // RequestZero;
                else if (NACKVal == 2)
                {
                    host.ReportProgress(100, "*E*Request Zero");
                }
                // Zero Unmarked Logs
                else if (NACKVal == 3)
                {
                    host.ReportProgress(100, "*E*0 Unmarked Logs");
                }

                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return false;
            }
            // Cancellation only matters if no ACK arrived; an acknowledged request is reported as
            // done.
            if (host.CancellationPending && !IsACK)
            {
                host.ReportProgress(100, "*E*Log request cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return false;
            }

            if (!IsACK)
            {
                host.ReportProgress(100, "*E*Device unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return false;
            }

            host.ReportProgress(100);
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            timer.Elapsed -= elHand;
            return true;
        }


        // Get Flash Data
        public static byte GetFlashData(BackgroundWorker host, GALLATROSerialPort SerialPort, uint address, uint length)
        {
            // Starts the progress at 0 with no message.
            host.ReportProgress(0);

            bool Timeout = false;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.AutoReset = false;
            System.Timers.ElapsedEventHandler elHand = new ElapsedEventHandler((sndr, ee) => { Timeout = true; });
            timer.Elapsed += elHand;

            bool IsProcessing = false;
            bool HaveACK = false;
            // Stays 255 unless an ACK supplies a transfer ID from byte 3.
            byte DTPID = 255;

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                IsProcessing = true;
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktFlashDataReq)
                {
                    host.ReportProgress(0, "*C*ACK (pktFlashDataReq)");
                    DTPID = ee.Data[3];
                    HaveACK = true;
                }
                IsProcessing = false;
            });

            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                host.ReportProgress(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            // Up to 5 attempts of 1 s; only an ACK for pktFlashDataReq ends a wait early.
            while (!HaveACK && retry < 5 && !host.CancellationPending)
            {


                host.ReportProgress(0, "*C*Sending flash data request (REQ:" + retry.ToString() + ")...");
                retry++;

                // Request: ID, 4-byte address, 4-byte length, 9 bytes.
                SerialPort.SendGALLATROPacket(new byte[] { (byte)pkt.pktFlashDataReq, (byte)address, (byte)(address >> 8), (byte)(address >> 16), (byte)(address >> 24), (byte)length, (byte)(length >> 8), (byte)(length >> 16), (byte)(length >> 24) });

                Timeout = false;
                timer.Interval = 1000;
                timer.Start();

                while (!HaveACK && (!Timeout || IsProcessing))
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            if (host.CancellationPending)
            {
                host.ReportProgress(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return DTPID;
            }
            if (!HaveACK)
            {
                host.ReportProgress(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                timer.Elapsed -= elHand;
                return DTPID;
            }

            host.ReportProgress(100);
            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            return DTPID;
        }

        // Send File Request V3
        public static (byte DTPID, int size) GetFileV3(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort, uint fileID)
        {
            // Starts the progress at 0 with no message.
            Progress?.Invoke(0, null);

            // 255 until an ACK or NACK sets it from byte 3.
            byte DTPID = 255;
            var HaveACKEvent = new System.Threading.ManualResetEvent(false);
            var HaveNACKEvent = new System.Threading.ManualResetEvent(false);
            // Size from the pktTransHdr; stays 0 if no header arrives.
            int size = 0;
            var HaveHdrEvent = new System.Threading.ManualResetEvent(false);


            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktFileV3Req)
                {
                    Progress?.Invoke(0, "*C*ACK (pktFileV3Req)");
                    DTPID = ee.Data[3];
                    HaveACKEvent.Set();
                }
                else if (ee.Data[0] == (byte)(pkt.pktNACK) && ee.Data[1] == (byte)pkt.pktFileV3Req)
                {
                    Progress?.Invoke(0, "*C*NACK (pktFileV3Req)");
                    DTPID = ee.Data[3];
                    HaveNACKEvent.Set();
                }
                else if (ee.Data[0] == (byte)(pkt.pktTransHdr))
                {
                    // Received File Header, store and send ACK
                    if (ee.Data[2] != DTPID)
                    {
                        return;
                    }
                    // Header: transfer ID at byte 2, 32-bit size at 3..6. It is compared with the
                    // ID from the ACK, so a header handled before the ACK does not match and is
                    // ignored.
                    size = ((int)ee.Data[3]) + (((int)ee.Data[4]) << 8) + (((int)ee.Data[5]) << 16) + (((int)ee.Data[6]) << 24);
                    // Header ACK: pktACK, pktTransHdr, transfer ID.
                    SerialPort.SendGALLATROPacket(new byte[] { (byte)pkt.pktACK, (byte)pkt.pktTransHdr, DTPID });
                    Progress?.Invoke(0, "*C*pktTransHdr");

                    HaveHdrEvent.Set();
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                // Request: ID and 4-byte little-endian file ID, 5 bytes.
                SerialPort.SendGALLATROPacket(new byte[]{ (byte)pkt.pktFileV3Req, (byte)fileID, (byte)(fileID >> 8), (byte)(fileID >> 16), (byte)(fileID >> 24) });
                Progress?.Invoke(0, "*C*Sending file request (REQ:" + retry.ToString() + ")...");
                retry++;

                // WaitAny(pktACK, pktNACK)
                if (System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveACKEvent, HaveNACKEvent }, 1000) != (int)System.Threading.WaitHandle.WaitTimeout)
                {
                    // Either an ACK or a NACK ends the attempts; only a timeout leads to another.
                    break;
                }
            }

            if(cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return (DTPID, size);
            }

            // A NACK leaves HaveACKEvent unset and is reported as unresponsive.
            if (!HaveACKEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return (DTPID, size);
            }

            // The header may already have arrived; this waits up to 1 s more for it.
            HaveHdrEvent.WaitOne(1000);
            if(!HaveHdrEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*E*Device Unresponsive");
            }
            else
            {
                Progress?.Invoke(100, null);
            }

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            // Returns the ID and size whatever happened; a size of 0 marks a missing header.
            return (DTPID, size);
        }

        /// <summary>
        /// Asks the device to stop the processes given and returns the set the device reports as
        /// stopped, or 0 on failure.
        /// </summary>
        public static StoppableProcessesEnum StopProcesses(Action<int, string> Progress, System.Threading.CancellationToken cancel, GALLATROSerialPort SerialPort, StoppableProcessesEnum processes)
        {
            Progress?.Invoke(0, null);

            // Null until the ACK supplies the stopped set.
            StoppableProcessesEnum? stoppedProcesses = null;
            var HaveACKEvent = new System.Threading.ManualResetEvent(false);

            var EvtRes = new EventHandler<GALLATROPacketEventArgs>((snd, ee) =>
            {
                if (ee.Data[0] == (byte)(pkt.pktACK) && ee.Data[1] == (byte)pkt.pktProcessesDisable)
                {
                    Progress?.Invoke(0, "*C*ACK (pktProcessesDisable)");
                    // Stopped set from byte 3 of the ACK.
                    stoppedProcesses = (StoppableProcessesEnum)ee.Data[3];
                    HaveACKEvent.Set();
                }
            });
            SerialPort.GALLATROPacketReceived += EvtRes;

            var pktErr = new EventHandler<ErrorEventArgs>((snd, ee) =>
            {
                Progress?.Invoke(100, "*E*" + ee.Message);
                OBNOVO.Logging.WriteLogAsync(ee.Exception, 2);
            });
            SerialPort.ErrorOccurred += pktErr;

            int retry = 0;
            while (retry < 5 && !cancel.IsCancellationRequested)
            {
                // Request: ID and processes as one byte, so only the low 8 bits of the enum value
                // are sent.
                SerialPort.SendGALLATROPacket(new byte[] { (byte)pkt.pktProcessesDisable, (byte)(processes) });
                Progress?.Invoke(0, "*C*Sending process stop request (REQ:" + retry.ToString() + ")...");
                retry++;

                // 50 ms per attempt, so 5 silent attempts cost about a quarter of a second.
                if (System.Threading.WaitHandle.WaitAny(new System.Threading.ManualResetEvent[] { HaveACKEvent }, 50) != (int)System.Threading.WaitHandle.WaitTimeout)
                {
                    break;
                }
            }

            if (cancel.IsCancellationRequested)
            {
                Progress?.Invoke(100, "*O*Request Cancelled");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                // The literal 0 converts to any enum type, so failure returns the zero value of
                // StoppableProcessesEnum.
                return 0;
            }

            if (!HaveACKEvent.WaitOne(0))
            {
                Progress?.Invoke(100, "*E*Device Unresponsive");
                SerialPort.GALLATROPacketReceived -= EvtRes;
                SerialPort.ErrorOccurred -= pktErr;
                return 0;
            }

            SerialPort.GALLATROPacketReceived -= EvtRes;
            SerialPort.ErrorOccurred -= pktErr;
            // stoppedProcesses is assigned before HaveACKEvent is set, so it has a value once the
            // ACK check has passed.
            return stoppedProcesses.Value;
        }
    }
}
