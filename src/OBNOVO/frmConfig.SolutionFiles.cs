/*
 * Handles the configuration form's keyboard shortcuts and undo refresh, fills the connection list
 * and the Summary tab, and moves the configuration to a device, to solution files and to zip
 * archives. The export paths work from the configuration file on disk rather than from the form's
 * in-memory state. Each export therefore saves first when the form is unsaved or has no file name,
 * and stops if saving did not succeed. Solution import accepts either container version, keeps the
 * container's extra files in form fields, sets curSolutionDesc and then loads the configuration
 * part into the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using DeviceComms.Firmware;
using DeviceComms.Structures;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        /// <summary>Ctrl+Z and Ctrl+Y undo and redo; Ctrl+F opens the search panel.</summary>
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // The three checks are independent ifs, and each undo or redo needs the manager to
            // report something available; otherwise the key press goes on to the focused control
            // unchanged.
            if (e.Control && e.KeyCode == Keys.Z && UndoRedoManager.CanUndo)
            {
                UndoRedoManager.Undo();
                e.Handled = true;
                // Suppressing the key press keeps the Ctrl+Z or Ctrl+Y character from also
                // reaching the control that has focus.
                e.SuppressKeyPress = true;
            }
            if (e.Control && e.KeyCode == Keys.Y && UndoRedoManager.CanRedo)
            {
                UndoRedoManager.Redo();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            if (e.Control && e.KeyCode == Keys.F)
            {
                showSearchPanel();
                // Only Handled is set here, so the key press itself is not suppressed.
                e.Handled = true;
            }
        }

        /// <summary>After an undo or redo the settings grid and the handset view show the restored values.</summary>
        private void UndoRedoManager_UndoRedoPerformed(object sender, EventArgs e)
        {
            ResetSavedFlag();
            reloadSettingsView();
            GraphicBox.Invalidate();
        }

        /// <summary>Lists every connection of every address collection in the connections list.</summary>
        private void FillLvwConnections()
        {
            // Repainting is suspended while the list is cleared and refilled, and EndUpdate below
            // must pair with this call.
            lvwConnections.BeginUpdate();
            lvwConnections.Items.Clear();
            // The six collections are walked in this fixed order, so the rows are grouped by
            // collection, and each element is cast to AddressU32.
            foreach (var collection in new[] { Configuration.addresses, Configuration.addressU32s, Configuration.addressPWMs, Configuration.addressOLIs, Configuration.addressAudios, Configuration.addressColours })
            {
                foreach (AddressU32 connection in collection.Where(x => !IsFiltered(x)))
                {
                    // The columns are producer module, producer, consumer module, consumer,
                    // invert, type, logging and index. Tag keeps the connection so later handlers
                    // can get it back from the row.
                    lvwConnections.Items.Add(new ListViewItem(new[]
                    {
                        connection.producer.parentModule.FriendlyName, connection.producer.name,
                        connection.consumer.parentModule.FriendlyName, connection.consumer.name,
                        connection.Invert.ToString(), connection.Type.ToString(), connection.Logging.ToString(), connection.Index.ToString()
                    }) { Tag = connection });
                }
            }
            lvwConnections.EndUpdate();
        }

        /// <summary>A connection whose producer or consumer is not resolved to a module is left out of the views.</summary>
        private bool IsFiltered(AddressU32 connection)
        {
            // The null-conditional checks treat a missing producer or consumer the same as one
            // without a parent module.
            return connection.producer?.parentModule == null || connection.consumer?.parentModule == null;
        }

        /// <summary>Writes the summary tables into the Summary tab.</summary>
        private void GenerateAndPreviewTable(List<Module> inputs, List<Module> outputs, List<Module> sieveSubmodules, List<editorScreen> screens, List<Module> motorFailures)
        {
            var html = new StringBuilder("<html><head><style>table{border-collapse:collapse;margin-bottom:12px}td,th{border:1px solid #999;padding:2px 6px}</style></head><body>");
            // The heading names the first DEVICE module found, encoded so that names containing
            // markup characters show as text.
            html.Append("<h2>").Append(WebUtility.HtmlEncode(GetParentControllerFriendlyName(modules.FirstOrDefault(x => x.moduleType == (int)ModuleTypeEnum.DEVICE)))).Append("</h2>");
            void Table(string title, IEnumerable<Module> list)
            {
                // The title is appended without encoding; only the fixed literals below are passed
                // to it.
                html.Append("<h3>").Append(title).Append("</h3><table><tr><th>Name</th><th>Module</th><th>Hardware Index</th></tr>");
                foreach (var m in list)
                    html.Append("<tr><td>").Append(WebUtility.HtmlEncode(m.FriendlyName)).Append("</td><td>").Append(WebUtility.HtmlEncode(m.moduleName + " " + m.moduleModeName))
                        .Append("</td><td>").Append(m.hardwareIndex).Append("</td></tr>");
                html.Append("</table>");
            }
            Table("Inputs", inputs);
            Table("Outputs", outputs);
            Table("Sub modules", sieveSubmodules);
            // Screens are shown through the Module each one wraps.
            Table("Screens", screens.Select(s => s.Module));
            Table("Motor failures", motorFailures);
            html.Append("</body></html>");
            SummaryTb.DocumentText = html.ToString();
        }

        /// <summary>Shows the configuration as JSON (module names, types and setting values) in the Summary tab for printing.</summary>
        private void GenerateTeleJson()
        {
            // Each setting is keyed by ID, a space and name, for example ID 5 named Mode gives "5
            // Mode". ToDictionary throws if two settings of one module produce the same key. The
            // value is valueObject as text when present, otherwise the raw value.
            var json = JsonConvert.SerializeObject(modules.Select(m => new
            {
                m.ID,
                Name = m.FriendlyName,
                m.moduleType,
                m.moduleModeNum,
                Parent = m.ParentModule?.ID,
                Settings = m.Settings.ToDictionary(s => s.ID.ToString() + " " + s.name, s => s.valueObject?.ToString() ?? s.value)
            }), Formatting.Indented);
            // The JSON is HTML-encoded so its quotes and angle brackets display literally inside
            // the pre block.
            SummaryTb.DocumentText = "<html><body><pre>" + WebUtility.HtmlEncode(json) + "</pre></body></html>";
        }

        /// <summary>
        /// Sends the saved configuration to the connected device, with the newest firmware for
        /// its application when "Load firmware" is ticked. Device_OperationComplete reports the end.
        /// </summary>
        private void WriteToDevice(string file)
        {
            // A download needs both an open port and device info, because the product code used
            // for firmware selection comes from that info.
            if (!serialPort.isOpen || gallatroDevice.DeviceInfo == null)
            {
                TextBox_AppendLine("Please connect to a device before downloading", Color.Red);
                return;
            }
            var files = new IDownloadableFile[] { new ConfigFile(File.ReadAllBytes(file)) };
            // The product code is narrowed to ushort before being cast to the product enum.
            string firmware = cb_loadFirmware.Checked
                ? FirmwareTargetting.GetLatestNXFirmware((eHexConst.prod)(ushort)gallatroDevice.DeviceInfo.Application.ProductCode.Value, null, modules)
                : null;
            // A false return means the device did not start the transfer.
            bool started = firmware != null
                ? gallatroDevice.WriteFirmwareAndFiles(serialPort, new FirmwareFile(firmware), files)
                : gallatroDevice.WriteFiles(serialPort, files);
            if (!started)
                TextBox_AppendLine("The device is busy", Color.Red);
        }

        /// <summary>Reads the device's configuration; Device_OperationComplete loads it into the form.</summary>
        private void button_configRead_Click(object sender, EventArgs e)
        {
            // Because of short-circuiting, ReadConfigFile is called only when the port is open.
            // The same message is shown whether the port is closed or the read did not start.
            if (!serialPort.isOpen || !gallatroDevice.ReadConfigFile(serialPort))
                TextBox_AppendLine("Please connect to a device before reading its configuration", Color.Red);
        }

        /// <summary>File › Export Solution File: the saved configuration with a description, in the V2 container.</summary>
        public void ExportNXSFileV2() => ExportSolution(2);

        /// <summary>Help › Export Solution V1: the same in the first solution format.</summary>
        public void ExportNXSFile() => ExportSolution(1);

        private void ExportSolution(int version)
        {
            // A never-saved form has an empty fileName, so it is saved even if the flag says
            // otherwise.
            if (!saved || fileName.Length == 0)
                Save();
            // If saving was cancelled or failed, saved is still false and nothing is exported.
            if (!saved)
                return;
            using (var description = new frmAddSolutionDescription())
            {
                if (description.ShowDialog(this) != DialogResult.OK)
                    return;
                // The description is stored before the file dialog, so it stays set even when that
                // dialog is cancelled.
                curSolutionDesc = description.UserInput;
            }
            using (var dialog = new SaveFileDialog { Filter = "Solution files (*.nxs)|*.nxs", FileName = Path.GetFileNameWithoutExtension(fileName) })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    WriteSolution(dialog.FileName, version);
            }
        }

        /// <summary>Writes the saved configuration file and curSolutionDesc as a solution.</summary>
        internal void WriteSolution(string path, int version)
        {
            // The bytes come from the file on disk, which is why callers save first.
            byte[] config = File.ReadAllBytes(fileName);
            // Version 1 uses the V1 builder with a ConfigFile. Every other value, not only 2,
            // produces the V2 container.
            File.WriteAllBytes(path, version == 1
                ? SolutionBinaryHelper.BuildV1(curSolutionDesc, new IDownloadableFile[] { new ConfigFile(config) })
                : SolutionBinaryHelper.BuildV2(curSolutionDesc, new[] { new GALLATROFile(config, GALLATROFile.TypeEnum.Configuration) }));
        }

        /// <summary>File › Open Solution File.</summary>
        public void ImportNXSFile()
        {
            using (var dialog = new OpenFileDialog { Filter = "Solution files (*.nxs)|*.nxs|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    ReadSolution(dialog.FileName);
            }
        }

        /// <summary>Takes the description and files of a solution and loads its configuration into the form.</summary>
        internal void ReadSolution(string path)
        {
            byte[] config;
            try
            {
                string description;
                // Any version other than 2 is read as V1.
                if (SolutionBinaryHelper.GetVersion(path) == 2)
                {
                    SolutionBinaryHelper.ReadV2(path, out description, out GALLATROFile[] files);
                    NXSFiles = files;
                    // First throws InvalidOperationException when no configuration entry exists,
                    // and the filter below catches it.
                    config = files.First(f => f.Type == GALLATROFile.TypeEnum.Configuration).UnencodedData;
                }
                else
                {
                    SolutionBinaryHelper.ReadV1(path, out description, out FirmwareFile firmware, out IDownloadableFile[] files);
                    NXSFirmwareFile = firmware;
                    NXSIDownloadable = files.ToList();
                    config = files.First(f => f.Type == GALLATROFile.TypeEnum.Configuration).Data;
                }
                // The description is replaced only after the container was read without error.
                curSolutionDesc = description;
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is ArgumentException || ex is IndexOutOfRangeException || ex is InvalidOperationException)
            {
                MessageBox.Show(ex.Message, "Open Solution File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Loading sits outside the try, so errors raised while loading the configuration are
            // not caught here.
            LoadUploadedConfigIntoProgram(config);
        }

        /// <summary>File › Export As Zip: a zip holding the saved configuration file.</summary>
        public void ExportAsZip()
        {
            if (!saved || fileName.Length == 0)
                Save();
            if (!saved)
                return;
            using (var dialog = new SaveFileDialog { Filter = "Zip files (*.zip)|*.zip", FileName = Path.GetFileNameWithoutExtension(fileName) })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // ZipArchiveMode.Create cannot open an existing file, so any earlier file of that
                // name is deleted first; File.Delete does nothing when the file is absent.
                File.Delete(dialog.FileName);
                // The entry keeps the configuration file's own name without its folder.
                using (ZipArchive zip = ZipFile.Open(dialog.FileName, ZipArchiveMode.Create))
                    zip.CreateEntryFromFile(fileName, Path.GetFileName(fileName));
            }
        }

        /// <summary>
        /// Refuses a download when a lightbar output that its lamp code leaves unfitted still has a
        /// PWM connection.
        /// </summary>
        private bool JuluenLightbarLampPWMCheck()
        {
            // Each PWM connection's consumer module is kept when it is an OUTPUT whose parent is a
            // Juluen_PWM and SelvavexShowOutput rejects it under the parent's channelMode setting.
            // SingleOrDefault throws if the parent has more than one channelMode setting. Distinct
            // lists an output with several connections only once.
            var unfitted = Configuration.addressPWMs
                .Select(x => x.consumer?.parentModule)
                .Where(output => output?.moduleType == (int)ModuleTypeEnum.OUTPUT && output.ParentModule?.moduleType == (int)ModuleTypeEnum.Juluen_PWM
                    && !SelvavexShowOutput(output, output.ParentModule.Settings.SingleOrDefault(x => x.name == "channelMode")))
                .Distinct()
                .ToList();
            // A true result lets the download go ahead.
            if (unfitted.Count == 0)
                return true;
            MessageBox.Show("These lightbar outputs are not fitted but have a PWM connection:\r\n" + string.Join("\r\n", unfitted.Select(x => x.FriendlyName)),
                            "Lightbar Lamp Check", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }
    }
}
