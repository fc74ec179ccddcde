using System;
using Version = DeviceComms.Device.Version;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DeviceComms;
using DeviceComms.Device;
using DeviceComms.Structures;
using modulePacketNamespace;
using SerialPortTools;
using GALLATRO.UserControls;
using Xunit;

namespace OBNOVO.Tests
{
    /// <summary>
    /// Device jobs against the stand-in device (stubs/devsim.py), with GALLATRODevice and
    /// GALLATROSerialPort set up and called as frmConfig does. Needs root (the stand-in links its
    /// port under /dev) and the pty shim preloaded (tests/device.runsettings).
    /// </summary>
    public class DeviceJobTests : IDisposable
    {
        readonly GALLATROSerialPort serialPort = new GALLATROSerialPort();
        readonly GALLATRODevice device = new GALLATRODevice();
        /// <summary>
        /// Holds finished operations in the order they arrive, so each call to `Complete` must name
        /// the next operation that finishes.
        /// </summary>
        readonly BlockingCollection<OperationCompleteEventArgs> completed = new BlockingCollection<OperationCompleteEventArgs>();
        /// <summary>
        /// Never emptied during a test, so `Said` passes if the line arrived at any point,
        /// including before the step being checked.
        /// </summary>
        readonly ConcurrentQueue<string> feedback = new ConcurrentQueue<string>();
        readonly BlockingCollection<PortInfo> inserted = new BlockingCollection<PortInfo>();
        readonly Process standIn;
        readonly string port;

        public DeviceJobTests()
        {
            // SerialPortInit and DeviceInit
            serialPort.Parity = Parity.None;
            serialPort.BaudRate = 115200;
            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;
            serialPort.PortsChanged += (s, e) => { if (e.EventType == MonitorEvent.Insertion) foreach (var p in e.ChangePorts) inserted.Add(p); };
            device.InformationFeedback += (s, text) => feedback.Enqueue(text);
            device.OperationComplete += (s, e) => completed.Add(e);

            // Walks up from the test output folder until `stubs/devsim.py` is found. At the root,
            // `GetDirectoryName` gives null and `Path.Combine` then throws.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "devsim.py")))
                dir = Path.GetDirectoryName(dir);
            // The script path is quoted so that a path with spaces stays one argument. Standard
            // output is redirected so the port name can be read from it.
            standIn = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "devsim.py") + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            port = standIn.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // Disconnects before signalling, so the port is closed while its other end still
            // exists.
            device.Disconnect();
            Signal("TERM");
            Signal("CONT");
            // Waits at most 5 seconds and does not check whether the process exited.
            standIn.WaitForExit(5000);
        }

        /// <summary>
        /// Waits for `kill` to finish, so the signal has been sent before the caller goes on.
        /// </summary>
        void Signal(string name) => Process.Start("kill", "-" + name + " " + standIn.Id).WaitForExit();

        OperationCompleteEventArgs Complete(GALLATRODevice.Operation operation)
        {
            // Fails if nothing finishes within 60 seconds, and fails if the next finished
            // operation is not the one expected.
            Assert.True(completed.TryTake(out var e, 60000));
            Assert.Equal(operation, e.Operation);
            // The result of `SpinUntil` is not checked, so after 5 seconds the test goes on even
            // if the device is still busy.
            SpinWait.SpinUntil(() => device.CurrentOperation == null, 5000);   // cleared after the event
            return e;
        }

        // The worker's progress lines arrive on the thread pool, possibly after its completion.
        void Said(string line) => Assert.True(SpinWait.SpinUntil(() => feedback.Contains(line), 5000), line);

        // ConnectToDevice: open the port, then the device information the tab shows. The stand-in
        // reports sysinfo's NXE; the callback answers for the firmware folder with 0xFF.0xFF.
        void Connect()
        {
            serialPort.Port = port;
            Assert.True(device.Connect(serialPort));
            // The version callback receives the serial number and the application and boot
            // firmware.
            Assert.True(device.UpdateDeviceInfo(serialPort, (serial, app, boot) => new Version(0xFF, 0xFF), -1));
            // Tests read `DeviceInfo` and `FlashInfo` only after this completion has been taken.
            Complete(GALLATRODevice.Operation.GetDeviceInfo);
        }

