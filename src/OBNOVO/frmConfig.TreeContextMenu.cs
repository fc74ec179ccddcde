/*
 * Builds the right-click menus for the device tree on the configuration form. BuildContextMenu
 * chooses items by the kind of node clicked. Module nodes get editing, copy/paste, collection,
 * remove, module-supplied and controller-conversion entries. Consumer nodes get a tree of modules
 * that can feed the input. Connection nodes get Remove and, for list consumers, Invert. BuildMenu
 * recurses through a module's children and returns null for branches with nothing to offer, so
 * empty submenus drop out; the result lives in mnuAllocate2, which is replaced on every call and
 * shown on tvDevice.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Runtime.CompilerServices;
using GALLATRO.CANLib;
using System.Data.OleDb;
using System.Security.Policy;
using System.Net.Http;

namespace OBNOVO;

public partial class frmConfig : Form
{
	/// <summary>
	/// X and Y go straight to Show with tvDevice as the owner, so they are tvDevice client
	/// coordinates. A null node fails every type test, falls into the last branch and returns
	/// there, so no menu is shown.
	/// </summary>
	private void BuildContextMenu(TreeNode node, int X, int Y)
	{
		// A new strip on each call means items and handlers from an earlier click never carry
		// over. The field is reassigned before the null check, so this happens even when nothing
		// will be shown.
		mnuAllocate2 = new ContextMenuStrip();
		Module module;

        if (node is ModuleTreeNode)
		{
			module = (node as ModuleTreeNode).Module;
			// Only type 26 modules get View Group, and it is followed by its own separator.
			if (module.moduleType == 26)
			{
				TreeNodeToolStripMenuItem treeNodeToolStripMenuItem = new TreeNodeToolStripMenuItem();
				treeNodeToolStripMenuItem.Target = node;
				treeNodeToolStripMenuItem.Text = "View Group";
				treeNodeToolStripMenuItem.Click += ToolStripMenuItem_ViewGroup_Click;
				mnuAllocate2.Items.Add(treeNodeToolStripMenuItem);
				mnuAllocate2.Items.Add(new ToolStripSeparator());
			}
			if (module.moduleType == 68 || module.moduleType == 78 || module.moduleType == 8)
			{
				TreeNodeToolStripMenuItem treeNodeToolStripMenuItem2 = new TreeNodeToolStripMenuItem();
				treeNodeToolStripMenuItem2.Target = node;
				treeNodeToolStripMenuItem2.Text = "Global Output Function Editor";
				treeNodeToolStripMenuItem2.Click += ToolStripMenuItem_editLightbar_Click;
				mnuAllocate2.Items.Add(treeNodeToolStripMenuItem2);
			}
			// Copy and Paste are always added here and then pruned below: the configuration root
			// loses Copy, and children of type 6 modules or type 26 modules lose both.
			TreeNodeToolStripMenuItem treeNodeToolStripMenuItem3 = new TreeNodeToolStripMenuItem();
			treeNodeToolStripMenuItem3.Target = node;
			treeNodeToolStripMenuItem3.Text = "Copy";
			treeNodeToolStripMenuItem3.Click += ToolStripMenuItem_Export_Click;
			mnuAllocate2.Items.Add(treeNodeToolStripMenuItem3);
			TreeNodeToolStripMenuItem treeNodeToolStripMenuItem4 = new TreeNodeToolStripMenuItem();
			treeNodeToolStripMenuItem4.Target = node;
			treeNodeToolStripMenuItem4.Text = "Paste";
			treeNodeToolStripMenuItem4.Click += ToolStripMenuItem_Import_Click;
			_ = Clipboard.ContainsText();
			treeNodeToolStripMenuItem4.Enabled = true;
			mnuAllocate2.Items.Add(treeNodeToolStripMenuItem4);
			// The root keeps Paste, so something can still be pasted into it while it cannot
			// itself be copied.
			if (node.Text == "Modules (Configuration)")
			{
				mnuAllocate2.Items.Remove(treeNodeToolStripMenuItem3);
			}
			else if (node.GetModule().ParentModule != null && node.GetModule() != null && (node.GetModule().ParentModule.moduleType == 6 || node.GetModule().moduleType == 26))
			{
				mnuAllocate2.Items.Remove(treeNodeToolStripMenuItem3);
				mnuAllocate2.Items.Remove(treeNodeToolStripMenuItem4);
			}
			// This parent item is only added to the menu when the loop below gave it at least one
			// child.
			TreeNodeToolStripMenuItem item = new TreeNodeToolStripMenuItem
			{
				Target = node,
				Text = "Add module to collection"
			};
			// Every type 37 module is offered as a collection target, sorted by friendly name.
			// Each entry's Tag holds that collection's tree node, which the click handler reads
			// back to move the clicked node under it at index 0.
			foreach (Module item2 in from x in modules.Where((Module x) => x.moduleType == 37)
									 orderby x.FriendlyName
									 select x)
			{
				TreeNodeToolStripMenuItem collectionItem = new TreeNodeToolStripMenuItem
				{
					Target = node,
					Text = item2.FriendlyName ?? item2.moduleName,
					Tag = item2.TreeNode
				};
				// The handler captures node and this iteration's collectionItem, so each entry
				// moves the node into its own collection.
				collectionItem.Click += delegate
				{
					moveModuleNodeToNode(node, collectionItem.Tag as TreeNode, 0);
				};
				// Controllers, controller sub-modules and additional controllers get no collection
				// entries. For these nodes the parent item stays empty and is therefore never
				// shown.
				if (node.GetModule().moduleClassNum != ModuleClassEnum.Controllers && node.GetModule().moduleClassNum != ModuleClassEnum.ControllerSubModule && node.GetModule().moduleClassNum != ModuleClassEnum.AdditionalControllers)
				{
					item.DropDownItems.Add(collectionItem);
				}
			}
			if (item.DropDownItems.Count > 0)
			{
				mnuAllocate2.Items.Add(item);
			}
			TreeNodeToolStripMenuItem treeNodeToolStripMenuItem5 = new TreeNodeToolStripMenuItem();
			treeNodeToolStripMenuItem5.Target = node;
			treeNodeToolStripMenuItem5.Text = "Remove";
			treeNodeToolStripMenuItem5.Click += ToolStripMenuItem_Remove_Click;
			mnuAllocate2.Items.Add(treeNodeToolStripMenuItem5);
			// Items the module supplies itself follow Remove. A null result adds nothing, but an
			// empty non-null sequence still adds a separator.
			IEnumerable<TreeNodeToolStripMenuItem> source = module.RightClickMenus();
			if (source != null)
			{
				mnuAllocate2.Items.Add(new ToolStripSeparator());
				mnuAllocate2.Items.AddRange(source.ToArray());
			}
			if (module.contextMenuItems != null)
			{
				mnuAllocate2.Items.Add(new ToolStripSeparator());
				foreach (ContextMenuItem contextMenuItem in module.contextMenuItems)
				{
					// The lookup result is used without a null check, so every declared entry must
					// resolve to a JSON definition by its type and mode.
					JSONModule moduleByModuleTypeAndMode = TextAsset.GetModuleByModuleTypeAndMode(contextMenuItem.moduleType, contextMenuItem.moduleMode);
					JsonModuleToolStripMenuItem jsonModuleToolStripMenuItem = new JsonModuleToolStripMenuItem();
					jsonModuleToolStripMenuItem.Text = "Add " + moduleByModuleTypeAndMode.moduleName + " " + moduleByModuleTypeAndMode.moduleModeName;
					jsonModuleToolStripMenuItem.JsonModule = moduleByModuleTypeAndMode;
					jsonModuleToolStripMenuItem.Target = node;
					jsonModuleToolStripMenuItem.Click += ToolStripMenuItem_AddModule_Click;
					mnuAllocate2.Items.Add(jsonModuleToolStripMenuItem);
				}
			}
			// Type 6 modules may offer conversion to other modes listed by
			// GetControllerUpgradeOptions for their current mode.
			if (module.moduleType == 6)
			{
				List<ControllerUpgradeOption> controllerUpgradeOptions = GetControllerUpgradeOptions(module.moduleModeNum);
				if (controllerUpgradeOptions.Count > 0)
				{
					// A separator is added only when the menu already ends with a real item, so
					// two separators never sit together.
					if (mnuAllocate2.Items.Count > 0 && !(mnuAllocate2.Items[mnuAllocate2.Items.Count - 1] is ToolStripSeparator))
					{
						mnuAllocate2.Items.Add(new ToolStripSeparator());
					}
					TreeNodeToolStripMenuItem treeNodeToolStripMenuItem6 = new TreeNodeToolStripMenuItem();
					treeNodeToolStripMenuItem6.Target = node;
					treeNodeToolStripMenuItem6.Text = "Convert Controller";
					foreach (ControllerUpgradeOption option in controllerUpgradeOptions)
					{
						// Options whose target mode has no type 6 definition are skipped. If none
						// remain, Convert Controller is left out entirely.
						if (TextAsset.GetModuleByModuleTypeAndMode(6, option.ModeNum) != null)
						{
							ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem();
							toolStripMenuItem.Text = option.DisplayName;
							toolStripMenuItem.Tag = option.ModeNum;
							// The mode number travels in Tag and is unboxed with an int cast, so
							// Tag must hold an int.
							toolStripMenuItem.Click += delegate(object sender, EventArgs e)
							{
								int num = (int)(sender as ToolStripMenuItem).Tag;
								ConvertController(module, num);
							};
							treeNodeToolStripMenuItem6.DropDownItems.Add(toolStripMenuItem);
						}
					}
					if (treeNodeToolStripMenuItem6.DropDownItems.Count > 0)
					{
						mnuAllocate2.Items.Add(treeNodeToolStripMenuItem6);
					}
				}
			}
		}
		else if (node is ConsumerTreeNode)
		{
			// BuildMenu takes a list. It uses element 0 to build connection entries and hands the
			// whole list to swap entries.
			List<Config> consumer = new List<Config> { (node as ConsumerTreeNode).Consumer };
			{
				// Controllers come first, sorted by module name, with no leading separator.
				foreach (Module item3 in from x in modules.Where((Module x) => x.moduleClassNum == ModuleClassEnum.Controllers)
										 orderby x.moduleName
										 select x)
				{
					System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2 = BuildMenu(item3, consumer, swapInputFlag: false);
					if (toolStripMenuItem2 != null)
					{
						mnuAllocate2.Items.Add(toolStripMenuItem2);
					}
				}
			}
			// flag adds the separator before the additional controllers once, and only after one
			// of them has produced an entry. It is reset and reused the same way for areas.
			bool flag = false;
			foreach (Module item4 in from x in modules.Where((Module x) => x.moduleClassNum == ModuleClassEnum.AdditionalControllers)
									 orderby x.moduleName
									 select x)
			{
				System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3 = BuildMenu(item4, consumer, swapInputFlag: false);
				if (toolStripMenuItem3 != null)
				{
					if (!flag)
					{
						mnuAllocate2.Items.Add(new ToolStripSeparator());
					}
					mnuAllocate2.Items.Add(toolStripMenuItem3);
					flag = true;
				}
			}
			// Global output functions sit under one Output Functions submenu, which is added with
			// its separator only when it has entries.
			IOrderedEnumerable<Module> source2 = from x in modules.Where((Module x) => x.moduleClassNum == ModuleClassEnum.GlobalOutputFunction)
												 orderby x.moduleName
												 select x;
			{
				ToolStripMenuItem toolStripMenuItem4 = new ToolStripMenuItem("Output Functions");
				foreach (Module item5 in source2)
				{
					System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5 = BuildMenu(item5, consumer, swapInputFlag: false);
					if (toolStripMenuItem5 != null)
					{
						toolStripMenuItem4.DropDownItems.Add(toolStripMenuItem5);
					}
				}
				if (toolStripMenuItem4.DropDownItems.Count > 0)
				{
					mnuAllocate2.Items.Add(new ToolStripSeparator());
					mnuAllocate2.Items.Add(toolStripMenuItem4);
				}
			}
			IOrderedEnumerable<Module> source3 = from x in modules.Where((Module x) => x.moduleClassNum == ModuleClassEnum.Area)
												 orderby x.moduleName
												 select x;
			flag = false;
			foreach (Module item6 in source3)
			{
				System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6 = BuildMenu(item6, consumer, swapInputFlag: false);
				if (toolStripMenuItem6 != null)
				{
					if (!flag)
					{
						mnuAllocate2.Items.Add(new ToolStripSeparator());
					}
					mnuAllocate2.Items.Add(toolStripMenuItem6);
					flag = true;
				}
			}
			{
				// Modules By Type is appended only when the menu already holds something, and its
				// groups are filled in afterwards.
				ToolStripMenuItem toolStripMenuItem7 = new ToolStripMenuItem("Modules By Type");
				toolStripMenuItem7.Image = TreeviewIcons.Images[getIconIndex("ConfigRoot")];
				if (mnuAllocate2.Items.Count > 0)
				{
					mnuAllocate2.Items.Add(toolStripMenuItem7);
				}
				// Non-controller modules are grouped by moduleType and ordered by the first
				// module's name. A group is labelled with that name, or "Type N" when it is null,
				// e.g. key 12 gives "Type 12".
				foreach (IGrouping<int, Module> item7 in from g in modules.Where((Module x) => x.moduleClassNum != ModuleClassEnum.Controllers).GroupBy((Module m) => m.moduleType)
														 orderby g.First().moduleName
														 select g)
				{
					ToolStripMenuItem toolStripMenuItem8 = new ToolStripMenuItem(item7.First().moduleName ?? $"Type {item7.Key}");
					foreach (Module item8 in from m in item7
											 orderby m.FriendlyName
											 select m)
					{
						System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9 = BuildMenu(item8, consumer, swapInputFlag: false);
						if (toolStripMenuItem9 != null)
						{
							toolStripMenuItem8.DropDownItems.Add(toolStripMenuItem9);
						}
					}
					if (toolStripMenuItem8.DropDownItems.Count > 0)
					{
						toolStripMenuItem7.DropDownItems.Add(toolStripMenuItem8);
					}
				}
				ToolStripMenuItem toolStripMenuItem10 = new ToolStripMenuItem("Collections");
				toolStripMenuItem10.Image = TreeviewIcons.Images[getIconIndex("ConfigRoot")];
				// Collections (type 37) are listed again under their own submenu and built through
				// BuildMenu like every other module.
				foreach (Module item9 in from m in modules.Where((Module x) => x.moduleClassNum != ModuleClassEnum.Controllers && x.moduleType == 37)
										 orderby m.FriendlyName
										 select m)
				{
					System.Windows.Forms.ToolStripMenuItem toolStripMenuItem11 = BuildMenu(item9, consumer, swapInputFlag: false);
					if (toolStripMenuItem11 != null)
					{
						toolStripMenuItem10.DropDownItems.Add(toolStripMenuItem11);
					}
				}
				if (toolStripMenuItem10.DropDownItems.Count > 0)
				{
					mnuAllocate2.Items.Add(toolStripMenuItem10);
				}
			}
		}
		else if (node is ConnectionTreeNode)
		{
			// Connection nodes always get Remove. Invert is added only when the connection's
			// consumer is list-typed; typeEnum is read with .Value, so it must hold a value.
			TreeNodeToolStripMenuItem treeNodeToolStripMenuItem7 = new TreeNodeToolStripMenuItem();
			treeNodeToolStripMenuItem7.Target = node;
			treeNodeToolStripMenuItem7.Text = "Remove";
			treeNodeToolStripMenuItem7.Click += ToolStripMenuItem_Remove_Click;
			mnuAllocate2.Items.Add(treeNodeToolStripMenuItem7);
			if ((node as ConnectionTreeNode).Connection.consumer.typeEnum.Value == DataTypeEnum.consumerList)
			{
				mnuAllocate2.Items.Add(new ToolStripSeparator());
				TreeNodeToolStripMenuItem treeNodeToolStripMenuItem8 = new TreeNodeToolStripMenuItem();
				treeNodeToolStripMenuItem8.Target = node;
				treeNodeToolStripMenuItem8.Text = "Invert";
				treeNodeToolStripMenuItem8.Click += ToolStripMenuItem_Invert_Click;
				mnuAllocate2.Items.Add(treeNodeToolStripMenuItem8);
			}
		}
		else
		{
			if (node == null)
			{
				return;
			}
			TreeNodeToolStripMenuItem treeNodeToolStripMenuItem9 = new TreeNodeToolStripMenuItem();
			treeNodeToolStripMenuItem9.Target = node;
			treeNodeToolStripMenuItem9.Text = "Paste";
			treeNodeToolStripMenuItem9.Click += ToolStripMenuItem_ImportController_Click;
			// Any other node kind gets just one item: a controller-import Paste, offered only when
			// the node's text is "controller" in any letter case.
			if (node.Text.ToLower() == "controller")
			{
				mnuAllocate2.Items.Add(treeNodeToolStripMenuItem9);
			}
		}
		// The menu is shown even when no items were added.
		mnuAllocate2.Show(tvDevice, new Point(X, Y));
	}

	/// <summary>
	/// Returns a submenu for module: child submenus (list), then a separator, then the module's own
	/// entries (list3), or null when nothing remains. swapInputFlag replaces connection entries
	/// with Swap Input entries on type 3 modules; moduleFrom is only forwarded to those.
	/// </summary>
	private System.Windows.Forms.ToolStripMenuItem BuildMenu(Module module, List<Config> consumer, bool swapInputFlag = false, Module moduleFrom = null)
	{
		List<System.Windows.Forms.ToolStripMenuItem> list = new List<System.Windows.Forms.ToolStripMenuItem>();
		if (module.Children != null)
		{
			// list2 is a working copy of the children. Children claimed by the button or IO passes
			// are removed from it, so the last loop only sees the leftovers.
			List<Module> list2 = new List<Module>(module.Children);
			if (module.buttonDetails != null)
			{
				// The Button setting picks which buttonDetails entry applies. If it is missing or
				// not numeric, 0 is used; for example, "2" selects buttonDetails[2].
				string text = module.Settings?.FirstOrDefault((Config x) => x.name == "Button")?.value;
				if (text == null)
				{
					text = "0";
				}
				if (!int.TryParse(text, out var result))
				{
					result = 0;
				}
				ButtonDetails buttonDetails = module.buttonDetails[result];
				foreach (Module item in module.Children.Where((Module x) => x.moduleClassNum == ModuleClassEnum.Switches))
				{
					// The mask at the switch's hardwareIndex is parsed as hex after stripping a 0x
					// prefix in either case; a value that will not parse counts as 0. For example,
					// index 3 with mask "0x000C" gives 12 & 8 = 8, so that switch is included.
					if (((ushort.TryParse(buttonDetails.mask[item.hardwareIndex].ToUpper().Replace("0X", ""), System.Globalization.NumberStyles.HexNumber, null, out var result2) ? result2 : 0) & (1 << item.hardwareIndex)) > 0)
					{
						// Switch children are built with the default arguments, so swapInputFlag
						// and moduleFrom are not carried into them.
						System.Windows.Forms.ToolStripMenuItem toolStripMenuItem = BuildMenu(item, consumer);
						if (toolStripMenuItem != null)
						{
							list.Add(toolStripMenuItem);
						}
					}
					// Every switch child is removed from list2, whether or not its bit was set, so
					// the final loop never adds it again.
					list2.Remove(item);
				}
			}
			if (module.ioDetails != null)
			{
				foreach (DeviceIO ioD in module.ioDetails)
				{
					// Each IO entry takes the first remaining child with the same access value.
					// Once built, that child is removed, so a later IO entry cannot claim it.
					Module module2 = list2.FirstOrDefault((Module x) => x.deviceIO.access == ioD.access);
					// In swap mode, only type 3 children are followed here.
					if (module2 != null && (!swapInputFlag || module2.moduleType == 3))
					{
						// A category such as "A|B" builds the submenu path A > B, reusing items
						// already there with the same text. An empty segment ends the path, so an
						// empty category adds the child menu directly.
						string[] hier = ioD.category.Split('|');
						System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2 = null;
						System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3 = null;
						for (var i = 0; i < hier.Length; i++)
						{
							if (hier[i] == "")
							{
								break;
							}
							System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4 = null;
							// j copies i so the lambdas below capture this iteration's index
							// rather than the loop variable.
							var j = i;
							if (j == 0)
							{
								toolStripMenuItem4 = list.FirstOrDefault((System.Windows.Forms.ToolStripMenuItem x) => x.Text == hier[j]);
							}
							else
							{
								if (toolStripMenuItem2 != null)
								{
									toolStripMenuItem4 = toolStripMenuItem2.DropDownItems.OfType<System.Windows.Forms.ToolStripMenuItem>().FirstOrDefault((System.Windows.Forms.ToolStripMenuItem x) => x.Text == hier[j]);
								}
							}
							if (toolStripMenuItem4 != null)
							{
								// When the top level already exists in list, toolStripMenuItem3
								// stays null, so only newly created tops are added to list below.
								toolStripMenuItem2 = toolStripMenuItem4;
								continue;
							}
							System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem(hier[j]);
							if (toolStripMenuItem2 != null)
							{
								toolStripMenuItem2.DropDownItems.Add(toolStripMenuItem5);
							}
							else
							{
								toolStripMenuItem3 = toolStripMenuItem5;
							}
							toolStripMenuItem2 = toolStripMenuItem5;
						}
						System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6 = BuildMenu(module2, consumer, swapInputFlag, moduleFrom);
						// A child that yields nothing is dropped, and a top-level wrapper created
						// for it is never added to list.
						if (toolStripMenuItem6 == null)
						{
							list2.Remove(module2);
							continue;
						}
						if (toolStripMenuItem2 != null)
						{
							toolStripMenuItem2.DropDownItems.Add(toolStripMenuItem6);
						}
						else
						{
							toolStripMenuItem3 = toolStripMenuItem6;
						}
						if (toolStripMenuItem3 != null)
						{
							list.Add(toolStripMenuItem3);
						}
						list2.Remove(module2);
					}
				}
			}
			foreach (Module item2 in list2)
			{
				// Type 11 children of type 6 modules are never offered from the leftover pass.
				if (module.moduleType != 6 || item2.moduleType != 11)
				{
					// In swap mode, leftovers are followed only when the parent module itself is
					// type 3.
					if (swapInputFlag && module.moduleType != 3)
					{
						continue;
					}
					System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7 = BuildMenu(item2, consumer, swapInputFlag, moduleFrom);
					if (toolStripMenuItem7 != null)
					{
						list.Add(toolStripMenuItem7);
					}
				}
			}
		}
		List<System.Windows.Forms.ToolStripMenuItem> list3 = new List<System.Windows.Forms.ToolStripMenuItem>();
		if (module.Configs != null)
		{
			// The Base Colour setting is parsed as a conpoint ID in CANLib. Settings and that
			// setting are dereferenced directly, so both must exist on type 27 modules.
			if (module.moduleType == 27 && !swapInputFlag)
			{
				if (int.TryParse(module.Settings.FirstOrDefault((Config x) => x.name == "Base Colour").value, out var conPntId))
				{
					canlib_conpoint canlib_conpoint = Globals.CANLib.conpoints.FirstOrDefault((canlib_conpoint x) => x.ID == conPntId);
					if (canlib_conpoint != null)
					{
						// Only configs below CustomAnimationInputAttribute are used. Each is
						// matched to the conpoint function whose ID equals the attribute's numeric
						// value, and configs without a match produce no entry.
						foreach (Config config in module.Configs.Where((Config x) => x.numAttribute < enumNumAttribute.CustomAnimationInputAttribute))
						{
							canlib_const canlib_const = canlib_conpoint.Functions.FirstOrDefault((canlib_const x) => x.ID == (int)config.numAttribute);
							if (canlib_const != null)
							{
								Color color = Color.Black;
								// Notes starting with "*" show orange and "!" show red, otherwise
								// black. The markers and spaces are trimmed for the tooltip, so "!
								// Check wiring" becomes "Check wiring".
								if (canlib_const.Notes?.StartsWith("*") ?? false)
								{
									color = Color.Orange;
								}
								else if (canlib_const.Notes?.StartsWith("!") ?? false)
								{
									color = Color.Red;
								}
								ConnectionToolStripMenuItem connectionToolStripMenuItem = new ConnectionToolStripMenuItem();
								connectionToolStripMenuItem.Text = (string.IsNullOrEmpty(canlib_const.Name) ? config.name : canlib_const.Name);
								connectionToolStripMenuItem.producer = config;
								connectionToolStripMenuItem.consumer = consumer[0];
								connectionToolStripMenuItem.Click += ToolStripMenuItem_AddConnection_Click;
								connectionToolStripMenuItem.ForeColor = color;
								connectionToolStripMenuItem.ToolTipText = canlib_const.Notes?.TrimStart('*', '!', ' ');
								connectionToolStripMenuItem.Image = TreeviewIcons.Images[getIconIndex(config.typeEnum.Value)];
								list3.Add(connectionToolStripMenuItem);
							}
						}
					}
				}
			}
			else if (swapInputFlag)
			{
				// Swap mode gives type 3 modules that have Configs a single Swap Input entry,
				// carrying the consumer list, moduleFrom and this module to the click handler.
				if (module.moduleType == 3)
				{
					SwapToolStripMenuItem swapToolStripMenuItem = new SwapToolStripMenuItem();
					swapToolStripMenuItem.Text = "Swap Input";
					swapToolStripMenuItem.producerFrom = consumer;
					swapToolStripMenuItem.ModuleFrom = moduleFrom;
					swapToolStripMenuItem.ModuleTo = module;
					swapToolStripMenuItem.Click += ToolStripMenuItem_Swap_Click;
					list3.Add(swapToolStripMenuItem);
				}
			}
			else
			{
				// Only producers of the type paired with the input being linked are offered, so
				// incompatible links never appear. consumer must hold at least one entry.
				List<Config> list4 = module.Configs.Where((Config x) => x.typeEnum == consumer[0].typeEnum.GetProducerPair()).ToList();
				if (consumer[0].parentModule.moduleType == 59)
				{
					if (consumer[0].parentModule.moduleModeNum == 0)
					{
						list4.Remove(list4.Where((Config x) => x.numAttribute == enumNumAttribute.StatusAttribute));
					}
					else if (consumer[0].parentModule.moduleModeNum == 1)
					{
						list4.Remove(list4.Where((Config x) => x.numAttribute == enumNumAttribute.StatusAttributePDA));
					}
				}
				{
					foreach (Config item3 in list4)
					{
						ConnectionToolStripMenuItem connectionToolStripMenuItem2 = new ConnectionToolStripMenuItem();
						connectionToolStripMenuItem2.Text = item3.name;
						connectionToolStripMenuItem2.producer = item3;
						connectionToolStripMenuItem2.consumer = consumer[0];
						connectionToolStripMenuItem2.Click += ToolStripMenuItem_AddConnection_Click;
						connectionToolStripMenuItem2.Image = TreeviewIcons.Images[getIconIndex(item3.typeEnum.Value)];
						// The tooltip is the last '|' segment of help, e.g. "Group|Text" gives
						// "Text". help must not be null.
						connectionToolStripMenuItem2.ToolTipText = item3.help.Split('|').Last();
						list3.Add(connectionToolStripMenuItem2);
					}
				}
			}
		}
		// Modules of any other class that contributed nothing return null, so their parent leaves
		// them out.
		if (module.moduleClassNum != ModuleClassEnum.Area && module.moduleClassNum != ModuleClassEnum.Controllers && module.moduleClassNum != ModuleClassEnum.AdditionalControllers && list.Count == 0 && list3.Count == 0)
		{
			return null;
		}
		ToolStripMenuItem toolStripMenuItem8 = new ToolStripMenuItem();
		// The label is the friendly name by default. Type 6 uses the mode name, type 16 the module
		// name, and types 11, 45 and 25 the Friendly Name setting, which must exist.
		toolStripMenuItem8.Text = module.FriendlyName;
		toolStripMenuItem8.Tag = module;
		toolStripMenuItem8.Image = TreeviewIcons.Images[getIconIndex(module.moduleIcon)];
		if (module.moduleType == 6)
		{
			toolStripMenuItem8.Text = module.moduleModeName;
		}
		if (module.moduleType == 16)
		{
			toolStripMenuItem8.Text = module.moduleName;
		}
		if (module.moduleType == 11 || module.moduleType == 45 || module.moduleType == 25)
		{
			toolStripMenuItem8.Text = module.Settings.Find((Config x) => x.name == "Friendly Name").value;
		}
		toolStripMenuItem8.DropDownItems.AddRange(list.ToArray());
		// The separator appears only when both child submenus and own entries exist.
		if (list.Count > 0 && list3.Count > 0)
		{
			toolStripMenuItem8.DropDownItems.Add(new ToolStripSeparator());
		}
		toolStripMenuItem8.DropDownItems.AddRange(list3.ToArray());
		// Areas and controllers that passed the earlier check still return null when they ended up
		// with no entries.
		if (toolStripMenuItem8.DropDownItems.Count == 0)
		{
			return null;
		}
		return toolStripMenuItem8;
	}
}
