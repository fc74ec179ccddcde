/*
 * Keeps the configuration form's module tree, connection lists and derived settings in step with
 * edits made by the user. Modules_CollectionChanged attaches HandleSettingChanged to the
 * valueChanged event of each Setting and Config of added modules and detaches it from removed
 * ones. Value changes therefore flow into HandleSettingChanged, which marks the configuration
 * unsaved and then runs type-specific follow-ups such as button visibility, CANLib connection
 * points, renaming, enabling, master/slave pairing and screen editor selection.
 * GetAddressesFromModules pairs consumer addresses with producer addresses into the per-type
 * connection collections, and RefreshCanlib re-syncs CANLib flag configs with the global flag
 * list. SelvavexShowOutput decodes a dash-separated lamp layout to decide whether an output is
 * shown and what it is named.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Newtonsoft.Json.Linq;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Runtime.InteropServices.ComTypes;
using System.IO.Compression;
using System.Resources;
using OBNOVO.Properties;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        /// <summary>
        /// Builds a text entry for each connection whose producer or consumer, or either one's
        /// parent module, is null. The null-conditional access lets a missing link print as an
        /// empty field instead of throwing. Returns an empty string when every connection is
        /// complete.
        /// </summary>
        public string GetMissingConnections(AddressU32Collection connectionList)
        {
            string retVal = string.Empty;
            foreach(AddressU32 ad in connectionList)
            {
                if(ad.consumer == null || ad.consumer.parentModule == null || ad.producer == null || ad.producer.parentModule == null)
                {
                    retVal += "Producer Module: " + ad.producer?.parentModule?.FriendlyName +  "Producer ID: " + ad.producer?.ID;
                    retVal += "Consumer Module: " + ad.consumer?.parentModule?.FriendlyName + "Consumer ID: " + ad.consumer?.ID;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Swaps the IDs of the modules that hold id1 and id2 without two modules ever sharing an
        /// ID. The first is parked on 65520, the second takes id1, then the first takes id2. For
        /// example, with id1 = 3 and id2 = 7 the steps are 3 → 65520, 7 → 3, 65520 → 7. The id2
        /// lookup runs after the park, so it can't return the first module. SingleOrDefault throws
        /// if more than one module carries the searched ID.
        /// </summary>
        public static void idswap(ModuleCollection modules, int id1, int id2) {
            Module firstmod = modules.SingleOrDefault<Module>(x => x.ID == id1);
            //Moving first module to 65520 temporarily
            firstmod.ID = (UInt16)65520;
            Module secondmod = modules.SingleOrDefault<Module>(x => x.ID == id2);
            //Move second module to first module's orginsl id
            secondmod.ID = (UInt16)id1;
            //Moving first module to second module's original ID
            firstmod.ID = (UInt16)id2;
        }


        /// <summary>
        /// For each consumer config, splits its comma-separated address list, drops addresses not
        /// valid for consumerType, and pairs each remaining address with every producer config
        /// whose single address equals it. When both configs of a pair resolve in this.modules, an
        /// AddressU32 joining them is added to the collection for consumerType. When only one side
        /// resolves, that side's module path and config name are appended to the returned text, one
        /// line per pair. An empty return means no half-resolved pair was met.
        /// </summary>
        private string GetAddressesFromModules(DataTypeEnum producerType, DataTypeEnum consumerType, ConfigListForAddressing producerConfigs, ConfigListForAddressing consumerConfigs)
        {
            string retVal = "";
            
            foreach (var consItem in consumerConfigs.configList)
            {
                // A value with two comma-separated entries yields two consumer addresses, and each
                // is compared against every producer.
                var consAddressList = consItem.config.value.Split(',');

                foreach (var consAddressString in consAddressList)
                {
                    address consAddress = Converters.FromHexString(consAddressString).Value;
                    if (frmConfigExtensions.IsAddressValid(consAddress, consumerType) == false)
                    {
                        continue;
                    }

                    foreach (var prodItem in producerConfigs.configList)
                    {

                        // Producer configs carry one address each, unlike the consumer list, so
                        // the value is converted whole.
                        address prodAddress = Converters.FromHexString(prodItem.config.value).Value;

                        if (consAddress != prodAddress)
                        {
                            continue;
                        }
                        // The producer module's logging setting is copied onto the address. If the
                        // module isn't found in this.modules, the value is 0.
                        prodAddress.Logging = (UInt32)(this.modules.Find(x => x.ID == prodItem.ModuleID)?.loggingModule ?? 0);

                        // The inversion flag comes from the consumer's entry, so the same producer
                        // address can be stored inverted for one consumer and not for another.
                        prodAddress.Not = consAddress.Not;

                        // Each lookup goes through the module and then its Configs. The result is
                        // null if either the module ID or the config ID is absent, which is what
                        // the three branches below test.
                        Config consConfig = this.modules.FirstOrDefault(x => x.ID == consItem.ModuleID)?.Configs.FirstOrDefault(x => x.ID == consItem.ConfigID);
                        Config prodConfig = this.modules.FirstOrDefault(x => x.ID == prodItem.ModuleID)?.Configs.FirstOrDefault(x => x.ID == prodItem.ConfigID);
                        

                        // Only the producer side resolved. The text names it so the unmatched link
                        // can be reported.
                        if (consConfig == null && prodConfig != null)
                        {
                            string startString = "";
                            Module parentModule = prodConfig.parentModule;

                            // Each ancestor is inserted at the front, so the path reads from the
                            // root down. For example, parent "Panel" under root "Bus" gives " ->
                            // Bus -> Panel", and Substring(4) strips the leading " -> " to give
                            // "Bus -> Panel". Substring(4) needs at least one ancestor.
                            while (parentModule != null)
                            {
                                startString = startString.Insert(0, " -> " + parentModule.FriendlyName);
                                parentModule = parentModule.ParentModule;
                            }
                            
                            startString = startString.Substring(4);
                            
                            retVal += startString + " -> " + prodConfig.name + "\n";
                        }
                        else if (prodConfig == null && consConfig != null)
                        {
                            // Mirror of the producer branch: builds the consumer's root-down
                            // module path, with the same need for at least one ancestor.
                            string startString = "";
                            Module parentModule = consConfig.parentModule;

                            while (parentModule != null)
                            {
                                startString = startString.Insert(0, " -> " + parentModule.FriendlyName);
                                parentModule = parentModule.ParentModule;
                            }
                            startString = startString.Substring(4);

                            retVal += startString + " -> " + consConfig.name + "\n";
                        }
                        else if (consConfig != null && prodConfig != null)
                        {
                            // Both sides resolved. The connection joins the two configs, and the
                            // producer address carries the logging and inversion values set above.
                            AddressU32 address = new AddressU32(prodConfig, consConfig, prodAddress);
                            
                            GetConnectionCollection(consumerType).Add(address);
                        }



                    }

                }
            }
            return retVal;
        }


        

        /// <summary>
        /// Refreshes the CANLib producer flags of all CANLib modules in the configuration.
        /// </summary>
        public void RefreshCanlib()
        {
            
            // Takes a snapshot of every module whose type is the CANLib module type and rebuilds
            // each one's flag configs.
            Module[] canlibMods = modules.Where(x => x.moduleType == (UInt16)ModuleTypeEnum.CANLIB_MODULE).ToArray();

            foreach(Module m in canlibMods)
            {
                UpdateCalibProducers(m);
            }
        }

        

        /// <summary>
        /// Raised when the global CANLib data is updated. Re-syncs every CANLib module with the new
        /// flag list.
        /// </summary>
        private void CANLib_CANLibUpdated(object sender, EventArgs e)
        {
            this.RefreshCanlib();
        }

        /// <summary>
        /// Works on a copy of Configs so items can be removed while the original is enumerated,
        /// then replaces Configs in a single assignment. Configs with ID below 220 are treated as
        /// flag slots: any without a global flag of the same ID is dropped, while configs at 220
        /// and above are kept. Each global flag with no config of that ID gets a new config under
        /// the CANLib flags parent. For example, flag 10 becomes a producer and flag 100 a
        /// producerU32.
        /// </summary>
        private void UpdateCalibProducers(Module canlibMod)
        {
            List<Config> newConfigs = new List<Config>(canlibMod.Configs);
            
            foreach(Config conf in canlibMod.Configs.Where(x => x.ID < 220))
            {
                if (Globals.CANLib.flags.Exists(x => x.ID == conf.ID) == false)
                {
                    newConfigs.Remove(conf);
                }
            }

            foreach (GALLATRO.CANLib.canlib_const flag in Globals.CANLib.flags)
            {
                if (canlibMod.Configs.Exists(x => x.ID == flag.ID) == false)
                {
                    Config temp = new Config();
                    temp.ID = flag.ID;
                    temp.name = flag.Name;
                    temp.help = flag.Notes;
                    temp.parent = (int)ConfigTypesEnum.CANLIB_FLAGS;
                    temp.parentModule = canlibMod;
                    temp.type = (flag.ID < 64) ? DataTypeEnum.producer.ToString() : DataTypeEnum.producerU32.ToString();
                    newConfigs.Add(temp);
                }
            }

            canlibMod.Configs = newConfigs;
        }


        /// <summary>
        /// Keeps HandleSettingChanged attached to the configs of modules in the collection. It
        /// subscribes on add and unsubscribes on remove, over both Settings and Configs, skipping a
        /// list that is null. Unsubscribing stops edits to removed modules from reaching the form.
        /// </summary>
        private void Modules_CollectionChanged(object sender, CollectionChangedEventArgs e)
        {
            if (e.AddedModules != null)
            {
                foreach (Module m in e.AddedModules)
                {
                    if (m.Settings != null)
                    {
                        foreach (Config mc in m.Settings)
                        {
                            mc.valueChanged += HandleSettingChanged;
                        }
                    }

                    if (m.Configs != null)
                    {
                        foreach (Config mc in m.Configs)
                        {
                            mc.valueChanged += HandleSettingChanged;
                        }
                    }
                }
            }


            if (e.RemovedModules != null)
            {
                foreach (Module m in e.RemovedModules)
                {

                    if (m.Settings != null)
                    {
                        foreach (Config mc in m.Settings)
                            mc.valueChanged -= HandleSettingChanged;
                    }

                    if (m.Configs != null)
                    {
                        foreach (Config mc in m.Configs)
                            mc.valueChanged -= HandleSettingChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a subscribed config changes value. It first marks the configuration unsaved,
        /// then checks each follow-up in turn. The branches are independent checks, not
        /// alternatives, so one change can trigger several of them. Every path ends by making the
        /// setting's module the selected module and redrawing GraphicBox.
        /// </summary>
        public void HandleSettingChanged(
            object sender, Config setting)
        {
            ResetSavedFlag();
            Module mod = setting.parentModule;

            // Modules with buttonDetails show or hide their child buttons according to the Style
            // setting. The Style value picks a ButtonDetails entry, whose mask list holds a hex
            // string per button hardwareIndex.
            if (mod.buttonDetails != null)
            {
                string styleValue = mod.Settings?.FirstOrDefault(x => x.name == "Style")?.value ?? "0";
                // A missing Style setting gives "0", and text that doesn't parse leaves style at
                // 0, so both fall back to the first layout.
                int.TryParse(styleValue, out int style);

                ButtonDetails bd = mod.buttonDetails[style];

                // Children of type 26 are the buttons handled here.
                IEnumerable<Module> buttons = from b in mod.Children
                    where b.moduleType == 26
                    select b;

                foreach (Module button in buttons)
                {
                    if (button.TreeNode == null)
                        continue;

                    ushort flag;
                    // The mask text is upper-cased and any 0X prefix is removed before hex
                    // parsing. Text that doesn't parse leaves flag at 0, which hides the button.
                    ushort.TryParse(bd.mask[button.hardwareIndex].ToUpper().Replace("0X", ""), System.Globalization.NumberStyles.HexNumber, null, out flag);

                    // The button is shown only if its own bit is set in its mask entry, because
                    // the shift binds tighter than the &. For example, hardwareIndex 3 with mask
                    // "0x08" gives 8 & 8 = 8, so the button stays, while mask "0x04" gives 0 and
                    // hides it.
                    if ((flag & 1 << button.hardwareIndex) == 0)
                    {
                        // Hiding detaches the node from its parent but keeps button.TreeNode, so a
                        // later change can add it back.
                        button.TreeNode.Parent?.Nodes.Remove(button.TreeNode);
                    }
                    else
                    {
                        // Showing rebuilds the category path under the module node. io.category is
                        // split on '|', and each level is found by name or created. For example,
                        // "Inputs|Front" places the button under Inputs, then Front.
                        TreeNode tn = mod.TreeNode;

                        if (mod.ioDetails != null)
                        {
                            DeviceIO io = mod.ioDetails.FirstOrDefault(x => x.hardwareIndex == button.hardwareIndex);

                            foreach (string cat in io.category.Split('|'))
                            {
                                TreeNode tnTemp = tn.Nodes[cat];

                                if (tnTemp == null)
                                {
                                    tnTemp = new TreeNode(cat);
                                    tnTemp.Name = cat;
                                    tn.Nodes.Add(tnTemp);
                                }

                                tn = tnTemp;
                            }

                            // Only a category node without an icon (ImageIndex -1) is given the io
                            // icon, so existing icons are kept.
                            if (tn.ImageIndex == -1)
                            {
                                tn.ImageIndex = getIconIndex(io.icon);
                                tn.SelectedImageIndex = tn.ImageIndex;
                            }
                        }

                        // The Contains check stops a visible button from being added twice on
                        // repeated changes.
                        if (tn.Nodes.Contains(button.TreeNode) == false)
                            tn.Nodes.Add(button.TreeNode);
                    }
                }

                GraphicBox.Invalidate();
            }



            if (mod.moduleType == (UInt16)ModuleTypeEnum.CANLIB_MODULE)
            {
                // For a CANLib module, choosing a connection point copies that point's binary into
                // the module's canlibCode config, both as raw bytes and as Base64 text. An ID with
                // no matching point leaves the config unchanged. Text that doesn't parse is looked
                // up as ID 0.
                if (setting.typeEnum == DataTypeEnum.conPoint)
                {
                    int selectedID;
                    int.TryParse(setting.value, out selectedID);
                    GALLATRO.CANLib.canlib_conpoint selectedConpoint = Globals.CANLib.conpoints.FirstOrDefault(x => x.ID == selectedID);
                    if (selectedConpoint != null)
                    {
                        Config canlibSource = mod.Configs.FirstOrDefault(x => x.typeEnum == DataTypeEnum.canlibCode);
                        canlibSource.bValue = selectedConpoint.Bin;
                        canlibSource.value = Convert.ToBase64String(selectedConpoint.Bin);
                    }
                }
            }


            // Renaming updates the module and its node name against its siblings. It then relabels
            // every connection node whose producer belongs to this module, across the six consumer
            // collections.
            if (setting.name == "Name")
            {
                NamingHelpers.SetModuleAndModuleNodeName(mod.TreeNode, mod, mod.ParentModule?.Children);

                AddressU32Collection consumerList = new AddressU32Collection(MemoryTypes.NotAllocated);
                consumerList.AddRange(GetConnectionCollection(DataTypeEnum.consumerList).Where(x=> x.producer.parentModule == setting.parentModule));
                consumerList.AddRange(GetConnectionCollection(DataTypeEnum.consumerListAudio).Where(x => x.producer.parentModule == setting.parentModule));
                consumerList.AddRange(GetConnectionCollection(DataTypeEnum.consumerOli32).Where(x => x.producer.parentModule == setting.parentModule));
                consumerList.AddRange(GetConnectionCollection(DataTypeEnum.consumerPwm32).Where(x => x.producer.parentModule == setting.parentModule));
                consumerList.AddRange(GetConnectionCollection(DataTypeEnum.consumerU32).Where(x => x.producer.parentModule == setting.parentModule));
                consumerList.AddRange(GetConnectionCollection(DataTypeEnum.consumerColour).Where(x => x.producer.parentModule == setting.parentModule));

                foreach (AddressU32 item in consumerList)
                {
                    item.TreeNode.Text = NamingHelpers.GetConsumerConnectionName(setting.parentModule, item.producer);
                }

                

                // For stand-alone screens of this type, the new name also selects a splash-screen
                // number from the image files in the PTSIcons folder.
                if(mod.moduleType == (UInt16)ModuleTypeEnum.BRANELOR_PTS24SCREEN && mod.moduleModeNum == (int)MCSPTS24ScrenMode.StandAlone)
                {
                    // The inner Combine of a single element returns just the current directory,
                    // which is then joined with the files directory, icons and PTSIcons.
                    string filesLocation = Path.Combine(Path.Combine(new string[] { Directory.GetCurrentDirectory() }), Globals.GetFilesDirectoryPath(), "icons", "PTSIcons");
                    // Only .jpg files whose name starts with SPLSH are candidates.
                    // Directory.GetFiles returns them in no guaranteed order, so when two suffixes
                    // match the name, the first one returned wins.
                    string[] Files = Directory.GetFiles(filesLocation, "*.jpg").Where(x => Path.GetFileNameWithoutExtension(x).StartsWith("SPLSH")).ToArray();
                    ushort? SplashScreenType = null;
                    foreach (string file in Files)
                    {
                        string temp = Path.GetFileNameWithoutExtension(file);
                        // Splash files are named "SPLSH<number>_<suffix>". A file name without an
                        // underscore is skipped.
                        if (temp.IndexOf('_') < 0) continue;
                        string Prefix = temp.Substring(0, temp.IndexOf('_'));
                        string Suffix = temp.Substring(temp.IndexOf('_') + 1);
                        // The suffix may appear anywhere in the name, and the match is
                        // case-sensitive. For example, file SPLSH3_Bus with the name "City Bus 1"
                        // gives Prefix "SPLSH3", Suffix "Bus" and type 3.
                        if (!string.IsNullOrEmpty(Suffix) && setting.value.Contains(Suffix))
                        {
                            if(ushort.TryParse(Prefix.Replace("SPLSH",""), out ushort Type))
                            {
                                SplashScreenType = Type;
                            }
                            else
                            {
                                // A matching file whose prefix isn't numeric still ends the
                                // search, but yields 65535.
                                SplashScreenType = 65535;
                            }
                            break;
                        }
                    }
                    // No matching file also gives 65535.
                    if(!SplashScreenType.HasValue)
                    {
                        SplashScreenType = 65535;
                    }

                    // The result is stored in the config with ID 9, searched across both Settings
                    // and Configs. SingleOrDefault throws if both lists hold an ID 9.
                    Config splashSetting = mod.Settings.Concat(mod.Configs).SingleOrDefault(x => x.ID == 9);
                    if(splashSetting != null)
                    {
                        splashSetting.value = SplashScreenType.ToString();
                    }
                }
            }


            // Enabling or disabling rebuilds the module's node in place. The old node's index is
            // recorded before removal so the node from GetTreeForModule returns to the same
            // position, and it is then expanded and selected. A node with no parent is left as is.
            if (setting.name == "Enabled")
            {
                TreeNode parent = mod.TreeNode.Parent;

                if (parent != null)
                {
                    int index = parent.Nodes.IndexOf(mod.TreeNode);
                    parent.Nodes.Remove(mod.TreeNode);
                    mod.TreeNode = GetTreeForModule(mod, false);
                    parent.Nodes.Insert(index, mod.TreeNode);
                    mod.TreeNode.Expand();
                    mod.TreeNode.TreeView.SelectedNode = mod.TreeNode;
                }
            }

            if (mod.moduleType == (UInt16)ModuleTypeEnum.MINIPLEX_INPUT || mod.moduleType == (UInt16)ModuleTypeEnum.MINIPLEX_LED)
            {
                // For these module types, setting ID 2 also rebuilds the node, but appends it at
                // the end of the parent's nodes instead of keeping its position.
                if (setting.ID == 2)
                {
                    TreeNode parent = mod.TreeNode.Parent;

                    if (parent != null)
                    {
                        parent.Nodes.Remove(mod.TreeNode);

                        mod.TreeNode = GetTreeForModule(mod, false);
                        
                        parent.Nodes.Add(mod.TreeNode);
                    }
                }
            }
            // Setting 30 of a master/slave output toggles pairing with its slave. It uses the
            // parent's outputCombinations entry whose master index equals this output's
            // hardwareIndex. A module with no such entry is left alone.
            if (mod.moduleType == (byte)ModuleTypeEnum.MasterSlaveOutput && setting.ID == 30)//Master Slave Is changed
            {
                if (mod.ParentModule.outputCombinations != null)
                {
                    var slaveIndex = mod.ParentModule.outputCombinations.Where(x => x.masterHardwareIndex == mod.hardwareIndex).FirstOrDefault();
                    if (slaveIndex != null)
                    {
                        // Value "1" pairs the outputs. The Current setting's max is saved to
                        // originalCurrent and raised to the pair's maximumCurrent, and SlaveIndex
                        // takes the slave's hardware index. The slave output, found by the same
                        // type and the slave hardwareIndex, is disabled, its node text is kept in
                        // RemovedTreeNode, and its node is removed from the tree.
                        if (setting.value == "1")//Move Slave To Master 
                        {
                            originalCurrent = mod.Settings.Where(x => x.ID == (ushort)MasterSlaveVarID.Current).FirstOrDefault().max;
                            mod.Settings.Where(x => x.ID == (ushort)MasterSlaveVarID.Current).FirstOrDefault().max = slaveIndex.maximumCurrent.ToString();

							// The lookup matches mod by reference, so it only confirms mod is
							// still in modules, and the indexed write puts the same object back at
							// its own index.
							Module TheModule = modules.FirstOrDefault(x => x == mod);

                            if (TheModule != null)
							{
                                mod.Configs.Where(x => x.ID == (ushort)MasterSlaveVarID.SlaveIndex).FirstOrDefault().value = slaveIndex.slaveHardwareIndex.ToString();
                                
								int index = modules.IndexOf(TheModule);
								modules[index] = mod;

                                modules.FirstOrDefault(x => x.hardwareIndex == slaveIndex.slaveHardwareIndex && x.moduleType == mod.moduleType).IsEnabled = false;
                                RemovedTreeNode = modules.FirstOrDefault(x => x.hardwareIndex == slaveIndex.slaveHardwareIndex && x.moduleType == mod.moduleType).TreeNode.Text;

                                modules.FirstOrDefault(x => x.hardwareIndex == slaveIndex.slaveHardwareIndex && x.moduleType == mod.moduleType).TreeNode.Remove();
							}
						}
                        else if(originalCurrent != null)//Move Slave Back
						{
							// Any other value unpairs, but only once a pairing has stored
							// originalCurrent. originalCurrent is a form field, so it holds the
							// last max saved by any paired output. The max is restored, SlaveIndex
							// is reset to "0xff", and the slave is enabled and appended under this
							// module's parent node.
							Module TheModule = modules.FirstOrDefault(x => x == mod);

							if (TheModule != null)
							{
								mod.Settings.Where(x => x.ID == (ushort)MasterSlaveVarID.Current).FirstOrDefault().max = originalCurrent;
								mod.Configs.Where(x => x.ID == (ushort)MasterSlaveVarID.SlaveIndex).FirstOrDefault().value = "0xff";

								int index = modules.IndexOf(TheModule);
								modules[index] = mod;

                                Module slaveModule = modules.FirstOrDefault(x => x.hardwareIndex == slaveIndex.slaveHardwareIndex && x.moduleType == mod.moduleType);
                                slaveModule.IsEnabled = true;
                                mod.TreeNode.Parent.Nodes.Add(slaveModule.TreeNode);
                            }
                        }
                        // The device tree is repainted after either path, once a combination entry
                        // exists.
                        tvDevice.Refresh();
                    }
                }
            }


            selectedModule = mod;

            // When the module is one of the two screen types or sits under one, the screen editor
            // is rebuilt. It uses the module itself or the matching ancestor, and that module is
            // remembered as LastUsedScreen.
            if (mod.moduleType == (ushort)ModuleTypeEnum.BRANELOR_PTS24SCREEN || mod.moduleType == (ushort)ModuleTypeEnum.STANDBYT4PAGE || frmConfigExtensions.IsDescendantOf(mod, ModuleTypeEnum.BRANELOR_PTS24SCREEN) || frmConfigExtensions.IsDescendantOf(mod, ModuleTypeEnum.STANDBYT4PAGE))
            {
                Module m = mod;
                if (m.moduleType != (ushort)ModuleTypeEnum.BRANELOR_PTS24SCREEN && m.moduleType != (ushort)ModuleTypeEnum.STANDBYT4PAGE)
                {
                    Module _ancestor = mod.AncestorWhere(x => x.moduleType == (ushort)ModuleTypeEnum.BRANELOR_PTS24SCREEN || x.moduleType == (ushort)ModuleTypeEnum.STANDBYT4PAGE);
                    if (_ancestor != null)
                        m = _ancestor;
                }

                Screen = new editorScreen(m);
                this.LastUsedScreen = m;

            }


            // For these module families and their descendants, the second panel of splitContainer3
            // is opened. Nothing in this method collapses it again.
            if (mod.moduleType == (ushort)ModuleTypeEnum.BRANELOR_PTS || frmConfigExtensions.IsDescendantOf(mod, ModuleTypeEnum.BRANELOR_PTS)
                || mod.moduleType == (ushort)ModuleTypeEnum.NX_HANDSET || frmConfigExtensions.IsDescendantOf(mod, ModuleTypeEnum.NX_HANDSET) || mod.moduleType == (ushort)ModuleTypeEnum.STANDBYT4PAGE || mod.moduleType == (ushort)ModuleTypeEnum.BRANELOR_PTS24SCREEN || frmConfigExtensions.IsDescendantOf(mod, ModuleTypeEnum.BRANELOR_PTS24SCREEN) || frmConfigExtensions.IsDescendantOf(mod, ModuleTypeEnum.STANDBYT4PAGE))
            {
                this.splitContainer3.Panel2Collapsed = false;
            }

            GraphicBox.Invalidate();
        }
        /// <summary>
        /// Decides from the dash-separated lamp layout in setting.value whether output is shown,
        /// and names it by position when it is. A null setting, fewer than 13 fields, or lamp
        /// counts that don't fit the type all return true and leave the name alone. Otherwise the
        /// result depends on hardwareIndex: 0-29, 30-59, 60-89 and 90-119 are lamp groups named
        /// with FL, FR, BL and BR; 120-123 are single lights; 124-125 are side lights. Any other
        /// index, or a slot with no fitting lamp, returns false.
        /// </summary>
        public bool SelvavexShowOutput(Module output, Config setting)
        {
            if (setting == null)
                return true;

            // Field 0 is numeric. Field 1 starts with a letter that picks the layout and holds the
            // type code from its third character on.
            string [] SplitLampsString = setting.value.Split('-');

            if (SplitLampsString.Length < 13)
                return true;

            uint ScreenConfigNumber = frmConfigExtensions.ToUint(SplitLampsString[0]);

            string FascadeType;
            // 'R' and 'S' each select a named layout, and any other first letter falls to the
            // default. Field 1 must be non-empty for [0] to work.
            switch(SplitLampsString[1][0])
            {
                case 'R':
                    FascadeType = "RAIDEN";
                    break;
                case 'S':
                    FascadeType = "SILVERBLADE";
                    break;
                default:
                    FascadeType = "UNKOWN";
                    break;
            }

            // Substring(2) skips the layout letter and the character after it. For example, a
            // field "Sx48" gives type "48".
            string Type = SplitLampsString[1].Substring(2);

            // Default field positions, used for every layout except 'R'. The 'R' layout keeps
            // field 3 for the front count, reads the back count from that same field, and moves
            // each later field down by one.
            int FrontIndexRemap = 3;
            int FrontStateRemap = 4;
            int LowerStopStateRemap = 5;
            int LateralFirstBankRemap = 6;
            int LateralSecondBankRemap = 7;
            int FrontDirectionRemap = 8;
            if (FascadeType == "RAIDEN")
            {
                FrontIndexRemap = 3;
                FrontStateRemap = 3;
                LowerStopStateRemap = 4;
                LateralFirstBankRemap = 5;
                LateralSecondBankRemap = 6;
                FrontDirectionRemap = 7;
            }


            // Lamp letters count as slots: B and E take two, A, C and D take one, and other
            // characters take none. For example, "BCE" counts 2 + 1 + 2 = 5.
            int NumOfLightsFront = 0;
            for (int i = 0; i < SplitLampsString[FrontIndexRemap].Length; i++)
            {
                if (SplitLampsString[FrontIndexRemap][i] == 'B')
                {
                    NumOfLightsFront += 2;
                }
                else if (SplitLampsString[FrontIndexRemap][i] == 'C')
                {
                    NumOfLightsFront += 1;
                }
                else if (SplitLampsString[FrontIndexRemap][i] == 'A')
                {
                    NumOfLightsFront += 1;
                }
                else if (SplitLampsString[FrontIndexRemap][i] == 'D')
                {
                    NumOfLightsFront += 1;
                }
                else if (SplitLampsString[FrontIndexRemap][i] == 'E')
                {
                    NumOfLightsFront += 2;
                }
            }

            // The same count over the second field gives NumOfLightsBack.
            int NumOfLightsBack = 0;
            for (int i = 0; i < SplitLampsString[FrontStateRemap].Length; i++)
            {
                if (SplitLampsString[FrontStateRemap][i] == 'B')
                {
                    NumOfLightsBack += 2;
                }
                else if (SplitLampsString[FrontStateRemap][i] == 'C')
                {
                    NumOfLightsBack += 1;
                }
                else if (SplitLampsString[FrontStateRemap][i] == 'A')
                {
                    NumOfLightsBack += 1;
                }
                else if (SplitLampsString[FrontStateRemap][i] == 'D')
                {
                    NumOfLightsBack += 1;
                }
                else if (SplitLampsString[FrontStateRemap][i] == 'E')
                {
                    NumOfLightsBack += 2;
                }
            }

            // Types 44, 48 and 54 need 7, 8 and 9 slots on both counts. On a mismatch the output
            // is shown unchanged instead of being filtered. Any other type code skips this check.
            if (Type == "44")
            {
                if (NumOfLightsFront != 7 || NumOfLightsBack != 7)
                {
                    return true;
                }
            }
            if (Type == "48")
            {
                if (NumOfLightsFront != 8 || NumOfLightsBack != 8)
                {
                    return true;
                }
            }
            if (Type == "54")
            {
                if (NumOfLightsFront != 9 || NumOfLightsBack != 9)
                {
                    return true;
                }
            }



            // For indexes 0-29, the first 15 form five groups of three outputs over the first half
            // of the lower-stop field, read from its right end. Indexes 15-17 and 18-20 use the
            // first character of the second lateral field and of the direction field.
            if (output.hardwareIndex < 30)
            {
                int LightType = 0;
                string[] Order = null;
                if (output.hardwareIndex < 15)
                {
                    // Integer division takes the first half. For example, a 12-character field
                    // gives a 6-character half, and index 7 falls in group 2.
                    string StringToUse = SplitLampsString[LowerStopStateRemap].Substring(0, SplitLampsString[LowerStopStateRemap].Length / 2);
                    int index = output.hardwareIndex / 3;
                    // With a 6-character half, each '7' or 'X' met while walking from the right
                    // pushes the group index one further, so those positions are skipped. For
                    // example, group 1 with a '7' as the rightmost character becomes group 2, and
                    // the walk stops once it has passed the new index.
                    if (StringToUse.Length == 6)
                    {
                        int stringToAddFrom = 0;
                        do
                        {
                            if (StringToUse[StringToUse.Length - 1 - stringToAddFrom] == '7' || //Front Lights
                                StringToUse[StringToUse.Length - 1 - stringToAddFrom] == 'X')   //Lower Stop Lights
                            {
                                ++index;
                            }
                            ++stringToAddFrom;
                        } while (stringToAddFrom <= index && stringToAddFrom < StringToUse.Length);

                    }
                    // A skip past the end of the half leaves no lamp for this group, so the output
                    // is hidden.
                    if (index >= StringToUse.Length)
                    {
                        return false;
                    }

                    SelvavexLampType(StringToUse[StringToUse.Length - 1 - index], /*11111111-10-BBA-BACDD-BBB-BBCDBBCD-1001111261111*/
                                   out LightType, out Order);
                }
                else if (output.hardwareIndex < 18)
                {
                    SelvavexLampType(SplitLampsString[LateralSecondBankRemap][0], /*11111111-10-BBA-BACDD-BBB-BBCDBBCD-1001111261111*/
                                   out LightType, out Order);
                }
                else if (output.hardwareIndex < 21)
                {
                    SelvavexLampType(SplitLampsString[FrontDirectionRemap][0], /*11111111-10-BBA-BACDD-BBB-BBCDBBCD-1001111261111*/
                                   out LightType, out Order);
                }
                else
                {
                    return false;
                }

                // Only lamp kind 2 is shown in these slots, and only if Order names this output's
                // position in its group of three. For example, hardwareIndex 7 is group 3,
                // position 1, and is named "FL3 " plus Order[1].
                if (LightType != 2)
                {
                    return false;
                }

                if (Order.Length <= output.hardwareIndex % 3)
                {
                    return false;
                }
                output.FriendlyName = "FL" + ((output.hardwareIndex / 3) + 1).ToString() + " " + Order[output.hardwareIndex % 3];
            }
            else if (output.hardwareIndex < 60)
            {
                // Indexes 30-59 repeat the scheme on the second half of the lower-stop field, read
                // from its left end. They use the second character of the second lateral field and
                // of the direction field.
                int hardwareIndexFromFront = output.hardwareIndex - 30;
                int LightType = 0;
                string[] Order = null;
                if (hardwareIndexFromFront < 15)
                {
                    string StringToUse = SplitLampsString[LowerStopStateRemap].Substring(SplitLampsString[LowerStopStateRemap].Length / 2);
                    int index = hardwareIndexFromFront / 3;
                    if (StringToUse.Length == 6)
                    {
                        int stringToAddFrom = 0;
                        do
                        {
                            // Here the skip walk runs left to right, matching the left-to-right
                            // reading of this half.
                            if (StringToUse[stringToAddFrom] == '7' || //Front Lights
                                StringToUse[stringToAddFrom] == 'X')   //Lower Stop Lights
                            {
                                ++index;
                            }
                            ++stringToAddFrom;
                        } while (stringToAddFrom <= index && stringToAddFrom < StringToUse.Length);

                    }
                    if (index >= StringToUse.Length)
                    {
                        return false;
                    }

                    SelvavexLampType(StringToUse[index], /*11111111-10-BBA-BACDD-BBB-BBCDBBCD-1001111261111*/
                                   out LightType, out Order);
                }
                else if (hardwareIndexFromFront < 18)
                {
                    SelvavexLampType(SplitLampsString[LateralSecondBankRemap][1], /*11111111-10-BBA-BACDD-BBB-BBCDBBCD-1001111261111*/
                                   out LightType, out Order);
                }
                else if (hardwareIndexFromFront < 21)
                {
                    SelvavexLampType(SplitLampsString[FrontDirectionRemap][1], /*11111111-10-BBA-BACDD-BBB-BBCDBBCD-1001111261111*/
                                   out LightType, out Order);
                }
                else
                {
                    return false;
                }

                if (LightType != 2)
                {
                    return false;
                }

                if (Order.Length <= hardwareIndexFromFront % 3)
                {
                    return false;
                }
                output.FriendlyName = "FR" + ((hardwareIndexFromFront / 3) + 1).ToString() + " " + Order[hardwareIndexFromFront % 3];
            }
            
            //GrapLeft Lower stop Duplicate lights
            else if (output.hardwareIndex < 90)
            {
                // Indexes 60-89 use the first half of the first lateral field, read from the
                // right, and the third character of the second lateral field for 15-17. There is
                // no 18-20 group here, so those indexes return false.
                int hardwareIndexFromRearStart = output.hardwareIndex - 60;
                int LightType = 0;
                string[] Order = null;
                if (hardwareIndexFromRearStart < 15)
                {
                    string StringToUse = SplitLampsString[LateralFirstBankRemap].Substring(0, SplitLampsString[LateralFirstBankRemap].Length / 2);
                    int index = hardwareIndexFromRearStart / 3;
                    if (StringToUse.Length == 6)
                    {
                        int stringToAddFrom = 0;
                        do
                        {
                            if (StringToUse[StringToUse.Length - 1 - stringToAddFrom] == '7' || //Front Lights
                                StringToUse[StringToUse.Length - 1 - stringToAddFrom] == 'X')   //Lower Stop Lights
                            {
                                ++index;
                            }
                            ++stringToAddFrom;
                        } while (stringToAddFrom <= index && stringToAddFrom < StringToUse.Length);

                    }
                    if (index >= StringToUse.Length)
                    {
                        return false;
                    }
                    SelvavexLampType(StringToUse[StringToUse.Length - 1 - index], /*11111111-10-BBA-BACDD-BBB-BBCDBBCD-1001111261111*/
                                   out LightType, out Order);
                }
                else if (hardwareIndexFromRearStart < 18)
                {
                    SelvavexLampType(SplitLampsString[LateralSecondBankRemap][2], /*11111111-10-BBA-BACDD-BBB-BBCDBBCD-1001111261111*/
                                   out LightType, out Order);
                }
                else
                {
                    return false;
                }

                if (LightType != 2)
                {
                    return false;
                }

                if (Order.Length <= hardwareIndexFromRearStart % 3)
                {
                    return false;
                }
                output.FriendlyName = "BL" + ((hardwareIndexFromRearStart / 3) + 1).ToString() + " " + Order[hardwareIndexFromRearStart % 3];
            }

            //GrapRight Lower stop Duplicate lights
            else if (output.hardwareIndex < 120)
            {
                // Indexes 90-119 use the second half of the first lateral field, read from the
                // left, and the fourth character of the second lateral field for 15-17.
                int hardwareIndexFromRearStart = output.hardwareIndex - 90;
                int LightType = 0;
                string[] Order = null;
                if (hardwareIndexFromRearStart < 15)
                {
                    string StringToUse = SplitLampsString[LateralFirstBankRemap].Substring(SplitLampsString[LateralFirstBankRemap].Length / 2);
                    int index = hardwareIndexFromRearStart / 3;
                    if (StringToUse.Length == 6)
                    {
                        int stringToAddFrom = 0;
                        do
                        {
                            if (StringToUse[stringToAddFrom] == '7' || //Front Lights
                                StringToUse[stringToAddFrom] == 'X')   //Lower Stop Lights
                            {
                                ++index;
                            }
                            ++stringToAddFrom;
                        } while (stringToAddFrom <= index && stringToAddFrom < StringToUse.Length);

                    }
                    if (index >= StringToUse.Length)
                    {
                        return false;
                    }
                    SelvavexLampType(StringToUse[index], /*11111111-10-BBA-BACDD-BBB-BBCDBBCD-1001111261111*/
                                   out LightType, out Order);
                }
                else if (hardwareIndexFromRearStart < 18)
                {
                    SelvavexLampType(SplitLampsString[LateralSecondBankRemap][3], /*11111111-10-BBA-BACDD-BBB-BBCDBBCD-1001111261111*/
                                   out LightType, out Order);
                }
                else
                {
                    return false;
                }

                if (LightType != 2)
                {
                    return false;
                }

                if (Order.Length <= hardwareIndexFromRearStart % 3)
                {
                    return false;
                }
                output.FriendlyName = "BR" + ((hardwareIndexFromRearStart / 3) + 1).ToString() + " " + Order[hardwareIndexFromRearStart % 3];
            }

            //Takedown lights
            else if (output.hardwareIndex == 120)
            {
                // Indexes 120-123 each check one half: the first and second halves of the
                // lower-stop field, then those of the first lateral field. A half with neither '7'
                // nor 'X' hides the output. A half containing '7' gets the numbered name, and one
                // with only 'X' gets the blue-light name.
                string StringToUse = SplitLampsString[LowerStopStateRemap].Substring(0, SplitLampsString[LowerStopStateRemap].Length / 2);

                if (!StringToUse.ToCharArray().Contains('7') && !StringToUse.ToCharArray().Contains('X'))
                {
                    return false;
                }
                output.FriendlyName = StringToUse.ToCharArray().Contains('7') ? "Takedown 1" : "GATSO Blue";
            }
            else if (output.hardwareIndex == 121)
            {
                string StringToUse = SplitLampsString[LowerStopStateRemap].Substring(SplitLampsString[LowerStopStateRemap].Length / 2);

                if (!StringToUse.ToCharArray().Contains('7') && !StringToUse.ToCharArray().Contains('X'))
                {
                    return false;
                }
                output.FriendlyName = StringToUse.ToCharArray().Contains('7') ? "Takedown 2" : "GATSO Blue";
            }
            else if (output.hardwareIndex == 122)
            {
                string StringToUse = SplitLampsString[LateralFirstBankRemap].Substring(0, SplitLampsString[LateralFirstBankRemap].Length / 2);

                if (!StringToUse.ToCharArray().Contains('7') && !StringToUse.ToCharArray().Contains('X'))
                {
                    return false;
                }
                output.FriendlyName = StringToUse.ToCharArray().Contains('7') ? "Takedown 3" : "GATSO Blue";
            }
            else if (output.hardwareIndex == 123)
            {
                string StringToUse = SplitLampsString[LateralFirstBankRemap].Substring(SplitLampsString[LateralFirstBankRemap].Length / 2);

                if (!StringToUse.ToCharArray().Contains('7') && !StringToUse.ToCharArray().Contains('X'))
                {
                    return false;
                }
                output.FriendlyName = StringToUse.ToCharArray().Contains('7') ? "Takedown 4" : "GATSO Blue";
            }

            //Alley Bars
            else if (output.hardwareIndex == 124)
            {
                int LightType = 0;
                string[] Order = null;
                // Indexes 124 and 125 are shown only when the first or second character of the
                // direction field is lamp kind 1.
                SelvavexLampType(SplitLampsString[FrontDirectionRemap][0]/*11111111-10-BBA-BACDD-BBB-BBCDBBCD-1001111261111*/, out LightType, out Order);

                if (LightType != 1)
                {
                    return false;
                }
                output.FriendlyName = "Alley Left";
            }
            else if (output.hardwareIndex == 125)
            {
                int LightType = 0;
                string[] Order = null;
                SelvavexLampType(SplitLampsString[FrontDirectionRemap][1]/*11111111-10-BBA-BACDD-BBB-BBCDBBCD-1001111261111*/, out LightType, out Order);


                if (LightType != 1)
                {
                    return false;
                }

                output.FriendlyName = "Alley Right";
            }
            else
            {
                // Any other hardware index is hidden.
                return false;
            }
            // Reaching here means a branch has named the output, so it is shown.
            return true;
        }
    }
}