        // A configuration as the program saves it: length, a system module, the device module with
        // its name setting, checksum.
        static byte[] Configuration()
        {
            byte[] name = new byte[] { 7, 20, 0, 0 }.Concat(System.Text.Encoding.ASCII.GetBytes("Name\0\0\x0BTest rig\0")).ToArray();
            byte[] body = ModulePacket.EncodeModulePacket(new byte[] { 0, 0, 0, 0, 0, 0, 0 })
                .Concat(ModulePacket.EncodeModulePacket(new byte[] { 6, 0, 1, 0, 0, 0 }.Concat(name).ToArray())).ToArray();
            // The length prefix counts itself and the checksum. For a 40-byte body it is 46, which
            // is 4 + 40 + 2, the whole file.
            byte[] config = BitConverter.GetBytes(body.Length + 6).Concat(body).ToArray();
            ushort crc = 0;
            // The CRC covers the prefix and the body, and is appended low byte first.
            foreach (byte b in config) crc = GALLATROSerialPort.crc_ccitt_update(crc, b);
            return config.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        void WriteConfiguration(byte[] config)
        {
            Assert.True(device.WriteFiles(serialPort, new IDownloadableFile[] { new ConfigFile(config) }));
            // `WriteFiles` returning true only means the job was accepted. The real result is the
            // completion's `PassFail`.
            Assert.NotEqual(GALLATRODevice.PassFail.FAIL, Complete(GALLATRODevice.Operation.WriteFiles).PassFail);
            // Because the port closes, every operation after a write calls `Connect` again first.
            Assert.False(serialPort.isOpen);   // restarted after the write
        }

        [Fact]
        public void PortListShowsTheDeviceAndConnectingReadsItsInformation()
        {
            Assert.True(inserted.TryTake(out var listed, 10000));
            Assert.Equal(port, listed.PortName);
            Assert.Contains(ImprovedSerialPort.GetPortInfos(), p => p.PortName == port);

            Connect();
            Assert.Equal(123456, device.DeviceInfo.SerialNumber);
            Assert.Equal((int)eHexConst.prod.BRANELOR_NXE_APP, device.DeviceInfo.Application.ProductCode.Value);
            Assert.Equal(0x800000, device.FlashInfo.Size);
            Assert.Equal(ConfigInfo.StateEnum.Invalid, device.ConfigInfo.state);
            Said("*I*Serial Number: 123456");
            Said("*I*Firmware: 1V170");
        }

        [Fact]
        public void AConfigurationWrittenIsReadBack()
        {
            byte[] config = Configuration();
            Connect();
            WriteConfiguration(config);

            // Reconnects, since the write left the port closed.
            Assert.True(device.Connect(serialPort));
            Assert.True(device.ReadConfigFile(serialPort));
            Complete(GALLATRODevice.Operation.ReadConfigFile);
            // The configuration must come back byte for byte, including the length prefix and the
            // CRC.
            Assert.Equal(config, device.ConfigFile.ConfigData);
            Assert.True(device.ConfigFile.IsChecksumValid);
            Assert.Equal("Test rig", device.ConfigFile.ConfigName);
        }

        // A device application older than 0.122 has no file listing, so Read Configuration finds
        // no configuration; the read still completes and the device takes the next operation.
        [Fact]
        public void AnOldDevicesConfigurationReadCompletesAndTheNextOperationIsAccepted()
        {
            Connect();
            device.DeviceInfo.Application = new Firmware(device.DeviceInfo.Application.ProductCode, new Version(0, 100), null);
            Assert.True(device.ReadConfigFile(serialPort));
            Assert.NotEqual(GALLATRODevice.PassFail.FAIL, Complete(GALLATRODevice.Operation.ReadConfigFile).PassFail);
            // A second read being accepted and completing shows the first read left no operation
            // running.
            Assert.True(device.ReadConfigFile(serialPort));
            Complete(GALLATRODevice.Operation.ReadConfigFile);
        }

        // A job whose worker throws (here a progress display failing on the first step) is
        // reported as failed with the error's message, and the device takes the next operation.
        [Fact]
        public void AJobWhoseWorkerThrowsFailsAndTheNextOperationIsAccepted()
        {
            Connect();
            // Throws only for the first step's progress text, so later progress reports are
            // unaffected.
            ProgressChangedEventHandler failingDisplay = (s, e) => { if (e.UserState as string == "Get device information...") throw new InvalidOperationException("display gone"); };
            device.OverallProgressChanged += failingDisplay;
            Assert.True(device.ReadConfigFile(serialPort));
            var failed = Complete(GALLATRODevice.Operation.ReadConfigFile);
            Assert.Equal(GALLATRODevice.PassFail.FAIL, failed.PassFail);
            Assert.Equal("display gone", failed.Information);
            // Removed so that the following read runs without the failing display.
            device.OverallProgressChanged -= failingDisplay;
            Assert.True(device.ReadConfigFile(serialPort));
            Assert.NotEqual(GALLATRODevice.PassFail.FAIL, Complete(GALLATRODevice.Operation.ReadConfigFile).PassFail);
        }

        // The Upload/Download tab as frmConfig runs it: the port picked from its list, Write
        // Configuration, then (reconnected after the restart) Read Configuration loads the
        // device's configuration over an unsaved edit, the user declining to save it.
        [Fact]
        public void TheTabWritesTheSavedConfigurationAndReadsItBackIntoTheForm()
        {
            var captions = new List<string>();
            // The form answers its save prompt with No and records each prompt's caption. After
            // the test, exactly one prompt, "Save and Load", is expected.
            SaveTests.WithForm(DialogResult.No, captions, form =>
            {
                var ops = new List<GALLATRODevice.Operation>();
                ((GALLATRODevice)typeof(frmConfig).GetField("gallatroDevice", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form))
                    .OperationComplete += (s, e) => ops.Add(e.Operation);
                // Pumps the message loop while waiting, so the form's handlers can run. `Remove`
                // consumes one matching completion, so a second wait for the same operation needs
                // a second completion.
                void Await(GALLATRODevice.Operation op)
                {
                    var clock = Stopwatch.StartNew();
                    while (!ops.Remove(op))
                    {
                        Assert.True(clock.ElapsedMilliseconds < 60000, op.ToString());
                        Application.DoEvents();
                        Thread.Sleep(5);
                    }
                }
                T Find<T>(string name) where T : Control => (T)form.Controls.Find(name, true).Single();
                var ports = Find<serialPortUserControl>("serialPortUserControl");
                COMDevice standInPort() => ports.AvailablePorts.Single(p => p.PortInfo.PortName == port);
                Find<TabControl>("tabMain").SelectedTab = Find<TabPage>("tabUpDown");

                form.LoadConfigFile(SaveTests.StartingFile());
                // The module names are recorded after loading, to compare with what Read
                // Configuration brings back.
                string[] written = form.modules.Select(m => m.FriendlyName).ToArray();
                ports.SelectedDevice = standInPort();
                Await(GALLATRODevice.Operation.GetDeviceInfo);
                Find<Button>("button_download").PerformClick();
                Await(GALLATRODevice.Operation.WriteFiles);

                // Clearing the selection disconnects; choosing the port again starts
                // `GetDeviceInfo`.
                ports.SelectedDevice = null;           // disconnects
                ports.SelectedDevice = standInPort();
                Await(GALLATRODevice.Operation.GetDeviceInfo);
                // `Single` throws unless the starting file has exactly one module named "Beacon".
                form.modules.Single(m => m.FriendlyName == "Beacon").FriendlyName = "Siren";
                Find<Button>("button_configRead").PerformClick();
                Await(GALLATRODevice.Operation.ReadConfigFile);
                // Equal names show that the device's configuration replaced the unsaved rename.
                Assert.Equal(written, form.modules.Select(m => m.FriendlyName));
            });
            Assert.Equal(new[] { "Save and Load" }, captions);
        }

        // An image in the stand-in reader's layout (stubs/SharedEhex): the marker, a version 3
        // information block (client, product, version, time, date), then one line of data.
        static void Image(string name, eHexConst.prod product, byte minor) => File.WriteAllBytes(Path.Combine(Globals.GetFirmwareDirectory(), name),
            eHexConst.AppMagic.Concat(new byte[] { 3, (byte)((ushort)product >> 8), (byte)product, 0, 0, 1, minor, 0, 0 })
                .Concat(System.Text.Encoding.ASCII.GetBytes("12:00:00Dec 14 2025\n[E] [0x00020000] 01 02 03 04\n")).ToArray());

        // Write Configuration with "Load firmware" ticked: of the firmware folder, the newest image
        // for the device's product goes to the stand-in before the configuration (a file that is
        // no image and an image for another product are passed over); the next connect finds both.
        [Fact]
        public void LoadFirmwareWritesTheDevicesNewestImageAndThenTheConfiguration()
        {
            SaveTests.WithForm(DialogResult.No, new List<string>(), form =>
            {
                var tabDevice = (GALLATRODevice)typeof(frmConfig).GetField("gallatroDevice", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form);
                var ops = new List<OperationCompleteEventArgs>();
                tabDevice.OperationComplete += (s, e) => ops.Add(e);
                OperationCompleteEventArgs Await(GALLATRODevice.Operation op)
                {
                    var clock = Stopwatch.StartNew();
                    // Unlike the other test's wait, this returns the completion's arguments so the
                    // result can be checked.
                    while (!ops.Any(e => e.Operation == op))
                    {
                        Assert.True(clock.ElapsedMilliseconds < 60000, op.ToString());
                        Application.DoEvents();
                        Thread.Sleep(5);
                    }
                    var done = ops.First(e => e.Operation == op);
                    ops.Remove(done);
                    return done;
                }
                T Find<T>(string name) where T : Control => (T)form.Controls.Find(name, true).Single();
                var ports = Find<serialPortUserControl>("serialPortUserControl");
                void Connect()
                {
                    ports.SelectedDevice = null;
                    ports.SelectedDevice = ports.AvailablePorts.Single(p => p.PortInfo.PortName == port);
                    Await(GALLATRODevice.Operation.GetDeviceInfo);
                }
                // Two images for the device's product, with minors 98 and 171, plus one image for
                // another product that has a higher minor, 200.
                Image("older.ehex", eHexConst.prod.BRANELOR_NXE_APP, 98);
                Image("device.ehex", eHexConst.prod.BRANELOR_NXE_APP, 171);
                Image("other.ehex", eHexConst.prod.BRANELOR_LPF10_APP1, 200);
                File.WriteAllText(Path.Combine(Globals.GetFirmwareDirectory(), "readme.txt"), "not an image");
                Find<TabControl>("tabMain").SelectedTab = Find<TabPage>("tabUpDown");
                form.LoadConfigFile(SaveTests.StartingFile());
                Connect();
                Find<CheckBox>("cb_loadFirmware").Checked = true;
                Find<Button>("button_download").PerformClick();
                // With the box ticked, the button runs `WriteFirmwareAndFiles` instead of
                // `WriteFiles`.
                Assert.NotEqual(GALLATRODevice.PassFail.FAIL, Await(GALLATRODevice.Operation.WriteFirmwareAndFiles).PassFail);

                Connect();
                // Shows that the 1.171 image was chosen over 1.98, and that the 200 image was
                // skipped because its product differs.
                Assert.Equal(new Version(1, 171), tabDevice.FlashFirmwareInfo.Version);
                Assert.Equal((int)eHexConst.prod.BRANELOR_NXE_APP, tabDevice.FlashFirmwareInfo.Product.Value);
                Assert.Equal(ConfigInfo.StateEnum.Valid, tabDevice.ConfigInfo.state);
            });
        }

        [Fact]
        public void ClearingTheExternalFlashErasesTheConfigurationAndRestarts()
        {
            Connect();
            WriteConfiguration(Configuration());
            Connect();
            Assert.Equal(ConfigInfo.StateEnum.Valid, device.ConfigInfo.state);

            // Calls the erase work directly on the test thread, so no completion event follows.
            // The progress callback discards its reports.
            device.EraseEntireFlashDoWorkHandler((progress, text) => { }, new CancellationToken(), serialPort);
            // The erase leaves the port closed, so `Connect` runs again before the state is
            // checked.
            Assert.False(serialPort.isOpen);
            Said("*O*Flash sectors erased");

            Connect();
            Assert.Equal(ConfigInfo.StateEnum.Invalid, device.ConfigInfo.state);
        }

        [Fact]
        public void APortWhereNothingAnswersReportsTheDeviceUnresponsive()
        {
            Signal("STOP");
            serialPort.Port = port;
            Assert.True(device.Connect(serialPort));
            // The callback returns no version, and the return value of `UpdateDeviceInfo` is not
            // checked.
            device.UpdateDeviceInfo(serialPort, (serial, app, boot) => null, -1);
            Complete(GALLATRODevice.Operation.GetDeviceInfo);
            // With no answer, the device keeps no information and reports the device as
            // unresponsive.
            Assert.Null(device.DeviceInfo);
            Said("*E*Device Unresponsive");
        }
    }
}
