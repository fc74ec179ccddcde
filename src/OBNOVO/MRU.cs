using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace OBNOVO
{
    /// <summary>
    /// This class can be used to remember the last <i>N</i> document files that
    /// were opened by an application usually under under a <b>File</b> menu.
    /// It also allows the application to Load these files again just by clicking.
    /// 
    /// Exact menu presentation depends on the array size.
    /// </summary>
    /// <remarks>
    /// This class assumes that the position of the File menu and its associated 
    /// MenuItems will never change.
    /// 
    /// Also, each MRU application should save this class's properties as an application
    /// scope 'user settings' object:
    /// 
    /// <Settings AppName="Sample Application" Bin32Path="bin\x86\Debug\" Language="en-US">
    ///     <RecentFiles Count="3" MaxFiles="10" RelativePath="True">
    ///         C:\\~\~-~~-~~~-~~~-~~~-SampleMRU.mru
    ///         messages.rc
    ///         AppSettings.cs
    ///     </RecentFiles>
    /// </Settings>
    /// </remarks>
    /// 
    /// 
    /// <history>
    /// A simple list of document file names
    /// ====================================
    /// 
    /// This version is best for which there can only be one 
    /// instance of the main window. It uses a simple generic
    /// List of Document type that maintains a list of the last
    /// MaxFiles that were opened. If exactly the same file is
    /// opened a second time then  the previous entry is removed
    /// from the List and the newer one is added at the head of
    /// the list.
    ///
    /// Most Recently Used File
    /// =======================
    ///
    /// This version is best suited to situations where you may have
    /// more than one instance of the main window active at a time.
    /// It adds an XML based storage driver so that the MRU across
    /// several instances may be centralised.
    /// 
    /// </history>

     
    class MRU
    {
        #region DataTable
        
        
        /// <summary>
        /// Recent paths are stored as rows of one table, MRU, with one column, MRUPATH, and saved
        /// as XML at filePath. Row 0 is the newest.
        /// </summary>
        private DataSet ds;
        private DataTable dt;
        private string filePath;
        private byte maxFiles;

        private const String colName = "MRUPATH";
        private const String tableName = "MRU";
        #endregion

        #region EventHandlers
        public delegate void FileSelected(String FileName);
        public event FileSelected fileSelect = null;
        #endregion

        #region MenuStrip
        ToolStripMenuItem ftsmi;
        /// <summary>
        /// The number of drop-down items the menu had at construction. update() only removes items
        /// past this count, so fixed items stay in place.
        /// </summary>
        int FileMenuItemCount;
        #endregion

        //Constructors

        public MRU() {; }

        public MRU(String xmlFileName, byte mruMaxFiles, System.Windows.Forms.ToolStripMenuItem MenuItem)
        {
            this.filePath = xmlFileName;
            this.maxFiles = mruMaxFiles;    //set value early, in case add() called
            ftsmi = MenuItem;
            // MenuItem must not be null, because its item count is read here.
            FileMenuItemCount = ftsmi.DropDownItems.Count;

            this.ds = new DataSet(System.IO.Path.GetFileName(this.filePath));

            if (System.IO.File.Exists(this.filePath))
            {
                try
                {
                    this.ds.ReadXml(this.filePath);

                    //cleanup if we have a file with more than correct number of tables
                    foreach (DataTable dtable in this.ds.Tables)
                    {
                        if (dtable.TableName != tableName)
                        {
                            this.ds.Tables.Remove(dtable);
                        }
                    }

                    // If the file held no MRU table, an empty one is created, so the
                    // Tables[tableName] lookup below finds a table.
                    if (this.ds.Tables.Count == 0)
                    {
                        this.ds.Tables.Clear();
                        this.ds.Tables.Add(tableName);
                    }
                }
                catch
                {
                    // unable to add table to the empty dataset. Data specified is empty/corrupt, we'll start again
                    this.ds.Tables.Clear();
                    this.ds.Tables.Add(tableName);
                }
            }
            else
            {
                this.ds.Tables.Clear();
                this.ds.Tables.Add(tableName);
            }

            this.dt = this.ds.Tables[tableName];
            
            // A table read from XML without the path column gets one added, so later row access by
            // colName does not fail.
            if (this.ds.Tables.Count > 0 && !this.ds.Tables[tableName].Columns.Contains(colName))
            {
                this.ds.Tables[tableName].Columns.Add(colName, typeof(String));
            }
        }


        /// <summary>
        /// This overload has no menu, so update() does nothing and only the stored list is kept.
        /// </summary>
        public MRU(String xmlFileName, byte mruMaxFiles)
        {
            this.filePath = xmlFileName;
            this.maxFiles = mruMaxFiles;    //set early, in case add() called
            
            this.ds = new DataSet(System.IO.Path.GetFileName(this.filePath));

            if (System.IO.File.Exists(this.filePath))
            {
                try
                {
                    this.ds.ReadXml(this.filePath);

                    //cleanup if we have a file with more than correct number of tables
                    foreach (DataTable dtable in this.ds.Tables)
                    {
                        if (dtable.TableName != tableName)
                        {
                            this.ds.Tables.Remove(dtable);
                        }
                    }

                    if (this.ds.Tables.Count == 0)
                    {
                        this.ds.Tables.Clear();
                        this.ds.Tables.Add(tableName);
                    }
                }
                catch
                {
                    // unable to add table to the empty dataset. Data specified is empty/corrupt, we'll start again
                    this.ds.Tables.Clear();
                    this.ds.Tables.Add(tableName);
                }
            }
            else
            {
                this.ds.Tables.Clear();
                this.ds.Tables.Add(tableName);
            }
            //we now have the data in the dataset, load the datatable separately and check for required columns
            this.dt = this.ds.Tables[tableName];

            if (!this.ds.Tables[tableName].Columns.Contains(colName))
            {
                this.ds.Tables[tableName].Columns.Add(colName, typeof(String));
            }      
        }

        // ----------------------------------------------------------------------

        public String[] Paths
        {
            // Rows come back in table order, newest first, because addPath inserts at index 0.
            get 
            {
                //get all our files from the table
                DataRow[] rows = this.dt.Select();
                String[] MRUpaths = new String[rows.Length];

                for (int i = 0; i < rows.Length; i++)
                {
                    MRUpaths[i] = rows[i][MRU.colName].ToString();
                }

                return MRUpaths; 
            }
        }


        // ----------------------------------------------------------------------

        private static String EscapeFilterValue(String value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        public void deletePath(String FileName)
        {
            DataRow[] mruRows = dt.Select("MRUPATH= '" + EscapeFilterValue(FileName) + "'");

            foreach (DataRow dr in mruRows)
            {
                dr.Delete();          
            }

            // AcceptChanges removes the deleted rows for good before the table is written.
            dt.AcceptChanges();
            save_xml();
        }
        
        /// <summary>
        /// Moves FileName to the top of the list, trims the list to its size limit and writes the
        /// file. Null or empty names are not inserted, but any existing duplicates of them are
        /// still removed.
        /// </summary>
        public void addPath(String FileName)
        {
            DataRow newMRU = this.dt.NewRow();
            
            newMRU[colName] = FileName;

            //delete any previous historic paths of the same file
            //save_xml() two lines below will clean up the newly uneeded historic cells
            DataRow[] dups = this.dt.Select("MRUPATH= '" + EscapeFilterValue(FileName) + "'");
            foreach (DataRow dr in dups)
            {
                dr.Delete();
            }
            this.dt.AcceptChanges();

            //add new file to the top
            bool found = false;
            // After the duplicate removal above, this search finds no match for a non-empty name.
            foreach (DataRow mruPath in this.dt.Rows)
            {
                if (mruPath[colName].ToString() == FileName)
                {
                    found = true;
                }
            }
            if ((!found) && !String.IsNullOrEmpty(FileName))
            {
                this.dt.Rows.InsertAt(newMRU, 0);
                this.dt.AcceptChanges();
            }
            

            //delete enough files to accommodate maximum MRU size
            int count = 0;
            foreach (DataRow mruPath in this.dt.Select())
            {
                // The post-increment keeps rows 0 through maxFiles, which is maxFiles + 1 entries.
                // For example, with maxFiles = 10, eleven paths remain.
                if (count++ > this.maxFiles)
                {
                    mruPath.Delete();
                }
            }
            this.dt.AcceptChanges();

            //save the file changes to the xml file
            this.save_xml();
        }

        // ----------------------------------------------------------------------
        //*.mru file in local application folder for each executable.

        private void save_xml()
        {
            // The folder is created on demand, because WriteXml fails if the directory is missing.
            if (!String.IsNullOrEmpty(System.IO.Path.GetDirectoryName(this.filePath)) && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(this.filePath)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(this.filePath));
            }

            this.ds.WriteXml(this.filePath);
        }

        // ----------------------------------------------------------------------

        public void update()
        {
            try
            { 
                if (this.ftsmi != null)
                {
                    //clear out old menu items first
                    while (this.ftsmi.DropDownItems.Count > this.FileMenuItemCount)
                    {
                        this.ftsmi.DropDownItems.RemoveAt(this.ftsmi.DropDownItems.Count - 1);
                    }

                    foreach (String mruPath in this.Paths)
                    {
                        if (mruPath.Length>0)
                        { 
                            ToolStripMenuItem tsi = new ToolStripMenuItem(System.IO.Path.GetFileName(mruPath));
                            tsi.Tag = mruPath;
                            tsi.ToolTipText = mruPath;
                            tsi.AutoToolTip = true;
                            tsi.Click += new System.EventHandler(this.Tsi_Click);

                            this.ftsmi.DropDownItems.Add(tsi);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        
        /// <summary>
        /// The full path is taken from ToolTipText, which update() sets to the same path as Tag.
        /// </summary>
        private void Tsi_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsi = (ToolStripMenuItem)sender;
            
            if(this.fileSelect != null) fileSelect(tsi.ToolTipText);
            
        }
    }
}
