/*
 * Handles events from the connected device for the configuration form, and sends the current
 * configuration to the device. Each finished info read or file write rebuilds the shared report
 * object from the device's state and appends it to the download report CSV. A finished config read
 * loads the returned bytes into the editor, first offering to save unsaved work. Progress and
 * feedback events are moved onto the UI thread before they touch the progress bar or the log box.
 * The write button makes sure the configuration is saved, or exported to a temporary file, before
 * calling WriteToDevice. SaveHist zips a set of downloadable files in memory and writes the same
 * archive to two folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.IO.Ports;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using GALLATRO.Controls;
using System.IO.Compression;
using System.ComponentModel;
using CsvHelper;
using System.Net.Http;
using Newtonsoft.Json;
using System.Data;
using System.Collections;
using System.Security.Cryptography;
using System.Drawing.Printing;
using System.Security.Policy;
using System.Collections.Concurrent;
using System.Media;
using Svg;
using Microsoft.Win32;
using System.Text.Json;
using System.Security.Cryptography.X509Certificates;
using OBNOVO.DeviceComms;
using NAudio.Wave;
using System.Text.Json.Serialization;
using System.Diagnostics.Eventing.Reader;
using System.Security.Cryptography.Xml;
using DeviceComms;
using DeviceComms.Structures;
using System.Drawing.Imaging;
using System.Resources;
using System.Configuration;




namespace OBNOVO
{
    /// <summary>
    /// Class to show the BRANELOR NX Configuration tool
    /// </summary>
    public partial class frmConfig : Form
    {
        #region Device Comms
        /// <summary>
        /// The three operation tests are independent ifs, so at most one branch matches a given
        /// event. Any exception from the info or config branches is written in red to the log box
        /// and logged as a warning. The write-files branch has its own catch that shows a message
        /// box instead.
        /// </summary>
        private void Device_OperationComplete(object sender, OperationCompleteEventArgs e)
        {
            try
            {
                // Only DeviceInfo is null-checked here; the config, logging and flash firmware
                // info objects are read directly, so an exception from them reaches the outer
                // catch.
                if ((e.Operation == global::DeviceComms.GALLATRODevice.Operation.GetDeviceInfo) && (mheDevice.DeviceInfo != null))
                {
                    // The same report object is refilled for each matching event, so every CSV row
                    // reflects the device state when that operation finished.
                    report.DownloadDate = DateTime.Now;
                    report.SerialNumber = mheDevice.DeviceInfo.SerialNumber.ToString();
                    report.PrimaryVersion = mheDevice.DeviceInfo.PrimaryBoot.Version.ToString();
                    report.PrimaryProduct = mheDevice.DeviceInfo.PrimaryBoot.ProductCode.Product.ToString();
                    report.PrimaryCustomer = mheDevice.DeviceInfo.PrimaryBoot.ProductCode.Client.ToString();
                    report.SecondaryVersion = mheDevice.DeviceInfo.SecondaryBoot.Version.ToString();
                    report.SecondaryProduct = mheDevice.DeviceInfo.SecondaryBoot.ProductCode.Product.ToString();
                    report.SecondaryCustomer = mheDevice.DeviceInfo.SecondaryBoot.ProductCode.Client.ToString();
                    report.AppVersion = mheDevice.DeviceInfo.Application.Version.ToString();
                    report.AppProduct = mheDevice.DeviceInfo.Application.ProductCode.Product.ToString();
                    report.AppCustomer = mheDevice.DeviceInfo.Application.ProductCode.Client.ToString();
                    report.ConfigState = mheDevice.ConfigInfo.state.ToString();
                    // A null or empty configuration name is stored as an empty string, so the CSV
                    // column is blank rather than missing.
                    report.ConfigName = string.IsNullOrEmpty(mheDevice.ConfigInfo.Name) ? "" : mheDevice.ConfigInfo.Name.ToString();
                    report.ConfigSize = mheDevice.ConfigInfo.Size.ToString();
                    report.OriginalCRC = mheDevice.ConfigInfo.OriginalCRC.ToString();
                    report.ModifiedCRC = mheDevice.ConfigInfo.ModifiedCRC.ToString();
                    report.LogCount = mheDevice.LoggingInfo.Count.ToString();
                    report.FirmwareState = mheDevice.FlashFirmwareInfo.State.ToString();
                    report.FirmwareVersion = mheDevice.FlashFirmwareInfo.Version.ToString();
                    report.FirmwareProductCode = mheDevice.FlashFirmwareInfo.Product.Product.ToString();
                    report.FirmwareCustomerCode = mheDevice.FlashFirmwareInfo.Product.Client.ToString();
                    report.FirmwareLength = mheDevice.FlashFirmwareInfo.Length.ToString();
                    report.FirmwareCRC = mheDevice.FlashFirmwareInfo.CRC.ToString();
                    // This is the editor's file name. After a download without saving,
                    // button_writeConfig_Click has already restored it, so the temporary export
                    // path does not appear in the report.
                    report.ConfigFileName = fileName;
                    // createNewCsvFile is given the download report path, and its result is passed
                    // to writeToConfig with the report. An empty error string means the row was
                    // written.
                    csvReport.writeToConfig(
        csvReport.createNewCsvFile(Globals.getDownloadReportFile()),
        report,
        out string error);
if (error.Length > 0)
{
    MessageBox.Show(error, "Error Creating Log", MessageBoxButtons.OK, MessageBoxIcon.Error);
}
                }
                // The field copy matches the device-info branch but has no DeviceInfo null check.
                // Its own try makes a failure show a message box rather than a log line.
                if (e.Operation == global::DeviceComms.GALLATRODevice.Operation.WriteFiles)
                {
                    try
                    {
                        report.DownloadDate = DateTime.Now;
                        report.SerialNumber = mheDevice.DeviceInfo.SerialNumber.ToString();
                        report.PrimaryVersion = mheDevice.DeviceInfo.PrimaryBoot.Version.ToString();
                        report.PrimaryProduct = mheDevice.DeviceInfo.PrimaryBoot.ProductCode.Product.ToString();
                        report.PrimaryCustomer = mheDevice.DeviceInfo.PrimaryBoot.ProductCode.Client.ToString();
                        report.SecondaryVersion = mheDevice.DeviceInfo.SecondaryBoot.Version.ToString();
                        report.SecondaryProduct = mheDevice.DeviceInfo.SecondaryBoot.ProductCode.Product.ToString();
                        report.SecondaryCustomer = mheDevice.DeviceInfo.SecondaryBoot.ProductCode.Client.ToString();
                        report.AppVersion = mheDevice.DeviceInfo.Application.Version.ToString();
                        report.AppProduct = mheDevice.DeviceInfo.Application.ProductCode.Product.ToString();
                        report.AppCustomer = mheDevice.DeviceInfo.Application.ProductCode.Client.ToString();
                        report.ConfigState = mheDevice.ConfigInfo.state.ToString();
                        report.ConfigName = string.IsNullOrEmpty(mheDevice.ConfigInfo.Name) ? "" : mheDevice.ConfigInfo.Name.ToString();
                        report.ConfigSize = mheDevice.ConfigInfo.Size.ToString();
                        report.OriginalCRC = mheDevice.ConfigInfo.OriginalCRC.ToString();
                        report.ModifiedCRC = mheDevice.ConfigInfo.ModifiedCRC.ToString();
                        report.LogCount = mheDevice.LoggingInfo.Count.ToString();
                        report.FirmwareState = mheDevice.FlashFirmwareInfo.State.ToString();
                        report.FirmwareVersion = mheDevice.FlashFirmwareInfo.Version.ToString();
                        report.FirmwareProductCode = mheDevice.FlashFirmwareInfo.Product.Product.ToString();
                        report.FirmwareCustomerCode = mheDevice.FlashFirmwareInfo.Product.Client.ToString();
                        report.FirmwareLength = mheDevice.FlashFirmwareInfo.Length.ToString();
                        report.FirmwareCRC = mheDevice.FlashFirmwareInfo.CRC.ToString();
                        report.ConfigFileName = fileName;

                        csvReport.writeToConfig(
            csvReport.createNewCsvFile(Globals.getDownloadReportFile()),
            report,
            out string error);
if (error.Length > 0)
{
    MessageBox.Show(error, "Error Creating Log", MessageBoxButtons.OK, MessageBoxIcon.Error);
}

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error #2 Dev Comp: " + ex.ToString());
                    }
                }

                // A null ConfigFile, or a null ConfigData inside it, leaves the editor unchanged.
                if ((e.Operation == global::DeviceComms.GALLATRODevice.Operation.ReadConfigFile) && mheDevice.ConfigFile != null)
                {
                    if (mheDevice.ConfigFile.ConfigData == null)
                    {
                        // Returning here is harmless because this is the last step of the handler.
                        return;
                    }
                    LoadUploadedConfigIntoProgram(mheDevice.ConfigFile.ConfigData);
                }
            }
            catch (Exception ex)
            {
                TextBox_AppendLine(ex.ToString(), Color.Red);
                Logging.WriteLogAsync(ex, Logging.LogType.Warning);
            }
        }


        /// <summary>
        /// Both answers to the prompt end in LoadInterface, so the dialog only decides whether Save
        /// runs first. When saved is already true, the bytes load without asking.
        /// </summary>
        private void LoadUploadedConfigIntoProgram(byte[] config)
        {



            if (!saved)
            {
                var result = MessageBox.Show("Do you wish to save the current configuration before loading the uploaded configuration?", "Save and Load", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    // Save
                    Save();
                    // No return follows, but nothing else runs after the if-blocks, so Yes and No
                    // end the same way apart from the save.
                    LoadInterface(config);


                }
                if (result == DialogResult.No)
                {
                    LoadInterface(config);
                    return;
                }


            }
            else
            {
                LoadInterface(config);


            }


        }

        /// <summary>
        /// ResetVariables runs first so that state from the previous configuration is cleared
        /// before the module tree and settings are rebuilt from the new bytes.
        /// </summary>
        private void LoadInterface(byte[] config)
        {
            ResetVariables();


            // Load method
            var modules = new List<JSONModule>(TextAsset.GetAllModules().Where(x =>
                x.moduleClassName != ModuleClassEnum.ControllerSubModule.ToString()));

            // With controller sub-modules and dummies also removed, only modules whose
            // moduleTreeVisible is neither 0 nor 2 reach the tree.
            modules.RemoveAll(x =>
                x.moduleTreeVisible == 0);
            modules.RemoveAll(x =>
                x.moduleTreeVisible == 2);
            modules.RemoveAll(x =>
                  x.moduleClassName == ModuleClassEnum.Dummy.ToString());
            modulesUserControl11.ShowAll(modules, TreeviewIcons);
            PostloadTriggerFieldVisible = true;
            // The settings bytes are parsed only after the tree has been filled with the filtered
            // modules.
            LoadSettingsFile(config);
            lblMessage.Visible = false;
            // FileOpened is set last, after the load has finished without an exception.
            FileOpened = true;
        }

        /// <summary>
        /// Invoke is synchronous, so the re-entrant call finishes on the UI thread before this one
        /// returns. The return stops the body from also running on the calling thread.
        /// </summary>
        private void GallatroDevice_OverallProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (progressBar_overall.InvokeRequired)
            {
                progressBar_overall.Invoke((MethodInvoker)(() => GallatroDevice_OverallProgressChanged(sender, e)));
                return;
            }
            // A percentage above 100 leaves the bar's value unchanged, but any UserState text is
            // still applied.
            if (e.ProgressPercentage <= 100)
            {
                // Switching to Continuous makes the bar show the value being set, for example when
                // it was left in another style.
                if (progressBar_overall.Style != ProgressBarStyle.Continuous)
                {
                    progressBar_overall.Style = ProgressBarStyle.Continuous;
                }
                progressBar_overall.Value = e.ProgressPercentage;
            }
            if (e.UserState != null)
            {
                // UserState is expected to hold the status text as a string.
                progressBar_overall.Text = (string)e.UserState;
            }
        }

        /// <summary>
        /// The feedback string is parsed into a StateInfo. Operation info is written in black,
        /// errors in red and information in green. Comms (blue), debug (purple) and unknown (cyan)
        /// lines appear only while chkVerbose is checked. A null string is ignored.
        /// </summary>
        private void GallatroDevice_InformationFeedback(object sender, string e)
        {
            if (e != null)
            {
                OBNOVO.DeviceComms.StateInfo info = new OBNOVO.DeviceComms.StateInfo(e);
                if (info.Type == OBNOVO.DeviceComms.StateInfo.StateTypeEnum.OperationInfo)
                {
                    TextBox_AppendLine(info.Description, Color.Black);
                }
                else if (info.Type == OBNOVO.DeviceComms.StateInfo.StateTypeEnum.Error)
                {
                    TextBox_AppendLine(info.Description, Color.Red);
                }
                else if (info.Type == OBNOVO.DeviceComms.StateInfo.StateTypeEnum.Information)
                {
                    TextBox_AppendLine(info.Description, Color.Green);
                }

                if (chkVerbose.Checked)
                {
                    if (info.Type == OBNOVO.DeviceComms.StateInfo.StateTypeEnum.Comms)
                    {
                        TextBox_AppendLine(info.Description, Color.Blue);
                    }
                    else if (info.Type == OBNOVO.DeviceComms.StateInfo.StateTypeEnum.Debug)
                    {
                        TextBox_AppendLine(info.Description, Color.Purple);
                    }
                    else if (info.Type == OBNOVO.DeviceComms.StateInfo.StateTypeEnum.Unknown)
                    {
                        TextBox_AppendLine(info.Description, Color.Cyan);
                    }

                }
            }
        }

        /// <summary>
        /// Encapsulates the required cross thread calls into a single procedure for ease of use
        /// in the comms callback functions
        /// </summary>
        /// <param name="text"></param>
        private void TextBox_AppendLine(string text, Color line_col)
        {
            // Calls from a worker thread re-enter through Invoke and run the else branch on the UI
            // thread.
            if (richTextBox_downloadInfo.InvokeRequired)
            {
                richTextBox_downloadInfo.Invoke((MethodInvoker)(() => TextBox_AppendLine(text,line_col)));
            }
            else
            {
                // Text is inserted at position 0, so the newest line appears at the top. Appending
                // "A" and then "B" shows B above A.
                richTextBox_downloadInfo.SelectionStart = 0;
                richTextBox_downloadInfo.SelectionColor = line_col;
                richTextBox_downloadInfo.SelectedText = text + "\r\n";
                // Mono redraws only the inserted line, so the lines it pushed down would stay unpainted.
                richTextBox_downloadInfo.Invalidate();
            }
        }
        #endregion
       

        /// <summary>
        /// The write goes ahead only when the configuration is saved, or when it has been exported
        /// to a temporary file. Cancel, or a Yes whose Save leaves saved false, writes nothing.
        /// </summary>
        void button_writeConfig_Click(object sender, EventArgs e)
        {
            // assume we want to write the current configuration
            string fileToWrite = fileName;
            // deleteFile is set only on the No path. It marks that fileToWrite is a temporary
            // export, so the later Save calls are skipped.
            bool deleteFile = false;
            
            if (!saved)
            {
                
                DialogResult result = MessageBox.Show("Would you like to save before downloading?\r\n" +
                                                      " If you select no, your configuration will still download, \r\nbut the file will not be saved.", "Save File", 
                                                      MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                // After Save, the check further down reads saved again to decide whether to write.
                if (result == DialogResult.Yes)
                {
                    Save();

 
                }
                if (result == DialogResult.No)
                {
                    //download the configuration without saving it, export it to a temp file first
                    string guidString = Path.GetRandomFileName();
                    string filePath = Path.Combine(Globals.getTempDir(), guidString + ".wcf");

                    MessageBox.Show("Line 9163: saving to " + filePath);
                    string keptFileName = fileName;
                    // RunTheExport returns the CRC of the exported configuration, which is kept in
                    // ConfigCRC below.
                    var exportCrc = RunTheExport(filePath);
                    // RunTheExport records the temp file as this configuration's file and marks it
                    // saved; the user declined saving, so both are put back.
                    fileName = keptFileName;
                    saved = false;
                    ConfigCRC = exportCrc;
                    fileToWrite = filePath;
                    deleteFile = true;
                }
                if (result == DialogResult.Cancel)
                {
                    return;
                }
            }
            // The temporary export counts as ready even though saved has been put back to false.
            if (saved || (deleteFile == true))
            {
                // We need to export and save the configuration first before calculating the flash CRC
                if (ConfigCRC == 0 && !deleteFile)
                {
                    Save();
                }

                // A false result from this check stops the download before anything is written.
                if (JuluenLightbarLampPWMCheck() == false)
                {
                    return;
                }

                // For a saved configuration, Save runs again just before writing, so the file
                // passed to WriteToDevice matches the editor.
                if (!deleteFile)
                {
                    Save();
                }
                // fileToWrite is empty when no file was ever opened or saved, so there is nothing
                // to send.
                if (fileToWrite.Length > 0)
                {
                    WriteToDevice(fileToWrite);
                }
                else
                {
                    MessageBox.Show("No file selected. Please open or create a valid configuration before attempting to download.",
                                    "Error Downloading File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }  

        /// <summary>
        /// The archive is named "SN", then the device serial number, an underscore and the current
        /// UTC time formatted yyyy-MM-dd_HH-mm-ss. For example, serial 1234 gives SN1234_ followed
        /// by the time. The same bytes are written to a folder under Documents and a folder under
        /// local application data. FileMode.Create overwrites an archive of the same name.
        /// </summary>
        void SaveHist(IEnumerable<global::DeviceComms.Structures.IDownloadableFile> files)
        {
            int serialNumber = mheDevice.DeviceInfo.SerialNumber;
            string filenameFirstPart = "SN";
            string filenameSecondPart = serialNumber.ToString();
            string filenameThirdPart = "_";
            string filenameFourthPart;
            filenameFourthPart = (DateTime.Now.ToUniversalTime()).ToString("yyyy-MM-dd_HH-mm-ss");
            string fileformat = filenameFirstPart + filenameSecondPart + filenameThirdPart + filenameFourthPart;
            string strMyDocumentsPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MCSNX", "Programmed");
            Directory.CreateDirectory(strMyDocumentsPath);
            string strAppDataPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MHE", "MCSNXCONFIG", "PGM");
            Directory.CreateDirectory(strAppDataPath);

            // Create memory stream to allow zipping of files without creating temporary files
            using (MemoryStream stream = new MemoryStream())
            {
                // leaveOpen is true, so disposing the archive writes its directory without closing
                // the MemoryStream. The stream is copied to disk only after this using block ends,
                // once the archive is complete.
                using (ZipArchive zipFile = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach(var file in files)
                    {
                                // Only the file name is used as the entry name, so files with the
                                // same name from different folders become separate entries with
                                // equal names.
                                string fileName = Path.GetFileName(file.FilePath);

                                // Create an entry for this file in the zip archive
                                ZipArchiveEntry entry = zipFile.CreateEntry(fileName, CompressionLevel.Optimal);

                                // Open the entry stream and write the file data to it
                                using (Stream entryStream = entry.Open())
                                {
                                    using (BinaryWriter dataWriter = new BinaryWriter(entryStream))
                                    {
                                        byte[] data = null;

                                        // Load from file
                                        if (File.Exists(file.FilePath))
                                        {
                                            data = File.ReadAllBytes(file.FilePath);
                                        }
                                        else    // Or from device info
                                            data = file.Data;

                                        // Write the file data
                                        dataWriter.Write(data);
                                    }
                                }
                    }
                }

                // Write the combined zip file to disk
                using (FileStream fs = new FileStream(Path.Combine(strMyDocumentsPath, fileformat + ".zip"), FileMode.Create))
                {
                    // Writing left the position at the end of the stream, so it is rewound before
                    // each copy. Without this, the second copy would write an empty file.
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(fs);
                }

                // App Data copy
                using (FileStream fs = new FileStream(Path.Combine(strAppDataPath, fileformat + ".zip"), FileMode.Create))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(fs);
                }

            }
        }

    }


}
