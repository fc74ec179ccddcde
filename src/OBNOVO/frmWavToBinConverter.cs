/*
 * A fixed-size dialog, built entirely in code, that turns chosen WAV files into headerless raw PCM
 * .bin files. Picking files fills the list and, if none is set, a default output folder. Convert
 * then processes the files one at a time on the UI thread, pumping messages between steps so the
 * progress bar and status label stay live. A file already at 16 kHz, 16-bit, mono is copied as is;
 * any other file goes through an NAudio chain that mixes to mono, resamples and converts to
 * 16-bit. Failures are counted and reported together at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace OBNOVO
{
    /// <summary>
    /// Utility dialog for converting WAV files to BIN format for NX SD card playback.
    /// Uses NAudio to ensure proper audio format conversion (16-bit 16kHz Mono signed PCM).
    /// </summary>
    public class frmWavToBinConverter : Form
    {
        #region Constants
        /// <summary>
        /// A file matching all three target values is copied without decoding; any mismatch sends
        /// it through ConvertAudio or rejects it.
        /// </summary>
        private const int TargetSampleRate = 16000;
        private const int TargetBitsPerSample = 16;
        private const int TargetChannels = 1;
        #endregion

        #region Controls
        private Label lblInfo;
        private Button btnSelectFiles;
        private Button btnConvert;
        private Button btnClose;
        private ListBox lstFiles;
        private Label lblOutputFolder;
        private TextBox txtOutputFolder;
        private Button btnBrowseOutput;
        private CheckBox chkResample;
        private ProgressBar progressBar;
        private Label lblStatus;
        #endregion

        /// <summary>
        /// Holds full paths from the last accepted selection. It is replaced wholesale on each OK
        /// and read by the Convert handler.
        /// </summary>
        private List<string> selectedFiles = new List<string>();

        public frmWavToBinConverter()
        {
            this.Text = "WAV to BIN Converter";
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // Controls are placed by hand in this 500x400 client area, so resizing one control may
            // mean moving the ones below or beside it.
            this.ClientSize = new Size(500, 400);

            // Info label
            lblInfo = new Label
            {
                Left = 20,
                Top = 15,
                Width = 460,
                Text = "Convert WAV files to BIN format for use on the NX SD card.\nRequired format: 16kHz, 16-bit, Mono."
            };

            // Select files button
            btnSelectFiles = new Button
            {
                Text = "Select WAV Files...",
                Left = 20,
                Top = 50,
                Width = 120
            };
            btnSelectFiles.Click += BtnSelectFiles_Click;

            // File list
            lstFiles = new ListBox
            {
                Left = 20,
                Top = 85,
                Width = 460,
                Height = 120,
                HorizontalScrollbar = true
            };

            // Resample checkbox
            chkResample = new CheckBox
            {
                Left = 20,
                Top = 215,
                Width = 460,
                Text = "Auto-resample files that are not 16kHz/16-bit/Mono",
                Checked = true
            };

            // Output folder
            lblOutputFolder = new Label
            {
                Left = 20,
                Top = 245,
                Width = 100,
                Text = "Output Folder:"
            };

            txtOutputFolder = new TextBox
            {
                Left = 120,
                Top = 242,
                Width = 280
            };

            btnBrowseOutput = new Button
            {
                Text = "Browse...",
                Left = 405,
                Top = 240,
                Width = 75
            };
            btnBrowseOutput.Click += BtnBrowseOutput_Click;

            // Progress bar
            progressBar = new ProgressBar
            {
                Left = 20,
                Top = 280,
                Width = 460,
                Height = 20
            };

            // Status label
            lblStatus = new Label
            {
                Left = 20,
                Top = 305,
                Width = 460,
                Text = ""
            };

            // Convert button
            btnConvert = new Button
            {
                Text = "Convert",
                Left = 300,
                Top = 340,
                Width = 80,
                Enabled = false
            };
            btnConvert.Click += BtnConvert_Click;

            // Close button
            btnClose = new Button
            {
                Text = "Close",
                Left = 400,
                Top = 340,
                Width = 80
            };
            btnClose.Click += (s, e) => this.Close();

            this.Controls.Add(lblInfo);
            this.Controls.Add(btnSelectFiles);
            this.Controls.Add(lstFiles);
            this.Controls.Add(chkResample);
            this.Controls.Add(lblOutputFolder);
            this.Controls.Add(txtOutputFolder);
            this.Controls.Add(btnBrowseOutput);
            this.Controls.Add(progressBar);
            this.Controls.Add(lblStatus);
            this.Controls.Add(btnConvert);
            this.Controls.Add(btnClose);
        }

        private void BtnSelectFiles_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "WAV Files (*.wav)|*.wav";
                dlg.Multiselect = true;
                dlg.Title = "Select WAV files to convert";

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // A new selection replaces the earlier one rather than adding to it. The list
                    // box shows file names only, while selectedFiles keeps the full paths used for
                    // conversion.
                    selectedFiles.Clear();
                    selectedFiles.AddRange(dlg.FileNames);

                    lstFiles.Items.Clear();
                    foreach (var file in selectedFiles)
                    {
                        lstFiles.Items.Add(Path.GetFileName(file));
                    }

                    btnConvert.Enabled = selectedFiles.Count > 0;

                    // Set default output folder to first file's directory
                    if (selectedFiles.Count > 0 && string.IsNullOrEmpty(txtOutputFolder.Text))
                    {
                        // An output folder typed or browsed earlier is kept; only an empty box
                        // receives the first file's directory.
                        txtOutputFolder.Text = Path.GetDirectoryName(selectedFiles[0]);
                    }
                }
            }
        }

        private void BtnBrowseOutput_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog())
            {
                dlg.Description = "Select output folder for BIN files";

                // The current folder is preselected only when it exists, so the browser opens
                // there instead of at its default.
                if (!string.IsNullOrEmpty(txtOutputFolder.Text) && Directory.Exists(txtOutputFolder.Text))
                {
                    dlg.SelectedPath = txtOutputFolder.Text;
                }

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    txtOutputFolder.Text = dlg.SelectedPath;
                }
            }
        }

        private void BtnConvert_Click(object sender, EventArgs e)
        {
            if (selectedFiles.Count == 0)
            {
                MessageBox.Show("Please select WAV files to convert.",
                    "No Files", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The folder must already exist because nothing here creates it.
            if (string.IsNullOrEmpty(txtOutputFolder.Text) || !Directory.Exists(txtOutputFolder.Text))
            {
                MessageBox.Show("Please select a valid output folder.",
                    "Invalid Output", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            progressBar.Value = 0;
            // There is one step per file, taken whether the file succeeds or fails, so Value
            // reaches Maximum exactly when the loop ends.
            progressBar.Maximum = selectedFiles.Count;

            int successCount = 0;
            int errorCount = 0;
            List<string> errors = new List<string>();

            // Disabling these stops a new selection or a second run from changing selectedFiles
            // while this loop, which yields through DoEvents, is still enumerating it.
            btnSelectFiles.Enabled = false;
            btnConvert.Enabled = false;

            foreach (var inputFile in selectedFiles)
            {
                try
                {
                    lblStatus.Text = $"Converting: {Path.GetFileName(inputFile)}";
                    // DoEvents lets the label repaint before the blocking conversion starts. Any
                    // other queued window messages are processed here as well.
                    Application.DoEvents();

                    string outputFile = Path.Combine(
                        txtOutputFolder.Text,
                        Path.GetFileNameWithoutExtension(inputFile) + ".bin");

                    // Any exception from reading, the format check or writing is caught below, so
                    // one bad file is logged and the remaining files still run.
                    ConvertWavToBin(inputFile, outputFile, chkResample.Checked);
                    successCount++;
                }
                catch (Exception ex)
                {
                    errorCount++;
                    errors.Add($"{Path.GetFileName(inputFile)}: {ex.Message}");
                }

                progressBar.Value++;
                Application.DoEvents();
            }

            btnSelectFiles.Enabled = true;
            // The button is re-enabled from the selection count, matching the rule used when files
            // are picked.
            btnConvert.Enabled = selectedFiles.Count > 0;

            lblStatus.Text = $"Complete: {successCount} converted, {errorCount} failed.";

            if (errors.Count > 0)
            {
                // Only the first ten messages are listed; with 14 errors the text ends with
                // "...and 4 more.".
                string errorMsg = "The following files had errors:\n\n" + string.Join("\n", errors.Take(10));
                if (errors.Count > 10)
                {
                    errorMsg += $"\n\n...and {errors.Count - 10} more.";
                }
                MessageBox.Show(errorMsg, "Conversion Errors", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                MessageBox.Show($"Successfully converted {successCount} file(s).",
                    "Conversion Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Converts a WAV file to the proper BIN format for NX SD card playback.
        /// Uses NAudio's resampler and format converter for accurate audio processing.
        /// </summary>
        private void ConvertWavToBin(string inputPath, string outputPath, bool allowResample)
        {
            // The using block disposes the reader when conversion finishes, including when an
            // exception is thrown.
            using (var reader = new WaveFileReader(inputPath))
            {
                var format = reader.WaveFormat;

                // Check if conversion is needed
                bool needsConversion = format.SampleRate != TargetSampleRate ||
                                       format.BitsPerSample != TargetBitsPerSample ||
                                       format.Channels != TargetChannels;

                if (needsConversion && !allowResample)
                {
                    // With auto-resample off, any mismatch throws. BtnConvert_Click turns this
                    // message into an entry in the error list.
                    throw new InvalidOperationException(
                        $"File is {format.SampleRate}Hz, {format.BitsPerSample}-bit, {format.Channels} channel(s). " +
                        $"Required: {TargetSampleRate}Hz, {TargetBitsPerSample}-bit, Mono. " +
                        "Enable auto-resample to convert.");
                }

                byte[] convertedData;

                if (needsConversion)
                {
                    // Use NAudio's proper conversion pipeline
                    convertedData = ConvertAudio(reader);
                }
                else
                {
                    // Direct copy - already in correct format
                    convertedData = new byte[reader.Length];
                    reader.Read(convertedData, 0, convertedData.Length);
                }

                // Write to BIN (raw PCM data, no header)
                File.WriteAllBytes(outputPath, convertedData);
            }
        }

        /// <summary>
        /// Converts audio to 16kHz, 16-bit, Mono using NAudio's proper audio pipeline.
        /// This handles resampling and format conversion correctly.
        /// </summary>
        private byte[] ConvertAudio(WaveFileReader reader)
        {
            var targetFormat = new WaveFormat(TargetSampleRate, TargetBitsPerSample, TargetChannels);

            using (var outputStream = new MemoryStream())
            {
                // Chain the conversion: Source -> ToSampleProvider -> Mono -> Resample -> 16-bit PCM
                ISampleProvider sampleProvider = reader.ToSampleProvider();

                // Convert to mono if stereo
                if (reader.WaveFormat.Channels == 2)
                {
                    // Combines left and right into one channel; NAudio's default weights each side
                    // at half volume.
                    sampleProvider = new StereoToMonoSampleProvider(sampleProvider);
                }

                // Resample if needed
                if (reader.WaveFormat.SampleRate != TargetSampleRate)
                {
                    // The WDL resampler works on float samples, which is why the chain first
                    // converts to an ISampleProvider. A 44.1 kHz source yields 16000 output
                    // samples per second.
                    sampleProvider = new WdlResamplingSampleProvider(sampleProvider, TargetSampleRate);
                }

                // Convert back to 16-bit PCM
                var pcmProvider = sampleProvider.ToWaveProvider16();

                // Read all converted data
                byte[] buffer = new byte[4096];
                int bytesRead;
                // Reads in 4096-byte blocks until the chain returns 0, which happens once the
                // source reader runs out of data.
                while ((bytesRead = pcmProvider.Read(buffer, 0, buffer.Length)) > 0)
                {
                    outputStream.Write(buffer, 0, bytesRead);
                }

                // ToArray copies the whole buffered output, so the returned array stays valid
                // after the stream is disposed.
                return outputStream.ToArray();
            }
        }
    }
}
