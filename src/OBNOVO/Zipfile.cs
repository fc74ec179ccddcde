using System;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace OBNOVO
{
    class Zipfile
    {
        public static bool CreateZipHistoryFile(string inputfile, string serial)
        {
            string outputfilename = Path.GetFileNameWithoutExtension(inputfile);

            string zipdir = Globals.getZipDirectory();
            string temppath = Path.GetTempPath();
            // "HH" gives the 24-hour clock, so morning and evening runs at the same
            // clock time produce different names.
            string zipfilename = serial + "_" + DateTime.Now.ToString("ddMMyyyyHHmmss") + "_" + outputfilename + ".zip";
            string zipfilenameandpath = Path.Combine(temppath, zipfilename);

            try
            {
                //File has to be created in temp folder before we copy it and
                // can't delete temp file so instead moving the finished zip to the trending dir.
                string filename = Path.Combine(zipdir, zipfilename);
                // An existing target is deleted first because File.Move fails when the destination
                // exists.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                using (ZipOutputStream s = new ZipOutputStream(File.Create(zipfilenameandpath)))
                {
                    s.SetLevel(9);
                    byte[] buffer = new byte[4096];
                    var entry = new ZipEntry(Path.GetFileName(inputfile));

                    entry.DateTime = DateTime.Now;

                    s.PutNextEntry(entry);

                    using (FileStream fs = File.OpenRead(inputfile))
                    {
                        int sourceBytes;
                        do
                        {
                            // The last Read returns 0, so a zero-length Write is made once before
                            // the loop exits.
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            s.Write(buffer, 0, sourceBytes);
                        } while (sourceBytes > 0);
                    }
                }

                // The move happens only after the using block has closed the stream, so the zip is
                // complete when it lands in zipdir.
                File.Move(zipfilenameandpath, filename); //move zipfile
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and reported as false rather than thrown; the
                // temporary zip may be left behind.
                MessageBox.Show(ex.Message, "CreateZipHistoryFile Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
    }
}
