/*
 * Holds the modules of a configuration in an ordered list and keeps their numeric IDs and some
 * per-module settings consistent as modules are added, removed, moved or replaced. Add and Insert
 * give a module a free ID when its own is unset or already taken, link the module back to this
 * collection, then run type-specific handling. That handling subscribes to setting and parent
 * changes and, when the first teleconfig module's static-ID setting is non-zero, recomputes IDs
 * through UpdateStaticIDs from handset addresses, PTS device modes, node numbers and child
 * positions. Screens, features and buttons also get their screen and feature numbers rewritten in
 * tree order under their controller ancestor. Add, Insert, Remove and Clear report their changes
 * through CollectionChanged.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace OBNOVO
{
    public class ModuleCollection : IEnumerable<Module>
    {
        /// <summary>
        /// Backing list whose order is the public order; the indexer, Insert and Move work on these
        /// positions directly.
        /// </summary>
        private List<Module>					modules = new List<Module>();
        private bool							IsStaticDeviceIDsEnabled
        {
            get
            {
                // only enabled if static IDs is enabled for all teleconfigs
                foreach (Module teleConfig in modules.Where(x => x.moduleType == ModuleInfo.TELECONFIG_NUM))
                {
                    Config staticIDsSetting = teleConfig.Settings.SingleOrDefault(x => x.ID == ModuleInfo.TELECONFIG_STATIC_IDS_CONFIG_NUM);

                    if (staticIDsSetting != null && staticIDsSetting.value.ToUint() != uint.MaxValue && staticIDsSetting.value.ToUint() != 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

		/// <summary>
		/// Raised with the added or the removed modules; each raise fills one side and leaves the
		/// other null.
		/// </summary>
		public event EventHandler<CollectionChangedEventArgs>?	CollectionChanged;

        public int												Count {
			get => modules.Count;
		}
		
		public Module											this[int index] {
			get => modules[index];
			// The setter swaps the entry without assigning an ID, setting the back-reference or
			// running the special-module handling that Add performs.
			set => modules[index] = value;
		}

        /// <summary>
        /// Only the first teleconfig module in list order is consulted, and any non-zero value of
        /// its static-ID setting counts as on. With no teleconfig module or no such setting the
        /// result is false.
        /// </summary>
        public bool												StaticIDsEnabled {
            get {
                Module teleconfigModule = modules.FirstOrDefault(x => x.moduleType == ModuleInfo.TELECONFIG_NUM);

                if (teleconfigModule == null)
                {
                    return false;
                }

                Config staticIDsSetting = teleconfigModule.Settings.FirstOrDefault(x => x.ID == ModuleInfo.TELECONFIG_STATIC_IDS_CONFIG_NUM);

                if (staticIDsSetting == null)
                {
                    return false;
                }

                return (staticIDsSetting.value.ToUint() != 0);
            }
        }

		public bool												Exists(Predicate<Module> match)
		{
			return modules.Exists(match);
		}
		
		public void												Add(Module item)
		{
			// A module whose ID is unset or already used by another entry gets the lowest free ID.
			// UpdateStaticIDs may later overwrite it.
			if (Exists(x => x.ID == item.ID)						|| 
				item.ID == ModuleInfo.ID_NOT_SET)
			{
				item.ID = GetAvailableID();
			}

			modules.Add(item);
			item.Modules = this;

			// Runs after the module is in the list and linked, because a static-ID recalculation
			// here walks the list and the module's ancestors.
			HandleSpecialModuleAdded(item);

			CollectionChanged?.Invoke(this, new CollectionChangedEventArgs(new[] { item }, null));
		}
		
		public void												AddRange(IEnumerable<Module> collection)
		{
			// Add raises one event per module, so listeners get each added module once.
			foreach (Module module in collection)
			{
				Add(module);
			}
		}
		
		public Module											FirstOrDefault(Func<Module, bool> predicate)
		{
			return modules.FirstOrDefault(predicate);
		}
		
		/// <summary>
		/// The back-reference and handlers are cleared even when the module was not in the list,
		/// but the event is raised only when it was.
		/// </summary>
		public bool												Remove(Module item)
		{
			bool ret = modules.Remove(item);
			item.Modules = null;

			HandleSpecialModuleRemoved(item);

			if (ret)
			{
				CollectionChanged?.Invoke(this, new CollectionChangedEventArgs(null, new[] { item }));
			}

			return ret;
		}
		
		public void												Insert(int index, Module item)
		{
			if (Exists(x => x.ID == item.ID)						||
				item.ID == ModuleInfo.ID_NOT_SET)
			{
				item.ID = GetAvailableID();
			}

			// Same ID, linking and handling steps as Add, except the module lands at the given
			// position. An out-of-range index throws from the list before any of that happens.
			modules.Insert(index, item);
			item.Modules = this;

			HandleSpecialModuleAdded(item);

			CollectionChanged?.Invoke(this, new CollectionChangedEventArgs(new[] { item }, null));
		}
		
		public void												Move(int index, Module item)
		{
            // The anchor module is captured before removal, so removing the item and shifting
            // positions does not change which module it is placed in front of.
            Module? insertBeforeModule = index < modules.Count ? modules[index] : null;

			modules.Remove(item);

			// The item is appended when the index is past the end, when the module at the index
			// has ID 134, or when the anchor was the item itself, since IndexOf then returns -1.
			// Move only reorders: it raises no event and runs no special-module handling.
			if (insertBeforeModule != null && insertBeforeModule.ID != 134)
			{
				int insertBeforeModuleIndex = modules.IndexOf(insertBeforeModule);

                if (insertBeforeModuleIndex >= 0)
                {
                    modules.Insert(insertBeforeModuleIndex, item);
                }
                else
                {
                    modules.Add(item);
                }
			}
			else
			{
				modules.Add(item);
			}
		}
		
		public int												IndexOf(Module item)
		{
			return modules.IndexOf(item);
		}
		
		public IEnumerable<Module>								Where(Func<Module, bool> predicate)
		{
			return modules.Where(predicate);
		}
		
		public void												Clear()
		{
			// The contents are copied before clearing so listeners still receive the removed
			// modules. No handlers are unsubscribed here.
			Module[] oldModules = modules.ToArray();

			modules.Clear();

			CollectionChanged?.Invoke(this, new CollectionChangedEventArgs(null, oldModules));
		}
		
		public IEnumerator<Module>								GetEnumerator()
		{
			return modules.GetEnumerator();
		}
		
		IEnumerator												IEnumerable.GetEnumerator()
		{
			return modules.GetEnumerator();
		}

		public Module											Find(Predicate<Module> match)
		{
			return modules.Find(match);
		}

		public void												Replace(Module oldModule, Module newModule)
		{
			// The new module takes over the old one's ID and parent, is added to the parent's
			// children before the old one is taken out, and ends up at the end of the list rather
			// than the old position.
			newModule.ID			= oldModule.ID;
			newModule.parent		= oldModule.parent;

			oldModule.ParentModule?.AddChild(newModule);
			oldModule.ParentModule?.RemoveChild(oldModule);

			modules.Remove(oldModule);
			oldModule.Modules		= null;

			modules.Add(newModule);
			newModule.Modules		= this;

			// Children are re-parented onto the new module. Null Children is treated as empty.
			foreach (Module child in oldModule.Children ?? new Module[0])
			{
				newModule.AddChild(child);
			}

			// Added handling runs first, while the old module is already out of the list.
			// CollectionChanged is not raised for a replacement.
			HandleSpecialModuleAdded(newModule);
			HandleSpecialModuleRemoved(oldModule);
		}

		/// <summary>
		/// Linear search for the lowest unused ID from 0 up to two below ID_NOT_SET. For IDs {0, 1,
		/// 3} it returns 2, and it returns ID_NOT_SET when every candidate is taken.
		/// </summary>
		public int												GetAvailableID()
		{
			for (int i = 0; i < ModuleInfo.ID_NOT_SET - 1; i++)
			{
				if (!modules.Exists(x => x.ID == i))
				{
					return i;
				}
			}

			return ModuleInfo.ID_NOT_SET;
		}

        public void										UpdateStaticIDs()
        {
            // Seeded with every current ID so that a computed static ID already held by any
            // module, including the module itself, is not handed out twice.
            HashSet<ushort> assignedIds = new HashSet<ushort>();

            foreach (Module module in modules)
            {
                if (module.ID != ModuleInfo.ID_NOT_SET)
                {
                    assignedIds.Add((ushort)module.ID);
                }
            }

            foreach (Module module in modules)
            {
                ushort staticId = ModuleInfo.ID_NOT_SET;
                bool success = true;

                switch (module.moduleType)
                {
                    case ModuleInfo.NX_HANDSET_NUM:
                        // Handset static ID comes from its address. For address 3 it is 1000 + 2 *
                        // 100 = 1200.
                        staticId = (ushort)GetNXHandsetID(module);
                        break;
                    case ModuleInfo.KEY_NUM:
                        Module nxParentHandset = module.AncestorWhere(x => x.moduleType == ModuleInfo.NX_HANDSET_NUM);
                        if (nxParentHandset != null)
                        {
                            // A key under a handset follows the handset ID. With the handset at
                            // 1200 and hardwareIndex 0 the key gets 1201.
                            staticId = (ushort)(GetNXHandsetID(nxParentHandset) + module.hardwareIndex + 1);
                            break;
                        }
                        Module ptsParent = module.AncestorWhere(x => x.moduleType == ModuleInfo.PTS_NUM);
                        if (ptsParent != null)
                        {
                            int ptsID = GetPTSID(ptsParent);
                            if (ptsID != ModuleInfo.ID_NOT_SET)
                            {
                                // A key under a PTS device follows the device ID. With the device
                                // at 32000 and hardwareIndex 4 the key gets 32005.
                                staticId = (ushort)(ptsID + module.hardwareIndex + 1);
                            }
                            else
                            {
                                success = false;
                            }
                            break;
                        }
                        success = false;
                        break;
                    case ModuleInfo.PTS_NUM:
                        staticId = (ushort)GetPTSID(module);

                        if (staticId == ModuleInfo.ID_NOT_SET)
                        {
                            success = false;
                        }

                        break;
                    case ModuleInfo.PTS_SCREEN_NUM:
                        staticId = (ushort)GetPTSScreenID(module);

                        if (staticId == ModuleInfo.ID_NOT_SET)
                        {
                            success = false;
                        }

                        break;
                    case ModuleInfo.BUTTON_NUM:
                    case ModuleInfo.FEATURE_NUM:
                        Module screenParent = module.AncestorWhere(x => x.moduleType == ModuleInfo.PTS_SCREEN_NUM);
                        if (screenParent != null)
                        {
                            staticId = (ushort)GetPTSScreenID(screenParent);
                            if (staticId != ModuleInfo.ID_NOT_SET)
                            {
                                // Position among the screen's direct feature and button children.
                                // With the screen at 32100, the first button gets 32101, and
                                // positions above 99 are rejected so the result stays below the
                                // next screen's block.
                                int index = new List<Module>(screenParent.Children.Where(x => x.moduleType == ModuleInfo.FEATURE_NUM || x.moduleType == ModuleInfo.BUTTON_NUM)).IndexOf(module);
                                if (index > 99)
                                {
                                    Console.WriteLine("WARNING: STATIC ID: PTS button exceeds limit");
                                    success = false;
                                    break;
                                }
                                staticId = (ushort)(staticId + index + 1);
                            }
                            else
                            {
                                success = false;
                            }
                        }
                        else
                        {
                            success = false;
                        }
                        break;
                    default:
                        success = false;
                        break;
                }

                if (success && staticId != ModuleInfo.ID_NOT_SET)
                {
                    // A module whose computed ID is already in the set keeps its current ID. This
                    // includes the case where the computed ID equals the ID the module already
                    // has.
                    if (assignedIds.Contains(staticId))
                    {
                        Console.WriteLine($"ID collision detected: {staticId} for module {module.moduleName}");
                        continue;
                    }

                    assignedIds.Add(staticId);
                    module.ID = staticId;
                }
            }

            // Modules still without an ID after both passes are only reported on the console.
            // Exceptions from the ID helpers propagate to whoever triggered the recalculation,
            // such as Add or a setting change.
            foreach (Module module in modules)
            {
                if (module.ID == ModuleInfo.ID_NOT_SET)
                {
                    Console.WriteLine($"Module not updated: {module.moduleName} (Type: {module.moduleType})");
                }
            }
        }

        /// <summary>
        /// Attaches the change handlers for the module's type and recalculates static IDs when they
        /// are on. Teleconfig modules check their own setting instead, since StaticIDsEnabled only
        /// looks at the first teleconfig. Screens, features and buttons are also renumbered.
        /// </summary>
        private void HandleSpecialModuleAdded(Module module)
		{
			Config? config = null;
			switch(module.moduleType)
			{
				case ModuleInfo.TELECONFIG_NUM:
					config = module.Settings.FirstOrDefault(x => x.ID == ModuleInfo.TELECONFIG_STATIC_IDS_CONFIG_NUM);

					if (config != null)
					{
						config.valueChanged += TeleStaticIDsetting_valueChanged;
					}

					if (config != null && config.value.ToUint() != 0)
					{
						UpdateStaticIDs();
					}
					break;
				case ModuleInfo.PTS_NUM:
					config = module.Settings.FirstOrDefault(x => x.ID == ModuleInfo.PTS_NODE_NUM_CONFIG_NUM);

					if (config != null)
					{
						config.valueChanged += HandsetAddress_valueChanged;
					}

					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}
					break;
				case ModuleInfo.NX_HANDSET_NUM:
					config = module.Settings.FirstOrDefault(x => x.ID == ModuleInfo.NX_HANDSET_ADDRESS_NUM);

					if (config != null)
					{
						config.valueChanged += HandsetAddress_valueChanged;
					}

					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}
					break;
				case ModuleInfo.KEY_NUM:
					module.ParentChanged += ModuleParent_Changed;

					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}
					break;
				case ModuleInfo.PTS_SCREEN_NUM:
					module.ParentChanged += ModuleParent_Changed;

					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}
					UpdatePTSChildIndices(module);
					break;
				case ModuleInfo.FEATURE_NUM:
				case ModuleInfo.BUTTON_NUM:
					module.ParentChanged += ModuleParent_Changed;

					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}
					UpdatePTSChildIndices(module);
					break;
				default:
					return;
			}
		}
		
		/// <summary>
		/// Detaches the handlers attached on add. Only screens, features and buttons trigger a
		/// recalculation and renumbering here.
		/// </summary>
		private void HandleSpecialModuleRemoved(Module module)
		{
			Config? config = null;
			switch(module.moduleType)
			{
				case ModuleInfo.TELECONFIG_NUM:
					config = module.Settings.FirstOrDefault(x => x.ID == ModuleInfo.TELECONFIG_STATIC_IDS_CONFIG_NUM);

					if (config != null)
					{
						config.valueChanged -= TeleStaticIDsetting_valueChanged;
					}
					break;
				case ModuleInfo.PTS_NUM:
					config = module.Settings.FirstOrDefault(x => x.ID == ModuleInfo.PTS_NODE_NUM_CONFIG_NUM);

					if (config != null)
					{
						config.valueChanged -= HandsetAddress_valueChanged;
					}
					break;
				case ModuleInfo.NX_HANDSET_NUM:
					config = module.Settings.FirstOrDefault(x => x.ID == ModuleInfo.NX_HANDSET_ADDRESS_NUM);

					if (config != null)
					{
						config.valueChanged -= HandsetAddress_valueChanged;
					}
					break;
				case ModuleInfo.KEY_NUM:
					module.ParentChanged -= ModuleParent_Changed;
					break;
				case ModuleInfo.PTS_SCREEN_NUM:
					module.ParentChanged -= ModuleParent_Changed;

					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}

					UpdatePTSChildIndices(module);
					break;
				case ModuleInfo.FEATURE_NUM:
				case ModuleInfo.BUTTON_NUM:
					module.ParentChanged -= ModuleParent_Changed;

					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}
					UpdatePTSChildIndices(module);
					break;
				default:
					return;
			}
		}
		
		/// <summary>
		/// Reached through ParentChanged, which Add subscribes to only for keys, screens, features
		/// and buttons. The sender is assumed to be a Module.
		/// </summary>
		private void ModuleParent_Changed(object? sender, EventArgs e)
		{
			Module module = (sender as Module)!;
			switch(module.moduleType)
			{
				case ModuleInfo.TELECONFIG_NUM:
					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}
					break;
				case ModuleInfo.PTS_NUM:
					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}
					break;
				case ModuleInfo.NX_HANDSET_NUM:
					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}
					break;
				case ModuleInfo.KEY_NUM:
					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}
					break;
				case ModuleInfo.PTS_SCREEN_NUM:
					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}
					UpdatePTSChildIndices(module);
					break;
				case ModuleInfo.BUTTON_NUM:
				case ModuleInfo.FEATURE_NUM:
					if (StaticIDsEnabled)
					{
						UpdateStaticIDs();
					}
					UpdatePTSChildIndices(module);
					break;
				default:
					return;
			}
		}

        private void TeleStaticIDsetting_valueChanged(object sender, Config e)
        {
            // Reads the setting from the first teleconfig in the list rather than from the event
            // arguments. Turning the setting off leaves existing IDs as they are.
            Config? teleStaticIDsetting = modules.FirstOrDefault(x => x.moduleType == ModuleInfo.TELECONFIG_NUM).Settings.FirstOrDefault(x => x.ID == ModuleInfo.TELECONFIG_STATIC_IDS_CONFIG_NUM);

            if (teleStaticIDsetting == null)
            {
                return;
            }
            
            if (teleStaticIDsetting.value.ToUint() != 0)
            {
                UpdateStaticIDs();
            }
        }

        /// <summary>
        /// Runs a recalculation when the address changes and static IDs are switched on.
        /// </summary>
        private void HandsetAddress_valueChanged(object sender, Config e)
        {
            // Also attached to the PTS node-number setting, so changing a node number recomputes
            // IDs as well.
            if (StaticIDsEnabled)
            {
                UpdateStaticIDs();
            }
        }

        private int GetNXHandsetID(Module nxHandset)
        {
            int id					= 1000;
            
            Config? handsetAddressConfig = nxHandset.Settings.FirstOrDefault(x => x.ID == ModuleInfo.NX_HANDSET_ADDRESS_NUM);

            if (handsetAddressConfig == null)
            {
                throw new Exception("Missing setting");
            }

            // The subtraction and byte cast make address 0 wrap to 255 and fail. Addresses 1 to 10
            // pass and map to offsets 0 to 900.
            if ((byte)(handsetAddressConfig.value.ToUint() - 1) > 9)
            {
                throw new Exception("STATIC ID: Handset cannot exceed address of 9");
            }

            id						+= (ushort)((handsetAddressConfig.value.ToUint() - 1) * 100);
            
            return id;
        }

        /// <summary>
        /// The mode picks the ten-thousands block and the node number picks the thousands. A
        /// regular device on node 2 gets 30000 + 2 * 1000 = 32000, and an unrecognised mode returns
        /// ID_NOT_SET.
        /// </summary>
        private int GetPTSID(Module ptsDevice)
        {
            int id					= ModuleInfo.ID_NOT_SET;

            switch(ptsDevice.moduleModeNum)
            {
                case (short)Generated.moduleMode.DEVICE_POCKET: id = 10000;
                    break;
                case (short)Generated.moduleMode.DEVICE_COMPACT: id = 20000;
                    break;
                case (short)Generated.moduleMode.DEVICE_REGULAR: id = 30000;
                    break;
                case (short)Generated.moduleMode.DEVICE_TABLET: id = 40000;
                    break;
                default:
                    return id;
            }

            // find node number
            Config? nodeNumConfig = ptsDevice.Settings.FirstOrDefault(x => x.ID == ModuleInfo.PTS_NODE_NUM_CONFIG_NUM);
            
            if(nodeNumConfig == null)
            {
                throw new Exception("Missing setting");
            }

            if ((byte)nodeNumConfig.value.ToUint() > 9)
            {
                throw new Exception("STATIC ID: Handset cannot exceed address of 9");
            }

            id += (ushort)(nodeNumConfig.value.ToUint() * 1000);

            return id;
        }

        private int GetPTSScreenID(Module ptsScreenDevice)
		{
			Module ptsParent		= ptsScreenDevice.AncestorWhere(x => x.moduleType == ModuleInfo.PTS_NUM);
			
            if (ptsParent == null)
            {
                return ModuleInfo.ID_NOT_SET;
            }
            
			int ptsID				= GetPTSID(ptsParent);

			if (ptsID == ModuleInfo.ID_NOT_SET)
			{
				return ModuleInfo.ID_NOT_SET;
			}

			// Position among the PTS device's direct screen children, so the first screen of
			// device 32000 gets 32100. A screen that is not a direct child gets index -1 and adds
			// nothing.
			int index				= (new List<Module>(ptsParent.Children.Where(x => x.moduleType == ModuleInfo.PTS_SCREEN_NUM))).IndexOf(ptsScreenDevice);

			ptsID					+= (index + 1) * 100;

			return ptsID;
		}

		private void UpdatePTSChildIndices(Module module)
		{
			int screenIndex			= 0;
			int featureIndex		= 0;
			// Numbering covers everything under the nearest AdditionalControllers ancestor.
			// Without such an ancestor nothing is renumbered.
			Module ancestorController = module.AncestorWhere(x => x.moduleClassNum == ModuleClassEnum.AdditionalControllers);

			if (ancestorController == null)
			{
				return;
			}

            foreach (Module screen in ancestorController.DescendentsWhere(x => x.moduleType == ModuleInfo.PTS_SCREEN_NUM))
			{
                // Both Settings and Configs are searched. SingleOrDefault throws if the
                // screen-number config appears more than once, and the first screen lacking it
                // stops all further screen numbering.
                Config? screenNoConfig = screen.Settings.Concat(screen.Configs).SingleOrDefault(x => x.ID == ModuleInfo.PTS_SCREEN_NUM_CONFIG_NUM);

                if (screenNoConfig == null)
                {
                    break;
                }

                screenNoConfig.value = (screenIndex++).ToString();
			}

			// Features and buttons share one counter across the whole controller, not per screen.
			// The first one lacking the config ends the method.
			foreach (Module feature in ancestorController.DescendentsWhere(x => x.moduleType == ModuleInfo.FEATURE_NUM || x.moduleType == ModuleInfo.BUTTON_NUM))
			{
				Config? featureNumConfig = feature.Settings.Concat(feature.Configs).SingleOrDefault(x => x.ID == ModuleInfo.PTS_FEATURE_FEATURE_NUM_CONFIG_NUM);

                if (featureNumConfig == null)
                {
                    return;
                }

                featureNumConfig.value = (featureIndex++).ToString();
            }
		}
	}

	/// <summary>
	/// Carries one side of a change per raise. The other side is passed as null, which the nullable
	/// properties allow.
	/// </summary>
	public class CollectionChangedEventArgs : EventArgs
	{
		public IEnumerable<Module>?								AddedModules { get; set; }
		public IEnumerable<Module>?								RemovedModules { get; set; }
		
		public CollectionChangedEventArgs(IEnumerable<Module> added, IEnumerable<Module> removed)
		{
			this.AddedModules = added;
			this.RemovedModules = removed;
		}
	}
}
