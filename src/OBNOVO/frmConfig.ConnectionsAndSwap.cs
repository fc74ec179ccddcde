using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Timers;
using System.Xml.Serialization;
using static OBNOVO.MemoryOperations;
using static OBNOVO.ReadInSettingsFromDevice;
using modulePacketNamespace;
using System.IO;
using System.Linq.Expressions;
using static OBNOVO.Configuration;
using CsvHelper;
using System.Security.Cryptography;
using static OBNOVO.UndoRedoManager;
using System.Security.Permissions;
using System.Security.Policy;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using Timer = System.Windows.Forms.Timer;
using ListViewEx;
using System.Data.SqlTypes;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        #region Remove

        /// <summary>
        /// Remove a module from the modules collection and the treeview, also will remove
        /// all sub modules, and all connections for this module and all submodules
        /// </summary>
        /// <param name="temp"></param>
        public void RemoveModule(Module temp)
        {
            ResetSavedFlag();
            temp.BeforeDelete();

            // Removing a buttons module also strips it from every buttonGroup or branelorButtonIDs
            // setting of every other module, so no group keeps a reference to a deleted module.
            if (temp.moduleType == (int)GALLATROModuleId.BUTTONS)
            {
                foreach (Module module in modules)
                {
                    foreach (var s in module.GroupsHolding(temp).ToList())
                    {
                        var bs = (buttonGroupType)s.valueObject;
                        bs.SetGroups(bs.GroupModules.Where(m => m != temp).ToList());
                        s.valueObject = bs;
                    }
                }
            }

            //remove children (recursive call)
            if (temp.Children != null)
            {
                // Each recursive call removes the child from its parent, so the loop ends when
                // Children is empty; a child that never detaches would loop forever.
                while (temp.Children.Count() > 0)
                {
                    RemoveModule(temp.Children.First());
                }
            }

            //all connections for this module
            IEnumerable<AddressU32> consumers = GetModuleConnections(temp);

            // Connections are removed from their collection before any tree nodes are touched; the
            // two passes run over the same sequence, so it must still yield the same items after
            // the first pass.
            foreach (var c in consumers)
            {
                c.Parent.Remove(c);
            }
            foreach (var c in consumers)
            {
                c.TreeNode.Parent.Nodes.Remove(c.TreeNode);
            }

            //remove module from treeview and collection
            modules.Remove(temp);
            temp.ParentModule?.RemoveChild(temp);
            temp.TreeNode?.Parent?.Nodes.Remove(temp.TreeNode);
            CheckAndWarnForGhostNodes();
        }

        public void DeleteConnectionNode(ConnectionTreeNode node)
        {
            if (MessageBox.Show("Are you sure you want to remove this node?", "Remove Node", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            ResetSavedFlag();
            // The connection is removed from the collection that matches its consumer's type
            // before its tree node, keeping data and tree in step.
            GetConnectionCollection(node.Connection.consumer.typeEnum.Value).Remove(node.Connection);
            node.Parent.Nodes.Remove(node);
            CheckAndWarnForGhostNodes();
        }

        private IEnumerable<Module> Descendents(Module ancestor, Module[] exclusions = null)
        {
            var result = new List<Module>();
            if (ancestor.Children != null)
            {
                foreach (var module in ancestor.Children)
                {
                    // Excluded modules are skipped together with their whole subtree; the ancestor
                    // itself is always included, last, after its descendants.
                    if (!(exclusions?.Contains(module) ?? false))
                    {
                        result.AddRange(Descendents(module, exclusions));
                    }
                }
            }
            result.Add(ancestor);
            return result;
        }

        #endregion

        #region Connections

        private void ToolStripMenuItem_AddConnection_Click(object sender, EventArgs e)
        {
            ResetSavedFlag();
            var cmi = (ConnectionToolStripMenuItem)sender;
            AddConnectionToConsumer(cmi.producer, cmi.consumer, false);
        }

        private void AddConnectionToConsumer(Config producer, Config consumer, bool BinaryLoad)
        {
            if (!BinaryLoad && producer != null)
            {
                // Only a SOURCES module in mode 3 feeding an OUTPUTS module triggers the global
                // output function check, and the check is skipped during binary loads so loading
                // never prompts.
                if (producer.parentModule?.moduleType == (int)GALLATROModuleId.SOURCES && producer.parentModule.moduleModeNum == 3 && consumer?.parentModule?.moduleType == (int)GALLATROModuleId.OUTPUTS)
                {
                    var gOPF = consumer.parentModule.Settings.FirstOrDefault(x => x.typeEnum == DataTypeEnum.globalOPFuncIDs || x.typeEnum == DataTypeEnum.globalOPFuncIDsChan);
                    bool hasConfiguredGlobalOutputFunctions = false;
                    // Any failure while inspecting the global output function value is ignored and
                    // treated as none configured.
                    try
                    {
                        if (gOPF?.valueObject is globalOPFuncIDType g)
                        {
                            hasConfiguredGlobalOutputFunctions = g.opFuncModules != null && g.opFuncModules.Any();
                        }
                        else if (gOPF?.valueObject is globalOPFuncIDChanType gc)
                        {
                            hasConfiguredGlobalOutputFunctions = gc.GroupModChans != null && gc.GroupModChans.Any();
                        }
                    }
                    catch { }
                    if (hasConfiguredGlobalOutputFunctions)
                    {
                        if (MessageBox.Show("This output already has Global Output Functions configured.\n\nAdding a Local Output Function connection may " +
                            "cause unexpected behaviour.\n\nContinue?", "Warning", MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning) != DialogResult.Yes)
                        {
                            return;
                        }
                    }
                }
            }

            // Throws if the consumer has no typeEnum; GetConnectionCollection returns null for
            // non-consumer types, which would fail at the Where below.
            AddressU32Collection collection = GetConnectionCollection(consumer.typeEnum.Value);

            //determine how many producers are already connected to this consumer
            int nConns = collection.Where(x => x.ConsumerConfigId == consumer.ID && x.consumer.parentModule == consumer.parentModule).Count();

            // A consumer accepts at most maxProducers() connections counted within its own parent
            // module; at the limit the connection is refused with a sound instead of an error.
            if (nConns >= consumer.maxProducers())
            {
                PlaySound();
                return;
            }

            //new address object
            var aco = new AddressU32(producer, consumer, (producer.parentModule.loggingModule > 0), false);

            //add to list, will return false if there is already an entry
            if (!collection.Add(aco))
            {
                PlaySound();
                return;
            }

            //add to tree
            consumer.TreeNode.Nodes.Add(GetConsumerConnectionNode(aco, producer.parentModule, producer));
        }

        #endregion

        #region Swap

        private void ToolStripMenuItem_Swap_Click(object sender, EventArgs e)
        {
            ResetSavedFlag();
            var sti = (SwapToolStripMenuItem)sender;
            var from = sti.ModuleFrom;
            var to = sti.ModuleTo;
            tvDevice.BeginUpdate();

            //modify any connections that include producers
            foreach (var producerFrom in sti.producerFrom)
            {
                // Only producers named "Source" or "Fault" are carried across, matched by name in
                // the target module's Configs.
                if (producerFrom.name == "Source" || producerFrom.name == "Fault")
                {
                    int idx = sti.ModuleTo.Configs.FindIndex((config) => config.name == producerFrom.name);
                    if (idx != -1)
                    {
                        SwapProducers(producerFrom, sti.ModuleTo.Configs[idx], false);
                    }
                }
            }

            //flip module type, other properties
            SwapSettings(from, to);
            tvDevice.EndUpdate();
            tvDevice.Update();
        }

        // Make connections between producers and consumers aware of a swap
        private void SwapProducers(Config producerFrom, Config producerTo, bool BinaryLoad)
        {
            var collection = GetSwapCollection(producerFrom.typeEnum.Value);
            var aosFrom = collection.Where(x => x.producer == producerFrom).ToList();
            var aosTo = collection.Where(x => x.producer == producerTo).ToList();

            // Connections are collected into lists before rewriting, so those moved from
            // producerFrom to producerTo are not flipped back by the second loop.
            foreach (var ao in aosFrom)
            {
                ao.producer = producerTo;
                ao.ProducerConfigId = producerTo.ID;
                // A producer with no typeEnum gets -1 cast to MemoryTypes.
                ao.Type = (MemoryTypes)(producerTo.typeEnum.HasValue ? (int)producerTo.typeEnum.Value.GetConnectionCollectionType() : -1);
            }

            foreach (var ao in aosTo)
            {
                ao.producer = producerFrom;
                ao.ProducerConfigId = producerFrom.ID;
                ao.Type = (MemoryTypes)(producerFrom.typeEnum.HasValue ? (int)producerFrom.typeEnum.Value.GetConnectionCollectionType() : -1);
            }
        }

        // Makes configuration file setting swap(s) between modules
        private void SwapSettings(Module from, Module to)
        {
            // The clone and name must be captured before SettingExchange(from, to) runs, because
            // that call overwrites the tree node text and settings of "to".
            Module toClone = to.Clone();
            string toName = to.TreeNode.Text;

            SettingExchange(from, to);
            // The second exchange reads from a clone taken before the first exchange overwrote
            // "to", so "from" receives the original settings of "to" and its original node text.
            SettingExchange(toClone, from, toName);

            tvDevice.Update();
        }

        /// <summary>
        /// SettingsExchange - make configuration file setting swap(s) between modules
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="savedName"></param>
        public void SettingExchange(Module from, Module to, string savedName = "")
        {
            //A String.IsNullOrEmpty(savedName) check has been included to prevent the node name being changed in all but the necessary scenarios
            if (string.IsNullOrEmpty(savedName))
                to.TreeNode.Text = from.TreeNode.Text;
            else
                to.TreeNode.Text = savedName;

            foreach (Config fromSetting in from.Settings)
            {
                //find the matching setting of the target (to) module..
                int idx = to.Settings.FindIndex((toSetting) => toSetting.ID == fromSetting.ID);

                //..then check that the setting was successfully found in the target (to) module
                if (idx != -1)
                {
                    //if the "from" setting exists in the "to" module.. then params can be copied
                    foreach (var p in fromSetting.GetType().GetProperties())
                    {
                        //only copy params that exist in both "from" and "to" settings
                        if (to.Settings[idx].GetType().GetProperty(p.Name) == null) continue;

                        //must detach the "valueChanged" event during paramater copy, otherwise every parameter
                        //copy forces an expensive (and unnecessary) ApplyState()
                        to.Settings[idx].valueChanged -= this.settingsViewUserControl.setting_valueChanged;

                        // TreeNode and Module properties are skipped so the target setting keeps
                        // its own tree node and parent module rather than pointing at the source
                        // module's.
                        if ((p.GetValue(fromSetting, null) is System.Windows.Forms.TreeNode) || (p.GetValue(fromSetting, null) is Module))
                        {
                            continue;
                        }
                        // Reference comparison against a string literal: only a property holding
                        // that same interned empty string is skipped, so an empty string built at
                        // runtime is still copied.
                        if (p.GetValue(fromSetting, null) == "")
                        {
                            continue;
                        }
                        if (p.Name == "preset")
                        {
                            continue; // Already copied
                        }
                        if (p.Name == "valueChanged")
                        {
                            continue; // Copy of events crashes the program (table "From" rows have a valueChanged event)
                        }
                        else
                        {
                            if (p.GetValue(fromSetting, null) is List<enumPairType>)
                            {
                                // Check to see if the descriptions of the two enumerations are different
                                var matchingDescriptions = (from enumPair in fromSetting.enumPairs select enumPair.description).Intersect(from enumPair in to.Settings[idx].enumPairs select enumPair.description);

                                //if there is a difference between enum pairs then don't match the to enumpair to the from enumpair read from the settings file (meaning that the current settings in the configurator will be written to the device)
                                if ((from enumPair in fromSetting.enumPairs select enumPair.description).Union(from enumPair1 in to.Settings[idx].enumPairs
                                                                                                               select enumPair1.description).Count() - matchingDescriptions.Count() > 0)
                                {
                                    // Int32.Parse throws if the source value is not numeric, and
                                    // .description throws if no enum pair has that value; either
                                    // surfaces as an exception to the caller.
                                    if (!matchingDescriptions.Any(matchingDescription => matchingDescription == fromSetting.enumPairs.SingleOrDefault(enumPair => enumPair.value == Int32.Parse(fromSetting.value)).description))
                                    {
                                        //if we failed to be able to find the matching description, and the two
                                        //enumarations are different.. then reset our preset back to its original preset
                                        if (to.Settings[idx].value != null)
                                            to.Settings[idx].value = to.Settings[idx].preset;
                                        continue;
                                    }
                                    else
                                    {
                                        if (to.Settings[idx].value != null)
                                            to.Settings[idx].value = to.Settings[idx].preset;
                                        continue;
                                    }
                                }
                            }

                            // Convert.ChangeType to the value's own runtime type yields a value of
                            // the same type, so primitives come through unchanged and null is
                            // passed through as is.
                            object newValue = (p.GetValue(fromSetting) == null ? p.GetValue(fromSetting) : Convert.ChangeType(p.GetValue(fromSetting), p.GetValue(fromSetting).GetType()));

                            fromSetting.GetType().GetProperty(p.Name).SetValue(to.Settings[idx], newValue);

                            // The handler is re-attached only after a property is actually copied;
                            // a property that ends in a continue leaves the handler detached for
                            // that pass.
                            to.Settings[idx].valueChanged += this.settingsViewUserControl.setting_valueChanged;
                        }
                    }

                    // Make sure the handler is attached exactly once after all properties are processed.
                    to.Settings[idx].valueChanged -= this.settingsViewUserControl.setting_valueChanged;
                    to.Settings[idx].valueChanged += this.settingsViewUserControl.setting_valueChanged;
                }
            }
        }

        #endregion

        #region other stuff

        private AddressU32Collection GetConnectionCollection(DataTypeEnum dataType)
        {
            switch (dataType)
            {
                case DataTypeEnum.consumerList: return Configuration.addresses;
                case DataTypeEnum.consumerU32: return Configuration.addressU32s;
                case DataTypeEnum.consumerPwm32: return Configuration.addressPWMs;
                case DataTypeEnum.consumerOli32: return Configuration.addressOLIs;
                case DataTypeEnum.consumerListAudio: return Configuration.addressAudios;
                case DataTypeEnum.consumerColour: return Configuration.addressColours;
                default: return null;
            }
        }

        private AddressU32Collection GetSwapCollection(DataTypeEnum dataType)
        {
            switch (dataType)
            {
                case DataTypeEnum.producer: return Configuration.addresses;
                case DataTypeEnum.producerU32: return Configuration.addressU32s;
                case DataTypeEnum.producerPwm32: return Configuration.addressPWMs;
                case DataTypeEnum.producerOli32: return Configuration.addressOLIs;
                case DataTypeEnum.producerAudio: return Configuration.addressAudios;
                case DataTypeEnum.producerColour: return Configuration.addressColours;
                default: return null;
            }
        }

        private void ToolStripMenuItem_Invert_Click(object sender, EventArgs e)
        {
            var mnui = sender as TreeNodeToolStripMenuItem;
            var node = mnui.Target as ConnectionTreeNode;

            //invert in data
            var conn = node.Connection;
            // The icon reflects the inverted state: NotCheck when inverted.
            conn.Invert = !conn.Invert;

            //update icon
            var str = conn.Invert ? "NotCheck" : "Check";
            node.ImageKey = str;
            node.SelectedImageKey = str;
        }
        #endregion

        #region Load and Save
        public void LoadConfigFile(string fileName)
        {
            if (fileName.Length > 0) // Check loaded file contains data
            {
                // Undo recording is suspended for the whole load and the history is cleared
                // afterwards, even on failure, so a load can never be undone step by step.
                UndoRedoManager.IsSuspended = true;
                try
                {
                    this.fileName = fileName;
                    byte[] result = getByteArrayFromFile(fileName, ApplicationSettingsHelper.SoftwareProductTarget == SoftwareProductTargets.WDC);

                    // The last two bytes of the file are left out of the displayed CRC; a file
                    // shorter than two bytes gives an empty data block here.
                    byte[] dataBytes = new byte[Math.Max(result.Length - 2, 0)];
                    System.Array.Copy(result, 0, dataBytes, 0, dataBytes.Length);
                    uint dataCrc = BitConverter.ToUInt16(CalcCRC(dataBytes), 0);
                    dataBytes = null;

                    lblFileName.Text = fileName + " CRC: " + dataCrc;

                    if (result.Length != 0)
                    {
                        PostloadTriggerFieldVisible = true;
                        if (!LoadSettingsFile(result))
                            return;

                        //remove controller modules, we will always default them in from schema
                        var modules = new List<JSONModule>(TextAsset.GetAllModules().Where(x => x.moduleClassName != ModuleClassEnum.ControllerSubModule.ToString()));
                        modules.RemoveAll(x => x.moduleTreeVisible == 0); //not in tree
                        modules.RemoveAll(x => x.moduleTreeVisible == 2);
                        modules.RemoveAll(x => x.moduleClassName == ModuleClassEnum.Dummy.ToString());
                        modulesUserControl11.ShowModules(modules, TreeviewIcons); //populate list of modules that can be added

                        lblMessage.Visible = false;
                        FileOpened = true;
                        lblFeedback.Text = "Configuration Opened (" + DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss") + ") - " + fileName;
                    }
                }
                finally
                {
                    UndoRedoManager.IsSuspended = false;
                    UndoRedoManager.Clear();
                }
            }
        }

        /// <summary>False when the user refuses a file whose CRC is bad.</summary>
        private bool LoadSettingsFile(byte[] result)
        {
            ResetSavedFlag();

            UInt16 currentCRC = 0;
            try
            {
                var modulePackets = new List<byte[]>();
                if (result.Length != 0)
                {
                    UInt16 unzippedCRC = ModulePacket.CheckCRC(result);
                    currentCRC = ModulePacket.CalcCRC(result);

                    // CheckCRC over data that includes its CRC returns zero when intact; a nonzero
                    // result lets the user abort, which resets state.
                    if (result.Length != 0 && unzippedCRC != 0)
                    {
                        if (MessageBox.Show("Bad File CRC. Would you like to continue anyway?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.No)
                        {
                            ResetVariables();
                            return false;
                        }
                    }

                    byte[] dataLen = new byte[4];
                    Int32 lenInBytes = 0;
                    // load first 4 bytes, which is the length of the config file in bytes
                    Int32 size;
                    for (size = 0; size < 4; size++)
                    {
                        dataLen[size] = result[size];
                    }
                    // The length header counts a 2-byte file ID that is not walked as packets; for
                    // example a header of 102 stops the packet walk at offset 100.
                    lenInBytes = BitConverter.ToInt32(dataLen, 0) - 2; // subtract 2 for fileID

                    Int32 packetLen = 0;
                    for (int i = sizeof(Int32); i < lenInBytes; i += packetLen)
                    {
                        // Each packet carries its own length in bytes 1 to 3 little-endian, read
                        // as a 24-bit value; byte 0 is not part of the length.
                        byte[] b = { result[i + 1], result[i + 2], result[i + 3], 0x00 };

                        Int32 j = 0;
                        j = BitConverter.ToInt32(b, 0);
                        packetLen = j;
                        // A zero length would never advance i, so the walk stops there.
                        if (packetLen == 0)
                            break;

                        byte[] modulePacket = new byte[j];
                        Array.Copy(result, i, modulePacket, 0, j);
                        modulePackets.Add(modulePacket);
                    }
                }
                ProcessAddModuleFromBin2(modulePackets);

                //after all the modules were loaded in from file, store the CRC
                ConfigCRC = currentCRC;
                saved = true;

                GetSummary();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "Load Settings File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logging.WriteLogAsync(e, 2);
            }
            return true;
        }
        #endregion Load and Save

        #region "Lock / Unlock Tabs"

        /// <summary>
        /// Calling this while already unlocked would add the same pages a second time.
        /// </summary>
        public void UnlockConfigurator()
        {
            Globals.configLocked = false;
            frmMain.updateMenuItems(false);
            // tabUpDown is removed first so that it is re-added after tabConfig, keeping the tab
            // order.
            tabMain.TabPages.Remove(tabUpDown);
            tabMain.TabPages.Add(tabConfig);
            tabMain.TabPages.Add(tabUpDown);
            tabMain.TabPages.Add(tabSummary);
            tabMain.TabPages.Add(tabWarnings);
        }

        public void LockConfigurator()
        {
            Globals.configLocked = true;
            tabMain.TabPages.Remove(tabConfig);
            tabMain.TabPages.Remove(tabConsole);
            tabMain.TabPages.Remove(tabSummary);
            tabMain.TabPages.Remove(tabWarnings);
            MessageBox.Show("This configuration is locked", "Configuration Locked", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion
    }
}
