/*
 * Rebuilds the form's module collection from a list of binary module blocks, then repairs and
 * upgrades it before showing it in the device tree. ModulePacket splits the blocks. A sysmem block
 * supplies version, hardware code and password data, a notes block is decompressed separately, and
 * every other block becomes a Module through ReadSettingsHelper. Once all modules exist, setting
 * values are resolved against the whole collection, parent links are rebuilt, template metadata
 * and missing settings are merged in, and hardware-driven children are inserted or swapped.
 * Connections and notes are restored last and the tree view is rebuilt; problems found are
 * reported through message boxes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Dynamic;
using Microsoft.Win32;
using System.Net.Sockets;
using System.IO.Compression;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Collections.Concurrent;
using Id = System.UInt16;
using Path = System.IO.Path;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
		/// <summary>
		/// An empty list returns before the cursor, lock state or modules are touched. Otherwise
		/// the existing modules collection is cleared and refilled from these blocks.
		/// </summary>
		private void ProcessAddModuleFromBin2(List<byte[]> byteModuleList)	// pass module bytes
		{
			List<Module> initialModules;

			if (byteModuleList.Count == 0)
				return;

			// Reset compatibility warning flags before loading
			ReadSettingsHelper.ResetCompatibilityWarnings();

			// The wait cursor set here is restored only at the very end, so an early return
			// further down leaves it in place.
			Cursor.Current = Cursors.WaitCursor;

			var moduleBins = modulePacketNamespace.ModulePacket.GetModules(byteModuleList);
			// These stay -1 unless the sysmem header reports hardware code 0, and the version and
			// software code are then passed as -1 to every module load.
			int originalFileVersion = -1, sysmemHWCode = -1, sysmemSWCode = -1;
			// The sysmem block (first byte 0) supplies the file version, the settings start and the
			// hardware code. If no block matches, BIN_SYSMEM is null and the helper receives null.
			var BIN_SYSMEM = moduleBins.Find(m => m[0] == (byte)ModuleTypeEnum.mod_sysmem);
			int intLowVers;
			// The low version and hardware code come back as out values; the low version is later
			// used as the software code for each module load.
			int intFileVersion = ReadSettingsHelper.GetFileVersionFromSysmem(BIN_SYSMEM, out intLowVers, out int intHardwareCode);
			if (intHardwareCode == 0)
			{
				originalFileVersion = intFileVersion;
				sysmemHWCode = intHardwareCode;
				sysmemSWCode = intLowVers;
			}

			// Unlocking first means a configuration without a password is not left locked by an
			// earlier one; a new lock is applied only if the sysmem block yields a password.
			if (Globals.configLocked == true)
				UnlockConfigurator();

			if (originalFileVersion >= Globals.OutPutFileVersion)
			{
				// A null password leaves the configurator unlocked and the menu items untouched.
				Globals.password = ReadSettingsHelper.getPassword(BIN_SYSMEM);
				if (Globals.password != null)
				{
					frmMain.updateMenuItems();
					LockConfigurator();
				}
			}

			initialModules = new List<Module>();
			// Stays null when no notes block is present, which later gives an empty note
			// dictionary.
			RawNoteDictionary loadedNotesRaw = null;

			foreach (var moduleBin in moduleBins)
			{
				// sysmemHWCode is reused from here on to hold each block's first byte, its module
				// type, so it no longer holds the sysmem hardware code.
				sysmemHWCode = moduleBin[0];

				// Types 10 and 54 are dropped without creating a module.
				switch (sysmemHWCode)
				{
					// Sysmem/ControllerID/CodeLibrary
					case 10: // Sysmem
					case 54: // CodeLibrary
						continue;
				}

				switch (sysmemHWCode)
				{
					// Type 0 and type 74 blocks also produce no module; every other type goes to
					// LoadSettingsIntoObject.
					case 0: // ControllerID
						continue;
					case 74:// BRANELOR_XN_Notes
						// Load notes if present
						// Byte array = header + LZMA compressed data
						// We strip off the header (7 bytes) and decompress to get JSON
						var messageBytes = new byte[moduleBin.Length - 7];
						Array.Copy(moduleBin, 7, messageBytes, 0, messageBytes.Length);
						var decompress = SevenZip.Compression.LZMA.SevenZipHelper.Decompress(messageBytes);
						// The decompressed bytes are read as ASCII and parsed as JSON; module
						// names inside are matched to IDs only at the end, once all modules exist.
						loadedNotesRaw = JsonConvert.DeserializeObject<RawNoteDictionary>(Encoding.ASCII.GetString(decompress));
						continue;
				}

				// Settings loading, unpack serialised blob into an individual setting
				Module module = ReadSettingsHelper.LoadSettingsIntoObject(moduleBin, sysmemSWCode, originalFileVersion);

				// Modules that fail to load come back as null and are not added.
				if (module == null) continue; // Locked modules just get discarded
				initialModules.Add(module);
			}

			// ReadSettingsHelper accumulates these flags and counters during
			// LoadSettingsIntoObject, and they were cleared at the start, so they cover only this
			// load.
			if (ReadSettingsHelper.LoadedUnrecognizedModules || ReadSettingsHelper.UnrecognizedSettingsBlocks > 0)
			{
				string warning = "This configuration contains modules/settings that this version of the configurator does not recognize.\n\nPlease update the software to the latest version to ensure the configuration is loaded correctly.";
				if (ReadSettingsHelper.UnrecognizedModules.Count > 0)
				{
					// Each unrecognized module is listed as its type and mode pair, for example
					// "(5,2), (7,0)".
					var list = string.Join(", ", ReadSettingsHelper.UnrecognizedModules.Select(t => $"({t.modtype},{t.modeType})"));
					warning += $"\n\nUnrecognized modules: {list}";
				}
				if (ReadSettingsHelper.UnrecognizedSettingsBlocks > 0)
				{
					warning += $"\n\nUnrecognized setting blocks encountered: {ReadSettingsHelper.UnrecognizedSettingsBlocks}.";
				}
				MessageBox.Show(warning, "Update Recommended", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			// Modules not matching the literal keep their load order and the matching one is
			// appended after them; later passes walk modules in this order.
			modules.Clear();
			foreach (var module in initialModules.Where(m => m.FriendlyName != "Jujubar"))
			{
				modules.Add(module);
			}

			foreach (var module in initialModules.Where(m => m.FriendlyName == "Jujubar"))
			{
				modules.Add(module);
			}

			ErrorList errors = new ErrorList();
			
			// Process all settings after all settings are loaded
			// Convert string values to proper IJSONType objects
			// Track failures to report them gracefully and continue loading
			foreach (Module module in modules)
			{
				var allSettings = module.Settings.Concat(module.Configs).Concat(module.Obselete);
				foreach (var setting in allSettings)
				{
					ErrorList settingErrors = new ErrorList();
					setting.valueObject = setting.GetTypeValueObject(setting.value, modules, settingErrors);
					if (settingErrors.Exist)
					{
						foreach (var err in settingErrors.Errors)
						{
							errors.Add("MODULE: " + setting.parentModule.FriendlyName + " SETTING: " + setting.name + " ERROR: " + err.ErrorText);
						}
					}
				}
			}

			if (errors.Exist)
			{
				string errorText = "The following module references could not be resolved and have been removed:\n\n";
				foreach (var error in errors.Errors)
				{
					errorText += error.ErrorText + "\n";
				}
				errorText += "\nThe configuration has been loaded. Please review and save to clean up stale references.";
				// The title becomes plural only when more than one error is listed.
				MessageBox.Show(errorText, "Module Linking Warning" + (errors.Errors.Count > 1 ? "s" : ""), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			// Gathers settings and configs whose value is a lightbar colour; if any is a
			// ColourType, every gathered value is rewritten through ToColourPlusDim and
			// ResetSavedFlag is called.
			List<Config> LightBarColourConfigs = new List<Config>();
			foreach (Module module in modules)
			{
				LightBarColourConfigs.AddRange(module.Settings.Where(s => s.valueObject is LightBarUnitColour || s.valueObject is LightBarUnitColourCorr));
				LightBarColourConfigs.AddRange(module.Configs.Where(s => s.valueObject is LightBarUnitColour || s.valueObject is LightBarUnitColourCorr));
			}
			if (LightBarColourConfigs.Any(s => s.valueObject is ColourType))
			{
				foreach (var config in LightBarColourConfigs)
				{
					Color colour = ((ColourType)(config.valueObject)).Colour;
					config.valueObject = new ColourType(DALVIREX.frm_col.ToColourPlusDim(colour));
				}
				ResetSavedFlag();
			}

			//add modules to tree
			foreach (Module module in modules)
			{
				// First linking pass uses each module's ParentModule reference, matched by ID; a
				// module whose parent is not in the collection stays unlinked.
				var parent = modules.FirstOrDefault(m => module.ParentModule != null && m.ID == module.ParentModule.ID);
				if (parent != null)
					parent.AddChild(module);
			}

			// Second pass links by the numeric parent field instead; a module listing its own ID
			// as parent throws and stops the load. It also sets parentModule on every config and
			// setting.
			foreach (Module module in modules)
			{
				foreach (var child in modules.Where(m => m.parent == module.ID))
				{
					if (child.ID == module.ID)
						throw new Exception();
					module.AddChild(child);
				}

				if (module.Configs != null)
					foreach(var config in module.Configs)
						config.parentModule = module;
				if (module.Settings != null)
					foreach (var setting in module.Settings)
						setting.parentModule = module;
			}

			// These four named modules are forced to top level: parent is set to 65535 and they
			// are detached from any parent linked above.
			foreach (Module module in modules.Where(m=>m.FriendlyName == "Jujubar" || m.FriendlyName == "Dynamo AIO" || m.FriendlyName =="Dynamo MultiDuo" || m.FriendlyName == "Condor"))
			{
				module.parent = 65535;
				if (module.ParentModule != null)
					module.ParentModule.RemoveChild(module);
			}
			// Display and behaviour metadata always comes from the JSON template for the module's
			// type and mode, while the values read from the file are kept.
			foreach (Module module in modules)
			{
				var jsonModule = TextAsset.GetModuleByModuleTypeAndMode(module.moduleType, module.moduleModeNum);

				module.buttonDetails = jsonModule.buttonDetails;
				module.contextMenuItems = jsonModule.contextMenuItems;
				module.displayOrder = jsonModule.displayOrder;
				module.ioDetails = jsonModule.ioDetails;
				module.loggingModule = jsonModule.loggingModule;
				module.logTypes = jsonModule.logTypes;
				module.moduleClassName = jsonModule.moduleClassName;
				module.moduleConnections = jsonModule.moduleConnections;
				module.moduleIcon = jsonModule.moduleIcon;
				module.moduleLimits = jsonModule.moduleLimits;
				module.moduleModeHelp = jsonModule.moduleModeHelp;
				module.moduleModeName = jsonModule.moduleModeName;
				module.moduleName = jsonModule.moduleName;
				module.userLevel = jsonModule.userLevel;
				module.existingModuleConnections = jsonModule.existingModuleConnections;
				module.outputCombinations = jsonModule.outputCombinations;

				//copy in new settings to any modules that were created before the settings
				if (jsonModule.Settings != null)
				{
					foreach (var setting in jsonModule.Settings)
					{
						if (!module.Settings.Exists(s => s.name == setting.name))
						{
							var newSetting = setting.CloneToConfig(modules);
							module.Settings.Add(newSetting);
							newSetting.parentModule = module;
						}
					}
				}
				if (jsonModule.Configs != null)
				{
					foreach (var config in jsonModule.Configs)
					{
						if (!module.Configs.Exists(s => s.name == config.name))
						{
							var newSetting = config.CloneToConfig(modules);
							module.Configs.Add(newSetting);
							newSetting.parentModule = module;
						}
					}
				}
			}

			// Front panel children with moduleMode 6 to 9 are replaced by clones of template type
			// 3 mode 5. value, valueObject, bValue and TreeNode carry over only for settings with
			// a matching id; unmatched template settings keep their defaults.
			var node = modules.FirstOrDefault(n => n.FriendlyName == "Front Panel");
			if (node != null)
			{
				//6,7,8,9 rocker > single bit
				for (int i = 6; i <= 9; i++)
				{
					var maxiBtn = node.Children.FirstOrDefault(n => n.moduleMode == i);

					if (maxiBtn != null)
					{
						//set config
						var settings = new List<Config>();
						settings.AddRange(maxiBtn.Settings);
						settings.AddRange(maxiBtn.Configs);

						var newModule = TextAsset.GetModuleByModuleTypeAndMode(3, 5).CloneToModule(modules, false);

						var newSettings = new List<Config>();
						newSettings.AddRange(newModule.Settings);
						newSettings.AddRange(newModule.Configs);

						foreach (var newSett in newSettings)
						{
							var oldSett = settings.FirstOrDefault(s => s.id == newSett.id);
							if (oldSett != null)
							{
								newSett.value = oldSett.value;
								newSett.valueObject = oldSett.valueObject;
								newSett.bValue = oldSett.bValue;
								newSett.parentModule = newModule;
								newSett.TreeNode = oldSett.TreeNode;
							}
						}
						// The old module leaves both modules and the panel's children and the
						// replacement enters both, keeping the flat list and hierarchy in step.
						modules.Remove(maxiBtn);
						modules.AddModulesHierarchialy(newModule);
						node.RemoveChild(maxiBtn);
						node.AddChild(newModule);
					}
				}


				//32,33,34,35 maxi button > single bit
				for (int i = 32; i <= 35; i++)
				{
					var maxiBtn = node.Children.FirstOrDefault(n => n.moduleMode == i);

					if (maxiBtn != null)
					{
						//set config
						var settings = new List<Config>();
						settings.AddRange(maxiBtn.Settings);
						settings.AddRange(maxiBtn.Configs);
						DeviceIO io = node.ioDetails.FirstOrDefault(ioD=>ioD.moduleMode == maxiBtn.moduleModeNum);
						if (io != null)
						{
							var newModule = TextAsset.GetModuleByModuleTypeAndMode(io.moduleType, io.moduleMode).CloneToModule(modules, false);

							var newSettings = new List<Config>();
							newSettings.AddRange(newModule.Settings);
							newSettings.AddRange(newModule.Configs);

							foreach (var newSett in newSettings)
							{
								var oldSett = settings.FirstOrDefault(s => s.id == newSett.id);
								if (oldSett != null)
								{
									newSett.value = oldSett.value;
									newSett.valueObject = oldSett.valueObject;
									newSett.bValue = oldSett.bValue;
									newSett.parentModule = newModule;
									newSett.TreeNode = oldSett.TreeNode;
								}
							}
							modules.Remove(maxiBtn);
							modules.AddModulesHierarchialy(newModule);
							node.RemoveChild(maxiBtn);
							node.AddChild(newModule);
						}
					}
				}
			}

			// Only when the named module has exactly 66 output children are they renumbered in
			// hardwareIndex order along a sequence with gaps; any other count leaves indices
			// unchanged.
			Module jujuBar = modules.FirstOrDefault(n => n.FriendlyName == "Jujubar");
			if (jujuBar != null)
			{
				var outputModules = modules.Where(m => m.ParentModule != null && m.ParentModule.FriendlyName == "Jujubar").OrderBy(m => m.hardwareIndex).ToList();
				if (outputModules.Count() == 66)
				{
					// Trace: indices 0 to 20 are used, then 21 jumps to 30; after 31, 32 becomes
					// 33; at 50 the step to 51 is caught by the later check and jumps to 60, so
					// the order of checks matters.
					int hw = 0;
					for (int i = 0; i < 66; i++)
					{
						outputModules.ElementAt(i).hardwareIndex = (hw++);
						if (hw == 32) hw += 1;
						if (hw == 35) hw += 1;
						if (hw == 38) hw += 1;
						if (hw == 41) hw += 1;					
						if (hw == 44) hw += 1;
						if (hw == 47) hw += 1;						
						if (hw == 50) hw += 1;
						if (hw == 92) hw += 1;
						if (hw == 95) hw += 1;
						if (hw == 98) hw += 1;
						if (hw == 104) hw += 1;
						if (hw == 107) hw += 1;
						if (hw == 21) hw += 9;
						if (hw == 51) hw += 9;
						if (hw == 78) hw += 12;
						if (hw == 108) hw += 12;
					}
					saved = false;
				}

				// A non-empty manufacturer code sets the lightbar type config through
				// LightBarMaps.
				foreach (var item in jujuBar.Settings)
				{
					if (item.name == "Manufacturer Code")
					{
						var mfgCode = jujuBar.Settings.Where(s => s.name == "Manufacturer Code").FirstOrDefault().value;
						if (mfgCode != null && mfgCode != "")
							jujuBar.Configs.Where(s => s.name == "Lightbar Type Select").FirstOrDefault().value = LightBarMaps.GetLightbarType(mfgCode);
					}
				}
			}

			//wind ups and hw checks
			for (int i = 0; i < modules.Count; i++)  //fix up any changes to the jujubar
			{
				var mod = modules[i];

				if (mod.ioDetails != null)
				{
					bool updateNeeded = false;
					foreach (var io in mod.ioDetails)
					{
						var child = mod.Children.FirstOrDefault(c => c.hardwareIndex == io.hardwareIndex);

						if (child == null)
						{
							//inset correct module via a clone
							var newModule = TextAsset.GetModuleByModuleTypeAndMode(io.moduleType, io.moduleMode).CloneToModule(modules, false);
							newModule.hardwareIndex = io.hardwareIndex;
							newModule.FriendlyName = io.name;
							modules.AddModulesHierarchialy(newModule);
							mod.AddChild(newModule);
							child = newModule;
						}
						if (child.moduleModeNum != io.moduleMode)
							updateNeeded = true;
					}

					if (updateNeeded)
					{
						MessageBox.Show("Your configuration is out of date with the capabilities of the controller hardware");
						return;
					}
				}
			}

			//add any builtin modules required
			node = modules.FirstOrDefault(n => n.FriendlyName == "Front Panel");
			// A limit matches a parent by type and by mode, with mode 255 matching any mode.
			// Children of the limit's type and mode are added until their count reaches min, each
			// named uniquely among its siblings.
			if (node != null && node.moduleLimits != null)
			{
				for (int j = 0; j < modules.Count; j++)
				{
					var parent = modules[j];
					foreach (var limit in node.moduleLimits.Where(l => l.moduleType == parent.moduleType && (l.moduleMode == parent.moduleModeNum || l.moduleMode == 255)))
					{
						while (parent.Children.Count(c => c.moduleType == limit.moduleChildType && c.moduleModeNum == limit.moduleChildMode) < limit.min)
						{
							var newModule = TextAsset.GetModuleByModuleTypeAndMode(limit.moduleChildType, limit.moduleChildMode).CloneToModule(modules, false);
							newModule.FriendlyName = NamingHelpers.GetUniqueModuleName(newModule, parent.Children);
							parent.AddChild(newModule);
							modules.AddModulesHierarchialy(newModule);
						}
					}
				}
			}

			// UpdateCalibProducers runs only for modules that report calibration.
			foreach (Module m in modules.Where(m=> m.hasCalib()))
				UpdateCalibProducers(m);

			// Keeps modules whose Obselete list has an entry with "Output" in its name; the index
			// steps back after each RemoveAt so the next element is not skipped.
			var modsWithOutput = modules.Where(m => m.Obselete.Count > 0).ToList();
			for (int j = 0; j < modsWithOutput.Count; j++)
			{
				if (modsWithOutput[j].Obselete.Count == 0)
				{
					modsWithOutput.RemoveAt(j);
					j--;
					continue;
				}
				if (!modsWithOutput[j].Obselete.Exists(output => output.name.Contains("Output")))
				{
					modsWithOutput.RemoveAt(j);
					j--;
					continue;
				}
			}
			// Groups pending modules by parent. OrderBy on a bool puts modules without a "Reflash
			// ECU" value first, since false sorts before true.
			while (modsWithOutput.Count > 0)
			{
				var outputModule = modsWithOutput[0];
				var lsParent = outputModule.ParentModule;
				var outputList = modsWithOutput.Where(m => m.ParentModule == lsParent).OrderBy(m => m.Obselete.Exists(c=>c.value == "Reflash ECU"));
				for (int i = 1; i < outputList.Count(); i++)
				{
					Module mod = outputList.ElementAt(i);
					int index = modules.IndexOf(outputList.ElementAt(0));
					// Target position is the first member's index plus i: with the first at 10,
					// the second member is moved to 11.
					modules.Move(index+i,mod);
				}
				modsWithOutput.Remove(outputList);
				saved = false;
			}

			//handle original BRANELOR outputs
			var allModules = modules.Where(m => m.ivecIndex != null).ToList();
			bool modified = false;
			foreach (var mod in allModules)
			{
				// fixing obsolete IVEC-specific output functions
				var output =  mod.Settings.Concat(mod.Configs).SingleOrDefault(c => c.valueObject is globalOPFuncIDType && c.name.Contains("Output CAN Output and Operational Function"));
				if (output != null)
				{
					var outputValue = (globalOPFuncIDType)output.valueObject;

					if (outputValue.CleanOPFunc()) // removed obsolete IVEC-specific functions
					{
						modified = true;
					}

					output.valueObject = outputValue;
				}
				var outputChan = mod.Settings.Concat(mod.Configs).SingleOrDefault(c => c.name.Contains("Output CAN Output and Operational Function and Channel"));
				if (outputChan != null)
				{
					var outputValue = (globalOPFuncIDChanType)outputChan.valueObject;

					if (outputValue.CleanOPFunc()) // removed obsolete IVEC-specific functions
					{
						modified = true;
					}

					outputChan.valueObject = outputValue;
				}

			}
			if (modified)
						MessageBox.Show("Output linked to removed output function.", "Link To Removed", MessageBoxButtons.OK, MessageBoxIcon.Warning);

			// For each module from GetGlobalOPFunc, the channel is the first available "Internal
			// CAN Channel" value, or 0 when none is available.
			foreach (var mod in allModules) // now updating all actual output functions
			{
				var outputConfig = mod.Settings.Concat(mod.Configs).SingleOrDefault(c => c.name.Contains("Output CAN Output"));
				if (outputConfig != null && outputConfig.valueObject != null)
				{
					globalOPFuncIDType output = (globalOPFuncIDType)outputConfig.valueObject;
					
					if (output.opFuncModules.Length > 0)
					{
						var op = (globalOPFuncIDType)outputConfig.valueObject;
						var opFunction = new globalOPFuncIDChanType.opFuncModChan[op.opFuncModules.Length];
						for (int i = 0; i < opFunction.Length; i++)
						{
							var opMod = op.GetGlobalOPFunc().ElementAt(i);
							opFunction[i].module = opMod;
							byte chan = 0;
							foreach (var conf in opMod.Settings.Where(s => s.name.Contains("Internal CAN Channel"))) 
							{
								if (conf.IsAvailable())
								{
									chan = (byte)conf.value.ToUint();
									break;
								}
							}
							opFunction[i].channel = chan;
						}

						// Only when an "Output CAN Channel" setting exists is it filled and the
						// old link list replaced by an empty one; otherwise the old links stay.
						var chanFunc = mod.Settings.SingleOrDefault(c => c.name.Contains("Output CAN Channel"));
						if (chanFunc != null)
						{
							chanFunc.valueObject = new globalOPFuncIDChanType(opFunction);
							outputConfig.valueObject = new globalOPFuncIDType(new ushort[0], modules);
						}
					}
				}
			}

			// Each analog output is rebuilt from template type 43 mode 4 in a throwaway
			// collection, copying values by setting name; names absent from the old module keep
			// defaults.
			var globalOutputList = modules.Where(n => n.isAnalogOutput).ToList();
			foreach (var m in globalOutputList)
			{
				ModuleCollection modColl = new ModuleCollection();
				var newmod = cloneJsonModule(TextAsset.GetModuleByModuleTypeAndMode(43, 4), modColl, false);

				foreach (var newmodsetting in newmod.Settings.Concat(newmod.Configs))
				{
					var mSetting = m.Settings.Concat(m.Configs).FirstOrDefault(s => s.name == newmodsetting.name);

					if (mSetting != null)
					{
						newmodsetting.value = mSetting.value;
						newmodsetting.bValue = mSetting.bValue;
						newmodsetting.valueObject = mSetting.valueObject;
					}
				}

				modules.Replace(m, newmod);

			}

			// Digital and analog outputs have their message address set to 65535 whenever it holds
			// anything else.
			foreach (var mod in modules.Where(m => m.isDigitalOutput||m.isAnalogOutput))
			{
				var outputAddressSetting = mod.Settings.Concat(mod.Configs).FirstOrDefault(s => s.name == "Output CAN Output Message Address");
				if (outputAddressSetting != null)
					if (outputAddressSetting.value != "65535")
					{
						outputAddressSetting.value = ((UInt16)(65535)).ToString();
					}
			}

			// Each call rebuilds links for one producer/consumer type pair from addresses
			// ReadSettingsHelper collected during loading; the returned texts are joined and shown
			// once.
			string connectionErrorText = "";

			// get connections from loaded modules
			connectionErrorText += GetAddressesFromModules(DataTypeEnum.producer, DataTypeEnum.consumerList, ReadSettingsHelper.AddressCollection, ReadSettingsHelper.AddressListCollection);
			connectionErrorText += GetAddressesFromModules(DataTypeEnum.producerU32, DataTypeEnum.consumerU32, ReadSettingsHelper.ProducerU32ListCollection, ReadSettingsHelper.ConsumerU32ListCollection);
			connectionErrorText += GetAddressesFromModules(DataTypeEnum.producerPwm32, DataTypeEnum.consumerPwm32, ReadSettingsHelper.ProducerPWM32ListCollection, ReadSettingsHelper.ConsumerPWM32ListCollection);
			connectionErrorText += GetAddressesFromModules(DataTypeEnum.producerOli32, DataTypeEnum.consumerOli32, ReadSettingsHelper.ProducerOLI32ListCollection, ReadSettingsHelper.ConsumerOLI32ListCollection);

			connectionErrorText += GetAddressesFromModules(DataTypeEnum.producerAudio, DataTypeEnum.consumerListAudio, ReadSettingsHelper.ProducerAudioCollection, ReadSettingsHelper.ConsumerListAudioCollection);
			connectionErrorText += GetAddressesFromModules(DataTypeEnum.producerColour, DataTypeEnum.consumerColour, ReadSettingsHelper.ProducerColourCollection, ReadSettingsHelper.ConsumerColourCollection);

			if (!string.IsNullOrEmpty(connectionErrorText))
			{
				MessageBox.Show("Error loading configuration. Recovered with the following connections broken:\n" + connectionErrorText);
			}

			// Load notes - match module names from notes to loaded modules to get their IDs
			var allNotes = loadedNotesRaw?.ToNoteDictionary(modules) ?? new NoteDictionary();

			noteDictionary = allNotes;

			foreach (Module mod in modules)
			{
				// Enum lists are generated only for module types 80, 86, 32 and 82.
				if (mod.moduleType == 80 || mod.moduleType == 86 || mod.moduleType == 32 || mod.moduleType == 82)
				{
					generateEnumLists(mod);
				}
			}

			//build tree
				tvDevice.BeginUpdate();
			// Roots are created only if absent. The front panel goes first under the device root,
			// then other top-level controllers; BeginUpdate and EndUpdate bracket the whole build.
			if (tvDevice.Nodes["DeviceRoot"] == null)			
				tvDevice.Nodes.Add(CreateBaseDeviceNode());
			if (modules.FirstOrDefault(m => m.FriendlyName == "Front Panel") is Module frontPanel)
				tvDevice.Nodes["DeviceRoot"].Nodes.Add(GetTreeForModule(frontPanel,false));
			tvDevice.Nodes["DeviceRoot"].Expand();
			foreach (Module module in modules.Where(m => m.ParentModule == null && m.FriendlyName != "Front Panel" && (m.moduleClassNum == ModuleClassEnum.Controllers || m.moduleClassNum == ModuleClassEnum.AdditionalControllers)))
				tvDevice.Nodes["DeviceRoot"].Nodes.Add(GetTreeForModule(module, false));

				if (tvDevice.Nodes["ConfigRoot"] == null)			
					tvDevice.Nodes.Add(CreateConfigDeviceNode());
				if (tvDevice.Nodes["GlobalOutputFunctions"] == null)
					tvDevice.Nodes.Add(CreateGlobalOutputFunctionsNode());
				foreach (Module module in modules.Where(m => m.ParentModule == null && m.moduleClassNum == ModuleClassEnum.GlobalOutputFunction))
					tvDevice.Nodes["GlobalOutputFunctions"].Nodes.Add(GetTreeForModule(module, false));
				tvDevice.Nodes["GlobalOutputFunctions"].Expand();
				// Any remaining top-level module, other than sysmem, whose TreeNode is still null
				// goes under the config root.
				foreach (Module module in modules.Where(m => m.ParentModule == null && m.moduleType != (int)ModuleTypeEnum.mod_sysmem && m.TreeNode == null))
				{
					TreeNode treeNode = GetTreeForModule(module, false);
					tvDevice.Nodes["ConfigRoot"].Nodes.Add(treeNode);
					treeNode.Expand();
				}
				tvDevice.Nodes["ConfigRoot"].Expand();
				tvDevice.Nodes["ConfigRoot"].EnsureVisible();
				tvDevice.EndUpdate();

			

			// Warnings, module availability and the default cursor are set last, after the tree
			// exists.
			GenerateWarnings();

			MakeModulesAvailable(true);
			Cursor.Current = Cursors.Default;
		}
	}
}
