/*
 * Runs every long operation on one serial-connected unit through a single BackgroundWorker. The
 * operations cover reading identity and layout, reading the configuration, erasing, screenshots,
 * module data, logs, raw flash reads, partitioning, and downloading firmware and files. Each
 * worker-based starter passes the busy gate, records CurrentOperation, attaches its DoWork handler
 * and starts the worker. RunWorkerCompletedHandler then detaches that handler, turns the result
 * into a PASS or FAIL message for OperationComplete, and clears CurrentOperation. Text and
 * progress reach callers through InformationFeedback, ProgressChanged and OverallProgressChanged.
 * DeviceInfo, FlashInfo and FlashFirmwareInfo are cached on the instance for later operations, and
 * unsolicited packets from the connected port are answered or turned into notification events by
 * GALLATROPacketReceivedHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

using DeviceComms.Device;
using DeviceComms.Structures;
using OBNOVO.DeviceComms.Structures;
using SerialPortTools;
using static eHexConst;
using OBNOVO.DeviceComms;
using OBNOVO;

namespace DeviceComms
{
    /// <summary>
    /// One instance serves one unit at a time. CurrentOperation and Worker.IsBusy together form the
    /// busy gate. The cached DeviceInfo, FlashInfo, ConfigInfo, LoggingInfo and FlashFirmwareInfo
    /// persist between operations until an operation replaces them. Nothing in this class clears
    /// them on Disconnect, so after switching to another unit, UpdateDeviceInfo has to run again
    /// before any operation that reads them.
    /// </summary>
    public class GALLATRODevice
    {
        #region Members
        /// <summary>
        /// Product name looked up in sysinfo from the application product code of the cached
        /// DeviceInfo. The lookup is rebuilt on every get. Any exception is swallowed and the empty
        /// string is returned, including the NullReferenceException raised while DeviceInfo is
        /// still null.
        /// </summary>
        public String Name
        {
            get
            {
                String Name = "";
                try
                {
                    // The product code value is narrowed to ushort before the cast to
                    // eHexConst.prod. If the lookup gives no product, reading Name throws and the
                    // catch returns the empty string.
                    Name = new sysinfo().get_prod((eHexConst.prod)(ushort)DeviceInfo.Application.ProductCode.Value).Name;
                }
                catch
                {

                }
                return (Name);
            }
        }
        /// <summary>
        /// Cached identity of the connected unit. UpdateDeviceInfo replaces it on every run.
        /// ReadConfigFile and both write handlers fetch it only while it is null, and the write
        /// handlers fetch it again after a restart. A null from a failed read stays cached until a
        /// later read succeeds.
        /// </summary>
        public DeviceComms.Device.DeviceInfo DeviceInfo { get; private set; }

        /// <summary>
        /// Non-null from the moment a starter accepts an operation until RunWorkerCompletedHandler
        /// has raised OperationComplete. Starters refuse new work while it is set, even when the
        /// worker itself has already finished.
        /// </summary>
        public Operation? CurrentOperation { get; private set; }

        /// <summary>
        /// Flash partition layout. EraseConfigFile, EraseFirmwareFile, the worker-based
        /// EraseEntireFlash and SetFlashPartitions read it without fetching it, so UpdateDeviceInfo
        /// must have filled it first. If it is still null, their handlers throw
        /// NullReferenceException, which reaches OperationComplete as a FAIL message carrying the
        /// exception text.
        /// </summary>
        public DeviceComms.Device.FlashInfo FlashInfo { get; private set; }
        /// <summary>
        /// Configuration summary read by UpdateDeviceInfo and read again by LoadDefaultSettings.
        /// UpdateInfoDoWorkHandler compares its ModifiedCRC with the caller's configCRC to decide
        /// which status line to print.
        /// </summary>
        public DeviceComms.Device.ConfigInfo ConfigInfo { get; private set; }
        /// <summary>
        /// Logging summary read by UpdateDeviceInfo. A null result there stops the run before the
        /// flash firmware info is read.
        /// </summary>
        public DeviceComms.Device.LoggingInfo LoggingInfo { get; private set; }

        /// <summary>
        /// Last configuration read by ReadConfigFile. A failed or skipped read leaves the previous
        /// object in place, so this property alone does not show whether the latest read worked.
        /// </summary>
        public ConfigFile ConfigFile { get; private set; }

        /// <summary>
        /// Set only when a screen capture transfer returns data. Otherwise the previous capture
        /// stays.
        /// </summary>
        public ScreenshotFile ScreenshotFile { get; private set; }

        /// <summary>
        /// The one worker behind every background operation. It is created once with progress
        /// reporting and cancellation enabled. Its DoWork handler changes per operation: each
        /// starter adds one and RunWorkerCompletedHandler removes it.
        /// </summary>
        private System.ComponentModel.BackgroundWorker Worker;
        private DeviceComms.Device.FlashFirmwareInfo _FlashFirmwareInfo;
        /// <summary>
        /// Version and product of the firmware image stored in flash. UpdateDeviceInfo reads it,
        /// and WriteFirmware fetches it only while it is null. WriteFirmware compares it with the
        /// new image to decide whether flash must be rewritten.
        /// </summary>
        public DeviceComms.Device.FlashFirmwareInfo FlashFirmwareInfo { get => _FlashFirmwareInfo; private set => _FlashFirmwareInfo = value; }
        /// <summary>
        /// Raw bytes of the last module hierarchy transfer, stored without parsing.
        /// </summary>
        public byte[] ModuleHierarchyData { get; private set; }
        /// <summary>
        /// Raw bytes of the last module data transfer, for the module ID given to GetModuleData.
        /// </summary>
        public byte[] ModuleData { get; private set; }
        /// <summary>
        /// Raw bytes of the last JSON module data transfer. The content is not decoded in this
        /// class.
        /// </summary>
        public byte[] JSONModuleData { get; private set; }

        /// <summary>
        /// Port remembered by Connect. Replies from GALLATROPacketReceivedHandler go out on this
        /// port, and IsConnected and Disconnect act on it. It is null before the first Connect and
        /// after Disconnect.
        /// </summary>
        private SerialPortTools.GALLATROSerialPort _Port;

        /// <summary>
        /// Set by each DoWork handler before it reports. When it is false,
        /// RunWorkerProgressChangedHandler forwards 0 as the percentage, so an operation that uses
        /// ReportProgress only to carry text does not move the per-step bar.
        /// </summary>
        private bool canReturnProgress;

        /// <summary>
        /// Public field with no writer in this class. Its value is only printed in the size summary
        /// of WriteFirmwareAndFilesDoWorkHandler.
        /// </summary>
        public int numModules;
        #endregion

        #region Events
        /// <summary>
        /// Per-step percentage taken from the worker's ProgressChanged event after
        /// canReturnProgress filtering. The UserState it carries is always null, and the text goes
        /// separately to InformationFeedback.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;
        /// <summary>
        /// Percentage across a whole multi-step operation. Most handlers raise it directly from the
        /// DoWork thread, so subscribers that touch UI must marshal the call themselves. Values
        /// above 100 are passed through unchanged by the write handlers' mapping.
        /// </summary>
        public event ProgressChangedEventHandler OverallProgressChanged;
        /// <summary>
        /// Raised once per worker run, from RunWorkerCompletedHandler. It carries the operation, an
        /// optional PASS or FAIL, and the message text left after the prefix is removed.
        /// </summary>
        public event EventHandler<OperationCompleteEventArgs> OperationComplete;
        /// <summary>
        /// Text lines for the operator, each starting with a tag such as *O*, *E*, *I* or *D*. They
        /// are raised from the worker's ProgressChanged event, directly from DoWork threads, and
        /// from the packet handler.
        /// </summary>
        public event EventHandler<String> InformationFeedback;
        /// <summary>
        /// Raised from the DoWork thread by GetUnreadLogs with the entries the unit returned,
        /// before Complete is reported.
        /// </summary>
        public event EventHandler<DeviceComms.Device.LogEntry[]> UnreadLogsReturned;
        /// <summary>
        /// This event and the notification events below are raised from
        /// GALLATROPacketReceivedHandler on the port's packet thread, whether or not an operation
        /// is running.
        /// </summary>
        public event EventHandler<LogInfo> LogInfoChanged;
        /// <summary>
        /// Raised from the DoWork thread with the bytes of a GetFlashData transfer.
        /// </summary>
        public event EventHandler<byte[]> FlashDataReceived;
        public event EventHandler<ushort[]> AnalogInfoReceived;
        public event EventHandler<OutputInfo> OutputChanged;
        public event EventHandler<InputInfo> InputsChanged;
        public event EventHandler<InputFrequencyInfo> InputFrequeciesChanged;
        /// <summary>
        /// Raised with true after a successful Connect and with false after Disconnect. Whenever
        /// the port raises PortsChanged, it is raised with the remembered port's current open
        /// state.
        /// </summary>
        public event EventHandler<bool> PortConnected;
        #endregion

        #region methods
        #region public

        /// <summary>
        /// Wires the progress and completion handlers once for the life of the instance. No DoWork
        /// handler is attached here, so no operation does anything until a starter attaches its own
        /// handler.
        /// </summary>
        public GALLATRODevice()
        {
            CurrentOperation = null;
            Worker = new System.ComponentModel.BackgroundWorker();
            Worker.ProgressChanged += new ProgressChangedEventHandler(RunWorkerProgressChangedHandler);
            Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompletedHandler);
            Worker.WorkerReportsProgress = true;
            Worker.WorkerSupportsCancellation = true;
        }
        #region GetDeviceInfo
        /// <summary>
        /// Update our DeviceInfo object
        /// </summary>
        /// <param name="serialPort"></param>
        /// <param name="storedFirmware">Delegate that will return the version our stored firmware is on for the given serial number</param>
        /// <returns></returns>
        public bool UpdateDeviceInfo(SerialPortTools.GALLATROSerialPort serialPort, Func<int, DeviceComms.Device.ProductCode, DeviceComms.Device.ProductCode, DeviceComms.Device.Version?> storedFirmware, int configCRC)
        {

            // Busy gate shared by every worker-based starter. IsBusy turns false before the
            // completion handler runs, while CurrentOperation is cleared only after
            // OperationComplete, so both are checked. A false return means the call was ignored
            // and nothing was queued.
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                // Set before the handler is attached, so that RunWorkerCompletedHandler knows
                // which handler to detach when this run ends.
                CurrentOperation = Operation.GetDeviceInfo;
                // Added for this run only and removed under the GetDeviceInfo case of
                // RunWorkerCompletedHandler. If it stayed attached, the next start would run it
                // together with the next operation's handler.
                Worker.DoWork += new DoWorkEventHandler(UpdateInfoDoWorkHandler);
                // The arguments travel as an object array and are read back by position, so the
                // order serialPort, storedFirmware, configCRC must match UpdateInfoDoWorkHandler.
                // A configCRC of -1 means there is no local config to compare.
                Worker.RunWorkerAsync(new object[] { serialPort, storedFirmware, configCRC });
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Reads device, flash, config, logging and flash-firmware info in that order, and stops at
        /// the first null, reporting "Cancelled". The flash-firmware info is optional. Progress
        /// value 254 carries text lines only, and canReturnProgress is false so the bar stays at 0.
        /// </summary>
        private void UpdateInfoDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            // Unpacks the positional arguments packed by UpdateDeviceInfo. A null or non-array
            // argument would throw here and end the run as FAIL.
            SerialPortTools.GALLATROSerialPort serialPort = (e.Argument as object[])[0] as SerialPortTools.GALLATROSerialPort;
            Func<Int32, DeviceComms.Device.ProductCode, DeviceComms.Device.ProductCode, DeviceComms.Device.Version?> storedFirmware = (e.Argument as object[])[1] as Func<Int32, DeviceComms.Device.ProductCode, DeviceComms.Device.ProductCode, DeviceComms.Device.Version?>;
            // Unboxing needs the exact boxed type. UpdateDeviceInfo guarantees it by taking an int
            // parameter.
            int configCRC = (int)(e.Argument as object[])[2];
            BackgroundWorker worker = sender as BackgroundWorker;

            canReturnProgress = false;

            // The first request to the unit. A null result, whatever the cause, ends the run with
            // Cancelled before anything else is requested, and the other cached infos keep their
            // previous values.
            DeviceInfo = DeviceComms.Device.Device.GetDeviceInfo(worker, serialPort);

            if (DeviceInfo != null)
            {
                // The caller's lookup runs on the worker thread with the serial number and both
                // product codes. A null return means no stored firmware is known. That prints an
                // error line and leaves out the status line below.
                var storedVersion = storedFirmware(DeviceInfo.SerialNumber, DeviceInfo.Application.ProductCode, DeviceInfo.PrimaryBoot.ProductCode);
                // The product table is searched by the client and product bytes. When no product
                // is found, the raw code is printed instead of a name.
                sysinfo.product_info p = new sysinfo().get_prod((byte)DeviceInfo.Application.ProductCode.Client, (byte)DeviceInfo.Application.ProductCode.Product);
                worker.ReportProgress(254, "*I***************************************");
                worker.ReportProgress(254, "*I* ");
                if (p != null)
                {
                    worker.ReportProgress(254, "*I*Device: " + p.Name);
                }
                else
                {
                    // X4 formats as four uppercase hex digits, so a code of 0x2A prints as 002A.
                    worker.ReportProgress(254, "*I*Device: " + ((int)DeviceInfo.Application.ProductCode.Value).ToString("X4"));
                }
                worker.ReportProgress(254, "*I*Serial Number: " + DeviceInfo.SerialNumber.ToString());
                if (storedVersion != null)
                {
                    worker.ReportProgress(254, "*I*System Firmware: " + storedVersion.Value.ToString());
                }
                else
                {
                    worker.ReportProgress(254, "*E*System Firmware: No firmware information found");
                }
                worker.ReportProgress(254, "*I*Firmware: " + DeviceInfo.Application.Version.ToString());
                if (storedVersion != null)
                {
                    // Lifted comparison of the nullable stored version with the running version.
                    // Any difference, older or newer, is reported as Update required.
                    if (storedVersion != DeviceInfo.Application.Version)
                    {
                        worker.ReportProgress(254, "*E*Status: Update required");
                    }
                    else
                    {
                        worker.ReportProgress(254, "*I*Status: Up to date");
                    }
                }
                worker.ReportProgress(254, "*I***************************************");
            }
            else
            {
                worker.ReportProgress(100, "*O*Cancelled");
                return;
            }

            // The flash layout is needed later by the erase operations. A null result stops the
            // run before the config info is read.
            this.FlashInfo = DeviceComms.Device.Device.GetFlashInfo(worker, serialPort);

            if (this.FlashInfo == null)
            {
                worker.ReportProgress(100, "*O*Cancelled");
                return;
            }

            // Config info comes next. Its absence ends the run with Cancelled, like the earlier
            // steps.
            this.ConfigInfo = DeviceComms.Device.Device.GetConfigInfo(worker, serialPort);
            
            if (this.ConfigInfo != null)
            {
                worker.ReportProgress(254, "*I***************************************");
                worker.ReportProgress(254, "*I* ");
                // StateEnum is treated as flags, so Valid is tested with HasFlag and other bits
                // may be set alongside it.
                if (this.ConfigInfo.state.HasFlag(DeviceComms.Device.ConfigInfo.StateEnum.Valid))
                {
                    // A configCRC of -1 means there is no local config to compare, so only
                    // validity is shown.
                    if (configCRC == -1)
                    {
                        worker.ReportProgress(254, "*I*Status: Valid");
                    }
                    else if (configCRC != this.ConfigInfo.ModifiedCRC)
                    {
                        worker.ReportProgress(254, "*E*Status: Config update required");
                    }
                    else
                    {
                        worker.ReportProgress(254, "*I*Status: Matching config");
                    }
                }
                else
                {
                    worker.ReportProgress(254, "*E*Status: Invalid");
                }
                // OriginalCRC is printed for reference only. The status comparison above uses
                // ModifiedCRC.
                worker.ReportProgress(254, "*I*Original CRC: " + this.ConfigInfo.OriginalCRC.ToString());
                // Divides by 1000, not 1024, so the size is shown in decimal kB.
                worker.ReportProgress(254, "*I*Size: " + (this.ConfigInfo.Size / 1000).ToString() + "kB");
                worker.ReportProgress(254, "*I*Name: " + this.ConfigInfo.Name);
                worker.ReportProgress(254, "*I***************************************");
            }
            else
            {
                worker.ReportProgress(100, "*O*Cancelled");
                return;
            }

            // A null logging info stops the run before the optional flash firmware step. No text
            // lines are printed for logging.
            this.LoggingInfo = DeviceComms.Device.Device.GetLoggingInfo(worker, serialPort);
            if (this.LoggingInfo == null)
            {
                worker.ReportProgress(100, "*O*Cancelled");
                return;
            }
            // Unlike the earlier reads, a null result here is tolerated. The version block is
            // skipped, the run still reports Complete, and FlashFirmwareInfo stays null for
            // WriteFirmware to fetch later.
            FlashFirmwareInfo = DeviceComms.Device.Device.GetFlashFirmwareInfo(worker, serialPort);
            if (FlashFirmwareInfo != null)
            {
                worker.ReportProgress(254, "*I***************************************");
                worker.ReportProgress(254, "*I*Flash Version: " + FlashFirmwareInfo.Version.ToString());
                worker.ReportProgress(254, "*I***************************************");
            }

            // Because canReturnProgress is false for this operation, the 100 reaches
            // ProgressChanged as 0. Only the text of this report matters.
            worker.ReportProgress(100, "*O*Complete");
        }
        #endregion GetDeviceInfo

        #region read/write/erase config
        /// <summary>
        /// Read the device's configuration file
        /// </summary>
        /// <returns></returns>
        public bool ReadConfigFile(SerialPortTools.GALLATROSerialPort serialPort)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.ReadConfigFile;
                Worker.DoWork += new DoWorkEventHandler(ReadConfigFileDoWorkHandler);
                // The port alone is the argument, not an array, so ReadConfigFileDoWorkHandler
                // casts e.Argument directly.
                Worker.RunWorkerAsync(serialPort);
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Reads the configuration file in three stages: device identity if it is not cached, then
        /// the flash file listing in the protocol the unit supports, then the file itself. The
        /// result goes to ConfigFile. Every return path reports Complete at 100, sets the overall
        /// bar to 100 and detaches progressStub.
        /// </summary>
        private void ReadConfigFileDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = e.Argument as SerialPortTools.GALLATROSerialPort;

            BackgroundWorker worker = sender as BackgroundWorker;

            // Resets the per-step bar before the first stage starts.
            worker.ReportProgress(0);

            // Per-step percentages from the unit calls pass through to ProgressChanged for this
            // operation.
            canReturnProgress = true;


            // The three stages are device info, file listing and file read. progressStub captures
            // completedTask, so it must be incremented before the next stage starts reporting.
            int totalTasks = 3;
            int completedTask = 0;



            // Maps a sub-step's 0..100 onto the overall bar. Example: with 3 tasks and 1 done, 50%
            // gives (1 + 0.5)*100/3 = 50. Values above 100 are markers and are ignored.
            ProgressChangedEventHandler progressStub = delegate (Object o, ProgressChangedEventArgs ee)
            {
                if (ee.ProgressPercentage > 100) return;

                decimal subTaskPercentage;
                decimal subTaskProg = ee.ProgressPercentage;

                subTaskPercentage = completedTask;
                subTaskPercentage += subTaskProg / 100;
                subTaskPercentage = (subTaskPercentage * 100) / totalTasks;

                OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs((int)subTaskPercentage, null));
            };
            // Attached to the worker for this run only. Every exit path must detach it, otherwise
            // later operations also drive OverallProgressChanged.
            worker.ProgressChanged += progressStub;

            // Adapter for the V3 listing and for ReadFile, which take an Action instead of a
            // worker. Their reports still go through worker.ReportProgress, so they also reach
            // progressStub and the overall bar.
            Action<int, String> ReportProgress = (int prog, String info) =>
            {
                worker.ReportProgress(prog, info);
            };




            // Stage 0 of 3 is announced at (0*100)/3 = 0 percent.
            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs((completedTask * 100) / totalTasks, "Get device information..."));

            // A cached DeviceInfo is used as it is, so this request runs only on a fresh instance
            // or after an earlier read failed.
            if (DeviceInfo == null)
            {
                DeviceInfo = DeviceComms.Device.Device.GetDeviceInfo(worker, serialPort);
                // This is the only cancellation check in this handler. When cancellation is
                // pending, the run ends with both Cancelled and Complete.
                if (worker.CancellationPending)
                {
                    worker.ReportProgress(100, "*O*Cancelled");
                    worker.ReportProgress(100, "*O*Complete");
                    OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, ""));
                    worker.ProgressChanged -= progressStub;

                    return;
                }

                if (DeviceInfo == null)
                {
                    worker.ReportProgress(100, "*E*Cannot retrieve device info");
                    worker.ReportProgress(100, "*O*Complete");
                    OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, ""));
                    worker.ProgressChanged -= progressStub;

                    return;
                }
            }
            // Stays null on units below application 0.122 that lack the V3 flag. The read stage
            // then finds no file, and the run ends with Complete and no new ConfigFile.
            DeviceComms.Device.FlashFilesInfo configFile = null;

            // Stage 1 is announced at (1*100)/3 = 33 percent.
            completedTask++;
            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs((completedTask * 100) / totalTasks, "Get flash file organization..."));

            // The file-listing protocol is chosen in this order: the V3 hardware flag first, then
            // application 0.150 or later for V2, then 0.122 or later for V1. Older devices leave
            // configFile null.
            if (((DeviceComms.Device.DeviceInfo.OptionsEnum)DeviceInfo.HardwareCode).HasFlag(DeviceComms.Device.DeviceInfo.OptionsEnum.V3FileHanlding))
            {
                // The fresh CancellationToken is never cancelled, so CancelWork does not reach
                // this listing call.
                DeviceComms.Device.FlashFilesInfo[] flashFiles = DeviceComms.Device.Device.GetFlashFilesInfoV3(ReportProgress, new CancellationToken(), serialPort);
                // null means the listing failed, and an empty array means the unit holds no files.
                // The two cases produce different messages.
                if (flashFiles == null)
                {
                    worker.ReportProgress(100, "*E*Cannot retrieve flash files info");
                    worker.ReportProgress(100, "*O*Complete");
                    OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, ""));
                    worker.ProgressChanged -= progressStub;

                    return;
                }
                if (flashFiles.Length == 0)
                {
                    worker.ReportProgress(100, "*O*No files available");
                    worker.ReportProgress(100, "*O*Complete");
                    OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, ""));
                    worker.ProgressChanged -= progressStub;

                    return;
                }
                DeviceComms.Device.FlashFilesInfo cfgInfo = null;
                // The first Configuration entry in listing order is used, and any later ones are
                // ignored.
                for (int i = 0; i < flashFiles.Length; i++)
                {
                    if (flashFiles[i].Type == DeviceComms.Device.FlashFilesInfo.TypeEnum.Configuration)
                    {
                        cfgInfo = flashFiles[i];
                        break;
                    }
                }

                if (cfgInfo == null)
                {
                    worker.ReportProgress(100, "*O*Config not found");
                    worker.ReportProgress(100, "*O*Complete");
                    OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, ""));
                    worker.ProgressChanged -= progressStub;

                    return;
                }
                configFile = cfgInfo;
            }
            else if (DeviceInfo.Application.Version >= new DeviceComms.Device.Version(0, 150))
            {
                // V2 listing, which takes the worker directly instead of the adapter.
                DeviceComms.Device.FlashFilesInfo[] flashFiles = DeviceComms.Device.Device.GetFlashFilesInfoV2(worker, serialPort);
                if (flashFiles == null)
                {
                    worker.ReportProgress(100, "*E*Cannot retrieve flash files info");
                    worker.ReportProgress(100, "*O*Complete");
                    OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, ""));
                    worker.ProgressChanged -= progressStub;

                    return;
                }
                if (flashFiles.Length == 0)
                {
                    worker.ReportProgress(100, "*O*No files available");
                    worker.ReportProgress(100, "*O*Complete");
                    OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, ""));
                    worker.ProgressChanged -= progressStub;

                    return;
                }
                DeviceComms.Device.FlashFilesInfo cfgInfo = null;
                for (int i = 0; i < flashFiles.Length; i++)
                {
                    if (flashFiles[i].Type == DeviceComms.Device.FlashFilesInfo.TypeEnum.Configuration)
                    {
                        cfgInfo = flashFiles[i];
                        break;
                    }
                }

                if (cfgInfo == null)
                {
                    worker.ReportProgress(100, "*O*Config not found");
                    worker.ReportProgress(100, "*O*Complete");
                    OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, ""));
                    worker.ProgressChanged -= progressStub;

                    return;
                }
                configFile = cfgInfo;
            }
            else if (DeviceInfo.Application.Version >= new DeviceComms.Device.Version(0, 122))
            {
                // V1 listing, for applications from 0.122 up to but not including 0.150.
                DeviceComms.Device.FlashFilesInfo[] flashFiles = DeviceComms.Device.Device.GetFlashFilesInfo(worker, serialPort);
                if (flashFiles == null)
                {
                    worker.ReportProgress(100, "*E*Cannot retrieve flash files info");
                    worker.ReportProgress(100, "*O*Complete");
                    OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, ""));
                    worker.ProgressChanged -= progressStub;

                    return;
                }
                if (flashFiles.Length == 0)
                {
                    worker.ReportProgress(100, "*O*No files available");
                    worker.ReportProgress(100, "*O*Complete");
                    OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, ""));
                    worker.ProgressChanged -= progressStub;

                    return;
                }
                DeviceComms.Device.FlashFilesInfo cfgInfo = null;
                for (int i = 0; i < flashFiles.Length; i++)
                {
                    if (flashFiles[i].Type == DeviceComms.Device.FlashFilesInfo.TypeEnum.Configuration)
                    {
                        cfgInfo = flashFiles[i];
                        break;
                    }
                }

                if (cfgInfo == null)
                {
                    worker.ReportProgress(100, "*O*Config not found");
                    worker.ReportProgress(100, "*O*Complete");
                    OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, ""));
                    worker.ProgressChanged -= progressStub;

                    return;
                }
                configFile = cfgInfo;
            }

            // Stage 2 is the file read, announced at (2*100)/3 = 66 percent.
            completedTask++;

            worker.ReportProgress(0, "*O*Reading configuration file...");
            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs((completedTask * 100) / totalTasks, "Reading configuration file..."));



            // Older listings locate a file by flash address, and V3 listings by file ID.
            if (configFile?.FlashAddress != null)
            {
                // For listings that carry an address, the worker-based ReadFile reads the file at
                // that flash address.
                GALLATROFile fileIn = DeviceComms.Device.Device.ReadFile(worker, serialPort, (UInt32)configFile.FlashAddress);

                if (fileIn != null)
                {
                    // The decoded payload, not the stored image, is handed to ConfigFile.
                    this.ConfigFile = new ConfigFile(fileIn.UnencodedData);
                }
            }
            else if (configFile?.FileID != null)
            {
                // For V3 listings, this class's own ReadFile reports through the adapter. Its two
                // halves scale into 0..100, and progressStub then maps that onto the last third of
                // the overall bar. Example: 70 from ReadFile becomes (2 + 0.7)*100/3 = 90.
                GALLATROFile fileIn = ReadFile(ReportProgress, new CancellationToken(), serialPort, (UInt32)configFile.FileID);

                if (fileIn != null)
                {
                    this.ConfigFile = new ConfigFile(fileIn.UnencodedData);
                }
            }

            // Complete is reported whether or not a file was read. A failed read shows only in
            // ConfigFile staying unchanged and, on the V3 path, in ReadFile's error line.
            worker.ReportProgress(100, "*O*Complete");
            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, ""));
            worker.ProgressChanged -= progressStub;
        }
        /// <summary>
        /// Delete currently sheduled config files
        /// </summary>
        /// <returns></returns>
        public bool EraseConfigFile(SerialPortTools.GALLATROSerialPort serialPort)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.EraseConfigFile;
                Worker.DoWork += new DoWorkEventHandler(EraseConfigFileDoWorkHandler);
                // Only the port is passed. The handler takes both config partitions from the
                // cached FlashInfo.
                Worker.RunWorkerAsync(serialPort);
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Erases the primary config partition and then the backup, each in whole sectors from its
        /// start address, and reports Complete after both calls.
        /// </summary>
        private void EraseConfigFileDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = e.Argument as SerialPortTools.GALLATROSerialPort;

            // Per-step progress from the erase calls reaches ProgressChanged for this operation.
            canReturnProgress = true;
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(0);
            // The sector count is truncated, so a partition that is not a whole number of sectors
            // has its tail left unerased.
            int configSectors = (int)(this.FlashInfo.Config1.Length / this.FlashInfo.SectorSize);
            worker.ReportProgress(0, "*O*Erasing previous configuration...");
            // Erases from the partition's start address over configSectors sectors. Example: a
            // 65536-byte partition with 4096-byte sectors is 16 sectors.
            DeviceComms.Device.Device.EraseSectors(worker, serialPort, this.FlashInfo.Config1.Address, configSectors);


            // The backup partition gets the same truncating sector count as the primary.
            configSectors = (int)(this.FlashInfo.Config2.Length / this.FlashInfo.SectorSize);
            worker.ReportProgress(0, "*O*Erasing previous backup configuration...");
            DeviceComms.Device.Device.EraseSectors(worker, serialPort, this.FlashInfo.Config2.Address, configSectors);

            worker.ReportProgress(100, "*O*Complete");
        }
        /// <summary>
        /// Load internal defaults to current device configuration
        /// </summary>
        /// <returns></returns>
        public bool LoadDefaultSettings(SerialPortTools.GALLATROSerialPort serialPort)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.DefaultSettings;
                Worker.DoWork += new DoWorkEventHandler(LoadDefaultsDoWorkHandler);
                Worker.RunWorkerAsync(new object[] { serialPort, pkt.pktSettingsLoadDefaults });
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Sends the load-defaults request, then reads ConfigInfo again so the cached summary
        /// reflects the new settings. A null result replaces the previous ConfigInfo.
        /// canReturnProgress is false, so the per-step bar stays at 0 throughout.
        /// </summary>
        private void LoadDefaultsDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = (e.Argument as object[])[0] as SerialPortTools.GALLATROSerialPort;

            canReturnProgress = false;
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(0);

            DeviceComms.Device.Device.LoadDefaultSettings(worker, serialPort);

            ConfigInfo = DeviceComms.Device.Device.GetConfigInfo(worker, serialPort);

            worker.ReportProgress(100, "*O*Complete");
        }
        #endregion

        #region read/write/erase firmware
        /// <summary>
        /// Reads the file stored at the firmware partition address through the worker, using the
        /// cached FlashInfo. RunWorkerCompletedHandler detaches it under
        /// Operation.ReadFirmwareFile.
        /// </summary>
        private void ReadFirmwareFileDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = e.Argument as SerialPortTools.GALLATROSerialPort;

            canReturnProgress = true;
            (sender as BackgroundWorker).ReportProgress(0);
            (sender as BackgroundWorker).ReportProgress(0, "*O*Reading stored firmware...");
            BackgroundWorker worker = sender as BackgroundWorker;
            // The partition address is cast to UInt32 for the address-based ReadFile.
            DeviceComms.Device.Device.ReadFile(sender as BackgroundWorker, serialPort, (UInt32)this.FlashInfo.Firmware.Address);

            worker.ReportProgress(100, "*O*Complete");
        }

        /// <summary>
        /// Delete previous firmware
        /// </summary>
        /// <returns></returns>

        public bool EraseFirmwareFile(SerialPortTools.GALLATROSerialPort serialPort)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.EraseFirmwareFile;
                Worker.DoWork += new DoWorkEventHandler(EraseFirmwareFileDoWorkHandler);
                Worker.RunWorkerAsync(serialPort);
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Erases the firmware partition in whole sectors from its start address, using the cached
        /// FlashInfo for both the address and the sector size.
        /// </summary>
        private void EraseFirmwareFileDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = e.Argument as SerialPortTools.GALLATROSerialPort;

            canReturnProgress = true;
            (sender as BackgroundWorker).ReportProgress(0);

            BackgroundWorker worker = sender as BackgroundWorker;

            // Truncating sector count, as for the config partitions, so a tail shorter than one
            // sector is not included.
            int configSectors = (int)(this.FlashInfo.Firmware.Length / this.FlashInfo.SectorSize);
            worker.ReportProgress(0, "*O*Erasing previous stored firmware...");
            DeviceComms.Device.Device.EraseSectors(worker, serialPort, this.FlashInfo.Firmware.Address, configSectors);

            worker.ReportProgress(100, "*O*Complete");
        }
        #endregion

        #region Captures/Logging
        /// <summary>
        /// Erase selected sectors of the external flash on the attached unit.
        /// </summary>
        /// <returns></returns>
        public bool EraseSectors(SerialPortTools.GALLATROSerialPort serialPort, int start, int sectorCount)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.EraseSectors;
                Worker.DoWork += new DoWorkEventHandler(EraseSectorsFileDoWorkHandler);
                // Start and count are boxed as int and unboxed with int casts in
                // EraseSectorsFileDoWorkHandler, so they must stay at positions 1 and 2 of the
                // array.
                Worker.RunWorkerAsync(new object[] { serialPort, start, sectorCount });
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Erase the entire external flash on the attached unit.
        /// </summary>
        /// <returns></returns>
        public bool EraseEntireFlash(SerialPortTools.GALLATROSerialPort serialPort)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.EraseEntireFlash;
                Worker.DoWork += new DoWorkEventHandler(EraseEntireFlashDoWorkHandler);
                Worker.RunWorkerAsync(serialPort);
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Worker-based whole-flash erase. Unlike the synchronous method of the same name further
        /// down, it neither fetches FlashInfo nor asks for a restart afterwards.
        /// </summary>
        private void EraseEntireFlashDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = e.Argument as SerialPortTools.GALLATROSerialPort;

            canReturnProgress = true;
            BackgroundWorker worker = sender as BackgroundWorker;

            worker.ReportProgress(0);

            // The port is checked before anything else. A closed port ends the run with an error
            // line, no erase and no Complete line.
            if (!serialPort.isOpen)
            {
                worker.ReportProgress(100, "*E*Port not open");
                return;
            }

            // Erases from address 0 over Size/SectorSize sectors. This relies on FlashInfo having
            // been read by an earlier UpdateDeviceInfo.
            int configSectors = (int)(this.FlashInfo.Size / this.FlashInfo.SectorSize);
            worker.ReportProgress(0, "*O*Erasing entire external flash...");
            // The erase starts at address 0 and covers the whole flash size in sectors, truncated.
            DeviceComms.Device.Device.EraseSectors(worker, serialPort, 0, configSectors);

            worker.ReportProgress(100, "*O*Complete");
        }
        /// <summary>
        /// Erases a run of sectors chosen by the caller. The start and count are passed to the unit
        /// call as given.
        /// </summary>
        private void EraseSectorsFileDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = (e.Argument as object[])[0] as SerialPortTools.GALLATROSerialPort;
            int start = (int)(e.Argument as object[])[1];

            int sectors = (int)(e.Argument as object[])[2];

            canReturnProgress = true;
            (sender as BackgroundWorker).ReportProgress(0);

            (sender as BackgroundWorker).ReportProgress(0, "*O*Erasing selected sectors...");
            BackgroundWorker worker = sender as BackgroundWorker;
            DeviceComms.Device.Device.EraseSectors(worker, serialPort, start, sectors);

            worker.ReportProgress(100, "*O*Complete");
        }
        public bool CaptureScreen(SerialPortTools.GALLATROSerialPort serialPort)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.ScreenCapture;
                Worker.DoWork += new DoWorkEventHandler(CaptureScreenDoWorkHandler);
                Worker.RunWorkerAsync(serialPort);
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Two-stage transfer. The screenshot request returns a DTP ID, and DTPReceive then
        /// collects the image bytes for that ID. The overall bar is set to 0, 50 and 100 around the
        /// stages. A failure reports the failure text at 100 per-step and leaves the overall bar at
        /// its last value.
        /// </summary>
        private void CaptureScreenDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = e.Argument as SerialPortTools.GALLATROSerialPort;
            canReturnProgress = true;
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(0);


            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, null));

            worker.ReportProgress(0, "*O*Requesting screenshot...");

            SetOverallProgress(0);

            worker.ReportProgress(0, "*D* request: screenshot");
            // The returned byte identifies the transfer that DTPReceive collects.
            byte DTPID = DeviceComms.Device.Device.Screenshot(worker, serialPort);

            // A DTP ID of 255 signals that the request failed. Otherwise the ID names the transfer
            // that DTPReceive collects.
            if (DTPID == 255)
            {
                worker.ReportProgress(100, "*O*Screeshot Failed");

                return;
            }

            SetOverallProgress(50);

            worker.ReportProgress(0, "*D* start: DTP");
            // Collects all image bytes for the transfer ID. null means the transfer did not
            // complete.
            byte[] imageData = DeviceComms.Device.Device.DTPReceive(worker, serialPort, DTPID);

            if (imageData == null)
            {
                worker.ReportProgress(100, "*O*Screeshot Failed");
                return;
            }

            // The raw image bytes are wrapped without further checks. The property is replaced
            // only on success.
            ScreenshotFile = new ScreenshotFile(imageData);

            worker.ReportProgress(100, "*O*Complete");
            SetOverallProgress(100);


        }

        public bool GetModuleHierarchy(SerialPortTools.GALLATROSerialPort serialPort)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.GetModuleHierarchy;
                Worker.DoWork += new DoWorkEventHandler(GetModuleHierarchyDoWorkHandler);
                Worker.RunWorkerAsync(serialPort);
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Same request-then-transfer pattern as CaptureScreenDoWorkHandler. The bytes are stored
        /// raw in ModuleHierarchyData.
        /// </summary>
        private void GetModuleHierarchyDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = e.Argument as SerialPortTools.GALLATROSerialPort;
            canReturnProgress = true;
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(0);


            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, null));

            worker.ReportProgress(0, "*O*Requesting module hierarchy...");

            SetOverallProgress(0);

            worker.ReportProgress(0, "*D*request: module hierarchy");
            byte DTPID = DeviceComms.Device.Device.GetModuleHierarchy(worker, serialPort);

            if (DTPID == 255)
            {
                worker.ReportProgress(100, "*O*Module hierarchy Failed");

                return;
            }

            SetOverallProgress(50);

            worker.ReportProgress(0, "*D* start: DTP");
            byte[] moduleHierarchyData = DeviceComms.Device.Device.DTPReceive(worker, serialPort, DTPID);

            if (moduleHierarchyData == null)
            {
                worker.ReportProgress(100, "*O*Module hierarchy Failed");
                return;
            }

            ModuleHierarchyData = moduleHierarchyData;

            worker.ReportProgress(100, "*O*Complete");
            SetOverallProgress(100);
        }
        /// <summary>
        /// moduleID is boxed as int here and narrowed to UInt16 only when the request is sent.
        /// </summary>
        public bool GetModuleData(SerialPortTools.GALLATROSerialPort serialPort, int moduleID)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.GetModuleData;
                Worker.DoWork += new DoWorkEventHandler(GetModuleDataDoWorkHandler);
                Worker.RunWorkerAsync(new object[] { serialPort, moduleID });
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Same request-then-transfer pattern for one module. The bytes are stored raw in
        /// ModuleData.
        /// </summary>
        private void GetModuleDataDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = (e.Argument as object[])[0] as SerialPortTools.GALLATROSerialPort;
            int moduleID = (int)(e.Argument as object[])[1];
            canReturnProgress = true;
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(0);


            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, null));

            worker.ReportProgress(0, "*O*Requesting module data...");

            SetOverallProgress(0);

            worker.ReportProgress(0, "*D*request: module data");
            // The narrowing cast wraps values above 65535, so module 65537 is requested as module
            // 1.
            byte DTPID = DeviceComms.Device.Device.GetModuleData(worker, serialPort, (UInt16)moduleID);

            if (DTPID == 255)
            {
                worker.ReportProgress(100, "*O*Module data Failed");

                return;
            }

            SetOverallProgress(50);

            worker.ReportProgress(0, "*D*start: DTP");
            byte[] moduleData = DeviceComms.Device.Device.DTPReceive(worker, serialPort, DTPID);

            if (moduleData == null)
            {
                worker.ReportProgress(100, "*O*Module data Failed");
                return;
            }

            ModuleData = moduleData;

            worker.ReportProgress(100, "*O*Complete");
            SetOverallProgress(100);
        }
        public bool GetJSONModuleData(SerialPortTools.GALLATROSerialPort serialPort)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.GetJSONModuleData;
                Worker.DoWork += new DoWorkEventHandler(GetJSONModuleDataDoWorkHandler);
                Worker.RunWorkerAsync(serialPort);
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Same request-then-transfer pattern. The bytes go to JSONModuleData without parsing.
        /// </summary>
        private void GetJSONModuleDataDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = e.Argument as SerialPortTools.GALLATROSerialPort;
            canReturnProgress = true;
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(0);


            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, null));

            worker.ReportProgress(0, "*O*Requesting module data...");

            SetOverallProgress(0);

            worker.ReportProgress(0, "*D*request: module data");
            byte DTPID = DeviceComms.Device.Device.GetJSONModuleData(worker, serialPort);

            if (DTPID == 255)
            {
                worker.ReportProgress(100, "*O*Module data Failed");

                return;
            }

            SetOverallProgress(50);

            worker.ReportProgress(0, "*D*start: DTP");
            byte[] moduleData = DeviceComms.Device.Device.DTPReceive(worker, serialPort, DTPID);

            if (moduleData == null)
            {
                worker.ReportProgress(100, "*O*Module data Failed");
                return;
            }

            JSONModuleData = moduleData;

            worker.ReportProgress(100, "*O*Complete");
            SetOverallProgress(100);
        }

        public bool EraseLogs(SerialPortTools.GALLATROSerialPort serialPort)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.EraseLogs;
                Worker.DoWork += new DoWorkEventHandler(EraseAllLogsDoWorkHandler);
                Worker.RunWorkerAsync(serialPort);
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// A single request with a boolean result and no DTP transfer. On failure the overall bar
        /// stays at 0.
        /// </summary>
        private void EraseAllLogsDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = e.Argument as SerialPortTools.GALLATROSerialPort;
            canReturnProgress = true;
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(0);


            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, null));

            worker.ReportProgress(0, "*D*request: erase logs");
            bool success = DeviceComms.Device.Device.EraseLogs(worker, serialPort);

            if (!success)
            {
                worker.ReportProgress(100, "*O*erase logs Failed");

                return;
            }

            worker.ReportProgress(100, "*O*Complete");
            SetOverallProgress(100);
        }

        public bool EraseLogInfo(SerialPortTools.GALLATROSerialPort serialPort)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.EraseLogInfo;
                Worker.DoWork += new DoWorkEventHandler(EraseLogInfoDoWorkHandler);
                Worker.RunWorkerAsync(serialPort);
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Same flow as EraseAllLogsDoWorkHandler, but it calls EraseLogInfo. It uses the same text
        /// lines as the erase-logs operation.
        /// </summary>
        private void EraseLogInfoDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = e.Argument as SerialPortTools.GALLATROSerialPort;
            canReturnProgress = true;
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(0);


            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, null));

            worker.ReportProgress(0, "*D*request: erase logs");
            bool success = DeviceComms.Device.Device.EraseLogInfo(worker, serialPort);

            if (!success)
            {
                worker.ReportProgress(100, "*O*erase logs Failed");

                return;
            }

            worker.ReportProgress(100, "*O*Complete");
            SetOverallProgress(100);
        }

        /// <summary>
        /// Synchronous and outside the busy gate, so it can run while a worker operation is using
        /// the same port.
        /// </summary>
        public bool Log(SerialPortTools.GALLATROSerialPort serialPort, UInt16 moduleID, byte moduleType, byte[] logData)
        {
            return DeviceComms.Device.Device.Log(serialPort, moduleID, moduleType, logData);
        }
        public bool GetUnreadLogs(SerialPortTools.GALLATROSerialPort serialPort, byte logCount)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.GetUnReadLogs;
                Worker.DoWork += new DoWorkEventHandler(GetUnreadLogsDoWorkHandler);
                // logCount is boxed as byte and unboxed with a byte cast in the handler, so its
                // type must stay byte.
                Worker.RunWorkerAsync(new object[] { serialPort, logCount });
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Requests unread entries with logCount as the count argument and passes them to
        /// UnreadLogsReturned on the worker thread. A null from the unit counts as failure. The
        /// overall bar is set to 100 whether the call succeeds or fails.
        /// </summary>
        private void GetUnreadLogsDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = (e.Argument as object[])[0] as SerialPortTools.GALLATROSerialPort;
            byte logCount = (byte)(e.Argument as object[])[1];
            canReturnProgress = true;
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(0);


            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, null));

            worker.ReportProgress(0, "*O*Requesting unread logs...");

            SetOverallProgress(0);

            worker.ReportProgress(0, "*D*request: unread logs");
            DeviceComms.Device.LogEntry[] unreadLogs = DeviceComms.Device.Device.GetUnReadLogs(worker, serialPort, logCount);

            if (unreadLogs == null)
            {
                worker.ReportProgress(100, "*O*Unread logs failed");
                SetOverallProgress(100);
                return;
            }

            UnreadLogsReturned?.Invoke(this, unreadLogs);

            worker.ReportProgress(100, "*O*Complete");
            SetOverallProgress(100);
        }
        /// <summary>
        /// The same ID array object is handed to the handler, so changing its contents before the
        /// handler reads it changes what is marked.
        /// </summary>
        public bool MarkReadLogs(SerialPortTools.GALLATROSerialPort serialPort, UInt32[] ids)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.MarkUnreadLogs;
                Worker.DoWork += new DoWorkEventHandler(MarkUnreadLogsDoWorkHandler);
                Worker.RunWorkerAsync(new object[] { serialPort, ids });
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Sends one mark-as-read request for all the IDs. The overall bar reaches 100 whether the
        /// request succeeds or fails.
        /// </summary>
        private void MarkUnreadLogsDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = (e.Argument as object[])[0] as SerialPortTools.GALLATROSerialPort;
            UInt32[] ids = (UInt32[])(e.Argument as object[])[1];
            canReturnProgress = true;
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(0);


            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, null));

            worker.ReportProgress(0, "*O*Requesting mark logs read...");

            SetOverallProgress(0);

            worker.ReportProgress(0, "*D*request: mark logs");
            bool success = DeviceComms.Device.Device.MarkLogsAsRead(worker, serialPort, ids);

            if (!success)
            {
                worker.ReportProgress(100, "*O*Mark logs failed");
                SetOverallProgress(100);
                return;
            }

            worker.ReportProgress(100, "*O*Complete");
            SetOverallProgress(100);
        }
        public bool GetFlashData(SerialPortTools.GALLATROSerialPort serialPort, UInt32 address, UInt32 length)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.GetFlashData;
                Worker.DoWork += new DoWorkEventHandler(GetFlashDataDoWorkHandler);
                // address and length are boxed as UInt32 and unboxed with UInt32 casts, so their
                // types and positions must stay as they are.
                Worker.RunWorkerAsync(new object[] { serialPort, address, length });
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Same request-then-transfer pattern. The bytes go to FlashDataReceived, raised on the
        /// worker thread, instead of to a property.
        /// </summary>
        private void GetFlashDataDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = (e.Argument as object[])[0] as SerialPortTools.GALLATROSerialPort;
            UInt32 address = (UInt32)(e.Argument as object[])[1];
            UInt32 length = (UInt32)(e.Argument as object[])[2];
            canReturnProgress = true;
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(0);


            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, null));

            worker.ReportProgress(0, "*O*Requesting flash data...");

            SetOverallProgress(0);

            worker.ReportProgress(0, "*D* request: flash data");
            byte DTPID = DeviceComms.Device.Device.GetFlashData(worker, serialPort, address, length);

            if (DTPID == 255)
            {
                worker.ReportProgress(100, "*O*Flash data Failed");

                return;
            }

            SetOverallProgress(50);

            worker.ReportProgress(0, "*D* start: DTP");
            byte[] flashData = DeviceComms.Device.Device.DTPReceive(worker, serialPort, DTPID);

            if (flashData == null)
            {
                worker.ReportProgress(100, "*O*Flash data Failed");
                return;
            }

            FlashDataReceived?.Invoke(this, flashData);


            worker.ReportProgress(100, "*O*Complete");
            SetOverallProgress(100);
        }

        /// <summary>
        /// Request cancellation of the running operation
        /// </summary>
        /// <returns>true if an operation was running</returns>
        public bool CancelWork()
        {
            // Only sets CancellationPending. Handlers poll it at fixed points between steps, and
            // unit calls made with a fresh CancellationToken are not interrupted, so the current
            // step finishes first.
            if (Worker.IsBusy)
            {
                Worker.CancelAsync();
                return (true);
            }
            return (false);
        }

        public bool SetFlashPartitions(SerialPortTools.GALLATROSerialPort serialPort, FlashPartition Config1, FlashPartition Config2, FlashPartition Logging)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.SetFlashPartitions;
                Worker.DoWork += new DoWorkEventHandler(SetFlashPartitionsDoWorkHandler);
                // The partitions are boxed together with the port. Positions 1 to 3 are Config1,
                // Config2 and Logging, in that order.
                Worker.RunWorkerAsync(new object[] { serialPort, Config1, Config2, Logging });
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Builds a full layout from the three new partitions plus the cached Firmware and Settings
        /// entries, sends it, and reports Complete. The cached FlashInfo is not replaced, so a
        /// later UpdateDeviceInfo is needed to see the new layout.
        /// </summary>
        private void SetFlashPartitionsDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            SerialPortTools.GALLATROSerialPort serialPort = (e.Argument as object[])[0] as SerialPortTools.GALLATROSerialPort;
            FlashPartition Config1 = (FlashPartition)(e.Argument as object[])[1];
            FlashPartition Config2 = (FlashPartition)(e.Argument as object[])[2];
            FlashPartition Logging = (FlashPartition)(e.Argument as object[])[3];


            canReturnProgress = true;
            BackgroundWorker worker = sender as BackgroundWorker;

            // Only the two config partitions and logging are replaced. Firmware and Settings are
            // copied from the current layout, which must already be loaded.
            DeviceComms.Device.FlashInfo flashInfo = new DeviceComms.Device.FlashInfo();

            flashInfo.Config1 = Config1;
            flashInfo.Config2 = Config2;
            flashInfo.Firmware = this.FlashInfo.Firmware;
            flashInfo.Logging = Logging;
            flashInfo.Settings = this.FlashInfo.Settings;

            DeviceComms.Device.Device.SetFlashPartitions(worker, serialPort, flashInfo);

            worker.ReportProgress(100, "*O*Complete");
        }
        #endregion

        /// <summary>
        /// Writes files with no firmware by starting the firmware-and-files handler under its own
        /// Operation value.
        /// </summary>
        public bool WriteFiles(SerialPortTools.GALLATROSerialPort serialPort, IDownloadableFile[] files)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.WriteFiles;
                Worker.DoWork += new DoWorkEventHandler(WriteFirmwareAndFilesDoWorkHandler); //can reuse write method if we supply null firmware
                // The null firmware at index 1 makes the handler skip WriteFirmware and keep file
                // mode 3 off. The handler still uses up the firmware weight slot.
                Worker.RunWorkerAsync(new object[] { serialPort, null, files });
                return (true);
            }
            return (false);
        }
        public bool WriteFirmwareAndFiles(SerialPortTools.GALLATROSerialPort serialPort, FirmwareFile firmware, IDownloadableFile[] files)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.WriteFirmwareAndFiles;
                Worker.DoWork += new DoWorkEventHandler(WriteFirmwareAndFilesDoWorkHandler);
                // Positions 0 to 2 are port, firmware and files. files must not be null, because
                // the handler counts it before anything else.
                Worker.RunWorkerAsync(new object[] { serialPort, firmware, files });
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Overload for prebuilt GALLATROFile lists. It records the same Operation value as the
        /// other overload but attaches a different handler.
        /// </summary>
        public bool WriteFirmwareAndFiles(SerialPortTools.GALLATROSerialPort serialPort, GALLATROFile[] files)
        {
            if (CurrentOperation == null && Worker.IsBusy == false)
            {
                CurrentOperation = Operation.WriteFirmwareAndFiles;
                Worker.DoWork += new DoWorkEventHandler(WriteFirmwareAndGALLATROFilesDoWorkHandler);
                Worker.RunWorkerAsync(new object[] { serialPort, files });
                return (true);
            }
            return (false);
        }

        #region complete operations with no background worker tracking
        /// <summary>
        /// Synchronous V3 file read in two halves, the request and then the DTP transfer. Progress
        /// is scaled into 0..50 and 50..100. Returns null on failure or on empty data.
        /// </summary>
        public GALLATROFile ReadFile(Action<int, String> ReportProgress, CancellationToken cancel, SerialPortTools.GALLATROSerialPort SerialPort, UInt32 fileID)
        {
            // Two halves: the file request, then the DTP transfer.
            int completedTasks = 0;
            int totalTasks = 2;

            // Text goes straight to InformationFeedback, bypassing the worker and
            // canReturnProgress.
            Action<String> Log = delegate (String info)
            {
                InformationFeedback?.Invoke(this, info);
            };


            // Maps a sub-step's percentage into the current half. Example: in the second half
            // completedTasks is 1, so 40 percent becomes 50 + (40*50)/100 = 70.
            Action<int, String> ProgressStub = delegate (int percentage, String info)
            {
                if (percentage <= 100)
                {
                    int overallProgress = (completedTasks * 100) / totalTasks;
                    // 100/totalTasks is integer division. With 2 tasks each half maps 0..100 onto
                    // 0..50.
                    int taskProgress = (percentage * (100 / totalTasks)) / 100;

                    overallProgress += taskProgress;

                    ReportProgress?.Invoke(overallProgress, null);
                }
                else
                {
                    ReportProgress?.Invoke(percentage, null);
                }
                if (info != null)
                {
                    Log?.Invoke(info);
                }
            };

            // The file ID is logged in decimal.
            Log("*O*Requesting file " + fileID.ToString() + "...");


            // A null ReportProgress throws NullReferenceException here. Only ProgressStub
            // tolerates a null delegate.
            ReportProgress(0, "Requesting file...");

            Log("*D* request: file");
            (byte DTPID, int dataLength) fileRequestResult = DeviceComms.Device.Device.GetFileV3(ProgressStub, cancel, SerialPort, fileID);

            // A DTP ID of 255 means the request failed. The tuple also carries the data length
            // that is passed on to DTPReceive.
            byte DTPID = fileRequestResult.DTPID;
            int dataLength = fileRequestResult.dataLength;

            if (DTPID == 255)
            {
                Log("*E*File Download Failed");

                return (null);
            }
            byte[] fileData;

            // First half done. The announcement below is at (1*100)/2 = 50.
            completedTasks++;

            Log("*D*start: DTP");
            ReportProgress(((completedTasks * 100) / totalTasks), "Retrieving file...");
            // The transfer ID and the data length from the request are both passed to DTPReceive.
            fileData = DeviceComms.Device.Device.DTPReceive(ProgressStub, cancel, SerialPort, DTPID, dataLength);

            // An empty transfer is treated as a failure, so this method never returns a
            // zero-length file.
            if (fileData == null || fileData.Length == 0)
            {
                Log("*E*File Download Failed");
                return (null);
            }

            completedTasks++;

            // GALLATROFile is built from the raw received bytes. Callers read UnencodedData for
            // the payload.
            return (new GALLATROFile(fileData));
        }


        /// <summary>
        /// Synchronous whole-flash erase followed by a restart of the device. The port is closed
        /// only when the restart is acknowledged, because the device then drops off the bus.
        /// </summary>
        public void EraseEntireFlashDoWorkHandler(Action<int, String> ReportProgress, CancellationToken cancel, SerialPortTools.GALLATROSerialPort SerialPort)
        {
            int completedTasks = 0;
            // With a single task, sub-step percentages map one to one onto the overall bar:
            // (0*100)/1 + (p*100)/100 = p.
            int totalTasks = 1;

            Action<String> Log = delegate (String info)
            {
                InformationFeedback?.Invoke(this, info);
            };


            Action<int, String> ProgressStub = delegate (int percentage, String info)
            {
                if (percentage <= 100)
                {
                    int overallProgress = (completedTasks * 100) / totalTasks;
                    int taskProgress = (percentage * (100 / totalTasks)) / 100;

                    overallProgress += taskProgress;

                    ReportProgress?.Invoke(overallProgress, null);
                }
                else
                {
                    ReportProgress?.Invoke(percentage, null);
                }
                if (info != null)
                {
                    Log?.Invoke(info);
                }
            };

            Log?.Invoke("*O*Getting flash organization...");

            ReportProgress?.Invoke(((completedTasks * 100) / totalTasks), "Getting flash organization...");

            // The flash layout is fetched only when it is not cached. A failed fetch ends the run
            // before anything is erased.
            if (this.FlashInfo == null)
            {
                this.FlashInfo = DeviceComms.Device.Device.GetFlashInfo(ProgressStub, new CancellationToken(), SerialPort);
                if (this.FlashInfo == null)
                {
                    Log?.Invoke("*E*Cannot retrieve flash info");
                    Log?.Invoke("*O*Complete");
                    ReportProgress?.Invoke(100, "");
                    return;
                }
            }
            Log?.Invoke("*O*Erasing entire external flash...");

            ReportProgress?.Invoke(((completedTasks * 100) / totalTasks), "Erasing...");

            // Sector count for the whole flash, truncated.
            int configSectors = (int)(this.FlashInfo.Size / this.FlashInfo.SectorSize);
            // Erases every sector from address 0, reporting through ProgressStub.
            DeviceComms.Device.Device.EraseSectors(ProgressStub, new CancellationToken(), SerialPort, 0, configSectors);

            Log?.Invoke("*O*Restarting unit...");
            ReportProgress.Invoke(((completedTasks * 100) / totalTasks), "Reqesting device restart ...");
            // Asks the unit to restart. If the request fails, the port stays open and only an
            // error line is logged.
            if (!DeviceComms.Device.Device.RestartDevice(ProgressStub, new CancellationToken(), SerialPort, (ushort)5, (ushort)500))
            {
                Log?.Invoke("*E*Unable to restart device");
            }
            else
            {
                SerialPort.Close();
            }



            // Complete is logged whether or not the restart succeeded.
            Log.Invoke("*O*Complete");
            ReportProgress.Invoke(100, "Complete");
        }

        /// <summary>
        /// Writes the firmware image to flash address 0 after checking that it suits the device's
        /// primary boot loader. Returns true only when a restart is needed.
        /// </summary>
        private bool WriteFirmware(Action<int, String> ReportProgress, CancellationToken cancel, SerialPortTools.GALLATROSerialPort SerialPort, FirmwareFile nxFirmware)
        {
            // Four tasks, each a quarter of the bar: device info, compatibility and flash firmware
            // info, erase, and write. Example: during the erase completedTasks is 2, so 50 percent
            // maps to 50 + (50*25)/100 = 62. From the write handlers, ReportProgress is their
            // CustomWeightedProgress, so this 0..100 is scaled again into the current weight slot.
            int completedTasks = 0;
            int totalTasks = 4;

            Action<String> Log = delegate (String info)
            {
                InformationFeedback?.Invoke(this, info);
            };


            Action<int, String> ProgressStub = delegate (int percentage, String info)
            {
                if (percentage <= 100)
                {
                    int overallProgress = (completedTasks * 100) / totalTasks;
                    int taskProgress = (percentage * (100 / totalTasks)) / 100;

                    overallProgress += taskProgress;

                    ReportProgress?.Invoke(overallProgress, null);
                }
                else
                {
                    ReportProgress?.Invoke(percentage, null);
                }
                if (info != null)
                {
                    Log?.Invoke(info);
                }
            };

            ReportProgress?.Invoke(0, "Getting device information...");
            // The cached DeviceInfo is used when present. In the write handlers it has just been
            // fetched or refreshed.
            if (DeviceInfo == null)
            {
                DeviceInfo = DeviceComms.Device.Device.GetDeviceInfo(ProgressStub, new CancellationToken(), SerialPort);
                if (DeviceInfo == null)
                {
                    Log?.Invoke("*E*Cannot retrieve device info");
                    Log?.Invoke("*O*Complete");
                    ReportProgress?.Invoke(100, "");

                    return (false);
                }
            }

            completedTasks++;

            // Only the cancel argument is checked here. The write handlers pass a fresh token, so
            // from them this check never fires.
            if (cancel.IsCancellationRequested)
            {
                Log?.Invoke("*O*Cancelled");
                Log?.Invoke("*O*Complete");
                ReportProgress?.Invoke(100, "");
                return (false);
            }

            ReportProgress?.Invoke(((completedTasks * 100) / totalTasks), "Getting firmware on device flash...");

            // The firmware's client and product bytes must form a valid pairing with those of the
            // unit's primary boot loader. An incompatible image returns false before any flash is
            // touched.
            if (!new sysinfo().isValidBoot((byte)nxFirmware.ApplicationInfo.ProductCode.Client, (byte)nxFirmware.ApplicationInfo.ProductCode.Product, (byte)DeviceInfo.PrimaryBoot.ProductCode.Client, (byte)DeviceInfo.PrimaryBoot.ProductCode.Product))
            {
                Log?.Invoke("*E*Incompatible firmware");
                Log?.Invoke("*O*Complete");
                ReportProgress?.Invoke(100, "");

                return (false);
            }

            // The cached flash firmware info is reused when present. If the fetch fails, the
            // method returns false and nothing is written.
            if (this.FlashFirmwareInfo == null)
            {
                this.FlashFirmwareInfo = DeviceComms.Device.Device.GetFlashFirmwareInfo(ProgressStub, new CancellationToken(), SerialPort);
                if (this.FlashFirmwareInfo == null)
                {
                    Log?.Invoke("*E*Unable to retrieve flash firmware info");
                    Log?.Invoke("*O*Complete");
                    ReportProgress?.Invoke(100, "");

                    return (false);
                }
            }

            completedTasks++;

            byte md5Version = 2;

            // Built before the comparison so that the encoded image is ready for sector sizing and
            // writing.
            GALLATROFile flashFile = new GALLATROFile(nxFirmware.ApplicationProgramData, GALLATROFile.TypeEnum.FirmwareEhex, md5Version);
            // The version and product already in flash match, so nothing is written. A restart is
            // still asked for when the running application differs from the stored image.
            if (this.FlashFirmwareInfo.Version == nxFirmware.ApplicationInfo.Version && this.FlashFirmwareInfo.Product == nxFirmware.ApplicationInfo.ProductCode && md5Version <= 2)
            {
                Log?.Invoke("*O*Firmware up to date");
                ReportProgress?.Invoke(100, "");

                return (DeviceInfo.Application.Version != nxFirmware.ApplicationInfo.Version);
            }

            Log?.Invoke("*O*Erasing firmware...");

            ReportProgress.Invoke(((completedTasks * 100) / totalTasks), "Erasing firmware...");

            // Encoded once. The same bytes size the erase and are then written.
            byte[] fileEncoded = flashFile.Encode();
            // Rounds up to whole sectors. Example: 10000 bytes with 4096-byte sectors gives 3
            // sectors.
            int configSectors = (fileEncoded.Length / this.FlashInfo.SectorSize) + ((fileEncoded.Length % this.FlashInfo.SectorSize > 0) ? 1 : 0);
            // Erases from address 0 over exactly the sectors the encoded image needs, so flash
            // beyond the image keeps its contents.
            if (!DeviceComms.Device.Device.EraseSectors(ProgressStub, new CancellationToken(), SerialPort, 0, configSectors))
            {
                Log?.Invoke("*E*Error erasing firmware from flash");
                Log?.Invoke("*O*Complete");
                ReportProgress?.Invoke(100, "");

                return (false);
            }

            completedTasks++;
            // Cancellation is checked again between erase and write. Cancelling here leaves the
            // erased area unwritten.
            if (cancel.IsCancellationRequested)
            {
                Log?.Invoke("*O*Cancelled");
                Log?.Invoke("*O*Complete");
                ReportProgress?.Invoke(100, "");
                return (false);
            }
            Log?.Invoke("*O*Writing firmware...");

            ReportProgress.Invoke(((completedTasks * 100) / totalTasks), "Writing firmware...");

            // Writes the encoded image from address 0. A failed write returns false after the
            // erase has already happened.
            if (!DeviceComms.Device.Device.WriteFile(ProgressStub, new CancellationToken(), SerialPort, 0, fileEncoded))
            {
                Log?.Invoke("*E*Error while writing flash file");
                Log?.Invoke("*O*Complete");
                ReportProgress?.Invoke(100, "");

                return (false);
            }

            completedTasks++;

            ReportProgress?.Invoke(100, "Complete");

            // True after a write, because the new image is now in flash and the caller counts that
            // as a reason to restart.
            return (true);
        }
        /// <summary>
        /// Builds the file list in this order: firmware, then a files-info entry, then the given
        /// files. The firmware is always encoded with format 2, and the others with 3 when the
        /// firmware is version 1.101 or later.
        /// </summary>
        public GALLATROFile[] BuildGALLATROFiles(FirmwareFile nxFirmware, IEnumerable<IDownloadableFile> files)
        {
            List<GALLATROFile> fileList = new List<GALLATROFile>();
            // configNum is the format byte given to each GALLATROFile. The firmware entry is built
            // while it still holds 2.
            byte configNum = 2;

            fileList.Add(new GALLATROFile(nxFirmware.ApplicationProgramData, GALLATROFile.TypeEnum.FirmwareEhex, configNum));

            // Firmware of 1.101 or later raises the format for the files-info entry and the other
            // files. Unlike the write handler, this method does not look at the unit's V3 flag.
            if (nxFirmware.ApplicationInfo.Version >= new DeviceComms.Device.Version(1, 101))
            {
                configNum = 3;
            }

            List<GALLATROFile> proposedFiles = new List<GALLATROFile>();


            for (int i = 0; i < files.Count(); i++)
            {
                GALLATROFile gallatroFile = new GALLATROFile(files.ElementAt(i).Data, files.ElementAt(i).Type, configNum);

                proposedFiles.Add(gallatroFile);
            }

            byte[] fileInfoData = null;

            if (configNum == 2)
            {
                // Format 2 payload: two bytes holding the count, little-endian. Example: 4 files
                // give a count of 5, stored as 0x05 0x00.
                fileInfoData = new byte[2];
                // The count includes the files-info entry itself but not the firmware entry at the
                // front of the list.
                fileInfoData[0] = (byte)(files.Count() + 1); //+1 because this file will be first
                fileInfoData[1] = (byte)((files.Count() + 1) >> 8);
            }
            else if (configNum >= 3)
            {
                int pos = 0;
                // Format 3 payload: the count, one format byte, then each file's MD5 in list
                // order. The size reserves 16 bytes per file, the length of an MD5 digest.
                fileInfoData = new byte[3 + (proposedFiles.Count * 16)];
                fileInfoData[pos++] = (byte)(files.Count() + 1); //+1 because this file will be first
                fileInfoData[pos++] = (byte)((files.Count() + 1) >> 8);
                fileInfoData[pos++] = (byte)2; //MD5 checksum enabled

                for (int k = 0; k < proposedFiles.Count; k++)
                {
                    Array.Copy(proposedFiles[k].MD5Checksum, 0, fileInfoData, pos, proposedFiles[k].MD5Checksum.Length);
                    pos += proposedFiles[k].MD5Checksum.Length;
                }

            }

            // The files-info entry is built with the same format as the files it describes.
            GALLATROFile injectedGALLATROFile = new GALLATROFile(fileInfoData, GALLATROFile.TypeEnum.FilesInfo, configNum);

            proposedFiles.Insert(0, injectedGALLATROFile);
            // Final order: firmware, files-info, then the given files in their original order.
            fileList.AddRange(proposedFiles);

            return (fileList.ToArray());
        }
        #endregion
        #region serial port operations
        /// <summary>
        /// Connect to a device
        /// </summary>
        /// <param name="serialPort">The port to open</param>
        /// <returns>true if the connection is successful, false if not</returns>
        public bool Connect(SerialPortTools.GALLATROSerialPort serialPort)
        {

            // Any exception from Open, or from the subscription before it, is swallowed. Success
            // is judged only by isOpen afterwards.
            try
            {
                // The packet handler is subscribed once per port object, so reconnecting the same
                // port does not add a duplicate subscription.
                if (this._Port != serialPort)
                {
                    this._Port = serialPort;
                    serialPort.GALLATROPacketReceived += new EventHandler<SerialPortTools.GALLATROPacketEventArgs>(GALLATROPacketReceivedHandler);
                }
                serialPort.Open();
            }
            catch
            {

            }
            // Only a port that reports open gets the PortsChanged subscription and the
            // PortConnected(true) event.
            if (serialPort.isOpen)
            {
                serialPort.PortsChanged += new EventHandler<PortsChangedArgs>(SerialPort_PortsChanged);
                PortConnected?.Invoke(this, true);
            }
            return (serialPort.isOpen);
        }
        /// <summary>
        /// Receives packet for serial port and calls appropriate methods to handler os
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GALLATROPacketReceivedHandler(object sender, GALLATROPacketEventArgs e)
        {
            // Runs on the port's packet thread for every packet, including packets that belong to
            // a running operation. Replies go to _Port, not to sender. Byte 0 is the packet code,
            // and the layout of the remaining bytes depends on it.
            byte[] data;

            switch ((pkt)e.Data[0])
            {
                case pkt.pktAck:
                    // Completes the identify handshake. The hardware-identify ack is answered with
                    // identify-complete, and any other ack is only logged.
                    if (e.Data[1] == (byte)pkt.pktSysIdentifyHardware)
                    {
                        data = new byte[] { (byte)pkt.pktSysIdentifyComplete };
                        this._Port.SendGALLATROPacket(data);
                    }
                    else
                    {
                        InformationFeedback?.Invoke(this, "*D*" + ((pkt)e.Data[0]).ToString() + " " + ((pkt)e.Data[1]).ToString());
                    }
                    break;
                case pkt.pktSysIdentify:
                    // 17 bytes: the reply code followed by 16 payload bytes.
                    data = new byte[17];
                    data[0] = (byte)pkt.pktSysIdentifyHardware;
                    // The identify reply carries the fixed bytes 1..16 after the packet code.
                    for (int i = 1; i <= 16; i++)
                    {
                        data[i] = (byte)i;
                    }
                    this._Port.SendGALLATROPacket(data);
                    break;
                // The boot version request is answered with an ack that carries the same code and
                // no version data.
                case pkt.pktBootVersionBootloader:
                    data = new byte[] { (byte)pkt.pktAck, (byte)pkt.pktBootVersionBootloader };
                    this._Port.SendGALLATROPacket(data);
                    break;
                case pkt.pktSysIdentifyRTC:
                    data = new byte[9];
                    data[0] = (byte)pkt.pktSysIdentifyRTCTime;
                    // Replies with current UTC time. The year is little-endian in two bytes and
                    // DayOfWeek is 0 for Sunday.
                    DateTime t = DateTime.UtcNow;
                    data[1] = (byte)(t.Year);
                    data[2] = (byte)(t.Year >> 8);
                    data[3] = (byte)(t.Month);
                    data[4] = (byte)(t.Day);
                    data[5] = (byte)t.DayOfWeek;
                    data[6] = (byte)(t.Hour);
                    data[7] = (byte)(t.Minute);
                    data[8] = (byte)(t.Second);
                    this._Port.SendGALLATROPacket(data);
                    break;
                // The four DTP packet kinds below are decoded for logging only. No transfer state
                // is kept in this class.
                case pkt.pktTransHdr:
                    {
                        byte version = e.Data[1];
                        byte dtpid = e.Data[2];
                        // Multi-byte fields in these packets are little-endian.
                        UInt32 length = (UInt32)(e.Data[3] + ((UInt32)e.Data[4] << 8) + ((UInt32)e.Data[5] << 16) + ((UInt32)e.Data[6] << 24));
                        // Example: bytes 3..6 of 00 10 00 00 give 0x00001000, logged as LENGTH:
                        // 4096.
                        InformationFeedback?.Invoke(this, "*D*" + "pktTransHdr" + " " + "VERSION:" + version.ToString() + " " + "DTPID: " + dtpid.ToString() + " " + "LENGTH: " + length.ToString());
                    }
                    break;
                case pkt.pktTransDataReq:
                    {
                        byte dtpid = e.Data[1];
                        // The offset and the length each take four bytes, at positions 2..5 and
                        // 6..9.
                        UInt32 offset = (UInt32)(e.Data[2] + ((UInt32)e.Data[3] << 8) + ((UInt32)e.Data[4] << 16) + ((UInt32)e.Data[5] << 24));
                        UInt32 length = (UInt32)(e.Data[6] + ((UInt32)e.Data[7] << 8) + ((UInt32)e.Data[8] << 16) + ((UInt32)e.Data[9] << 24));
                        InformationFeedback?.Invoke(this, "*D*" + "pktTransDataReq" + " " + "DTPID: " + dtpid.ToString() + "OFFSET: " + offset.ToString() + " " + "LENGTH: " + length.ToString());
                    }
                    break;
                case pkt.pktTransData:
                    {
                        byte dtpid = e.Data[1];
                        UInt32 offset = (UInt32)(e.Data[2] + ((UInt32)e.Data[3] << 8) + ((UInt32)e.Data[4] << 16) + ((UInt32)e.Data[5] << 24));
                        // Here the length is only two bytes, at positions 6..7.
                        UInt16 length = (UInt16)(e.Data[6] + (e.Data[7] << 8));
                        InformationFeedback?.Invoke(this, "*D*" + "pktTransData" + " " + "DTPID: " + dtpid.ToString() + "OFFSET: " + offset.ToString() + " " + "LENGTH: " + length.ToString());
                    }
                    break;
                case pkt.pktTransEOT:
                    {
                        byte dtpid = e.Data[1];
                        byte result = e.Data[2];
                        InformationFeedback?.Invoke(this, "*D*" + "pktTransEOT" + " " + "DTPID: " + dtpid.ToString() + "RESULT: " + result.ToString());
                    }
                    break;
                // Byte 1 selects the notification kind, from 0 to 4. Any other value is ignored
                // without a log line.
                case pkt.pktNotify:
                    if (e.Data[1] == (byte)0)
                    {
                        // LogInfo parses the packet itself, starting at offset 2.
                        LogInfoChanged?.Invoke(this, new LogInfo(e.Data, 2));
                    }
                    else if (e.Data[1] == (byte)1)
                    {
                        // Analog notification: 13 fixed ushort values, then a count byte n, then n
                        // pairs of ushorts. The event receives 13 + 2n values.
                        ushort[] mainData = new ushort[13];
                        // Starts after the code and kind bytes. Each value takes two bytes.
                        int offset = 2;
                        for (int i = 0; i < 13; i++)
                        {
                            mainData[i] = (ushort)(e.Data[offset] + (e.Data[offset + 1] << 8));
                            offset += 2;
                        }

                        // Example: a count byte of 3 gives 6 sample values read from 12 bytes, so
                        // the event receives 19 values.
                        ushort[] sampleData = new ushort[e.Data[offset++] * 2];
                        for (int i = 0; i < sampleData.Length; i += 2)
                        {
                            sampleData[i] = (ushort)(e.Data[offset] + (e.Data[offset + 1] << 8));
                            offset += 2;
                            sampleData[i + 1] = (ushort)(e.Data[offset] + (e.Data[offset + 1] << 8));
                            offset += 2;
                        }

                        ushort[] result = new ushort[mainData.Length + sampleData.Length];
                        Array.Copy(mainData, 0, result, 0, mainData.Length);
                        Array.Copy(sampleData, 0, result, mainData.Length, sampleData.Length);
                        AnalogInfoReceived?.Invoke(this, result);
                    }
                    else if (e.Data[1] == (byte)2)
                    {
                        byte index = e.Data[2];
                        // The high nibble is the hardware type and bit 0 is the enable flag. The
                        // frequency is 24-bit little-endian.
                        byte hardware = (byte)((e.Data[3] & 0xF0) >> 4);
                        // Read as signed, so a byte of 0xFF arrives as -1.
                        sbyte pwm = (sbyte)e.Data[4];
                        // Example: bytes 40 1F 00 give a frequency of 0x1F40 = 8000.
                        UInt32 frequency = (UInt32)(e.Data[5] + (e.Data[6] << 8) + (e.Data[7] << 16));
                        bool outputEnabled = (e.Data[3] & 0x01) > 0 ? true : false;

                        OutputInfo notification = new OutputInfo(pwm, frequency, index, hardware, outputEnabled);
                        OutputChanged?.Invoke(this, notification);
                    }
                    else if (e.Data[1] == (byte)3)
                    {
                        byte index = e.Data[2];
                        byte hardware = (byte)((e.Data[3] & 0xF0) >> 4);
                        // Active-high is bit 4 of byte 3, and reads is the low two bits.
                        // UpdateInputMode writes the mode into those same two bits.
                        bool activeHigh = (e.Data[3] & 0x10) > 0;
                        byte reads = (byte)(e.Data[3] & 0x03);

                        InputInfo ii = new InputInfo(hardware, index, reads, activeHigh);
                        InputsChanged?.Invoke(this, ii);
                    }
                    else if (e.Data[1] == (byte)4)
                    {
                        byte inputIndex = e.Data[2];
                        // 32-bit little-endian frequency. The top-byte shift is done in int, and
                        // the uint cast restores the unsigned value.
                        UInt32 Frequency = (uint)(e.Data[3] + (e.Data[4] << 8) + (e.Data[5] << 16) + (e.Data[6] << 24));

                        InputFrequeciesChanged?.Invoke(this, new InputFrequencyInfo(inputIndex, Frequency));
                    }
                    break;
                default:
                    // Unhandled codes are logged by enum name, or as a number when the code has no
                    // name.
                    InformationFeedback?.Invoke(this, "*D*" + ((pkt)e.Data[0]).ToString());
                    break;
            }
        }

        /// <summary>
        /// Raises OverallProgressChanged on the calling thread with no UserState. canReturnProgress
        /// does not apply to it.
        /// </summary>
        private void SetOverallProgress(int progress)
        {
            OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress, null));
        }
        /// <summary>
        /// Check the connection to the device
        /// </summary>
        /// <returns></returns>
        public Boolean IsConnected()
        {
            // False before Connect and after Disconnect, when _Port is null.
            return (_Port?.isOpen == true);
        }
        /// <summary>
        /// Close the connected serial port
        /// </summary>
        public void Disconnect()
        {
            // Each step in the try depends on the one before it. If _Port is null the first line
            // throws, the catch swallows the exception, and PortConnected is not raised.
            try
            {
                // A new delegate instance removes the earlier subscription, because delegates
                // compare equal by target and method.
                this._Port.GALLATROPacketReceived -= new EventHandler<SerialPortTools.GALLATROPacketEventArgs>(GALLATROPacketReceivedHandler);
                this._Port.PortsChanged -= new EventHandler<PortsChangedArgs>(SerialPort_PortsChanged);
                this._Port.Close();
                PortConnected?.Invoke(this, false);
                // Cleared so that the next Connect subscribes the packet handler again.
                this._Port = null;
            }
            catch
            {

            }
        }

        public void AttachDebugger(SerialPortTools.GALLATROSerialPort serialPort)
        {
            // Sent at once on the given port, outside the busy gate and whatever _Port holds.
            byte[] data = new byte[] { (byte)pkt.pktAttachDebugger, (byte)0x01 };
            serialPort.SendGALLATROPacket(data);
        }

        public void UpdateOutput(SerialPortTools.GALLATROSerialPort serialPort, byte index, byte hardware, sbyte pwm, UInt32 frequency, bool outputEnable)
        {
            // Same bit layout as the output notification parsed above: hardware in the high
            // nibble, enable in bit 0, frequency in 3 little-endian bytes.
            byte[] data = new byte[] { (byte)pkt.pktNotifyRequest, (byte)3, index, (byte)((hardware << 4) & 0xF0 | (outputEnable ? 1 : 0)), (byte)pwm, (byte)(frequency), (byte)(frequency >> 8), (byte)(frequency >> 16) };
            // Request kind 3 sets an output, while output notifications arrive as kind 2. pwm
            // keeps its bits through the byte cast, so -1 is sent as 0xFF.
            serialPort.SendGALLATROPacket(data);
        }
        public void UpdateInputMode(SerialPortTools.GALLATROSerialPort serialPort, byte index, byte hardware, InputInfo.InputMode mode)
        {
            // The mode is masked to 2 bits, matching the "reads" field that the input notification
            // decodes.
            byte[] data = new byte[] { (byte)pkt.pktNotifyRequest, (byte)4, index, (byte)((hardware << 4) & 0xF0 | (byte)mode & 3) };
            // Because & binds tighter than |, the byte is ((hardware << 4) & 0xF0) | (mode & 3).
            // Example: hardware 2 and mode 1 give 0x21. This request uses kind 4.
            serialPort.SendGALLATROPacket(data);
        }
        private void SerialPort_PortsChanged(object sender, PortsChangedArgs e)
        {
            // Reports the remembered port's state, not the sender's, on every change to the port
            // list.
            PortConnected?.Invoke(this, _Port?.isOpen == true);
        }
        #endregion
        #endregion

        #region Fields and Enums

        /// <summary>
        /// Values recorded by the starters and reported in OperationComplete.
        /// RunWorkerCompletedHandler detaches DoWork handlers by this value, so every value a
        /// starter uses needs a case there.
        /// </summary>
        public enum Operation
        {
            GetDeviceInfo,
            ReadConfigFile,
            WriteConfigFile,
            EraseConfigFile,
            DefaultSettings,
            ReadFirmwareFile,
            WriteFirmwareFile,
            EraseFirmwareFile,
            EraseSectors,
            WriteFirmwareConfigFile,
            ScreenCapture,
            EraseEntireFlash,
            GetModuleHierarchy,
            GetModuleData,
            EraseLogs,
            EraseLogInfo,
            GetUnReadLogs,
            MarkUnreadLogs,
            GetFlashData,
            SetFlashPartitions,
            GetJSONModuleData,
            WriteFiles,
            WriteFirmwareAndFiles
        }

        /// <summary>
        /// Taken from the PASS or FAIL prefix of the result message. A message with neither prefix
        /// gives a null PassFail.
        /// </summary>
        public enum PassFail
        {
            FAIL = 0,
            PASS = 1,
        }

        #endregion
        #region background workers

        /// <summary>
        /// ProgressChanged event handler.  Reports current progress to an observer
        /// very aggregate.  UI control should be decoupled from the worker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RunWorkerProgressChangedHandler(object sender, ProgressChangedEventArgs e)
        {
            // Percentages are zeroed for operations that set canReturnProgress to false, so values
            // such as the 254 info marker do not reach the progress bar. The text still goes to
            // InformationFeedback.
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(canReturnProgress ? e.ProgressPercentage : 0, null));
            // UserState is cast to String, so every ReportProgress call must pass a string or
            // null. Any other object throws InvalidCastException here.
            if (e.UserState != null)
            {
                InformationFeedback?.Invoke(this, (String)e.UserState);
            }
        }


        /// <summary>
        /// Handler for both WriteFiles (firmware argument null) and WriteFirmwareAndFiles. Progress
        /// goes out through OverallProgressChanged and the text through InformationFeedback, not
        /// through the worker. The e.Result string starts with "FAIL\n" on failure, and
        /// RunWorkerCompletedHandler strips that prefix. On success e.Result holds only the
        /// accumulated report.
        /// </summary>
        private void WriteFirmwareAndFilesDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // 255 is sent before canReturnProgress is set, so the percentage relayed is whatever
            // the previous operation left in the flag.
            worker.ReportProgress(255);
            // From here on, this run's per-step worker reports pass through to ProgressChanged,
            // although this handler reports mostly through OverallProgressChanged.
            canReturnProgress = true;

            // Arguments by position: the port, the firmware (null for WriteFiles) and the files to
            // write.
            SerialPortTools.GALLATROSerialPort serialPort = (e.Argument as object[])[0] as SerialPortTools.GALLATROSerialPort;
            FirmwareFile nxFirmware = (e.Argument as object[])[1] as FirmwareFile;
            // Files must not be null. It is counted straight away, and Count on a null array
            // throws ArgumentNullException.
            IDownloadableFile[] Files = (e.Argument as object[])[2] as IDownloadableFile[];


            // Counts the six standard steps as they finish: unit setup, flash layout, firmware,
            // file listing, partitions and the final restart.
            int completedStdTasks = 0;

            int stdTasks = 6;
            // Two steps per item, erase and write, over the firmware, each file and the injected
            // files-info file. Example: 3 files gives (3+1+1)*2 = 10 dynamic tasks, 16 in total
            // with the 6 standard ones.
            int dynTasks = (Files.Count() + 1 + 1) * 2; //fw + files + files info (+1) and erase/write (*2)
            // Example: 3 files give 6 + 10 = 16 tasks in all.
            int totalTasks = stdTasks + dynTasks;
            // Each standard step gets an equal share of 100. With 16 tasks that share is 6.25.
            decimal standardTasksWeight = 100 / (decimal)totalTasks;
            // The share of the bar that is split among the files by byte size. With 10 of 16 tasks
            // that share is 62.5.
            decimal dynFileTasksWeight = dynTasks * 100 / (decimal)totalTasks;
            List<decimal> taskProgWeights = new List<decimal>();

            // Raw data sizes weight the file slots. With no firmware and no files the total stays
            // 0, and the decimal divisions below throw DivideByZeroException.
            int totalFileSize = 0;

            for (int i = 0; i < Files.Count(); i++)
            {
                totalFileSize += Files[i].Data.Length;
            }

            if (nxFirmware != null)
            {
                totalFileSize += nxFirmware.Data.Length;
            }


            // Estimated files-info size of 19 bytes per file, used only for weighting progress and
            // not the real encoded size.
            int fileInfoSize = (19 * Files.Count());

            totalFileSize += fileInfoSize;

            // The order of the weights is firmware, then files-info write and erase, then one
            // write and one erase for each file. completeWeightedTasks indexes into this list, so
            // every branch below must advance it by exactly the number of slots it uses.
            taskProgWeights.Add(((decimal)(nxFirmware?.Data.Length ?? 0) * dynFileTasksWeight) / totalFileSize);
            // Worked example: firmware of 1000 bytes and one file of 981 bytes give 2000 bytes
            // with the 19-byte estimate. With 6 of 12 tasks dynamic the share is 50, so the
            // firmware slot weighs 25, each files-info half 0.2375 and each file half 12.2625, for
            // a sum of 50.
            taskProgWeights.Add(((decimal)fileInfoSize * dynFileTasksWeight) / totalFileSize / 2); //file info writing
            taskProgWeights.Add(((decimal)fileInfoSize * dynFileTasksWeight) / totalFileSize / 2); //file info erasing

            // Each file gets two equal slots, one for its write and one for its erase, in list
            // order after the files-info pair.
            foreach (IDownloadableFile file in Files)
            {
                taskProgWeights.Add((decimal)file.Data.Length * dynFileTasksWeight / totalFileSize / 2); //writing
                taskProgWeights.Add((decimal)file.Data.Length * dynFileTasksWeight / totalFileSize / 2); //erasing
            }

            int completeWeightedTasks = 0;
            decimal progress = (standardTasksWeight * stdTasks) + taskProgWeights.Sum();


            // Raises OverallProgressChanged on the worker thread with the text as UserState. It
            // does not go through the worker.
            Action<int, String> ReportProgress = (int percentage, String info) =>
            {
                OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percentage, info));
            };

            Action<String> Log = delegate (String info)
            {
                InformationFeedback?.Invoke(this, info);
            };



            // Spreads a sub-step's 0..100 across one standard-task share. Values above 100 are
            // passed through unchanged as special codes.
            Action<int, String> CustomProgress = delegate (int percentage, String info)
            {
                if (percentage <= 100)
                {
                    // Example with the 12-task case above: after two standard steps and the
                    // firmware slot, 50 percent gives 16.67 + 25 + 4.17 = 45.83, reported as 45 by
                    // the int cast.
                    decimal newProg = completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum();

                    newProg += (standardTasksWeight * percentage / 100);
                    ReportProgress?.Invoke((int)newProg, null);
                }
                else
                {
                    ReportProgress?.Invoke(percentage, null);
                }
                if (info != null)
                {
                    Log?.Invoke(info);
                }
            };

            // Spreads a sub-step's 0..100 across the weight of the current file slot. Calling this
            // after completeWeightedTasks has passed the end of the list throws
            // ArgumentOutOfRange.
            Action<int, String> CustomWeightedProgress = delegate (int percentage, String info)
            {
                if (percentage <= 100)
                {
                    decimal newProg = completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum();

                    // Example: with two standard steps done and slot 0, the firmware slot of
                    // weight 25, current, 50 percent gives 16.67 + 12.5 = 29.17, reported as 29.
                    newProg += (taskProgWeights[completeWeightedTasks] * percentage / 100);
                    ReportProgress?.Invoke((int)newProg, null);
                }
                else
                {
                    ReportProgress?.Invoke(percentage, null);
                }
                if (info != null)
                {
                    Log?.Invoke(info);
                }
            };

            // Collects the reasons for failure. It becomes e.Result, with a FAIL prefix on the
            // failure paths.
            String Report = "";

            // Byte totals per kind, used only for the summary lines.
            int cfg = 0;
            int audio = 0;
            int tones = 0;
            int other = 0;
            // Fixed value printed as the firmware size. It is not computed from the firmware data.
            int page = 1048;

            // Firmware-typed entries in Files go into no bucket. Configuration goes to cfg, and
            // any other non-firmware kind to other.
            foreach (IDownloadableFile file in Files)
            {
                if (file.Type == GALLATROFile.TypeEnum.Audio)
                {
                    audio += file.Data.Length;
                }
                else if (file.Type == GALLATROFile.TypeEnum.SirenTones)
                {
                    tones += file.Data.Length;
                }
                else if (file.Type != GALLATROFile.TypeEnum.FirmwareEhex && file.Type != GALLATROFile.TypeEnum.FirmwareEbin)
                {
                    if (file.Type == GALLATROFile.TypeEnum.Configuration)
                    {
                        cfg += file.Data.Length;
                    }
                    else
                    {
                        other += file.Data.Length;
                    }
                }
            }
            Log?.Invoke("*O***************************************");
            // Integer division by 1024 truncates, so 1500 bytes show as 1kB and anything under
            // 1024 bytes as 0kB.
            Log?.Invoke("*O*Config Size: " + (cfg / 1024).ToString() + "kB");
            Log?.Invoke("*O*Firmware Size: " + page.ToString() + "kB");
            Log?.Invoke("*O*Audio File Size: " + (audio / 1024).ToString() + "kB");
            Log?.Invoke("*O*Siren Tones Size: " + (tones / 1024).ToString() + "kB");
            Log?.Invoke("*O*Other Size: " + (other / 1024).ToString() + "kB");
            Log?.Invoke("*O*Total Number of Modules: " + numModules.ToString());
            Log?.Invoke("*O***************************************");
            ReportProgress?.Invoke(0, "Getting device information...");
            // The unit identity is fetched only when it is not cached. A failed fetch ends the run
            // as FAIL before anything is changed.
            if (DeviceInfo == null)
            {
                DeviceInfo = DeviceComms.Device.Device.GetDeviceInfo(CustomProgress, new CancellationToken(), serialPort);
                if (DeviceInfo == null)
                {
                    Log?.Invoke("*E*Cannot retrieve device info");
                    Log?.Invoke("*O*Complete");
                    Report += "Could not retrieve device info\n";
                    e.Result = "FAIL\n" + Report;
                    ReportProgress?.Invoke(100, "");

                    return;
                }
            }
            // Records whether anything on the unit was changed, which makes a final restart due.
            bool madeWrites = false;

            // On V3 file-handling devices, configuration processes are stopped before writing.
            // madeWrites is then set so the unit is restarted at the end to resume them.
            if (((DeviceComms.Device.DeviceInfo.OptionsEnum)DeviceInfo.HardwareCode).HasFlag(DeviceComms.Device.DeviceInfo.OptionsEnum.V3FileHanlding))
            {
                ReportProgress?.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Stopping unnecessary processes...");
                DeviceComms.Device.Device.StopProcesses(CustomProgress, new CancellationToken(), serialPort, DeviceComms.Device.StoppableProcessesEnum.Configuration);
                madeWrites = true;
            }

            // Step 1 of 6 done.
            completedStdTasks++;
            // Cancellation is polled only at fixed points between steps. A cancel during a unit
            // call takes effect at the next check.
            if (worker.CancellationPending)
            {
                Log?.Invoke("*O*Cancelled");
                Log?.Invoke("*O*Complete");
                Report += "User cancelled\n";
                e.Result = "FAIL\n" + Report;
                ReportProgress?.Invoke(100, "");
                return;
            }


            ReportProgress?.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Getting flash organization...");

            // The flash layout supplies the sector size and the Config1 address used below. A
            // cached layout is reused.
            if (this.FlashInfo == null)
            {
                this.FlashInfo = DeviceComms.Device.Device.GetFlashInfo(CustomProgress, new CancellationToken(), serialPort);
                if (this.FlashInfo == null)
                {
                    Log?.Invoke("*E*Cannot retrieve flash info");
                    Log?.Invoke("*O*Complete");
                    Report += "Could not retrieve flash info\n";
                    e.Result = "FAIL\n" + Report;
                    ReportProgress?.Invoke(100, "");

                    return;
                }
            }

            completedStdTasks++;

            ReportProgress?.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Downloading new firmware...");
            // WriteFirmware returns true only when the flash image was written or the running
            // application differs from it. Either case needs a restart.
            if (nxFirmware != null && WriteFirmware(CustomWeightedProgress, new CancellationToken(), serialPort, nxFirmware))
            {
                madeWrites = true;
            }

            // Step 3 of 6 is counted whether or not firmware was written.
            completedStdTasks++;
            // Consumes the firmware weight slot even when there is no firmware, so the indices of
            // the later slots stay aligned.
            completeWeightedTasks++;

            // Mode 3 file handling needs new firmware of 1.101 or later. With no firmware, as from
            // WriteFiles, it stays off.
            bool fileMode3Enabled = false;
            if (nxFirmware != null)
            {
                if (nxFirmware.ApplicationInfo.Version >= new DeviceComms.Device.Version(1, 101))
                {
                    if (nxFirmware.ApplicationInfo.Version >= new DeviceComms.Device.Version(1, 101))
                    {
                        fileMode3Enabled = true;
                    }
                }
            }

            // The file layout the unit uses now, read from its hardware options flag.
            bool needsMode3FileLayout = ((DeviceComms.Device.DeviceInfo.OptionsEnum)DeviceInfo.HardwareCode).HasFlag(DeviceComms.Device.DeviceInfo.OptionsEnum.V3FileHanlding);
            // Format 3 is used only when the unit uses the V3 layout and the new firmware supports
            // it. Otherwise the format is 2.
            byte md5Version = 2;
            if (fileMode3Enabled && needsMode3FileLayout)
            {
                md5Version = 3;
            }

            // Running application versions up to 1.156, from 1.158 to 1.160, and from 1.162 to
            // 1.164 are treated as incompatible and force a restart before any files are written.
            bool deviceFirmwareCompatible = true;
            // Example: a running 1.159 falls in the second range and forces the restart, while
            // 1.161 and 1.165 do not.
            if (DeviceInfo.Application.Version <= new DeviceComms.Device.Version(1, 156))
            {
                deviceFirmwareCompatible = false;
            }
            if (DeviceInfo.Application.Version >= new DeviceComms.Device.Version(1, 158))
            {
                if (DeviceInfo.Application.Version <= new DeviceComms.Device.Version(1, 160))
                {
                    deviceFirmwareCompatible = false;
                }
            }
            if (DeviceInfo.Application.Version >= new DeviceComms.Device.Version(1, 162))
            {
                if (DeviceInfo.Application.Version <= new DeviceComms.Device.Version(1, 164))
                {
                    deviceFirmwareCompatible = false;
                }
            }

            // The device is restarted when the file layout the device uses differs from what the
            // new firmware supports, or when the running firmware is in an incompatible range. The
            // subscription to PortsChanged comes before the restart so that a port reappearing
            // quickly is not missed.
            if (needsMode3FileLayout != fileMode3Enabled || !deviceFirmwareCompatible)
            {
                // Signalled from the PortsChanged handler, which can run on another thread, once
                // the stored port name is listed again.
                ManualResetEvent comBack = new ManualResetEvent(false);

                // The port name is captured before Close, so the handler can recognise the same
                // port after it is listed again.
                string comStore = serialPort.Port;
                EventHandler<PortsChangedArgs> handler = (object obj, PortsChangedArgs host) =>
                {
                    if (host.AllPorts.Any(x => x.PortName == comStore))
                    {
                        comBack.Set();
                    }
                };
                serialPort.PortsChanged += handler;
                ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Reqesting device restart ...");
                // If the restart request fails, the temporary handler is removed before the run
                // ends as FAIL.
                if (!DeviceComms.Device.Device.RestartDevice(CustomProgress, new CancellationToken(), serialPort, (ushort)5, (ushort)500))
                {
                    Log?.Invoke("*E*Unable to restart device");
                    Log?.Invoke("*O*Complete");
                    Report += "Unable to restart device\n";
                    e.Result = "FAIL\n" + Report;
                    serialPort.PortsChanged -= handler;
                    ReportProgress?.Invoke(100, "");
                    return;
                }
                // The port is closed once the restart is acknowledged, and reopened after the same
                // name is listed again.
                serialPort.Close();
                Log?.Invoke("*O*Waiting for the device to reconnect...");
                // The returned task is not awaited, so this line does not pause. The wait comes
                // from WaitOne below.
                Task.Delay(1000);

                // Waits up to 60 s for the same COM port name to be listed again after the device
                // re-enumerates.
                if (!comBack.WaitOne(60000))
                {
                    Log?.Invoke("*E*Update Timeout");
                    Log?.Invoke("*O*Complete");
                    Report += "Unable to update device\n";
                    e.Result = "FAIL\n" + Report;
                    serialPort.PortsChanged -= handler;
                    ReportProgress?.Invoke(100, "");
                    return;
                }
                // The temporary handler is removed on every way out of this block, success
                // included.
                serialPort.PortsChanged -= handler;

                // Open is not inside a try here. An exception ends DoWork and reaches
                // OperationComplete as FAIL with the exception message.
                serialPort.Open();
                // Any writes made before the restart no longer need a second restart. The flag is
                // set again only if processes are stopped after reconnecting.
                madeWrites = false; //clear previous period prior to refresh
                Log?.Invoke("*O*Updating device info...");
                // DeviceInfo is refreshed after the restart, while FlashInfo is kept from before
                // it.
                DeviceInfo = DeviceComms.Device.Device.GetDeviceInfo(CustomProgress, new CancellationToken(), serialPort);
                if (DeviceInfo == null)
                {
                    Log?.Invoke("*E*Cannot retrieve device info");
                    Log?.Invoke("*O*Complete");
                    Report += "Could not retrieve device info\n";
                    e.Result = "FAIL\n" + Report;
                    ReportProgress?.Invoke(100, "");

                    return;
                }

                if (((DeviceComms.Device.DeviceInfo.OptionsEnum)DeviceInfo.HardwareCode).HasFlag(DeviceComms.Device.DeviceInfo.OptionsEnum.V3FileHanlding))
                {
                    ReportProgress?.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Stopping unnecessary processes...");
                    DeviceComms.Device.Device.StopProcesses(CustomProgress, new CancellationToken(), serialPort, DeviceComms.Device.StoppableProcessesEnum.Configuration);
                    madeWrites = true;
                }

                // Layout flags and md5Version are recomputed from the refreshed DeviceInfo,
                // because the running firmware may now report a different hardware-options value.
                fileMode3Enabled = false;
                if (nxFirmware != null)
                {
                    if (nxFirmware.ApplicationInfo.Version >= new DeviceComms.Device.Version(1, 101))
                    {
                        if (nxFirmware.ApplicationInfo.Version >= new DeviceComms.Device.Version(1, 101))
                        {
                            fileMode3Enabled = true;
                        }
                    }
                }

                needsMode3FileLayout = ((DeviceComms.Device.DeviceInfo.OptionsEnum)DeviceInfo.HardwareCode).HasFlag(DeviceComms.Device.DeviceInfo.OptionsEnum.V3FileHanlding);
                md5Version = 2;
                if (fileMode3Enabled && needsMode3FileLayout)
                {
                    md5Version = 3;
                }

                Log?.Invoke("*O*Please wait while the new firmware indexes the existing files. This may take a minute.");

            }

            if (worker.CancellationPending)
            {
                Log?.Invoke("*O*Cancelled");
                Log?.Invoke("*O*Complete");
                Report += "User cancelled\n";
                e.Result = "FAIL\n" + Report;
                ReportProgress?.Invoke(100, "");
                return;
            }
            ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Getting files stored on device flash...");
            DeviceComms.Device.FlashFilesInfo[] flashFiles = null;

            // The listing protocol follows the device: V1 before application version 0.150, V3
            // only when both the device and the new firmware support it, and V2 otherwise.
            if (DeviceInfo.Application.Version < new DeviceComms.Device.Version(0, 150))
            {
                // V1 listing, for running applications below 0.150.
                flashFiles = DeviceComms.Device.Device.GetFlashFilesInfo(CustomProgress, new CancellationToken(), serialPort);
            }
            else if (((DeviceComms.Device.DeviceInfo.OptionsEnum)DeviceInfo.HardwareCode).HasFlag(DeviceComms.Device.DeviceInfo.OptionsEnum.V3FileHanlding) && fileMode3Enabled)
            {
                // V3 listing. Its entries carry the file IDs that the ID-based path below marks as
                // erased.
                flashFiles = DeviceComms.Device.Device.GetFlashFilesInfoV3(CustomProgress, new CancellationToken(), serialPort);
            }
            else
            {
                flashFiles = DeviceComms.Device.Device.GetFlashFilesInfoV2(CustomProgress, new CancellationToken(), serialPort);
            }

            // A failed listing ends the run before flash is changed, even when a restart has
            // already happened above.
            if (flashFiles == null)
            {
                Log?.Invoke("*E*Cannot retrieve flash info");
                Log?.Invoke("*O*Complete");
                Report += "Could not retrieve flash files info\n";
                e.Result = "FAIL\n" + Report;
                ReportProgress?.Invoke(100, "");
                return;
            }

            // Step 4 of 6 done.
            completedStdTasks++;




            // A copy of the caller's array, so the insertion below leaves the caller's array
            // untouched.
            List<IDownloadableFile> downloadables = new List<IDownloadableFile>(Files);

            List<GALLATROFile> gallatroFiles = new List<GALLATROFile>();
            List<byte[]> fileData = new List<byte[]>();

            // Each file is built with the chosen format and encoded once. The encoded sizes drive
            // the sector arithmetic below.
            for (int i = 0; i < Files.Length; i++)
            {
                GALLATROFile gallatroFile = new GALLATROFile(Files[i].Data, Files[i].Type, md5Version);
                gallatroFiles.Add(gallatroFile);
                fileData.Add(gallatroFile.Encode());
            }

            ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Updating device flash organization...");
            byte[] fileInfoData = null;

            // The files-info payload counts the files plus itself as a little-endian ushort. In
            // mode 3 it adds one format byte and each file's MD5 in order. Example: 2 files gives
            // count 3, and mode 3 gives 3 + 2*16 = 35 bytes.
            if (md5Version == 2)
            {
                fileInfoData = new byte[2];
                fileInfoData[0] = (byte)(Files.Length + 1); //+1 because this file will be first
                fileInfoData[1] = (byte)((Files.Length + 1) >> 8);
            }
            else if (md5Version >= 3)
            {
                int pos = 0;
                fileInfoData = new byte[3 + (gallatroFiles.Count * 16)];
                fileInfoData[pos++] = (byte)(Files.Length + 1); //+1 because this file will be first
                fileInfoData[pos++] = (byte)((Files.Length + 1) >> 8);
                fileInfoData[pos++] = (byte)2; //MD5 checksum enabled

                for (int k = 0; k < gallatroFiles.Count; k++)
                {
                    Array.Copy(gallatroFiles[k].MD5Checksum, 0, fileInfoData, pos, gallatroFiles[k].MD5Checksum.Length);
                    pos += gallatroFiles[k].MD5Checksum.Length;
                }

            }

            // Inserted at index 0 of all three lists, so index i refers to the same file in
            // downloadables, gallatroFiles and fileData.
            InformationFile filesInfoFile = new InformationFile(fileInfoData);
            downloadables.Insert(0, filesInfoFile);
            GALLATROFile injectedGALLATROFile = new GALLATROFile(fileInfoData, GALLATROFile.TypeEnum.FilesInfo, md5Version);
            gallatroFiles.Insert(0, injectedGALLATROFile);
            fileData.Insert(0, injectedGALLATROFile.Encode());

            if (worker.CancellationPending)
            {
                Log?.Invoke("*O*Cancelled");
                Log?.Invoke("*O*Complete");
                Report += "User cancelled\n";
                e.Result = "FAIL\n" + Report;
                ReportProgress?.Invoke(100, "");
                return;
            }

            // Built from scratch. Only Firmware and Settings come from the cached layout.
            DeviceComms.Device.FlashInfo newFlashInfo = new DeviceComms.Device.FlashInfo();

            newFlashInfo.Firmware = this.FlashInfo.Firmware;
            newFlashInfo.Settings = this.FlashInfo.Settings;

            // The layout is rebuilt so that Config1 runs from its start to the end of flash, and
            // Config2 and Logging become zero-length partitions after it. This is sent only if
            // something differs from the current layout.
            newFlashInfo.Config1 = new FlashPartition() { Address = this.FlashInfo.Config1.Address, Length = (int)(this.FlashInfo.Size - this.FlashInfo.Config1.Address) };
            // Example: a size of 0x800000 with Config1 at 0x100000 gives Config1 a length of
            // 0x700000, and Config2 and Logging both start at 0x800000 with length 0.
            newFlashInfo.Config2 = new FlashPartition() { Address = newFlashInfo.Config1.Address + newFlashInfo.Config1.Length, Length = 0 };
            newFlashInfo.Logging = new FlashPartition() { Address = newFlashInfo.Config2.Address + newFlashInfo.Config2.Length, Length = 0 };

            bool changeFlashParts = false;

            if (newFlashInfo.Firmware != this.FlashInfo.Firmware)
            {
                changeFlashParts = true;
            }

            if (newFlashInfo.Settings != this.FlashInfo.Settings)
            {
                changeFlashParts = true;
            }

            if (newFlashInfo.Config1 != this.FlashInfo.Config1)
            {
                changeFlashParts = true;
            }

            if (newFlashInfo.Config2 != this.FlashInfo.Config2)
            {
                changeFlashParts = true;
            }

            if (newFlashInfo.Logging != this.FlashInfo.Logging)
            {
                changeFlashParts = true;
            }
            // The new layout is sent only when a partition differs. The cached FlashInfo is not
            // replaced afterwards. Config1 has the same address in both layouts, so the start
            // address read below still holds.
            if (changeFlashParts && !DeviceComms.Device.Device.SetFlashPartitions(CustomProgress, new CancellationToken(), serialPort, newFlashInfo))
            {
                Log?.Invoke("*E*Unable to adjust flash config partition");
                Log?.Invoke("*O*Complete");
                Report += "Unable to adjust flash config partition\n";
                e.Result = "FAIL\n" + Report;
                ReportProgress?.Invoke(100, "");
                return;
            }

            completedStdTasks++;

            // Set when the ID-based path decides to clear every stored file and start over.
            bool eraseAllFiles = false;
            var config1Part = this.FlashInfo.Config1;
            // Sequential layout: files are placed one after another from the start of Config1,
            // each rounded up to whole sectors.
            uint addressIterator = (uint)config1Part.Address;


            // gallatroFiles holds the files-info entry at index 0, so the loop runs Files.Length +
            // 1 times and its messages count files from 1.
            for (int i = 0; i < gallatroFiles.Count; i++)
            {
                // Address-based path, used when mode 3 is not in use on both the device and the
                // firmware. Flash entry i-1 is compared with download i, because download 0 is the
                // newly built files-info.
                if (!fileMode3Enabled || !needsMode3FileLayout)
                {
                    bool requiresErasure = false;

                    if (i == 0)  //their files info will always have to be updated
                    {
                        requiresErasure = true;
                    }
                    else if (i - 1 >= flashFiles.Length)
                    {
                        // There are more downloads than stored entries, so the tail has nothing to
                        // compare with.
                        requiresErasure = true;
                    }
                    else if (addressIterator != flashFiles[i - 1].FlashAddress)
                    {
                        // A stored file at a different address means the layout has shifted from
                        // this point on.
                        requiresErasure = true;
                    }
                    else if (!FileMatch(flashFiles[i - 1], downloadables[i]))
                    {
                        // FileMatch applies the key for each kind. No match means the slot holds
                        // something else.
                        requiresErasure = true;
                    }
                    else if (md5Version >= 3)
                    {
                        requiresErasure = true; //because we want the new file to have a chance to overwrite if another file has already validated it
                    }


                    // A skipped file still takes up its sector-rounded space, so the address of
                    // the next file stays correct. Example: 5000 bytes with 4096-byte sectors
                    // advances the address by 8192.
                    if (!requiresErasure) //identical file already found, will skip
                    {
                        // Both the erase slot and the write slot of this file are used up.
                        completeWeightedTasks++;
                        completeWeightedTasks++;
                        Log?.Invoke("*O*File " + (i + 1).ToString() + " of " + fileData.Count + " up to date");
                        ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "");
                        int sectorsOfFile = (fileData[i].Length / this.FlashInfo.SectorSize) + ((fileData[i].Length % this.FlashInfo.SectorSize > 0) ? 1 : 0);
                        addressIterator += (uint)(sectorsOfFile * this.FlashInfo.SectorSize);
                        continue;
                    }
                    Log?.Invoke("*O*Erasing file " + (i + 1).ToString() + " of " + fileData.Count + " ...");
                    ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Erasing file " + (i + 1).ToString() + " of " + fileData.Count + "...");

                    // Whole sectors covering the encoded file, rounded up.
                    int eraseSectors = (fileData[i].Length / this.FlashInfo.SectorSize) + ((fileData[i].Length % this.FlashInfo.SectorSize > 0) ? 1 : 0);
                    // The erase starts at the running address, not at the stored entry's address.
                    if (!DeviceComms.Device.Device.EraseSectors(CustomWeightedProgress, new CancellationToken(), serialPort, (int)addressIterator, eraseSectors))
                    {
                        Log?.Invoke("*E*Error erasing file from flash");
                        Log?.Invoke("*O*Complete");
                        Report += "Error eraseing file from flash\n";
                        e.Result = "FAIL\n" + Report;
                        ReportProgress?.Invoke(100, "");
                        return;
                    }
                    // Erase slot done, so the write below reports against the next slot.
                    completeWeightedTasks++;
                    if (worker.CancellationPending)
                    {
                        Log?.Invoke("*O*Cancelled");
                        Log?.Invoke("*O*Complete");
                        Report += "User cancelled\n";
                        e.Result = "FAIL\n" + Report;
                        ReportProgress?.Invoke(100, "");
                        return;
                    }
                    Log?.Invoke("*O*Writing file " + (i + 1).ToString() + " of " + fileData.Count + " ...");
                    ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Writing file " + (i + 1).ToString() + " of " + fileData.Count + " ...");
                    // Written at the same address that was just erased.
                    if (!DeviceComms.Device.Device.WriteFile(CustomWeightedProgress, new CancellationToken(), serialPort, (int)addressIterator, fileData[i]))
                    {
                        Log?.Invoke("*E*Error while writing flash file");
                        Log?.Invoke("*O*Complete");
                        Report += "Error while writing flash file\n";
                        e.Result = "FAIL\n" + Report;
                        ReportProgress?.Invoke(100, "");
                        return;
                    }
                    int fileSectors = (fileData[i].Length / this.FlashInfo.SectorSize) + ((fileData[i].Length % this.FlashInfo.SectorSize > 0) ? 1 : 0);
                    // Advances by whole sectors. Example: exactly 4096 encoded bytes with
                    // 4096-byte sectors advance the address by 4096, one sector.
                    addressIterator += (uint)(fileSectors * this.FlashInfo.SectorSize);
                    completeWeightedTasks++;

                    // Any erase and write counts as a change that needs a restart.
                    madeWrites = true;
                    continue;
                }
                else
                {
                    // ID-based path. Every stored file of the same kind (same slot, or an older
                    // version) is marked erased before the new one is written, and a single
                    // up-to-date match is skipped.
                    var matchingFiles = flashFiles.Where(x => FileMatchOrObsolete(x, downloadables[i]));

                    bool requiresEraseAndWrite = false;
                    bool requiresErase = false;
                    if (matchingFiles == null || matchingFiles.Count() == 0)
                    {
                        requiresEraseAndWrite = true;
                    }
                    else if (matchingFiles.Count() > 1)
                    {
                        // More than one stored match means duplicates, so all of them are erased
                        // and the file is written once.
                        requiresEraseAndWrite = true;
                        requiresErase = true;
                    }
                    else if (!FileUpToDate(matchingFiles.ElementAt(0), downloadables[i]))
                    {
                        requiresEraseAndWrite = true;
                        requiresErase = true;
                    }


                    if (!requiresEraseAndWrite) //identical file already found, will skip
                    {
                        completeWeightedTasks++;
                        completeWeightedTasks++;
                        Log?.Invoke("*O*File " + (i + 1).ToString() + " of " + fileData.Count + " up to date");
                        ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "");
                        continue;
                    }
                    // With no stored match there is nothing to erase, so only the write runs.
                    if (requiresErase)
                    {
                        if (worker.CancellationPending)
                        {
                            Log?.Invoke("*O*Cancelled");
                            Log?.Invoke("*O*Complete");
                            Report += "User cancelled\n";
                            e.Result = "FAIL\n" + Report;
                            ReportProgress?.Invoke(100, "");
                            return;
                        }
                        foreach (DeviceComms.Device.FlashFilesInfo matchingFile in matchingFiles)
                        {
                            Log?.Invoke("*O*Erasing file " + (i + 1).ToString() + " of " + fileData.Count + " ...");
                            ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Erasing file " + (i + 1).ToString() + " of " + fileData.Count + " ...");
                            // FileID.Value throws InvalidOperationException for an entry without
                            // an ID. This path is taken only when the file list was read with the
                            // V3 listing.
                            if (!DeviceComms.Device.Device.MarkFileAsErased(CustomWeightedProgress, new CancellationToken(), serialPort, matchingFile.FileID.Value))
                            {
                                Log?.Invoke("*E*Error erasing file from flash");
                                Log?.Invoke("*O*Complete");
                                Report += "Error eraseing file from flash\n";
                                e.Result = "FAIL\n" + Report;
                                ReportProgress?.Invoke(100, "");
                                return;
                            }
                        }
                    }
                    // Moves past the erase slot even when nothing was erased, so the following
                    // write reports against its own weight.
                    completeWeightedTasks++;
                    Log?.Invoke("*O*Writing file " + (i + 1).ToString() + " of " + fileData.Count + " ...");
                    ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Writing file " + (i + 1).ToString() + " of " + fileData.Count + " ...");
                    DeviceResultEnum? dr = null;
                    // No address is given. The DTP write lets the unit place the file.
                    dr = DeviceComms.Device.Device.WriteFileDTP(CustomWeightedProgress, new CancellationToken(), serialPort, fileData[i]);
                    // Any result other than OK, NOSPACE included, fails here first, so the NOSPACE
                    // branch below is not reached by the shown code.
                    if (dr != DeviceResultEnum.OK)
                    {
                        Log?.Invoke("*E*Error while writing flash file");
                        Log?.Invoke("*O*Complete");
                        Report += "Error while writing flash file\n";
                        e.Result = "FAIL\n" + Report;
                        ReportProgress?.Invoke(100, "");
                        return;
                    }
                    else if (dr == DeviceResultEnum.NOSPACE)
                    {
                        Log?.Invoke("*E*No space found on the device for file. Erasing all files before retrying");
                        eraseAllFiles = true;
                        madeWrites = false;
                        break;
                    }
                    // Write slot done. madeWrites schedules the final restart.
                    madeWrites = true;
                    completeWeightedTasks++;
                }
            }

            if (eraseAllFiles)
            {
                ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Clearing all device files...");
                // Every listed file is marked erased, not only the ones that match a download.
                for (int i = 0; i < flashFiles.Length; i++)
                {
                    if (worker.CancellationPending)
                    {
                        Log?.Invoke("*O*Cancelled");
                        Log?.Invoke("*O*Complete");
                        Report += "User cancelled\n";
                        e.Result = "FAIL\n" + Report;
                        ReportProgress?.Invoke(100, "");
                        return;
                    }
                    Log?.Invoke("*O*Erasing file " + (i + 1).ToString() + " of " + flashFiles.Length + " ...");
                    ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Erasing file " + (i + 1).ToString() + " of " + flashFiles.Length + " ...");
                    // Reports through CustomProgress, the standard-share mapping, since no file
                    // slot applies here.
                    if (!DeviceComms.Device.Device.MarkFileAsErased(CustomProgress, new CancellationToken(), serialPort, flashFiles[i].FileID.Value))
                    {
                        Log?.Invoke("*E*Error erasing file from flash");
                        Log?.Invoke("*O*Complete");
                        Report += "Error eraseing file from flash\n";
                        e.Result = "FAIL\n" + Report;
                        ReportProgress?.Invoke(100, "");
                        return;
                    }
                }
                ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Write all device files...");
                // Runs the whole handler again with the same arguments after every stored file is
                // marked erased. The inner run sets e.Result and may restart the device, after
                // which this outer run goes on to its own restart step.
                WriteFirmwareAndFilesDoWorkHandler(sender, e); //as all files are now erased, simply call recursive function to write all files
            }




            if (madeWrites)
            {
                ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Reqesting device restart ...");
                // A failed restart is logged and added to Report but, unlike the earlier failures,
                // gets no FAIL prefix.
                if (!DeviceComms.Device.Device.RestartDevice(CustomProgress, new CancellationToken(), serialPort, (ushort)5, (ushort)500))
                {
                    Log?.Invoke("*E*Unable to restart device");
                    Report += "Unable to restart device\n";
                }
                else
                {
                    // After a successful restart the port is closed, so the caller must connect
                    // again before the next operation.
                    serialPort.Close();
                }
            }

            completedStdTasks++;

            // No PASS prefix is added, so on success OperationComplete sees a null PassFail and
            // the report text as the message. An empty report gives an empty message.
            e.Result = Report;



            Log?.Invoke("*O*Complete");
            ReportProgress?.Invoke(100, "Complete");

        }



        /// <summary>
        /// Same flow as WriteFirmwareAndFilesDoWorkHandler, but the input is already-built
        /// GALLATROFiles, for example from BuildGALLATROFiles. The files-info entry must already be
        /// in the list, and it is written like any other file.
        /// </summary>
        private void WriteFirmwareAndGALLATROFilesDoWorkHandler(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // Same 255 report as in WriteFirmwareAndFilesDoWorkHandler.
            worker.ReportProgress(255);
            canReturnProgress = true;

            SerialPortTools.GALLATROSerialPort serialPort = (e.Argument as object[])[0] as SerialPortTools.GALLATROSerialPort;
            // The files arrive prebuilt, each with its own format. The md5Version computed below
            // is used only in the address-based skip test.
            GALLATROFile[] files = (e.Argument as object[])[1] as GALLATROFile[];


            int completedStdTasks = 0;

            int stdTasks = 6;
            // Two weight slots per file, erase and write. Firmware is counted among the files
            // here.
            int dynTasks = files.Count() * 2; //all files and erase/write (*2)
            int totalTasks = stdTasks + dynTasks;
            decimal standardTasksWeight = 100 / (decimal)totalTasks;
            decimal dynFileTasksWeight = dynTasks * 100 / (decimal)totalTasks;
            List<decimal> taskProgWeights = new List<decimal>();

            int totalFileSize = 0;

            for (int i = 0; i < files.Count(); i++)
            {
                // Encoded sizes weight the slots here, not raw data sizes. An empty list leaves
                // totalFileSize at 0, and the divisions below throw DivideByZeroException.
                totalFileSize += files[i].Encode().Length;
            }
            foreach (GALLATROFile file in files)
            {
                // Slots 2k and 2k+1 belong to files[k].
                taskProgWeights.Add((file.Encode().Length) * dynFileTasksWeight / totalFileSize / 2); //writing
                taskProgWeights.Add((file.Encode().Length) * dynFileTasksWeight / totalFileSize / 2); //erasing
            }

            int completeWeightedTasks = 0;
            decimal progress = (standardTasksWeight * stdTasks) + taskProgWeights.Sum();


            Action<int, String> ReportProgress = (int percentage, String info) =>
            {
                OverallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percentage, info));
            };

            Action<String> Log = delegate (String info)
            {
                InformationFeedback?.Invoke(this, info);
            };



            Action<int, String> CustomProgress = delegate (int percentage, String info)
            {
                if (percentage <= 100)
                {
                    decimal newProg = completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum();

                    newProg += (standardTasksWeight * percentage / 100);
                    ReportProgress?.Invoke((int)newProg, null);
                }
                else
                {
                    ReportProgress?.Invoke(percentage, null);
                }
                if (info != null)
                {
                    Log?.Invoke(info);
                }
            };

            Action<int, String> CustomWeightedProgress = delegate (int percentage, String info)
            {
                if (percentage <= 100)
                {
                    decimal newProg = completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum();

                    newProg += (taskProgWeights[completeWeightedTasks] * percentage / 100);
                    ReportProgress?.Invoke((int)newProg, null);
                }
                else
                {
                    ReportProgress?.Invoke(percentage, null);
                }
                if (info != null)
                {
                    Log?.Invoke(info);
                }
            };

            String Report = "";
            ReportProgress?.Invoke(0, "Getting device information...");
            if (DeviceInfo == null)
            {
                DeviceInfo = DeviceComms.Device.Device.GetDeviceInfo(CustomProgress, new CancellationToken(), serialPort);
                if (DeviceInfo == null)
                {
                    Log?.Invoke("*E*Cannot retrieve device info");
                    Log?.Invoke("*O*Complete");
                    Report += "Could not retrieve device info\n";
                    e.Result = "FAIL\n" + Report;
                    ReportProgress?.Invoke(100, "");

                    return;
                }
            }
            bool madeWrites = false;

            if (((DeviceComms.Device.DeviceInfo.OptionsEnum)DeviceInfo.HardwareCode).HasFlag(DeviceComms.Device.DeviceInfo.OptionsEnum.V3FileHanlding))
            {
                ReportProgress?.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Stopping unnecessary processes...");
                DeviceComms.Device.Device.StopProcesses(CustomProgress, new CancellationToken(), serialPort, DeviceComms.Device.StoppableProcessesEnum.Configuration);
                madeWrites = true;
            }

            completedStdTasks++;
            if (worker.CancellationPending)
            {
                Log?.Invoke("*O*Cancelled");
                Log?.Invoke("*O*Complete");
                Report += "User cancelled\n";
                e.Result = "FAIL\n" + Report;
                ReportProgress?.Invoke(100, "");
                return;
            }


            ReportProgress?.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Getting flash organization...");

            if (this.FlashInfo == null)
            {
                this.FlashInfo = DeviceComms.Device.Device.GetFlashInfo(CustomProgress, new CancellationToken(), serialPort);
                if (this.FlashInfo == null)
                {
                    Log?.Invoke("*E*Cannot retrieve flash info");
                    Log?.Invoke("*O*Complete");
                    Report += "Could not retrieve flash info\n";
                    e.Result = "FAIL\n" + Report;
                    ReportProgress?.Invoke(100, "");

                    return;
                }
            }

            completedStdTasks++;

            // The firmware entry is taken out of the file list only when it parses and is an
            // alternative of the product checked for. Other or unparsable firmware entries stay in
            // the list and are written as ordinary files.
            IEnumerable<GALLATROFile> firmwareFiles = files.Where(x => x.Type == GALLATROFile.TypeEnum.FirmwareEhex);
            FirmwareFileV2 nxFirmware = null;

            for (int i = 0; i < firmwareFiles.Count(); i++)
            {
                GALLATROFile file = firmwareFiles.ElementAt(i);

                try
                {
                    // Parsed from the decoded payload. An exception from Parse falls to the catch
                    // and leaves the entry in files.
                    FirmwareFileV2 fileFw = FirmwareFileV2.Parse(file.UnencodedData);

                    // The product code is narrowed to ushort, cast to eHexConst.prod and checked
                    // against the product named in the call.
                    if (((eHexConst.prod)(ushort)fileFw.ApplicationInfo.ProductCode.Value).IsAlternativeOf(eHexConst.prod.BRANELOR_NX_S1_APP))
                    {
                        nxFirmware = fileFw;
                        // The array is replaced while firmwareFiles, a lazy query over files, is
                        // still being iterated. The query is re-evaluated against the new array,
                        // so the indices shift after a removal.
                        List<GALLATROFile> l = new List<GALLATROFile>(files);
                        l.Remove(firmwareFiles.ElementAt(i));
                        files = l.ToArray();
                    }
                }
                catch
                {
                    continue;
                }
            }

            ReportProgress?.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Downloading new firmware...");

            // WriteFirmware receives the parsed FirmwareFileV2 through its FirmwareFile parameter.
            // CustomWeightedProgress scales its reports into slot 0, the first file's slot in the
            // weight list.
            if (nxFirmware != null && WriteFirmware(CustomWeightedProgress, new CancellationToken(), serialPort, nxFirmware))
            {
                madeWrites = true;
            }

            completedStdTasks++;
            // Two slots are skipped here only when the firmware was taken out of the list, since it
            // was given only the two slots of its own file in the weight list, which keeps the
            // later indices aligned.
            if (nxFirmware != null)
            {
                completeWeightedTasks++;
                completeWeightedTasks++;
            }
            bool fileMode3Enabled = false;
            if (nxFirmware != null)
            {
                if (nxFirmware.ApplicationInfo.Version >= new DeviceComms.Device.Version(1, 101))
                {
                    if (nxFirmware.ApplicationInfo.Version >= new DeviceComms.Device.Version(1, 101))
                    {
                        fileMode3Enabled = true;
                    }
                }
            }

            bool needsMode3FileLayout = ((DeviceComms.Device.DeviceInfo.OptionsEnum)DeviceInfo.HardwareCode).HasFlag(DeviceComms.Device.DeviceInfo.OptionsEnum.V3FileHanlding);
            byte md5Version = 2;
            if (fileMode3Enabled && needsMode3FileLayout)
            {
                md5Version = 3;
            }

            // Only a layout mismatch forces the restart here. The application version ranges used
            // by the other write handler are not checked.
            if (needsMode3FileLayout != fileMode3Enabled)
            {
                ManualResetEvent comBack = new ManualResetEvent(false);

                string comStore = serialPort.Port;
                EventHandler<PortsChangedArgs> handler = (object obj, PortsChangedArgs host) =>
                {
                    if (host.AllPorts.Any(x => x.PortName == comStore))
                    {
                        comBack.Set();
                    }
                };
                serialPort.PortsChanged += handler;
                ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Reqesting device restart ...");
                if (!DeviceComms.Device.Device.RestartDevice(CustomProgress, new CancellationToken(), serialPort, (ushort)5, (ushort)500))
                {
                    Log?.Invoke("*E*Unable to restart device");
                    Log?.Invoke("*O*Complete");
                    Report += "Unable to restart device\n";
                    e.Result = "FAIL\n" + Report;
                    serialPort.PortsChanged -= handler;
                    ReportProgress?.Invoke(100, "");
                    return;
                }
                serialPort.Close();
                Log?.Invoke("*O*Waiting for the device to reconnect...");
                Task.Delay(1000);

                if (!comBack.WaitOne(60000))
                {
                    Log?.Invoke("*E*Update Timeout");
                    Log?.Invoke("*O*Complete");
                    Report += "Unable to update device\n";
                    e.Result = "FAIL\n" + Report;
                    serialPort.PortsChanged -= handler;
                    ReportProgress?.Invoke(100, "");
                    return;
                }
                serialPort.PortsChanged -= handler;

                // Open is not inside a try. An exception reaches OperationComplete as FAIL with
                // the exception message.
                serialPort.Open();
                madeWrites = false; //clear previous period prior to refresh
                Log?.Invoke("*O*Updating device info...");
                DeviceInfo = DeviceComms.Device.Device.GetDeviceInfo(CustomProgress, new CancellationToken(), serialPort);
                if (DeviceInfo == null)
                {
                    Log?.Invoke("*E*Cannot retrieve device info");
                    Log?.Invoke("*O*Complete");
                    Report += "Could not retrieve device info\n";
                    e.Result = "FAIL\n" + Report;
                    ReportProgress?.Invoke(100, "");

                    return;
                }

                if (((DeviceComms.Device.DeviceInfo.OptionsEnum)DeviceInfo.HardwareCode).HasFlag(DeviceComms.Device.DeviceInfo.OptionsEnum.V3FileHanlding))
                {
                    ReportProgress?.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Stopping unnecessary processes...");
                    DeviceComms.Device.Device.StopProcesses(CustomProgress, new CancellationToken(), serialPort, DeviceComms.Device.StoppableProcessesEnum.Configuration);
                    madeWrites = true;
                }

                fileMode3Enabled = false;
                if (nxFirmware != null)
                {
                    if (nxFirmware.ApplicationInfo.Version >= new DeviceComms.Device.Version(1, 101))
                    {
                        if (nxFirmware.ApplicationInfo.Version >= new DeviceComms.Device.Version(1, 101))
                        {
                            fileMode3Enabled = true;
                        }
                    }
                }

                needsMode3FileLayout = ((DeviceComms.Device.DeviceInfo.OptionsEnum)DeviceInfo.HardwareCode).HasFlag(DeviceComms.Device.DeviceInfo.OptionsEnum.V3FileHanlding);
                md5Version = 2;
                if (fileMode3Enabled && needsMode3FileLayout)
                {
                    md5Version = 3;
                }

                Log?.Invoke("*O*Please wait while the new firmware indexes the existing files. This may take a minute.");

            }

            if (worker.CancellationPending)
            {
                Log?.Invoke("*O*Cancelled");
                Log?.Invoke("*O*Complete");
                Report += "User cancelled\n";
                e.Result = "FAIL\n" + Report;
                ReportProgress?.Invoke(100, "");
                return;
            }
            ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Getting files stored on device flash...");
            DeviceComms.Device.FlashFilesInfo[] flashFiles = null;

            if (DeviceInfo.Application.Version < new DeviceComms.Device.Version(0, 150))
            {
                flashFiles = DeviceComms.Device.Device.GetFlashFilesInfo(CustomProgress, new CancellationToken(), serialPort);
            }
            else if (((DeviceComms.Device.DeviceInfo.OptionsEnum)DeviceInfo.HardwareCode).HasFlag(DeviceComms.Device.DeviceInfo.OptionsEnum.V3FileHanlding) && fileMode3Enabled)
            {
                flashFiles = DeviceComms.Device.Device.GetFlashFilesInfoV3(CustomProgress, new CancellationToken(), serialPort);
            }
            else
            {
                flashFiles = DeviceComms.Device.Device.GetFlashFilesInfoV2(CustomProgress, new CancellationToken(), serialPort);
            }

            if (flashFiles == null)
            {
                Log?.Invoke("*E*Cannot retrieve flash info");
                Log?.Invoke("*O*Complete");
                Report += "Could not retrieve flash files info\n";
                e.Result = "FAIL\n" + Report;
                ReportProgress?.Invoke(100, "");
                return;
            }

            completedStdTasks++;

            if (worker.CancellationPending)
            {
                Log?.Invoke("*O*Cancelled");
                Log?.Invoke("*O*Complete");
                Report += "User cancelled\n";
                e.Result = "FAIL\n" + Report;
                ReportProgress?.Invoke(100, "");
                return;
            }


            // Same layout rebuild as in WriteFirmwareAndFilesDoWorkHandler: Config1 runs to the
            // end of flash, followed by zero-length Config2 and Logging.
            DeviceComms.Device.FlashInfo newFlashInfo = new DeviceComms.Device.FlashInfo();

            newFlashInfo.Firmware = this.FlashInfo.Firmware;
            newFlashInfo.Settings = this.FlashInfo.Settings;

            newFlashInfo.Config1 = new FlashPartition() { Address = this.FlashInfo.Config1.Address, Length = (int)(this.FlashInfo.Size - this.FlashInfo.Config1.Address) };
            newFlashInfo.Config2 = new FlashPartition() { Address = newFlashInfo.Config1.Address + newFlashInfo.Config1.Length, Length = 0 };
            newFlashInfo.Logging = new FlashPartition() { Address = newFlashInfo.Config2.Address + newFlashInfo.Config2.Length, Length = 0 };

            bool changeFlashParts = false;

            if (newFlashInfo.Firmware != this.FlashInfo.Firmware)
            {
                changeFlashParts = true;
            }

            if (newFlashInfo.Settings != this.FlashInfo.Settings)
            {
                changeFlashParts = true;
            }

            if (newFlashInfo.Config1 != this.FlashInfo.Config1)
            {
                changeFlashParts = true;
            }

            if (newFlashInfo.Config2 != this.FlashInfo.Config2)
            {
                changeFlashParts = true;
            }

            if (newFlashInfo.Logging != this.FlashInfo.Logging)
            {
                changeFlashParts = true;
            }
            if (changeFlashParts && !DeviceComms.Device.Device.SetFlashPartitions(CustomProgress, new CancellationToken(), serialPort, newFlashInfo))
            {
                Log?.Invoke("*E*Unable to adjust flash config partition");
                Log?.Invoke("*O*Complete");
                Report += "Unable to adjust flash config partition\n";
                e.Result = "FAIL\n" + Report;
                ReportProgress?.Invoke(100, "");
                return;
            }

            completedStdTasks++;

            bool eraseAllFiles = false;
            var config1Part = this.FlashInfo.Config1;
            uint addressIterator = (uint)config1Part.Address;


            // No files-info entry is added to the list, so any files-info entry has to be among
            // the given files already.
            for (int i = 0; i < files.Length; i++)
            {
                // Encoded on each pass. The result sizes both the erase and the write.
                byte[] fileEncoded = files[i].Encode();
                if (!fileMode3Enabled || !needsMode3FileLayout)
                {
                    bool requiresErasure = false;

                    // Unlike the other handler, no files-info entry is injected, so flash entry i
                    // lines up directly with files[i].
                    if (i >= flashFiles.Length)
                    {
                        // There are more files than stored entries, so there is nothing to compare
                        // with.
                        requiresErasure = true;
                    }
                    else if (addressIterator != flashFiles[i].FlashAddress)
                    {
                        requiresErasure = true;
                    }
                    else if (!FileMatch(flashFiles[i], files[i]))
                    {
                        requiresErasure = true;
                    }
                    else if (md5Version >= 3)
                    {
                        requiresErasure = true; //because we want the new file to have a chance to overwrite if another file has already validated it
                    }


                    if (!requiresErasure) //identical file already found, will skip
                    {
                        completeWeightedTasks++;
                        completeWeightedTasks++;
                        Log?.Invoke("*O*File " + (i + 1).ToString() + " of " + files.Length + " up to date");
                        ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "");
                        int sectorsOfFile = (fileEncoded.Length / this.FlashInfo.SectorSize) + ((fileEncoded.Length % this.FlashInfo.SectorSize > 0) ? 1 : 0);
                        addressIterator += (uint)(sectorsOfFile * this.FlashInfo.SectorSize);
                        continue;
                    }
                    Log?.Invoke("*O*Erasing file " + (i + 1).ToString() + " of " + files.Length + " ...");
                    ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Erasing file " + (i + 1).ToString() + " of " + files.Length + "...");

                    int eraseSectors = (fileEncoded.Length / this.FlashInfo.SectorSize) + ((fileEncoded.Length % this.FlashInfo.SectorSize > 0) ? 1 : 0);
                    // Erases at the running address over the rounded-up sector count.
                    if (!DeviceComms.Device.Device.EraseSectors(CustomWeightedProgress, new CancellationToken(), serialPort, (int)addressIterator, eraseSectors))
                    {
                        Log?.Invoke("*E*Error erasing file from flash");
                        Log?.Invoke("*O*Complete");
                        Report += "Error eraseing file from flash\n";
                        e.Result = "FAIL\n" + Report;
                        ReportProgress?.Invoke(100, "");
                        return;
                    }
                    completeWeightedTasks++;
                    if (worker.CancellationPending)
                    {
                        Log?.Invoke("*O*Cancelled");
                        Log?.Invoke("*O*Complete");
                        Report += "User cancelled\n";
                        e.Result = "FAIL\n" + Report;
                        ReportProgress?.Invoke(100, "");
                        return;
                    }
                    Log?.Invoke("*O*Writing file " + (i + 1).ToString() + " of " + files.Length + " ...");
                    ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Writing file " + (i + 1).ToString() + " of " + files.Length + " ...");
                    if (!DeviceComms.Device.Device.WriteFile(CustomWeightedProgress, new CancellationToken(), serialPort, (int)addressIterator, fileEncoded))
                    {
                        Log?.Invoke("*E*Error while writing flash file");
                        Log?.Invoke("*O*Complete");
                        Report += "Error while writing flash file\n";
                        e.Result = "FAIL\n" + Report;
                        ReportProgress?.Invoke(100, "");
                        return;
                    }
                    int fileSectors = (fileEncoded.Length / this.FlashInfo.SectorSize) + ((fileEncoded.Length % this.FlashInfo.SectorSize > 0) ? 1 : 0);
                    addressIterator += (uint)(fileSectors * this.FlashInfo.SectorSize);
                    completeWeightedTasks++;

                    madeWrites = true;
                    continue;
                }
                else
                {
                    // Uses the GALLATROFile overload, which compares the type bytes first.
                    var matchingFiles = flashFiles.Where(x => FileMatchOrObsolete(x, files[i]));

                    bool requiresEraseAndWrite = false;
                    bool requiresErase = false;
                    if (matchingFiles == null || matchingFiles.Count() == 0)
                    {
                        requiresEraseAndWrite = true;
                    }
                    else if (matchingFiles.Count() > 1)
                    {
                        requiresEraseAndWrite = true;
                        requiresErase = true;
                    }
                    else if (!FileUpToDate(matchingFiles.ElementAt(0), files[i]))
                    {
                        // Reached when the single stored match differs from the new file in type
                        // or MD5.
                        requiresEraseAndWrite = true;
                        requiresErase = true;
                    }


                    if (!requiresEraseAndWrite) //identical file already found, will skip
                    {
                        completeWeightedTasks++;
                        completeWeightedTasks++;
                        Log?.Invoke("*O*File " + (i + 1).ToString() + " of " + files.Length + " up to date");
                        ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "");
                        continue;
                    }
                    if (requiresErase)
                    {
                        if (worker.CancellationPending)
                        {
                            Log?.Invoke("*O*Cancelled");
                            Log?.Invoke("*O*Complete");
                            Report += "User cancelled\n";
                            e.Result = "FAIL\n" + Report;
                            ReportProgress?.Invoke(100, "");
                            return;
                        }
                        foreach (DeviceComms.Device.FlashFilesInfo matchingFile in matchingFiles)
                        {
                            Log?.Invoke("*O*Erasing file " + (i + 1).ToString() + " of " + files.Length + " ...");
                            ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Erasing file " + (i + 1).ToString() + " of " + files.Length + " ...");
                            if (!DeviceComms.Device.Device.MarkFileAsErased(CustomWeightedProgress, new CancellationToken(), serialPort, matchingFile.FileID.Value))
                            {
                                Log?.Invoke("*E*Error erasing file from flash");
                                Log?.Invoke("*O*Complete");
                                Report += "Error eraseing file from flash\n";
                                e.Result = "FAIL\n" + Report;
                                ReportProgress?.Invoke(100, "");
                                return;
                            }
                        }
                    }
                    completeWeightedTasks++;
                    Log?.Invoke("*O*Writing file " + (i + 1).ToString() + " of " + files.Length + " ...");
                    ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Writing file " + (i + 1).ToString() + " of " + files.Length + " ...");
                    DeviceResultEnum? dr = null;
                    // No address is given, so the unit places the file.
                    dr = DeviceComms.Device.Device.WriteFileDTP(CustomWeightedProgress, new CancellationToken(), serialPort, fileEncoded);
                    if (dr != DeviceResultEnum.OK)
                    {
                        Log?.Invoke("*E*Error while writing flash file");
                        Log?.Invoke("*O*Complete");
                        Report += "Error while writing flash file\n";
                        e.Result = "FAIL\n" + Report;
                        ReportProgress?.Invoke(100, "");
                        return;
                    }
                    else if (dr == DeviceResultEnum.NOSPACE)
                    {
                        Log?.Invoke("*E*No space found on the device for file. Erasing all files before retrying");
                        eraseAllFiles = true;
                        madeWrites = false;
                        break;
                    }
                    madeWrites = true;
                    completeWeightedTasks++;
                }
            }

            if (eraseAllFiles)
            {
                ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Clearing all device files...");
                for (int i = 0; i < flashFiles.Length; i++)
                {
                    if (worker.CancellationPending)
                    {
                        Log?.Invoke("*O*Cancelled");
                        Log?.Invoke("*O*Complete");
                        Report += "User cancelled\n";
                        e.Result = "FAIL\n" + Report;
                        ReportProgress?.Invoke(100, "");
                        return;
                    }
                    Log?.Invoke("*O*Erasing file " + (i + 1).ToString() + " of " + flashFiles.Length + " ...");
                    ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Erasing file " + (i + 1).ToString() + " of " + flashFiles.Length + " ...");
                    if (!DeviceComms.Device.Device.MarkFileAsErased(CustomProgress, new CancellationToken(), serialPort, flashFiles[i].FileID.Value))
                    {
                        Log?.Invoke("*E*Error erasing file from flash");
                        Log?.Invoke("*O*Complete");
                        Report += "Error eraseing file from flash\n";
                        e.Result = "FAIL\n" + Report;
                        ReportProgress?.Invoke(100, "");
                        return;
                    }
                }
                ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Write all device files...");
                // Runs again with the original arguments after every stored file has been marked
                // erased.
                WriteFirmwareAndGALLATROFilesDoWorkHandler(sender, e); //as all files are now erased, simply call recursive function to write all files
            }




            if (madeWrites)
            {
                ReportProgress.Invoke((int)(completedStdTasks * standardTasksWeight + taskProgWeights.Take(completeWeightedTasks).Sum()), "Reqesting device restart ...");
                if (!DeviceComms.Device.Device.RestartDevice(CustomProgress, new CancellationToken(), serialPort, (ushort)5, (ushort)500))
                {
                    Log?.Invoke("*E*Unable to restart device");
                    Report += "Unable to restart device\n";
                }
                else
                {
                    serialPort.Close();
                }
            }

            completedStdTasks++;

            // Same result convention as the other write handler: the report with no PASS prefix.
            e.Result = Report;



            Log?.Invoke("*O*Complete");
            ReportProgress?.Invoke(100, "Complete");

        }




        /// <summary>
        /// RunworkerCompleted event handler.  Sets our result to the object result.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RunWorkerCompletedHandler(object sender, RunWorkerCompletedEventArgs e)
        {
            // Removes the DoWork handler added for this operation so the next RunWorkerAsync does
            // not also run it. An operation missing from this switch leaves its handler attached,
            // and that handler runs again on every later start.
            if (CurrentOperation != null)
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                switch (CurrentOperation)
                {
                    case Operation.GetDeviceInfo:
                        worker.DoWork -= new DoWorkEventHandler(UpdateInfoDoWorkHandler);
                        break;
                    case Operation.DefaultSettings:
                        worker.DoWork -= new DoWorkEventHandler(LoadDefaultsDoWorkHandler);
                        break;
                    case Operation.EraseConfigFile:
                        worker.DoWork -= new DoWorkEventHandler(EraseConfigFileDoWorkHandler);
                        break;
                    case Operation.ReadConfigFile:
                        worker.DoWork -= new DoWorkEventHandler(ReadConfigFileDoWorkHandler);

                        break;
                    case Operation.ReadFirmwareFile:
                        worker.DoWork -= new DoWorkEventHandler(ReadFirmwareFileDoWorkHandler);
                        break;
                    case Operation.EraseFirmwareFile:
                        worker.DoWork -= new DoWorkEventHandler(EraseFirmwareFileDoWorkHandler);
                        break;
                    case Operation.EraseSectors:
                        worker.DoWork -= new DoWorkEventHandler(EraseSectorsFileDoWorkHandler);
                        break;
                    case Operation.ScreenCapture:
                        worker.DoWork -= new DoWorkEventHandler(CaptureScreenDoWorkHandler);
                        break;
                    case Operation.EraseEntireFlash:
                        worker.DoWork -= new DoWorkEventHandler(EraseEntireFlashDoWorkHandler);
                        break;
                    case Operation.GetModuleHierarchy:
                        worker.DoWork -= new DoWorkEventHandler(GetModuleHierarchyDoWorkHandler);
                        break;
                    case Operation.GetModuleData:
                        worker.DoWork -= new DoWorkEventHandler(GetModuleDataDoWorkHandler);
                        break;
                    case Operation.EraseLogs:
                        worker.DoWork -= new DoWorkEventHandler(EraseAllLogsDoWorkHandler);
                        break;
                    case Operation.EraseLogInfo:
                        worker.DoWork -= new DoWorkEventHandler(EraseLogInfoDoWorkHandler);
                        break;
                    case Operation.GetUnReadLogs:
                        worker.DoWork -= new DoWorkEventHandler(GetUnreadLogsDoWorkHandler);
                        break;
                    case Operation.MarkUnreadLogs:
                        worker.DoWork -= new DoWorkEventHandler(MarkUnreadLogsDoWorkHandler);
                        break;
                    case Operation.GetFlashData:
                        worker.DoWork -= new DoWorkEventHandler(GetFlashDataDoWorkHandler);
                        break;
                    case Operation.SetFlashPartitions:
                        worker.DoWork -= new DoWorkEventHandler(SetFlashPartitionsDoWorkHandler);
                        break;
                    case Operation.GetJSONModuleData:
                        worker.DoWork -= new DoWorkEventHandler(GetJSONModuleDataDoWorkHandler);
                        break;
                    // Both write handlers are removed because two overloads use this operation
                    // value with different handlers. Removing one that is not attached does
                    // nothing.
                    case Operation.WriteFirmwareAndFiles:
                        worker.DoWork -= new DoWorkEventHandler(WriteFirmwareAndFilesDoWorkHandler);
                        worker.DoWork -= new DoWorkEventHandler(WriteFirmwareAndGALLATROFilesDoWorkHandler);
                        break;
                    case Operation.WriteFiles:
                        worker.DoWork -= new DoWorkEventHandler(WriteFirmwareAndFilesDoWorkHandler);
                        break;
                }

                // Reading e.Result throws when e.Error is set, so the error is checked first. An
                // exception from a handler becomes a FAIL message with the exception's text.
                String message = e.Error == null ? e.Result as String : "FAIL\n" + e.Error.Message;

                PassFail? passFail = null;
                // Handlers that set no result give a null message and a null PassFail.
                if (message != null)
                {
                    if (message.StartsWith("PASS"))
                    {
                        // Drops the 4-character tag and the separator character after it.
                        message = message.Substring(5);
                        passFail = PassFail.PASS;
                    }
                    else if (message.StartsWith("FAIL"))
                    {
                        // Removes FAIL and the newline after it, leaving the collected report
                        // lines.
                        message = message.Substring(5);
                        passFail = PassFail.FAIL;
                    }
                }

                OperationComplete?.Invoke(this, new OperationCompleteEventArgs((Operation)CurrentOperation, passFail, message));
                // Cleared last, so a new operation cannot start until OperationComplete
                // subscribers have returned.
                this.CurrentOperation = null;
            }
        }
        /// <summary>
        /// Match rule for the address-based layout. Each file kind is compared on its own key: MD5,
        /// config CRC, product and version, slot index, a CRC-CCITT of the data, or module ID. A
        /// kind that is not listed never matches, which forces a rewrite.
        /// </summary>
        private bool FileMatch(DeviceComms.Device.FlashFilesInfo flashFile, IDownloadableFile newFile)
        {
            switch (flashFile.Type)
            {
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.FilesInfo:
                    {
                        // The new file is wrapped with the two-argument GALLATROFile constructor
                        // to get its MD5. A stored entry without an MD5 never matches.
                        return (flashFile.MD5Checksum == null ? false : flashFile.MD5Checksum.SequenceEqual(new GALLATROFile(newFile.Data, newFile.Type).MD5Checksum));
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.Configuration:
                    {
                        // The type test guards the cast. A new file of another kind never matches
                        // a stored configuration.
                        if (!(newFile is ConfigFile))
                        {
                            return (false);
                        }
                        ConfigFile cf1 = newFile as ConfigFile;

                        FlashFilesInfoConfig cf2 = flashFile as FlashFilesInfoConfig;

                        if (cf2 == null)
                        {
                            return (false);
                        }

                        // Configurations match on checksum: the new file's ConfigChecksum against
                        // the stored ModifiedCRC.
                        if (cf1.ConfigChecksum != cf2.ModifiedCRC)
                        {
                            return (false);
                        }

                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.FirmwareEbin:
                    {
                        if (!(newFile is FirmwareEbinFile))
                        {
                            return (false);
                        }
                        FirmwareEbinFile ebinFile = newFile as FirmwareEbinFile;

                        FlashFilesInfoEbin ifi = flashFile as FlashFilesInfoEbin;

                        if (ifi == null)
                        {
                            return (false);
                        }

                        // Both the product code and the version must match.
                        if (ebinFile.ProductCode != ifi.ProductCode || ebinFile.Version != ifi.Version)
                        {
                            return (false);
                        }

                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.AudioFile:
                    {
                        if (!(newFile is AudioEbinFile))
                        {
                            return (false);
                        }
                        AudioEbinFile audioEbinFile = newFile as AudioEbinFile;

                        FlashFilesAudio ifa = flashFile as FlashFilesAudio;
                        if (ifa == null)
                        {
                            return (false);
                        }
                        // Audio matches on the slot index alone. The content is not compared.
                        if (audioEbinFile.Index != ifa.Index)
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.Image:
                    {
                        if (!(newFile is ImageFile))
                        {
                            return (false);
                        }
                        ImageFile imageEbinFile = newFile as ImageFile;

                        FlashFilesImage iff = flashFile as FlashFilesImage;
                        if (iff == null)
                        {
                            return (false);
                        }
                        // Images likewise match on the slot index alone.
                        if (imageEbinFile.Index != iff.Index)
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.T4Firmware:
                    {
                        if (!(newFile is T4FirmwareFile))
                        {
                            return (false);
                        }
                        T4FirmwareFile t4File = newFile as T4FirmwareFile;

                        // CRC-CCITT over the raw file data, starting from 0, compared with the CRC
                        // the device reports.
                        ushort fileCRC = 0;
                        // The CRC is built up byte by byte from 0 over the raw data, so an empty
                        // file gives 0.
                        for (int i = 0; i < t4File.Data.Length; i++)
                        {
                            fileCRC = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(fileCRC, t4File.Data[i]);
                        }
                        if (fileCRC != flashFile.CRC)
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.SirenTones:
                    {
                        if (!(newFile is SirenTonesEbinFile))
                        {
                            return (false);
                        }
                        SirenTonesEbinFile ttFile = newFile as SirenTonesEbinFile;

                        // Same CRC rule as for T4 firmware.
                        ushort fileCRC = 0;
                        for (int i = 0; i < ttFile.Data.Length; i++)
                        {
                            fileCRC = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(fileCRC, ttFile.Data[i]);
                        }
                        if (fileCRC != flashFile.CRC)
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.DeviceConfig:
                    {
                        if (!(newFile is DeviceConfigFile))
                        {
                            return (false);
                        }
                        DeviceConfigFile cf1 = newFile as DeviceConfigFile;

                        FlashFilesDeviceConfig cf2 = flashFile as FlashFilesDeviceConfig;

                        if (cf2 == null)
                        {
                            return (false);
                        }

                        // Device configs match on the module ID alone.
                        if (cf1.ModuleID != cf2.ModuleID)
                        {
                            return (false);
                        }

                        return (true);
                    }
                default:
                    {
                        return (false);
                    }
            }
        }
        private bool FileMatch(DeviceComms.Device.FlashFilesInfo flashFile, GALLATROFile newFile)
        {
            // The two type enums are compared by byte value, so each kind must have the same
            // number in FlashFilesInfo.TypeEnum and in GALLATROFile.TypeEnum.
            if ((byte)flashFile.Type != (byte)newFile.Type)
            {
                return (false);
            }
            switch (flashFile.Type)
            {
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.FilesInfo:
                    {
                        return (flashFile.MD5Checksum == null ? false : flashFile.MD5Checksum.SequenceEqual(newFile.MD5Checksum));
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.Configuration:
                    {
                        // Typed objects are rebuilt from the decoded payload so that the same keys
                        // as in the other overload can be compared.
                        ConfigFile cf1 = new ConfigFile(newFile.UnencodedData);

                        FlashFilesInfoConfig cf2 = flashFile as FlashFilesInfoConfig;

                        if (cf2 == null)
                        {
                            return (false);
                        }

                        if (cf1.ConfigChecksum != cf2.ModifiedCRC)
                        {
                            return (false);
                        }

                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.FirmwareEbin:
                    {

                        FirmwareEbinFile ebinFile = new FirmwareEbinFile(newFile.UnencodedData);

                        FlashFilesInfoEbin ifi = flashFile as FlashFilesInfoEbin;

                        if (ifi == null)
                        {
                            return (false);
                        }

                        if (ebinFile.ProductCode != ifi.ProductCode || ebinFile.Version != ifi.Version)
                        {
                            return (false);
                        }

                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.AudioFile:
                    {
                        AudioEbinFile audioEbinFile = new AudioEbinFile(newFile.UnencodedData);

                        FlashFilesAudio ifa = flashFile as FlashFilesAudio;
                        if (ifa == null)
                        {
                            return (false);
                        }
                        if (audioEbinFile.Index != ifa.Index)
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.Image:
                    {
                        ImageFile imageEbinFile = new ImageFile(newFile.UnencodedData);

                        FlashFilesImage iff = flashFile as FlashFilesImage;
                        if (iff == null)
                        {
                            return (false);
                        }
                        if (imageEbinFile.Index != iff.Index)
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.T4Firmware:
                    {
                        T4FirmwareFile t4File = new T4FirmwareFile(newFile.UnencodedData);

                        ushort fileCRC = 0;
                        for (int i = 0; i < t4File.Data.Length; i++)
                        {
                            fileCRC = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(fileCRC, t4File.Data[i]);
                        }
                        if (fileCRC != flashFile.CRC)
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.SirenTones:
                    {
                        SirenTonesEbinFile ttFile = new SirenTonesEbinFile(newFile.UnencodedData);

                        ushort fileCRC = 0;
                        for (int i = 0; i < ttFile.Data.Length; i++)
                        {
                            fileCRC = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(fileCRC, ttFile.Data[i]);
                        }
                        if (fileCRC != flashFile.CRC)
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.DeviceConfig:
                    {
                        DeviceConfigFile cf1 = new DeviceConfigFile(newFile.UnencodedData);

                        FlashFilesDeviceConfig cf2 = flashFile as FlashFilesDeviceConfig;

                        if (cf2 == null)
                        {
                            return (false);
                        }

                        if (cf1.ModuleID != cf2.ModuleID)
                        {
                            return (false);
                        }

                        return (true);
                    }
                default:
                    {
                        return (false);
                    }
            }
        }
        /// <summary>
        /// Decides which stored file the new one replaces. The version is ignored, so older copies
        /// of the same product, slot or module are picked up for erasure.
        /// </summary>
        private bool FileMatchOrObsolete(DeviceComms.Device.FlashFilesInfo flashFile, IDownloadableFile newFile)
        {
            switch (flashFile.Type)
            {
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.FilesInfo:
                    {
                        // Any stored files-info entry is replaced by a new one.
                        return (newFile.Type == GALLATROFile.TypeEnum.FilesInfo);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.Configuration:
                    {
                        // Any new ConfigFile replaces a stored configuration, whatever its
                        // checksum.
                        if (!(newFile is ConfigFile))
                        {
                            return (false);
                        }

                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.FirmwareEbin:
                    {
                        if (!(newFile is FirmwareEbinFile))
                        {
                            return (false);
                        }
                        FirmwareEbinFile ebinFile = newFile as FirmwareEbinFile;

                        FlashFilesInfoEbin ifi = flashFile as FlashFilesInfoEbin;

                        if (ifi == null)
                        {
                            return (false);
                        }

                        // The same product with any version counts as the file to replace.
                        if (ebinFile.ProductCode != ifi.ProductCode)
                        {
                            return (false);
                        }

                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.AudioFile:
                    {
                        if (!(newFile is AudioEbinFile))
                        {
                            return (false);
                        }
                        AudioEbinFile audioEbinFile = newFile as AudioEbinFile;

                        FlashFilesAudio ifa = flashFile as FlashFilesAudio;
                        if (ifa == null)
                        {
                            return (false);
                        }
                        return (audioEbinFile.Index == ifa.Index);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.Image:
                    {
                        if (!(newFile is ImageFile))
                        {
                            return (false);
                        }
                        ImageFile imageEbinFile = newFile as ImageFile;

                        FlashFilesImage iff = flashFile as FlashFilesImage;
                        if (iff == null)
                        {
                            return (false);
                        }
                        return (imageEbinFile.Index == iff.Index);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.T4Firmware:
                    {
                        // Any new T4 firmware replaces any stored one.
                        if (!(newFile is T4FirmwareFile))
                        {
                            return (false);
                        }

                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.SirenTones:
                    {
                        if (!(newFile is SirenTonesEbinFile))
                        {
                            return (false);
                        }

                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.DeviceConfig:
                    {
                        if (!(newFile is DeviceConfigFile))
                        {
                            return (false);
                        }
                        DeviceConfigFile cf1 = newFile as DeviceConfigFile;

                        FlashFilesDeviceConfig cf2 = flashFile as FlashFilesDeviceConfig;

                        if (cf2 == null)
                        {
                            return (false);
                        }

                        // The same module ID with any content counts as the file to replace.
                        return (cf1.ModuleID == cf2.ModuleID);
                    }
                default:
                    {
                        return (false);
                    }
            }
        }
        private bool FileMatchOrObsolete(DeviceComms.Device.FlashFilesInfo flashFile, GALLATROFile newFile)
        {
            // Different kinds never match. Below, several kinds match on their type alone.
            if ((byte)flashFile.Type != (byte)newFile.Type)
            {
                return (false);
            }
            switch (flashFile.Type)
            {
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.FilesInfo:
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.Configuration:
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.T4Firmware:
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.SirenTones:
                    {
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.FirmwareEbin:
                    {

                        FirmwareEbinFile ebinFile = new FirmwareEbinFile(newFile.UnencodedData);

                        FlashFilesInfoEbin ifi = flashFile as FlashFilesInfoEbin;

                        if (ifi == null)
                        {
                            return (false);
                        }

                        if (ebinFile.ProductCode != ifi.ProductCode)
                        {
                            return (false);
                        }

                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.AudioFile:
                    {
                        AudioEbinFile audioEbinFile = new AudioEbinFile(newFile.UnencodedData);

                        FlashFilesAudio ifa = flashFile as FlashFilesAudio;
                        if (ifa == null)
                        {
                            return (false);
                        }
                        return (audioEbinFile.Index == ifa.Index);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.Image:
                    {
                        ImageFile imageEbinFile = new ImageFile(newFile.UnencodedData);

                        FlashFilesImage iff = flashFile as FlashFilesImage;
                        if (iff == null)
                        {
                            return (false);
                        }
                        return (imageEbinFile.Index == iff.Index);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.DeviceConfig:
                    {
                        DeviceConfigFile cf1 = new DeviceConfigFile(newFile.UnencodedData);

                        FlashFilesDeviceConfig cf2 = flashFile as FlashFilesDeviceConfig;

                        if (cf2 == null)
                        {
                            return (false);
                        }

                        return (cf1.ModuleID == cf2.ModuleID);
                    }
                default:
                    {
                        return (false);
                    }
            }
        }
        /// <summary>
        /// True only when the stored MD5 equals the MD5 of the new data, so an unchanged file can
        /// be skipped in the ID-based layout.
        /// </summary>
        private bool FileUpToDate(DeviceComms.Device.FlashFilesInfo flashFile, IDownloadableFile newFile)
        {
            switch (flashFile.Type)
            {
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.FilesInfo:
                    {
                        // Same MD5 comparison as FileMatch uses for files-info.
                        return (flashFile.MD5Checksum == null ? false : flashFile.MD5Checksum.SequenceEqual(new GALLATROFile(newFile.Data, newFile.Type).MD5Checksum));
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.Configuration:
                    {
                        if (!(newFile is ConfigFile))
                        {
                            return (false);
                        }
                        ConfigFile cf1 = newFile as ConfigFile;

                        FlashFilesInfoConfig cf2 = flashFile as FlashFilesInfoConfig;

                        if (cf2 == null)
                        {
                            return (false);
                        }
                        // The MD5 of the new data, wrapped with the two-argument constructor, is
                        // compared with the stored MD5. A null stored MD5 makes SequenceEqual
                        // throw ArgumentNullException.
                        GALLATROFile gallatroFile = new GALLATROFile(cf1.Data, cf1.Type);
                        if (!gallatroFile.MD5Checksum.SequenceEqual(cf2.MD5Checksum))
                        {
                            return (false);
                        }

                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.FirmwareEbin:
                    {
                        if (!(newFile is FirmwareEbinFile))
                        {
                            return (false);
                        }
                        FirmwareEbinFile ebinFile = newFile as FirmwareEbinFile;

                        FlashFilesInfoEbin ifi = flashFile as FlashFilesInfoEbin;

                        if (ifi == null)
                        {
                            return (false);
                        }

                        // The product and version are checked before the MD5.
                        if (ebinFile.ProductCode != ifi.ProductCode || ebinFile.Version != ifi.Version)
                        {
                            return (false);
                        }
                        GALLATROFile gallatroFile = new GALLATROFile(ebinFile.Data, ebinFile.Type);
                        if (!gallatroFile.MD5Checksum.SequenceEqual(ifi.MD5Checksum))
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.AudioFile:
                    {
                        if (!(newFile is AudioEbinFile))
                        {
                            return (false);
                        }
                        AudioEbinFile audioEbinFile = newFile as AudioEbinFile;

                        FlashFilesAudio ifa = flashFile as FlashFilesAudio;
                        if (ifa == null)
                        {
                            return (false);
                        }
                        GALLATROFile gallatroFile = new GALLATROFile(audioEbinFile.Data, audioEbinFile.Type);
                        if (!gallatroFile.MD5Checksum.SequenceEqual(ifa.MD5Checksum))
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.T4Firmware:
                    {
                        if (!(newFile is T4FirmwareFile))
                        {
                            return (false);
                        }
                        T4FirmwareFile fwFile = newFile as T4FirmwareFile;
                        DeviceComms.Device.FlashFilesInfo f1 = flashFile;
                        GALLATROFile gallatroFile = new GALLATROFile(fwFile.Data, fwFile.Type);
                        if (!gallatroFile.MD5Checksum.SequenceEqual(f1.MD5Checksum))
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.SirenTones:
                    {
                        if (!(newFile is SirenTonesEbinFile))
                        {
                            return (false);
                        }
                        SirenTonesEbinFile fwFile = newFile as SirenTonesEbinFile;
                        DeviceComms.Device.FlashFilesInfo f1 = flashFile;
                        if (f1 == null)
                        {
                            return (false);
                        }
                        GALLATROFile gallatroFile = new GALLATROFile(fwFile.Data, fwFile.Type);
                        if (!gallatroFile.MD5Checksum.SequenceEqual(f1.MD5Checksum))
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.DeviceConfig:
                    {
                        if (!(newFile is DeviceConfigFile))
                        {
                            return (false);
                        }
                        DeviceConfigFile fwFile = newFile as DeviceConfigFile;
                        DeviceComms.Device.FlashFilesInfo f1 = flashFile;
                        if (f1 == null)
                        {
                            return (false);
                        }
                        GALLATROFile gallatroFile = new GALLATROFile(fwFile.Data, fwFile.Type);
                        if (!gallatroFile.MD5Checksum.SequenceEqual(f1.MD5Checksum))
                        {
                            return (false);
                        }
                        return (true);
                    }
                case DeviceComms.Device.FlashFilesInfo.TypeEnum.Image:
                    {
                        if (!(newFile is ImageFile))
                        {
                            return (false);
                        }
                        ImageFile imageEbinFile = newFile as ImageFile;

                        FlashFilesImage iff = flashFile as FlashFilesImage;
                        if (iff == null)
                        {
                            return (false);
                        }
                        GALLATROFile gallatroFile = new GALLATROFile(imageEbinFile.Data, imageEbinFile.Type);
                        if (!gallatroFile.MD5Checksum.SequenceEqual(iff.MD5Checksum))
                        {
                            return (false);
                        }
                        return (true);
                    }
                // An unknown kind is never up to date, so the ID-based path erases and rewrites
                // it.
                default:
                    {
                        return (false);
                    }
            }
        }
        private bool FileUpToDate(DeviceComms.Device.FlashFilesInfo flashFile, GALLATROFile newFile)
        {
            if ((byte)flashFile.Type != (byte)newFile.Type)
            {
                return (false);
            }
            // The new file's own MD5 is compared. A null stored MD5 makes SequenceEqual throw
            // ArgumentNullException.
            if (!newFile.MD5Checksum.SequenceEqual(flashFile.MD5Checksum))
            {
                return (false);
            }

            return (true);
        }

        #endregion
        #endregion
    }
}
