/*
 * Keeps a device download report as a CSV file. createNewCsvFile writes a header row built from
 * CSVReportLine's properties, and only when no file exists yet. writeToConfig then appends one
 * record per call with the header turned off, so the file should be created first. Both use the
 * invariant culture, so dates and numbers are written the same way on any machine.
 */
using System;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace OBNOVO
{
    /// <summary>One row of the device download report: what was read from a device and when.</summary>
    public class CSVReportLine
    {
        public DateTime DownloadDate { get; set; }
        public string SerialNumber { get; set; }
        public string PrimaryVersion { get; set; }
        public string PrimaryProduct { get; set; }
        public string PrimaryCustomer { get; set; }
        public string SecondaryVersion { get; set; }
        public string SecondaryProduct { get; set; }
        public string SecondaryCustomer { get; set; }
        public string AppVersion { get; set; }
        public string AppProduct { get; set; }
        public string AppCustomer { get; set; }
        public string ConfigState { get; set; }
        public string ConfigName { get; set; }
        public string ConfigSize { get; set; }
        public string OriginalCRC { get; set; }
        public string ModifiedCRC { get; set; }
        public string LogCount { get; set; }
        public string FirmwareState { get; set; }
        public string FirmwareVersion { get; set; }
        public string FirmwareProductCode { get; set; }
        public string FirmwareCustomerCode { get; set; }
        public string FirmwareLength { get; set; }
        public string FirmwareCRC { get; set; }
        public string ConfigFileName { get; set; }
    }

    /// <summary>Appends report lines to a CSV file that starts with a header row.</summary>
    public static class csvReport
    {
        /// <summary>Creates the file with its header row when it does not exist yet; returns its path.</summary>
        public static string createNewCsvFile(string path)
        {
            // An existing file is left as it is, even if its header no longer matches
            // CSVReportLine.
            if (!File.Exists(path))
            {
                using (var writer = new StreamWriter(path))
                using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
                {
                    csv.WriteHeader<CSVReportLine>();
                    // NextRecord ends the header line, so the first appended record starts on a
                    // line of its own.
                    csv.NextRecord();
                }
            }
            return path;
        }

        public static void writeToConfig(string path, CSVReportLine line, out string error)
        {
            // An empty error means the row was written.
            error = "";
            try
            {
                // The true argument opens the file for appending instead of overwriting it.
                using (var writer = new StreamWriter(path, true))
                using (var csv = new CsvWriter(writer, new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false }))
                {
                    csv.WriteRecord(line);
                    csv.NextRecord();
                }
            }
            catch (IOException ex)
            {
                // Only IOException is turned into an error message, and any other exception
                // reaches the caller.
                error = ex.Message;
            }
        }
    }
}
