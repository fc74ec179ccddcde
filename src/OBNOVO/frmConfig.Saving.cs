/*
 * Saves the form's module configuration either as a binary export or as an XML document, and also
 * holds the form's console, summary and serial-port handlers. Both export methods follow the same
 * path. They offer to highlight tree nodes whose module or connection is gone, copy number formats
 * onto numeric-status modules, and write the chosen file plus a numbered copy in a per-user backup
 * folder. They then store the CRC in ConfigCRC, the full path in fileName, and show both in the
 * labels. ConnectToDevice depends on ConfigCRC, and calls Save first when it is 0. Serial-port
 * events that arrive off the UI thread are re-run on it through Invoke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;
using OBNOVO.Properties;
using eHex = SharedEhex.ehex;
using GALLATRO.UserControls;
using DeviceComms;
using DeviceComms.Firmware;
using GALLATRO;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        #region Methods
        /// <summary>
        /// Runs the binary export and keeps its CRC. RunTheExport has no catch, so an exception
        /// passes to the caller before saved and FileOpened are set. On a normal return both are
        /// set with no check on the CRC, unlike DoSaveXml.
        /// </summary>
        private void DoSave(string filename)
        {
            uint CRC = RunTheExport(filename);
            ConfigCRC = CRC;
            saved = true;
            FileOpened = true;
        }

        /// <summary>
        /// Output configuration data file
        /// </summary>
        /// <param name="sFileName">Requested save path. If empty or null, defaults are used.</param>
        /// <returns>CRC of the configuration file</returns>
        private UInt32 RunTheExport(string sFileName)
        {
            // Only offers to highlight ghost nodes. The export goes on whether the user answers
            // Yes, No or Cancel.
            CheckAndWarnForGhostNodes();

            // The cursor is put back to Default only on the normal return path at the end of the
            // method.
            Cursor.Current = Cursors.WaitCursor;

            var savePath = "";
            var fileName = "";

            // +NXAPP-245
            if (string.IsNullOrEmpty(sFileName))
            {
                // With no path given, the file goes to the user's Documents folder. Its name is
                // the mode name of the MODULE_TYPE.NXE module, a timestamp and the product
                // extension. This needs such a module in modules, because Find returns null
                // otherwise and reading moduleModeName then throws.
                string fileExt = ApplicationSettingsHelper.ProductTargetFileExtension;
                savePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                //List with only one entry for NXE
                fileName = String.Format(modules.Find(x => x.moduleType == (byte)MODULE_TYPE.NXE).moduleModeName + "_" + DateTime.Now.ToString("ddmmyyyy_HHmmss") + ".{0}", fileExt);
            }
            else
            {
                // A given path is split into folder and bare name, because the bare name also keys
                // the backup files. The extension is kept exactly as given.
                savePath = Path.GetDirectoryName(sFileName);
                fileName = Path.GetFileName(sFileName);
            }


            // Begin setting up arguments for writeExportBinary()
            int FileFormatVersion = Globals.OutPutFileVersion;
            string fullFilenameToSaveAs = Path.Combine(savePath, fileName);

            // Insert format string refs. for all consumers with numeric status source
            AddFormatsToNumericStatuses();


            // Read once so the backup and the main file carry the same compile-time stamp.
            string CompileTime = Builtin.CompileTime.ToString();           

            // The backup folder sits under LocalApplicationData. CreateDirectory also builds any
            // missing parent folders.
            string backupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALLATRO", "MCSNXCONFIG", "SAVE");

            if (!Directory.Exists(backupFolder))
            {
                Directory.CreateDirectory(backupFolder);
            }

            // Backups are named "<fileName>.BKP<n>". Path.GetExtension of such a path returns
            // ".BKP<n>", and removing ".BKP" leaves n.
            string[] fileList = Directory.GetFiles(backupFolder, fileName + ".BKP*");

            // lastIt ends one past the highest index found, not at the file count. Example:
            // x.cfg.BKP0 and x.cfg.BKP3 give lastIt 4, so the next backup is x.cfg.BKP4. With no
            // backups it stays 0.
            var lastIt = 0;
            foreach (var filePath in fileList)
            {
                UInt32 fileId = Path.GetExtension(filePath).Replace(".BKP", "").ToUint();
                if (fileId >= lastIt)
                    lastIt = (int)fileId + 1;

            }
            //Save backup of config file
            string backupFilePath = Path.Combine(backupFolder, fileName) + ".BKP" + lastIt;

            // The backup is written first, with the same arguments as the main file apart from the
            // path. The CRC it returns is discarded.
            MemoryOperations.WriteExportBinary(
                modules,
                backupFilePath,
                Preferences.Debug,
                FileFormatVersion,
                Configuration.addressU32s,
                Configuration.addresses,
                Configuration.addressPWMs,
                Configuration.addressOLIs,
                Configuration.addressAudios,
                Configuration.addressColours,
                Globals.getAppDataDirectory(),
                CompileTime,
                Globals.CANLib,
                noteDictionary.ToRawNoteDictionary(),
                false);

            // Only the main file's CRC is kept. It is stored, shown and returned.
            UInt32 savedCRC = MemoryOperations.WriteExportBinary(
                modules,
                fullFilenameToSaveAs,
                Preferences.Debug,
                FileFormatVersion,
                Configuration.addressU32s,
                Configuration.addresses,
                Configuration.addressPWMs,
                Configuration.addressOLIs,
                Configuration.addressAudios,
                Configuration.addressColours,
                Globals.getAppDataDirectory(),
                CompileTime,
                Globals.CANLib,
                noteDictionary.ToRawNoteDictionary(),
                false);

            ConfigCRC = savedCRC;

            lblFeedback.Text = "Configuration Saved (" + DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss") + ") to " + fullFilenameToSaveAs + " CRC: " + savedCRC;

            // This form field gets the full path, while the local fileName holds only the name.
            // SaveAsXml later reads this field to propose a name.
            this.fileName = fullFilenameToSaveAs;

            lblFileName.Text = fullFilenameToSaveAs + " CRC: " + savedCRC;
            saved = true;

            Cursor.Current = Cursors.Default;

            return savedCRC;
        }

        /// <summary>
        /// Output configuration data file
        /// </summary>
        /// <param name="sFileName">Requested save path. If empty or null, defaults are used.</param>
        /// <returns>CRC of the configuration file</returns>
        private UInt32 RunTheXmlExport(string sFileName)
        {
            // Same ghost-node prompt as the binary export. The user's answer does not stop the XML
            // export.
            CheckAndWarnForGhostNodes();

            Cursor.Current = Cursors.WaitCursor;

            // Any exception inside the try shows the full exception text, is logged, and makes the
            // method return 0. DoSaveXml reads 0 as a failure.
            try
            {
                var savePath = "";
                var fileName = "";

                // +NXAPP-245
                if (string.IsNullOrEmpty(sFileName))
                {
                    savePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    // The default name here ends in ".xml" rather than the product extension.
                    // Format is given no arguments, so it only returns the concatenated text.
                    fileName = String.Format(modules.Find(x => x.moduleType == (byte)MODULE_TYPE.NXE).moduleModeName + "_" + DateTime.Now.ToString("ddmmyyyy_HHmmss") + ".xml");
                }
                else
                {
                    savePath = Path.GetDirectoryName(sFileName);
                    fileName = Path.GetFileName(sFileName);
                    // The check is case-insensitive. "boat" becomes "boat.xml" and "boat.XML" is
                    // left alone. Any other extension gets ".xml" added after it.
                    if(!fileName.ToLower().EndsWith(".xml"))
                    {
                        fileName += ".xml";
                    }
                }

                string fullFilenameToSaveAs = Path.Combine(savePath, fileName);

                // Insert format string refs. for all consumers with numeric status source
                AddFormatsToNumericStatuses();


                string CompileTime = Builtin.CompileTime.ToString();

                // DocumentElement is still null here, so InsertBefore with a null reference node
                // appends the declaration as the first child. The root element appended next
                // follows it.
                XmlDocument doc = new XmlDocument();
                XmlDeclaration xmlDeclaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                XmlElement root = doc.DocumentElement;
                doc.InsertBefore(xmlDeclaration, root);

                // The root element holds Metadata, Modules and Addressing, with CRC appended last,
                // after the CRC has been computed.
                XmlElement _branelorNxConfig = doc.CreateElement(string.Empty, "MCSNXConfiguration", string.Empty);
                doc.AppendChild(_branelorNxConfig);

                // Metadata.
                XmlElement _metadata = doc.CreateElement(string.Empty, "Metadata", string.Empty);
                _branelorNxConfig.AppendChild(_metadata);

                XmlElement _version = doc.CreateElement(string.Empty, "Version", string.Empty);
                // Written from the same Globals.OutPutFileVersion that the binary export passes as
                // its format version.
                _version.InnerText = $"{Globals.OutPutFileVersion}";
                _metadata.AppendChild(_version);

                XmlElement buildDate = doc.CreateElement(string.Empty, "BuildDate", string.Empty);
                buildDate.InnerText = CompileTime;
                _metadata.AppendChild(buildDate);

                XmlElement exportDate = doc.CreateElement(string.Empty, "ExportDate", string.Empty);
                // ExportDate uses a 24-hour sortable format, unlike the 12-hour time in the
                // feedback label.
                exportDate.InnerText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                _metadata.AppendChild(exportDate);

                // Modules.
                XmlElement _modules = doc.CreateElement(string.Empty, "Modules", string.Empty);
                _branelorNxConfig.AppendChild(_modules);

                // Per module
                foreach (Module module in modules)
                {
                    // Each module becomes one element with ID, Name, Type and ModeName attributes.
                    // Its Settings child comes before its Configs child.
                    XmlElement _module = doc.CreateElement(string.Empty, "Module", string.Empty);
                    _module.SetAttribute("ID", module.ID.ToString());
                    _module.SetAttribute("Name", module.moduleName);
                    _module.SetAttribute("Type", module.moduleType.ToString());
                    _module.SetAttribute("ModeName", module.moduleModeName);

                    // Settings.
                    XmlElement _settings = doc.CreateElement(string.Empty, "Settings", string.Empty);
                    // Settings and Configs are attached before they are filled. Children appended
                    // later still appear in the saved output.
                    _module.AppendChild(_settings);

                    // Configs (options).
                    XmlElement _configs = doc.CreateElement(string.Empty, "Configs", string.Empty);
                    _module.AppendChild(_configs);

                    // Settings (name, type, value).
                    foreach (Config setting in module.Settings)
                    {
                        // Each setting is an element carrying only attributes. SetAttribute
                        // escapes any markup characters in name or value.
                        XmlElement _setting = doc.CreateElement(string.Empty, "Setting", string.Empty);
                        _setting.SetAttribute("ID", setting.ID.ToString());
                        _setting.SetAttribute("Name", setting.name);
                        _setting.SetAttribute("Value", setting.value);
                        _setting.SetAttribute("Type", setting.typeEnum.ToString());
                        _settings.AppendChild(_setting);
                    }

                    // Configs (options).
                    foreach (Config setting in module.Configs)
                    {
                        // Configs are written in the same shape as settings. Only the element name
                        // tells them apart when the file is read back.
                        XmlElement _config = doc.CreateElement(string.Empty, "Config", string.Empty);
                        _config.SetAttribute("ID", setting.ID.ToString());
                        _config.SetAttribute("Name", setting.name);
                        _config.SetAttribute("Value", setting.value);
                        _config.SetAttribute("Type", setting.typeEnum.ToString());                        
                        _configs.AppendChild(_config);
                    }

                    // Merge to root node.
                    _modules.AppendChild(_module);
                }

                // Only addressU32s and addresses are written under Addressing. Each link is stored
                // as the producer and consumer parent-module IDs with their config IDs.
                XmlElement _addressing = doc.CreateElement(string.Empty, "Addressing", string.Empty);
                _branelorNxConfig.AppendChild(_addressing);

                XmlElement _u32 = doc.CreateElement(string.Empty, "U32Addresses", string.Empty);
                _addressing.AppendChild(_u32);

                foreach (AddressU32 address in Configuration.addressU32s)
                {
                    XmlElement _address = doc.CreateElement(string.Empty, "Address", string.Empty);
                    // The producer and its parent module must be non-null, or building this
                    // attribute throws and the catch below ends the export.
                    _address.SetAttribute("ProducerModule", address.producer.parentModule.ID.ToString());
                    _address.SetAttribute("ProducerConfigId", address.ProducerConfigId.ToString());
                    _address.SetAttribute("ConsumerModule", address.consumer.parentModule.ID.ToString());
                    _address.SetAttribute("ConsumerConfigId", address.ConsumerConfigId.ToString());
                    _u32.AppendChild(_address);
                }

                XmlElement _16 = doc.CreateElement(string.Empty, "StandardAddresses", string.Empty);
                _addressing.AppendChild(_16);

                // foreach casts each entry of Configuration.addresses to AddressU32, so the two
                // lists are written with the same attributes.
                foreach (AddressU32 address in Configuration.addresses)
                {
                    XmlElement _address = doc.CreateElement(string.Empty, "Address", string.Empty);
                    _address.SetAttribute("ProducerModule", address.producer.parentModule.ID.ToString());
                    _address.SetAttribute("ProducerConfigId", address.ProducerConfigId.ToString());
                    _address.SetAttribute("ConsumerModule", address.consumer.parentModule.ID.ToString());
                    _address.SetAttribute("ConsumerConfigId", address.ConsumerConfigId.ToString());
                    _16.AppendChild(_address);
                }

                // The CRC covers the UTF-8 bytes of the document before the CRC element exists.
                // Checking it means leaving out that element and serialising the rest the same
                // way.
                var xml = doc.OuterXml;

                var bytes = System.Text.Encoding.UTF8.GetBytes(xml);
                // The CCITT update starts from 0 and runs over every byte in order. The 16-bit
                // result is widened to UInt32, so the value lies in 0 to 65535.
                ushort crc = 0;
                foreach (var b in bytes)
                {
                    crc = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(crc, b);
                }

                var CRC = (UInt32)crc;

                XmlElement _crc = doc.CreateElement(string.Empty, "CRC", string.Empty);
                _crc.InnerText = CRC.ToString();
                _branelorNxConfig.AppendChild(_crc);


                // Unlike the binary export, the main file is written first and the backup after
                // it. If the main save throws, no backup is made.
                doc.Save(fullFilenameToSaveAs);

                string backupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALLATRO", "MCSNXCONFIG", "SAVE");

                if (!Directory.Exists(backupFolder))
                {
                    Directory.CreateDirectory(backupFolder);
                }

                // Same backup numbering as the binary export. The bare name here already ends in
                // ".xml", so the backups are named like "boat.xml.BKP2".
                string[] fileList = Directory.GetFiles(backupFolder, fileName + ".BKP*");

                var lastIt = 0;
                foreach (var filePath in fileList)
                {
                    UInt32 fileId = Path.GetExtension(filePath).Replace(".BKP", "").ToUint();
                    if (fileId >= lastIt)
                        lastIt = (int)fileId + 1;

                }
                //Save backup of config file
                string backupFilePath = Path.Combine(backupFolder, fileName) + ".BKP" + lastIt;
                // The backup is the same document, including the CRC element, so it matches the
                // main file.
                doc.Save(backupFilePath);

                lblFeedback.Text = $"XML Configuration Saved ({DateTime.Now:dd-MM-yyyy hh:mm:ss}) to " + fullFilenameToSaveAs + " CRC: " + CRC;

                // this.fileName gets the path with any added ".xml". SaveAsXml then replaces it
                // with the path picked in the dialog.
                this.fileName = fullFilenameToSaveAs;

                lblFileName.Text = fullFilenameToSaveAs + " CRC: " + CRC;
                saved = true;


                Cursor.Current = Cursors.Default;

                return CRC;

            }
            catch (Exception ex)
            {
                // On any failure the message box shows the full exception text, and the exception
                // is also logged asynchronously.
                MessageBox.Show(ex.ToString(), "Error Saving XML", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logging.WriteLogAsync(ex);
                Cursor.Current = Cursors.Default;
                ResetSavedFlag();
                // The 0 returned here makes DoSaveXml leave saved and FileOpened as they were.
                return 0;
            }
        }

        // +NXAPP-245 - Extracted to allow fileName to be set in child form
        public void SaveAsXml()
        {
            // The proposed name comes from the first case that applies. First is the last saved
            // path without its extension, then the module's configuration name, then a timestamped
            // default. With no modules, no dialog is shown.
            string filename = "";
            if (modules.Count > 0)
            {

                if (!string.IsNullOrEmpty(fileName))
                {
                    filename = Path.GetFileNameWithoutExtension(fileName);
                }
                else if (CheckForConfigName())
                {
                    // GetConfigNameFromModule returns a name ending in the product extension.
                    // RunTheXmlExport adds ".xml" to any name that does not already end in it.
                    filename = GetConfigNameFromModule();
                }
                else
                {
                    filename = string.Format("BRANELOR-NX Configuration_" + DateTime.Now.ToString("ddmmyyyy_HHmmss") + $".xml");
                }
                var saveFileDialog = new SaveFileDialog();

                saveFileDialog.Filter = "XML Configuration files (*.xml)|*.xml";
                saveFileDialog.FileName = filename;

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // After OK, FileName is a full rooted path. Path.Combine returns a rooted
                    // second argument unchanged, so InitialDirectory does not alter it.
                    string saveFilePath = Path.Combine(saveFileDialog.InitialDirectory, saveFileDialog.FileName);
                    DoSaveXml(saveFilePath);
                    // Assigned after DoSaveXml whatever it returned. This replaces the path
                    // RunTheXmlExport stored with the path exactly as picked in the dialog.
                    fileName = saveFilePath;   // +NXAPP-259
                }
            }
        }

        /// <summary>
        /// Called by SaveAsXml with the path picked in the dialog.
        /// </summary>
        private void DoSaveXml(string filename)
        {
            // A failed XML export returns 0, so ConfigCRC becomes 0 and the form is not marked
            // as saved.
            uint CRC = RunTheXmlExport(filename);
            ConfigCRC = CRC;
            if (CRC == 0)
                return;
            saved = true;
            FileOpened = true;
        }

        /// <summary>
        /// Checks for nodes which haven't been correctly added to the view 
        /// and asks the user if they want to be highlighted
        /// </summary>
        public void CheckAndWarnForGhostNodes()
        {
            // Walks the whole device tree. nodes is a list, so Count() here does not enumerate it
            // again.
            IEnumerable<TreeNode> nodes = GetGhostNodes(tvDevice.Nodes);
            if (nodes.Count() > 0)
            {
                // Only Yes highlights the nodes. No and Cancel both return, and the calling export
                // carries on.
                if (MessageBox.Show("Some nodes were detected as incorrectly displayed and won't work on the device\n\n Would you like to highlight these nodes?", "Ghost Nodes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    // Collapsing first means that after the loop, only the branches leading to
                    // ghost nodes are left expanded.
                    tvDevice.CollapseAll();
                    foreach (TreeNode node in nodes)
                    {
                        node.BackColor = System.Drawing.Color.Yellow;
                        node.ExpandToNode();
                        // expand to node
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first and recursive. Every node's children are searched whether or not the node is
        /// a ghost, so ghosts below a ghost are listed too. A module node is a ghost when its
        /// Module is null or not in modules. A consumer node is a ghost when its consumer or that
        /// consumer's parent module is null. A connection node is a ghost when any link is null or
        /// either end's parent module is missing from modules. The || chain short-circuits, so each
        /// null is caught before it is dereferenced. Other node types are only descended into.
        /// </summary>
        private IEnumerable<TreeNode> GetGhostNodes(TreeNodeCollection nodes)
        {
            List<TreeNode> ghostNodes = new List<TreeNode>();
            foreach (TreeNode node in nodes)
            {
                if(node is ModuleTreeNode)
                {
                    var modNode = node as ModuleTreeNode;
                    if(modNode.Module == null || !modules.Exists(x => x == modNode.Module))
                    {
                        ghostNodes.Add(modNode);
                    }
                } else if(node is ConsumerTreeNode)
                {
                    var consNode = node as ConsumerTreeNode;
                    if(consNode.Consumer == null || consNode.Consumer.parentModule == null)
                    {
                        ghostNodes.Add(consNode);
                    }
                } else if(node is ConnectionTreeNode)
                {
                    var conNode = node as ConnectionTreeNode;
                    if (conNode.Connection == null || conNode.Connection.consumer == null || conNode.Connection.producer == null || conNode.Connection.consumer.parentModule == null || conNode.Connection.producer.parentModule == null || !modules.Exists(x => x == conNode.Connection.consumer.parentModule) || !modules.Exists(x => x == conNode.Connection.producer.parentModule))
                    {
                        ghostNodes.Add(conNode);
                    }
                }
                ghostNodes.AddRange(GetGhostNodes(node.Nodes));
            }
            return ghostNodes;
        }

        /// <summary>
        /// For each numeric-status module, the U32 link is looked up whose producer is this
        /// module's "Source" config. That link's consumer config then lends its format to the
        /// module's "Value" config. Both named configs must exist, because reading
        /// numStatusSource.ID on a null throws. With no link found, Value keeps its format.
        /// </summary>
        private void AddFormatsToNumericStatuses()
        {
            foreach (Module module in modules.Where(x => x.moduleType == (byte)MODULE_TYPE.NUMERIC_STATUS))
            {
                Config value = module.Configs.Find(x => x.name == "Value");
                Config numStatusSource = module.Configs.Find(x => x.name == "Source");
                AddressU32 numStatusConnection = Configuration.addressU32s.Find(x => x.producer.parentModule == module && x.ProducerConfigId == numStatusSource.ID);
                if (numStatusConnection != null)
                {
                    // parent device
                    Config consumer = modules.Find(y => y == numStatusConnection.consumer.parentModule).Configs.Find(z => z.ID == numStatusConnection.ConsumerConfigId);
                    // Example: a Source wired to a consumer config with format F sets this
                    // module's Value format to F. This runs before both exports so the written
                    // files carry it.
                    value.format = consumer.format;
                }
            }
        }

        /// <summary>
        /// Gets the name of the config name the from module.
        /// </summary>
        /// <returns></returns>
        private string GetConfigNameFromModule()
        {
            string fileExt = ApplicationSettingsHelper.ProductTargetFileExtension;
            string fileName = "";
            string configName = "";

            // Needs a module of type MODULE_TYPE.NXE in modules. Find returns null otherwise, and
            // reading moduleModeName throws.
            var module = modules.Find(x => x.moduleType == (byte)MODULE_TYPE.NXE);// List with only one entry for NXE

            // The two names share one timestamp. defaultConfigName has no extension and fileName
            // has the product extension.
            string defaultConfigName = String.Format(module.moduleModeName + "_" + DateTime.Now.ToString("ddmmyyyy_HHmmss") + "");
            fileName = String.Format(module.moduleModeName + "_" + DateTime.Now.ToString("ddmmyyyy_HHmmss") + ".{0}", fileExt);

            // Every setting is checked. If several are named "Configuration Name", the last one
            // decides configName. With none, an empty string is returned.
            foreach (var setting in module.Settings)
            {
                if (setting.name == "Configuration Name")
                {
                    if (!string.IsNullOrEmpty(setting.value))
                    {
                        string cfgName = "";
                        foreach (var c in setting.value)
                        {
                            // Only letters, digits and whitespace are kept. Example: "Boat-1 /
                            // Main" becomes "Boat1  Main", with two spaces, before the extension
                            // is added.
                            if (char.IsLetterOrDigit(c) || char.IsWhiteSpace(c))
                            {
                                cfgName = cfgName + c;
                            }
                        }
                        configName = cfgName + "." + fileExt;
                    }
                    else if (string.IsNullOrEmpty(this.fileName))
                    {
                        // With no value and no saved path, the timestamped default name is
                        // returned. The setting's name, not its value, is changed to the default.
                        // That setting then no longer matches "Configuration Name" on later calls.
                        configName = fileName;

                        setting.name = defaultConfigName;
                    }
                    else
                    {
                        configName = this.fileName;
                        // Split cuts at every '.', so p[0] is the text of the stored path up to
                        // its first dot. Example: "boat.xml" gives "boat".
                        string[] p = this.fileName.Split('.');
                        setting.name = p[0]; // c# string array begins from zero, index 0 contains filename and index 1 contains file extension
                    }
                }
            }
            return configName;
        }

        #endregion

        #region Methods - 'Summary'
        /// <summary>
        /// Populate text box with summary, taken from module data sets
        /// </summary>
        /// <param name="Text">string to add to txtSummary</param>
        private void PrintSummary(string Text)
        {
            // Each call reassigns the whole Text, with one CRLF-ended line added.
            txtSummary.Text += Text + "\r\n";
        }

        #endregion



        #region Console Output

        /// <summary>
        /// Lists modules in memory to the console output (all line - UPC is ignored)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            consoleWriteLine("----All Modules---");


            // Each module is printed through its own ToString, one line per module, with no
            // filtering by type.
            foreach (var module in modules)
            {
                consoleWriteLine(module.ToString());
            }
            consoleWriteLine("---------------------------");
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Lists modules on console in a more formatted manner
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdListModules_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            // The whole listing is built first and added to the console once, rather than with one
            // Text assignment per line.
            StringBuilder builder = new StringBuilder("----All Modules---");
            builder.AppendLine();
            foreach (var module in modules)
            {
                builder.Append("Module ID: ");
                builder.Append(module.ID);
                builder.Append(" Module Name: ");
                builder.Append(module.moduleName);
                builder.Append(" Module Type: ");
                builder.Append(module.moduleType);
                builder.Append(" Module Parent: ");
                // A module with no parent shows 65535 in place of a parent ID.
                builder.Append(module.ParentModule?.ID ?? 65535);
                builder.AppendLine();
                foreach (var setting in module.Settings)
                {
                    builder.Append("\t");
                    builder.Append("Setting ID: ");
                    builder.Append(setting.ID);
                    builder.Append(" Name: ");
                    builder.Append(setting.name);
                    builder.Append(" Parent: ");
                    builder.Append(setting.parent);
                    builder.Append(" Min: ");
                    builder.Append(setting.min);
                    builder.Append(" Max: ");
                    builder.Append(setting.max);
                    builder.Append(" Value: ");
                    builder.Append(setting.value);
                    builder.Append(" Conditions: ");
                    builder.Append(setting.conditions);
                    builder.AppendLine();

                    // Enum Pairs
                    if (setting.enumPairs != null)
                    {
                        foreach (var enumPair in setting.enumPairs)
                        {
                            builder.Append("\t\t");
                            builder.Append("Enum Value: ");
                            builder.Append(enumPair.value);
                            builder.Append(" Description: ");
                            builder.Append(enumPair.description);
                            builder.AppendLine();
                        }
                    }
                }

                // Configs and ioDetails are each skipped when null. Configs are printed without
                // the Conditions field that settings show.
                if (module.Configs != null)
                {
                    foreach (var config in module.Configs)
                    {
                        builder.Append("\t");
                        builder.Append("Config ID: ");
                        builder.Append(config.ID);
                        builder.Append(" Name: ");
                        builder.Append(config.name);
                        builder.Append(" Parent: ");
                        builder.Append(config.parent);
                        builder.Append(" Min: ");
                        builder.Append(config.min);
                        builder.Append(" Max: ");
                        builder.Append(config.max);
                        builder.Append(" Value: ");
                        builder.Append(config.value);
                        builder.AppendLine();
                    }
                }

                if (module.ioDetails != null)
                {
                    foreach (var detail in module.ioDetails)
                    {
                        builder.Append("\t");
                        builder.Append("Hardware Index: ");
                        builder.Append(detail.hardwareIndex);
                        builder.Append(" Name: ");
                        builder.Append(detail.name);
                        builder.Append(" ModuleType: ");
                        builder.Append(detail.moduleType);
                        builder.Append(" ModuleMode: ");
                        builder.Append(detail.moduleMode);
                        builder.AppendLine();
                    }
                }
            }
            consoleWriteLine(builder.ToString());
            consoleWriteLine("---------------------------");
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Adds the data passed in as a line to the text box
        /// </summary>
        /// <param name="text">Text to append</param>
        private void consoleWriteLine(string text)
        {
            // Each call appends the text and a CRLF to the whole console Text.
            txtConsole1.Text += text + "\r\n";
        }
        #endregion

        /// <summary>
        /// Clears the summary and rebuilds it from modules. When modules is null or empty, only the
        /// end marker is printed. UPC and INFORMATION modules are left out.
        /// </summary>
        private void GetSummary()
        {
            txtSummary.Clear();
            if (modules?.Count > 0)
            {
                PrintSummary("------Summary of current configuration------");
                PrintSummary("Modules in this Configuration:");
                foreach (var module in modules)
                {
                    if (module.moduleType != (byte)MODULE_TYPE.UPC && module.moduleType != (byte)MODULE_TYPE.INFORMATION)
                    {
                        PrintSummary("Module Type and Mode: " + module.moduleName + " " + module.moduleModeName);
                        PrintSummary("");

                        PrintSummary("Settings in this Module: ");

                        if (module.Settings != null && module.Settings.Count > 0)
                        {
                            foreach (var setting in module.Settings)
                            {
                                // help is split on '|' and the last piece is shown. Example:
                                // "x|multiple-position switch" shows "multiple-position switch".
                                // Text with no '|' is shown whole.
                                var dataTypeDesc = setting.help.Split('|');
                                var dataType = dataTypeDesc[dataTypeDesc.Length - 1]; // get just the description e.g. multiple-position switch
                                PrintSummary("Setting: Name: " + setting.name + " Value: " + setting.value + " (" + dataType + ")");
                            }
                        }
                    }
                }
            }
            PrintSummary("------End Of Summary------");
        }

        /// <summary>
        /// Initialize the serial port variable
        /// </summary>
        private void SerialPortInit()
        {
            // The port is set to 115200 baud, 8 data bits, no parity and one stop bit.
            // PortsChanged is routed to SerialPort_PortsChanged.
            serialPort = new SerialPortTools.GALLATROSerialPort();

            serialPort.Parity = System.IO.Ports.Parity.None;
            serialPort.BaudRate = 115200;
            serialPort.DataBits = 8;
            serialPort.StopBits = System.IO.Ports.StopBits.One;
            serialPort.PortsChanged += new EventHandler<SerialPortTools.PortsChangedArgs>(SerialPort_PortsChanged);
        }

        /// <summary>
        /// Initialize the gallatro device variable. Set up event subscriptions.
        /// </summary>
        private void DeviceInit()
        {
            // Its information, completion and overall-progress events are wired to this form's
            // handlers.
            gallatroDevice = new global::DeviceComms.GALLATRODevice();
            gallatroDevice.InformationFeedback += GallatroDevice_InformationFeedback;
            gallatroDevice.OperationComplete += Device_OperationComplete;
            gallatroDevice.OverallProgressChanged += GallatroDevice_OverallProgressChanged;
            progressBar_overall.Text = "";
        }

        #region Event Handlers

        /// <summary>
        /// Handling the 'SerialPortSelected' event from the serial port selector user control with the DeviceInput payload
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void serialPortUserControl_SerialPortSelected(object sender, COMDevice e)
        {

            // Events from another thread re-run this same method on the UI thread through Invoke,
            // then return.
            if (serialPortUserControl.InvokeRequired)
            {
                serialPortUserControl.Invoke((MethodInvoker)(() => serialPortUserControl_SerialPortSelected(sender, e)));
                return;
            }

            // Clicking the connected device again works as a toggle. The port is closed, and since
            // e equals oldDevice, nothing reconnects. Picking a different device closes the old
            // one and connects the new one. A null device only disconnects.
            var oldDevice = connected;
            if (connected != null)
            {
                // Close the port and restore the background colour of the device that was selected
                serialPort.Close();
                serialPortUserControl.SetDeviceBackground(connected, serialPortUserControl.BackColor);
                connected = null;
            }

            if (e == oldDevice || e == null)
                return;

            ConnectToDevice(e);
        }

        /// <summary>
        /// connected is set only after Connect succeeds. On failure it stays null, as the caller
        /// left it, and a red line is shown.
        /// </summary>
        private void ConnectToDevice(COMDevice device)
        {
            serialPort.Port = device.PortInfo.PortName;
            if (!gallatroDevice.Connect(serialPort))
            {
                TextBox_AppendLine("Unable to connect", Color.Red);
                return;
            }

            connected = device;
            // The green background marks the device now in use. Deselecting or a port change
            // restores the control's BackColor.
            serialPortUserControl.SetDeviceBackground(connected, Color.FromArgb(57, 156, 51));

            // Force the app to save the config so that the CRC is valid
            if (ConfigCRC == 0)
            {
                Save();
            }

            // UpdateDeviceInfo gets the open port, a callback that works out the firmware version
            // for the reported app and primary-boot values, and the config CRC cast to int.
            gallatroDevice.UpdateDeviceInfo(
                serialPort,
                (serialNumber, app, priboot) => {
                    // Either value outside the prod enum gives version 0xFF.0xFF. After that
                    // check, priboot plays no further part.
                    if (!Enum.IsDefined(typeof(eHexConst.prod), (ushort)app.Value) || !Enum.IsDefined(typeof(eHexConst.prod), (ushort)priboot.Value))
                        return new global::DeviceComms.Device.Version(0xFF, 0xFF);

                    string firmwareFilename = null;

                    // The app's family picks the lookup. NX S1 alternatives use
                    // GetLatestNXFirmware and NXE alternatives use GetLatestNXEFirmware, both
                    // given the current modules.
                    if (((eHexConst.prod)app.Value).IsAlternativeOf(eHexConst.prod.BRANELOR_NX_S1_APP))
                        firmwareFilename = FirmwareTargetting.GetLatestNXFirmware((eHexConst.prod)app.Value, null, modules);
                    else if (((eHexConst.prod)app.Value).IsAlternativeOf(eHexConst.prod.BRANELOR_NXE_APP))
                        firmwareFilename = FirmwareTargetting.GetLatestNXEFirmware((eHexConst.prod)app.Value, null, modules);

                    // firmwareFilename stays null when the app matches neither the NX S1 nor the
                    // NXE family or the firmware folder holds no image for it: no version then.
                    var installedEh = eHex.load_si(firmwareFilename);
                    // A null from load_si gives a null version, with no image loaded.
                    return installedEh == null ? null : new global::DeviceComms.Device.Version(installedEh.App.Version); }
                ,
                (int)ConfigCRC
            );
        }

        /// <summary>
        /// Device is not connected - set serial port selector background to standard buttonface.
        /// If the device was connected, kill out the mhedevice and mheserialport objects
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPort_PortsChanged(object sender, SerialPortTools.PortsChangedArgs e)
        {
            // Runs only when the port is no longer open. The Invoke re-runs the method on the UI
            // thread, which checks isOpen again before the device is cleared.
            if (!serialPort.isOpen)
            {
                if (serialPortUserControl.InvokeRequired)
                {
                    serialPortUserControl.Invoke((MethodInvoker)(() => SerialPort_PortsChanged(sender, e)));
                    return;
                }
                // The background of the device that was connected is restored, and connected is
                // cleared so the next selection starts a new connection.
                serialPortUserControl.SetDeviceBackground(connected, serialPortUserControl.BackColor);
                connected = null;
            }

        }

        #endregion // Event Handlers

    }
}
