/*
 * Exercises help-menu features: writing the support and CANLib update PDFs from a CANLib profile
 * read from a temporary XML file, the Support Documentation menu handler when no PDF viewer can
 * start, and the WAV to BIN conversion reached by reflection. The UI-bound work runs on an STA
 * thread through SaveTests.OnSta, whose timer answers any message boxes. Reports land in the
 * user's documents folder, so each test reads any earlier report first and afterwards writes it
 * back, or deletes the new one if there was none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NAudio.Wave;
using Xunit;

namespace OBNOVO.Tests
{
    public class HelpMenuTests
    {
        [Fact]
        public void SupportReportIsWrittenAsPdfFromACanLibProfile()
        {
            // A fresh GUID folder per run keeps the profile apart from other runs; the finally
            // block at the end removes it.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string profile = Path.Combine(dir, "canlib_profile_BRANELOR_FDCAN.xml");
            // Ticks of 1 April 2026, used as both the library and function stamp; this lies inside
            // the 1 March to 30 April window passed to ReportUpdates below.
            long stamp = new DateTime(2026, 4, 1).Ticks;
            File.WriteAllText(profile,
                $"<CANLIB TimeStamp=\"{stamp}\">" +
                "<MAKE Name=\"Testmake\" ID=\"0x00\"/>" +
                // Make IDs need not run without a gap.
                "<MAKE Name=\"Othermake\" ID=\"0x02\"/>" +
                "<FLAG Name=\"Speed\" ID=\"0x41\" Unit=\"km/h\" Notes=\"\"/>" +
                "<CONPOINT Name=\"OBD Port\" MHEID=\"1\" Make=\"0\" Details=\"Pin 6/14\" Binary=\"AQID\">" +
                $"<FUNCTION ID=\"41\" Name=\"Speed\" Notes=\"!Check\" Stamp=\"{stamp}\"/>" +
                // A function whose stamp is negative records no date; its date cell stays blank.
                "<FUNCTION ID=\"42\" Name=\"Brake\" Stamp=\"-1\"/>" +
                "</CONPOINT></CANLIB>");
            // ReadXML parses the profile just written; the single CONPOINT element must yield
            // exactly one conpoint, or the report would be built from something else.
            var canlib = new GALLATRO.CANLib.CANLib { CANLibFilePath = profile };
            canlib.ReadXML();
            Assert.Single(canlib.conpoints);

            // The reports go to the user's documents folder; keep whatever was there.
            string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string support = Path.Combine(personal, "BRANELOR-NX Support Information.pdf");
            string updates = Path.Combine(personal, "BRANELOR CANLib Update Information.pdf");
            // A null here means no earlier report existed, which the finally block uses to choose
            // deleting over restoring.
            byte[] oldSupport = File.Exists(support) ? File.ReadAllBytes(support) : null;
            byte[] oldUpdates = File.Exists(updates) ? File.ReadAllBytes(updates) : null;
            try
            {
                // As Help › CANLib Support Information and frmCanLibUpdate call them. With no PDF
                // viewer here, each says where its file is.
                SaveTests.OnSta(DialogResult.OK, new List<string>(), () =>
                {
                    branelorSupportReport.branelorSupport.Report(canlib, "2.161.0.0", "Software Version: 2.161.0.0", null, null);
                    branelorSupportReport.branelorSupport.ReportUpdates(canlib, new DateTime(2026, 3, 1), new DateTime(2026, 4, 30));
                    // Help › Support Documentation writes the same report from the program's CANLib.
                    var programs = Globals.CANLib;
                    // The no-argument Report overload reads Globals.CANLib, so the test profile is
                    // swapped in and the previous value is put back in finally, even if Report
                    // throws.
                    Globals.CANLib = canlib;
                    try { new branelorSupportReport.branelorSupport().Report("2.161.0.0", ""); }
                    finally { Globals.CANLib = programs; }
                });

                // ReadAllBytes throws if either report was not written, which fails the test.
                foreach (string pdf in new[] { support, updates })
                {
                    byte[] bytes = File.ReadAllBytes(pdf);
                    // A PDF begins with the "%PDF" header and ends with an "%%EOF" marker;
                    // searching the last 8 bytes allows trailing line-break bytes after it.
                    Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
                    Assert.Contains("%%EOF", System.Text.Encoding.ASCII.GetString(bytes, bytes.Length - 8, 8));
                }
            }
            finally
            {
                if (oldSupport != null) File.WriteAllBytes(support, oldSupport); else File.Delete(support);
                if (oldUpdates != null) File.WriteAllBytes(updates, oldUpdates); else File.Delete(updates);
                // Recursive delete removes the profile together with its folder.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SupportDocumentationWithNoViewerKeepsTheProgramAndSaysWhereTheReportIs()
        {
            string report = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BRANELOR-NX Support Information.pdf");
            byte[] old = File.Exists(report) ? File.ReadAllBytes(report) : null;
            var messages = new List<string>();
            try
            {
                // Help › Support Documentation; Mono hands the PDF to no viewer.
                SaveTests.OnSta(DialogResult.None, new List<string>(), () =>
                {
                    // The private click handler is invoked by reflection with a null sender, while
                    // RecordMessages captures the box it raises; OnSta's answer None leaves that
                    // box to the recorder.
                    using (var main = StartTests.MainWithoutUpdates())
                    using (SaveTests.RecordMessages(messages))
                        typeof(frmMain).GetMethod("supportToolStripMenuItem_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, new object[] { null, EventArgs.Empty });
                });
            }
            finally
            {
                if (old != null) File.WriteAllBytes(report, old); else File.Delete(report);
            }
            // Exact equality proves only one message box appeared, in the "caption: text" form
            // RecordMessages builds.
            Assert.Equal(new[] { "Report Saved: No viewer could be started for the report. It is saved as:\n" + report }, messages);
        }

        [Fact]
        public void StereoWavConvertsTo16kHzMonoBinAndANonWavIsRefused()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                // One second of 44.1 kHz 16-bit stereo.
                string wav = Path.Combine(dir, "tone.wav");
                // 44100 frames at 44.1 kHz make one second; the sine has amplitude 8000 at 440 Hz.
                using (var writer = new WaveFileWriter(wav, new WaveFormat(44100, 16, 2)))
                    for (int i = 0; i < 44100; i++)
                    {
                        short s = (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 44100.0));
                        // Each frame writes the same sample twice, once for the left channel and
                        // once for the right.
                        writer.WriteSample(s / 32768f);
                        writer.WriteSample(s / 32768f);
                    }

                using (var form = new frmWavToBinConverter())
                {
                    MethodInfo convert = typeof(frmWavToBinConverter).GetMethod("ConvertWavToBin", BindingFlags.NonPublic | BindingFlags.Instance);
                    string bin = Path.Combine(dir, "tone.bin");
                    convert.Invoke(form, new object[] { wav, bin, true });
                    // One second at 16000 mono samples of two bytes each gives 16000 × 2 = 32000
                    // bytes.
                    Assert.Equal(32000, new FileInfo(bin).Length);

                    string text = Path.Combine(dir, "notes.wav");
                    File.WriteAllText(text, "not a wave file");
                    // Reflection wraps whatever the method throws in TargetInvocationException, so
                    // the FormatException for the text file is checked as its inner exception.
                    var ex = Assert.Throws<TargetInvocationException>(() => convert.Invoke(form, new object[] { text, Path.Combine(dir, "notes.bin"), true }));
                    Assert.IsType<FormatException>(ex.InnerException);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
