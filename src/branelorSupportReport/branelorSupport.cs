/*
 * Builds PDF reports in the user's Personal folder from a CANLib object, using iTextSharp to lay
 * out headings, paragraphs and tables. The static Report prints firmware text, optional tone and
 * audio lists, and one page per connection point, with a bordered table of its functions, notes
 * and dates. ReportUpdates prints only functions whose timestamp falls in a date range. The
 * instance Report reads the global CANLib and adds a clickable index whose link names match the
 * destinations it sets on each connection point heading. Each report first checks the file with
 * IsFileLocked, writes it through a FileStream, closes the document, writer and stream in turn,
 * and then hands the path to OpenReport.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using GALLATRO.CANLib;

using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using System.Diagnostics;


namespace branelorSupportReport
{
    /// <summary>
    /// Has no fields; each report method opens, fills and closes its own Document, so no state is
    /// shared between calls.
    /// </summary>
    class branelorSupport
    {
        /// <summary>
        /// Writes the support PDF and then tries to open it; it does nothing more than show a
        /// message box if the target file is held open elsewhere.
        /// </summary>
        public static void Report ( CANLib canlib, string Ver, string firmware_str, List<string> Tones, List<string> Audio)
        {
            using (Document doc = new Document())
            {
                // The support reports write to this same path, so a new report overwrites the last
                // one.
                string reportPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BRANELOR-NX Support Information.pdf");

                var fileInfo = new FileInfo(reportPath);

                // This check runs before FileMode.Create truncates the file. A file held open by a
                // viewer is reported here instead of failing when the stream is created.
                if (IsFileLocked(fileInfo))
                {
                    System.Windows.Forms.MessageBox.Show("The file is currently open in another application. Please close it and try again.", "File In Use", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // FileMode.Create makes a new file or empties an existing one.
                FileStream stream = new FileStream(reportPath, FileMode.Create);
                // The writer must be bound to the document before doc.Open, or the content added
                // later has no output.
                PdfWriter writer = PdfWriter.GetInstance(doc, stream);

                doc.Open();
                doc.AddCreationDate();
                doc.AddTitle("BRANELOR-NX Tech Support Information");

                // Define some Fonts
                iTextSharp.text.Font TitleFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 16, 1);
                // The third Font argument is an iTextSharp style bit mask: 0 normal, 1 bold, 2
                // italic, 4 underline.
                iTextSharp.text.Font HeadingFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 14, 1);
                iTextSharp.text.Font SubHeadingFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 9);
                iTextSharp.text.Font DateFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 6, 2);
                // Blue and underlined, the usual look for a clickable link.
                iTextSharp.text.Font DescFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 9, 4, new BaseColor(0, 0, 255));
                iTextSharp.text.Font WarningFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, 0, new BaseColor(255, 0, 0));
                iTextSharp.text.Font  GoodFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, 0, new BaseColor(Color.DarkGreen));
                iTextSharp.text.Font OtherFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, 0, new BaseColor(Color.DarkOrange));
                iTextSharp.text.Font NoteFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, 2);

                // Create a Paragraph and set its alignment
                Paragraph title = new Paragraph("GALLATRO Electronics", TitleFont)
                {
                    Alignment = Element.ALIGN_CENTER
                };
                doc.Add(title);
                title = new Paragraph("BRANELOR-NX Technical Documentation", TitleFont)
                {
                    Alignment = Element.ALIGN_CENTER
                };
                doc.Add(title);
                // A paragraph holding one space acts as a blank line for vertical spacing.
                doc.Add(new Paragraph(" "));
                doc.Add(new Paragraph(" "));
                title = new Paragraph(firmware_str, SubHeadingFont)
                {
                    Alignment = Element.ALIGN_CENTER
                };
                doc.Add(title);

                doc.Add(new Paragraph(" "));
                doc.Add(new Paragraph(" "));

                // A null list leaves the whole section out, heading included.
                if (Tones != null)
                {
                    title = new Paragraph("BRANELOR Siren Module - Supported Tones", HeadingFont);
                    doc.Add(title);

                    doc.Add(new Paragraph(" "));
                    // Starts at index 1, so Tones[0] is never printed. A list with zero or one
                    // entry gives only the heading.
                    for (int n = 1; n < Tones.Count; n++)
                    {
                        title = new Paragraph(Tones[n], SubHeadingFont) { IndentationLeft = 5 };
                        doc.Add(title);
                    }
                }
                // Audio messages always start on a fresh page; an empty but non-null list still
                // gets the heading.
                if (Audio != null)
                {
                    doc.NewPage();
                    doc.Add(new Paragraph("BRANELOR Internal Messages", HeadingFont));

                    // A paragraph holding a single line feed (char 10) gives a blank line in the
                    // heading's font size.
                    doc.Add(new Paragraph((char)10 + "", HeadingFont));
                    for (int a = 0; a < Audio.Count; a++)
                    {
                        title = new Paragraph(Audio[a], SubHeadingFont) { IndentationLeft = 5 };
                        doc.Add(title);
                    }
                }

                doc.NewPage();
                title = new Paragraph("BRANELOR CANLIB - Supported Connection Points", HeadingFont) { Alignment = Element.ALIGN_CENTER };
                doc.Add(title);
                doc.Add(new Paragraph((char)10 + "", HeadingFont));


                // The loop value n is looked up as a make ID, not used as a list position. Only
                // makes whose ID is in 0..Count-1 are printed. With IDs 0, 1 and 5 in a three-item
                // list, the make with ID 5 is skipped.
                for (int n = 0; n < canlib.makes.Count; n++)
                {
                    canlib_const make = canlib.makes.Find(a => a.ID == n);
                    if (make != null)
                    {
                        // Start keeps the first connection point on the same page as the make
                        // name. Each later point starts its own page.
                        bool Start = true;
                        doc.NewPage();
                        doc.Add(new Paragraph(" "));
                        var key = make.Name.ToUpper();
                        title = new Paragraph(key, HeadingFont) { Alignment = Element.ALIGN_CENTER };
                        doc.Add(title);
                        int cpID = 0;
                        // Connection points are matched on their Make field against the same n
                        // used for the make ID.
                        var items = canlib.conpoints.FindAll(a => a.Make == n);
                        foreach (canlib_conpoint item in items)
                        {
                            if (!Start)
                            {
                                doc.NewPage();
                            }
                            else
                            {
                                Start = false;
                            }
                            doc.Add(new Paragraph(" "));

                            // The heading text is the upper-cased make name followed by the
                            // connection point name.
                            string dest = key + " " + item.Name;
                            Chunk destination = new Chunk(dest, HeadingFont);
                            // Sets a named PDF destination such as "M2CP0" for make 2's first
                            // point. A local goto with the same name elsewhere in the document
                            // jumps here.
                            destination.SetLocalDestination("M" + n.ToString() + "CP" + cpID.ToString());
                            title = new Paragraph(destination) { Alignment = Element.ALIGN_CENTER };
                            doc.Add(title);
                            doc.Add(new Paragraph((char)10 + "", NoteFont));
                            title = new Paragraph(item.Details, NoteFont) { Alignment = Element.ALIGN_CENTER };
                            doc.Add(title);
                            doc.Add(new Paragraph((char)10 + "", NoteFont));

                            // Three columns, and each function fills exactly one row with its
                            // name, its note and its date.
                            PdfPTable pdfTab = new PdfPTable(3);
                            pdfTab.WidthPercentage = 100;
                            // Relative widths. With WidthPercentage 100 they give 30%, 50% and 20%
                            // of the page width.
                            pdfTab.SetWidths(new float[] { 30f, 50f, 20f });

                            pdfTab.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                            // In iTextSharp, 15 is the sum of the top (1), bottom (2), left (4)
                            // and right (8) border bits, so default cells are boxed on every side.
                            pdfTab.DefaultCell.Border = 0 + 15;
                            for (int i = 0; i < item.Functions.Count; i++)
                            {
                                pdfTab.AddCell(new Paragraph(item.Functions[i].Name, SubHeadingFont));

                                // A null or empty note yields an empty cell, so the row keeps all
                                // three columns.
                                string note = item.Functions[i].Notes;
                                Phrase noteCell = null;
                                if (!string.IsNullOrEmpty(note))
                                {
                                    // TrimStart removes every leading '!' or '*', so "!*check"
                                    // prints as " (check)".
                                    var msg = " (" + note.TrimStart(new char[] { '!', '*' }) + ")";
                                    // The colour is chosen by the first character of the untrimmed
                                    // note: '!' red, '*' orange, anything else dark green.
                                    if (note[0] == '!')
                                    {
                                        noteCell = new iTextSharp.text.Phrase(msg, WarningFont);

                                    }
                                    else if (note[0] == '*')
                                    {
                                        noteCell = new iTextSharp.text.Phrase(msg, OtherFont);
                                    }
                                    else
                                    {
                                        noteCell = new iTextSharp.text.Phrase(msg, GoodFont);
                                    }
                                }
                                if (! (noteCell is null))
                                {
                                    pdfTab.AddCell(noteCell);
                                }
                                else
                                {
                                    pdfTab.AddCell("");
                                }
                                long stamp = item.Functions[i].Stamp;
                                // A stamp of 0 or below means no date is recorded and leaves the
                                // date cell blank; any positive value is read as DateTime ticks.
                                if (stamp > 0)
                                {
                                    // For example, a stamp of one day's worth of ticks
                                    // (864000000000) prints as 02 Jan 0001.
                                    DateTime dateTime = new DateTime(stamp);
                                    pdfTab.AddCell(new iTextSharp.text.Phrase(dateTime.ToString("dd MMM yyyy"), DateFont));
                                }
                                else
                                {
                                    pdfTab.AddCell("");
                                }
                                // Each row already has three cells, so this has nothing left to
                                // pad.
                                pdfTab.CompleteRow();
                            }
                            doc.Add(pdfTab);
                            // Counts points within this make only, so numbering restarts at 0 for
                            // every make.
                            cpID++;
                        }
                    }
                }
                // Order matters. Closing the document writes the PDF's ending, and that must
                // happen before the stream closes underneath it.
                writer.Flush();
                doc.Close();
                writer.Close();
                // The writer leaves the file open; closed here, a later report can write it again.
                stream.Close();

                // Runs only after the stream is closed, so the viewer gets a complete file.
                OpenReport(reportPath);
            }


        }
        /// <summary>
        /// Prints functions whose timestamp lies between from and to, both ends included, grouped
        /// by make and connection point. When a bound is null it comes from the data, so by default
        /// every stamped function is listed.
        /// </summary>
        public static void ReportUpdates(CANLib canlib, DateTime? from = null, DateTime? to = null)
        {
            // Starts the minimum at Int64.MaxValue and the maximum at 0. Any positive stamp
            // replaces them, and stamps of 0 or below are ignored.
            long earliestDate = Int64.MaxValue;
            long latestDate = 0;
            foreach (canlib_conpoint conpoint in canlib.conpoints)
            {
                foreach (canlib_const cnst in conpoint.Functions)
                {
                    if (cnst.Stamp > 0)
                    {
                        if (cnst.Stamp < earliestDate)
                        {
                            earliestDate = cnst.Stamp;
                        }
                        if (cnst.Stamp > latestDate)
                        {
                            latestDate = cnst.Stamp;
                        }
                    }
                }
            }

            // If no function has a positive stamp, earliestDate is still Int64.MaxValue and the
            // start falls back to DateTime.MinValue rather than an out-of-range date.
            var fromDate = from ?? (earliestDate == Int64.MaxValue ? DateTime.MinValue : new DateTime(earliestDate));
            // With no stamps, the end becomes the current time, and the report holds only its
            // header. With stamps 5 and 9, the range is ticks 5 to 9.
            var toDate = to ?? (latestDate == 0 ? DateTime.Now : new DateTime(latestDate));

            // Same file-lock check, creation and closing order as the support report, but under a
            // separate file name.
            using (Document doc = new Document())
            {

                string reportPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BRANELOR CANLib Update Information.pdf");

                var fileInfo = new FileInfo(reportPath);

                if (IsFileLocked(fileInfo))
                {
                    System.Windows.Forms.MessageBox.Show("The file is currently open in another application. Please close it and try again.", "File In Use", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                FileStream stream = new FileStream(reportPath, FileMode.Create);
                PdfWriter writer = PdfWriter.GetInstance(doc, stream);

                doc.Open();
                doc.AddCreationDate();
                doc.AddTitle("BRANELOR CANLib Update Information");

                // Define some Fonts
                iTextSharp.text.Font TitleFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 16, 1);
                iTextSharp.text.Font HeadingFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 14, 1);
                iTextSharp.text.Font SubHeadingFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 9);
                iTextSharp.text.Font DateFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, 2);

                // Create a Paragraph and set its alignment
                Paragraph title = new Paragraph("GALLATRO Electronics", TitleFont)
                {
                    Alignment = Element.ALIGN_CENTER
                };
                doc.Add(title);
                title = new Paragraph("BRANELOR CANLib Update Information", TitleFont)
                {
                    Alignment = Element.ALIGN_CENTER
                };
                doc.Add(title);
                doc.Add(new Paragraph(" "));
                // The quoted T is a literal, so a range bound prints like 2020-01-31T14:05:00.
                string dateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss";
                title = new Paragraph("Updates and Additions from", SubHeadingFont) { Alignment = Element.ALIGN_CENTER };
                doc.Add(title);
                title = new Paragraph(fromDate.ToString(dateTimeFormat), SubHeadingFont) { Alignment = Element.ALIGN_CENTER };
                doc.Add(title);
                title = new Paragraph("to", SubHeadingFont) { Alignment = Element.ALIGN_CENTER };
                doc.Add(title);
                title = new Paragraph(toDate.ToString(dateTimeFormat), SubHeadingFont) { Alignment = Element.ALIGN_CENTER };
                doc.Add(title);


                doc.Add(new Paragraph(" "));
                doc.Add(new Paragraph(" "));
                // As in the static Report, m is used as a make ID, so only makes with IDs
                // 0..Count-1 appear.
                for (int m = 0; m < canlib.makes.Count; m++)
                {
                    canlib_const make = canlib.makes.Find(a => a.ID == m);
                    if (make != null)
                    {
                        // Connection points are listed by name. ToList takes a snapshot of the
                        // filtered query before the loop runs.
                        foreach (canlib_conpoint cp in canlib.conpoints.Where(a => a.Make == m).OrderBy(a => a.Name).ToList())
                        {
                            // Timestamps are turned into DateTime before the inclusive range
                            // check. A to value at midnight leaves out stamps later that same day.
                            var updates = cp.Functions
                                .Where(f => f.Stamp > 0)
                                .Select(f => new { Name = f.Name, Date = new DateTime(f.Stamp) })
                                .Where(x => x.Date >= fromDate && x.Date <= toDate)
                                .OrderBy(x => x.Name)
                                .ToList();

                            // A connection point with no function in range gets no heading, so it
                            // is left out of the report.
                            if (updates.Count > 0)
                            {
                                title = new Paragraph(make.Name + "  " + cp.Name, HeadingFont);
                                doc.Add(title);
                                PdfPTable pdfTab = new PdfPTable(2);
                                pdfTab.WidthPercentage = 100;
                                pdfTab.SetWidths(new float[] { 80f, 20f });
                                // Border 0 leaves the name cells without lines.
                                pdfTab.DefaultCell.Border = 0;
                                foreach (var entry in updates)
                                {
                                    pdfTab.AddCell(new iTextSharp.text.Phrase(entry.Name, SubHeadingFont));
                                    // A PdfPCell passed to AddCell keeps its own settings rather
                                    // than DefaultCell's, so its border and right alignment are
                                    // set here.
                                    var dateCell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(entry.Date.ToString("dd MMM yyyy"), DateFont))
                                    {
                                        Border = 0,
                                        HorizontalAlignment = Element.ALIGN_RIGHT
                                    };
                                    pdfTab.AddCell(dateCell);
                                }
                                doc.Add(pdfTab);
                                doc.Add(new Paragraph(" "));
                            }
                        }
                    }
                }
                // Same close order as in the support report, so the file is complete before it is
                // opened.
                writer.Flush();
                doc.Close();
                writer.Close();
                stream.Close();

                OpenReport(reportPath);
            }


        }

        /// <summary>
        /// Writes the same support file name as the static Report, but with a linked index of all
        /// connection points first and no tone or audio sections.
        /// </summary>
        public void Report(string Ver, string firmware_str)
        {
            var canlib = OBNOVO.Globals.CANLib;
            Paragraph title;

            using (Document doc = new Document())
            {

                string reportPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BRANELOR-NX Support Information.pdf");

                var fileInfo = new FileInfo(reportPath);

                if (IsFileLocked(fileInfo))
                {
                    System.Windows.Forms.MessageBox.Show("The file is currently open in another application. Please close it and try again.", "File In Use", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                FileStream stream = new FileStream(reportPath, FileMode.Create);
                PdfWriter writer = PdfWriter.GetInstance(doc, stream);

                doc.Open();
                doc.AddCreationDate();
                doc.AddTitle("BRANELOR-NX Tech Support Information");

                // Define some Fonts
                iTextSharp.text.Font TitleFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 16, 1);
                iTextSharp.text.Font HeadingFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 14, 1);
                iTextSharp.text.Font MakeFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 9, 1);
                iTextSharp.text.Font SubHeadingFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 9);
                iTextSharp.text.Font DateFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 6, 2);
                iTextSharp.text.Font DescFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 9, 4, new BaseColor(0, 0, 255));
                iTextSharp.text.Font WarningFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, 0, new BaseColor(255, 0, 0));
                iTextSharp.text.Font GoodFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, 0, new BaseColor(Color.DarkGreen));
                iTextSharp.text.Font OtherFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, 0, new BaseColor(Color.DarkOrange));
                iTextSharp.text.Font NoteFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, 2);

                // Create a Paragraph and set its alignment
                title = new Paragraph("GALLATRO Electronics", TitleFont);
                title.Alignment = Element.ALIGN_CENTER;
                doc.Add(title);

                title = new Paragraph("BRANELOR-NX Technical Documentation", TitleFont);
                title.Alignment = Element.ALIGN_CENTER;
                doc.Add(title);
                doc.Add(new Paragraph(" "));
                doc.Add(new Paragraph(" "));
                title = new Paragraph(firmware_str, SubHeadingFont);
                title.Alignment = Element.ALIGN_CENTER;
                doc.Add(title);

                doc.Add(new Paragraph(" "));
                doc.Add(new Paragraph(" "));
                doc.NewPage();
                doc.Add(new Paragraph("BRANELOR CANLib - Supported Connections", HeadingFont));
                doc.Add(new Paragraph((char)10 + "", HeadingFont));
                // One paragraph collects every index entry, and the whole index is added to the
                // document in a single call.
                Paragraph list = new Paragraph();

                // This loop and the later page loop both take makes by list position m, and the
                // link names depend on the two staying in step.
                for (int m = 0; m < canlib.makes.Count; m++)
                {
                    if (canlib.makes.Count > 0)
                    {
                        // The name and the connection points both come from the make at list
                        // position m, whatever its ID.
                        var key = canlib.makes[m].Name;
                        int cpID = 0;
                        // The same make-ID filter is used in the page loop below, so both passes
                        // see the connection points in the same order.
                        var items = canlib.conpoints.Where(a => a.Make == canlib.makes[m].ID).ToList();
                        foreach (canlib_conpoint item in items)
                        {
                            if (item != null)
                            {
                                string name = key + " " + item.Name;
                                Chunk link = new Chunk(name, DescFont);
                                // Links to the destination of the same name set in the page loop,
                                // e.g. "M0CP3" for the fourth point of the first make.
                                link.SetLocalGoto("M" + m.ToString() + "CP" + cpID.ToString());
                                list.Add(link);
                                list.Add(new Chunk("\n"));
                            }
                            // Counts every item, even one skipped as null, so the numbers match
                            // the second pass, which counts every item.
                            cpID++;
                        }
                        // Adds a blank line after each make's group of links.
                        list.Add(new Chunk("\n"));
                    }
                }
                // Added before any destination heading, so the index appears on the page after the
                // title page.
                doc.Add(list);

                // Second pass, which writes the pages that the index links point to.
                for (int m = 0; m < canlib.makes.Count; m++)
                {
                    if (canlib.makes.Count > 0)
                    {
                        // The first point shares the make's page, and each later point starts a
                        // new page.
                        bool Start = true;
                        doc.NewPage();
                        doc.Add(new Paragraph(" "));
                        var key = canlib.makes[m].Name;
                        title = new Paragraph(key, HeadingFont);
                        doc.Add(title);
                        int cpID = 0;
                        // The connection point list is rebuilt with the same filter as the index
                        // loop, so cpID here gives the same numbers as in the link names.
                        foreach (canlib_conpoint item in canlib.conpoints.Where(a => a.Make == canlib.makes[m].ID).ToList())
                        {

                            if (!Start)
                            {
                                doc.NewPage();
                            }
                            else
                            {
                                Start = false;
                            }
                            doc.Add(new Paragraph(" "));

                            string dest = key + " " + item.Name;
                            Chunk destination = new Chunk(dest, MakeFont);
                            // Sets the destination that the matching SetLocalGoto link in the
                            // index jumps to.
                            destination.SetLocalDestination("M" + m.ToString() + "CP" + cpID.ToString());
                            title = new Paragraph(destination);
                            doc.Add(title);
                            title = new Paragraph(item.Details, NoteFont);
                            doc.Add(title);

                            PdfPTable pdfTab = new PdfPTable(3);
                            pdfTab.WidthPercentage = 100;
                            // Relative widths of 20%, 60% and 20%, with the name column narrower
                            // than in the static report.
                            pdfTab.SetWidths(new float[] { 20f, 60f, 20f });

                            pdfTab.DefaultCell.Border = 0;
                            pdfTab.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                            for (int i = 0; i < item.Functions.Count; i++)
                            {
                                title = new Paragraph(item.Functions[i].Name, SubHeadingFont);
                                pdfTab.AddCell(title);
                                string note = item.Functions[i].Notes;
                                Phrase noteCell = null;
                                // The null and empty checks come before note[0] is read, so an
                                // empty note never reaches that index.
                                if (note != null)
                                {
                                    if (note.Length > 0)
                                    {
                                        var msg = " (" + note.TrimStart(new char[] { '!', '*' }) + ")";
                                        if (note[0] == '!')
                                        {
                                            noteCell = new iTextSharp.text.Phrase(msg, WarningFont);

                                        }
                                        else if (note[0] == '*')
                                        {
                                            noteCell = new iTextSharp.text.Phrase(msg, OtherFont);
                                        }
                                        else
                                        {
                                            noteCell = new iTextSharp.text.Phrase(msg, GoodFont);
                                        }
                                    }
                                }
                                if (noteCell != null)
                                {
                                    pdfTab.AddCell(noteCell);
                                }
                                else
                                {
                                    pdfTab.AddCell("");
                                }
                                // A stamp of 0 or below leaves the date cell blank; a positive
                                // stamp is read as DateTime ticks.
                                long stamp = item.Functions[i].Stamp;
                                if (stamp > 0)
                                {
                                    DateTime dateTime = new DateTime(stamp);
                                    pdfTab.AddCell(new iTextSharp.text.Phrase(dateTime.ToString("dd MMM yyyy"), DateFont));
                                }
                                else
                                {
                                    pdfTab.AddCell("");
                                }

                            }
                            doc.Add(pdfTab);
                            cpID++;
                        }
                    }
                }
                // Same closing order as the other reports, so the file is finished before it is
                // opened.
                writer.Flush();
                doc.Close();
                writer.Close();
                stream.Close();

                // The viewer is only started after the file has been written and closed.
                OpenReport(reportPath);

            }
        }


        /// <summary>
        /// Mono hands no document to a viewer (Win32Exception); the user is told where the report is
        /// instead of the program ending.
        /// </summary>
        static void OpenReport(string reportPath)
        {
            try { Process.Start(reportPath); }
            catch (System.ComponentModel.Win32Exception) { System.Windows.Forms.MessageBox.Show("No viewer could be started for the report. It is saved as:\n" + reportPath, "Report Saved", MessageBoxButtons.OK, MessageBoxIcon.Information); }
        }

        /// <summary>
        /// Returns true only when the file exists and opening it for exclusive read-write access
        /// raises an IOException.
        /// </summary>
        static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            // A missing file counts as unlocked, since FileMode.Create will make it.
            if (!file.Exists)
                return false;

            try
            {
                // FileShare.None fails if any other handle is open on the file. An
                // UnauthorizedAccessException is not caught here and passes to the caller.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                return true;
            }
            finally
            {
                // The probe stream is closed here so that it does not itself lock the file the
                // report is about to create.
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
    }
}
