/*
 * Converts between the JSON forms of modules and settings and their working Module and Config
 * objects, deep-copies working modules, and rebuilds WinForms tree nodes so that each
 * ModuleTreeNode holds a fresh module. The tree-node cloning walks the nodes depth first and keeps
 * the static Parent field pointing at the module that should receive the modules found under the
 * current node. Settings and Configs always get new lists, and each new Config points back at its
 * new owner through parentModule. The file also holds helpers for module ancestry and limits,
 * producer and consumer data types, availability of settings, numeric string parsing, tree
 * traversal and array slicing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    public static class frmConfigExtensions
    {
        /// <summary>
        /// Module that receives child modules during a CloneToModuleTreeNode walk. It is shared by
        /// every call, so each walk saves it before descending into child nodes and restores it
        /// after each one.
        /// </summary>
        private static Module Parent = null;

        /// <summary>
        /// Settings and Configs are rebuilt into separate new lists, each empty when the JSON side
        /// is null, and each entry's parentModule is set to the new module. When isCopy is true,
        /// each config keeps its stored value. When it is false or null, the value is reset to the
        /// preset.
        /// </summary>
        public static Module CloneToModule(this JSONModule jsonMod, ModuleCollection modules, bool? isCopy = false)
        {
            Module mod = new Module
            {
                moduleName = jsonMod.moduleName,
                moduleType = jsonMod.moduleType,
                moduleModeNum = jsonMod.moduleModeNum,
                moduleModeName = jsonMod.moduleModeName,
                moduleClassName = jsonMod.moduleClassName,
                moduleModeHelp = jsonMod.moduleModeHelp,
                moduleIcon = jsonMod.moduleIcon,
                displayOrder = jsonMod.displayOrder,
                ID = jsonMod.id,
                parent = jsonMod.parent,
                userLevel = jsonMod.userLevel,
                moduleVersion = jsonMod.moduleVersion,
                loggingModule = jsonMod.loggingModule,
                linkGroup = jsonMod.linkGroup,
                logTypes = jsonMod.logTypes,
                ioDetails = jsonMod.ioDetails,
                moduleLimits = jsonMod.moduleLimits ,
                moduleConnections = jsonMod.moduleConnections,
                buttonDetails = jsonMod.buttonDetails ,
                contextMenuItems =jsonMod.contextMenuItems ,
                existingModuleConnections = jsonMod.existingModuleConnections,
                visConditions =jsonMod.visConditions ,
                canInterface = jsonMod.canInterface,
                outputCombinations = jsonMod.outputCombinations
            };
            // Set before any config is converted, so the new module already knows the collection
            // passed to GetTypeValueObject.
            mod.Modules = modules;
            List<Config> configs = new List<Config>();
            if (jsonMod.Settings != null)
            {
                    
                foreach (var config in jsonMod.Settings)
                {
                    if (isCopy == true)
                    {
                        Config conf = CloneToConfig(config, modules, isCopy);
                        conf.parentModule = mod;
                        configs.Add(conf);
                    }
                    else
                    {
                        Config conf = CloneToConfig(config,modules );
                        conf.parentModule = mod;
                        configs.Add(conf);
                    }
                }
            }
            mod.Settings = configs;
            // A new list is needed here because mod.Settings still holds the previous one.
            configs = new List<Config>();

            if (jsonMod.Configs != null)
            {
                foreach (var config in jsonMod.Configs)
                {
                    if (isCopy == true)
                    {
                        Config conf = CloneToConfig(config, modules, isCopy);
                        conf.parentModule = mod;
                        configs.Add(conf);
                    }
                    else
                    {
                        Config conf = CloneToConfig(config, modules);
                        conf.parentModule = mod;
                        configs.Add(conf);
                    }
                }
            }
            mod.Configs = configs;
            return mod;
        }

        /// <summary>
        /// Discards the loaded value: value is overwritten with preset before valueObject is built.
        /// For example, preset "0" and value "5" leave the config holding "0".
        /// </summary>
        public static Config CloneToConfig(this JSONConfig jsonConf, ModuleCollection modules )
        {
            Config conf = new Config
            {
                ID = jsonConf.id ,
                parent = jsonConf.parent,
                name =jsonConf.name ,
                help = jsonConf.help ,
                userLevel = jsonConf.userLevel,
                conditions = jsonConf.conditions ,
                type = jsonConf.type,
                preset = jsonConf.preset ,
                value = jsonConf.value ,
                max =jsonConf.max ,
                min = jsonConf.min,
                units = jsonConf.units ,
                enumPairs = jsonConf.enumPairs ,
                settingVisibility = jsonConf.settingVisibility,
                visConditions = jsonConf.visConditions,
            };
            conf.value = conf.preset;
            conf.valueObject = conf.GetTypeValueObject(modules, null);
            return conf;
        }
        /// <summary>
        /// Keeps jsonConf.value as loaded and builds valueObject from it. Used when copying modules
        /// whose current values must survive.
        /// </summary>
        public static Config CloneToConfig(this JSONConfig jsonConf, ModuleCollection modules,bool? keepValue)
        {
            Config conf = new Config
            {
                ID = jsonConf.id,
                parent = jsonConf.parent,
                name = jsonConf.name,
                help = jsonConf.help,
                userLevel = jsonConf.userLevel,
                conditions = jsonConf.conditions,
                type = jsonConf.type,
                preset = jsonConf.preset,
                value = jsonConf.value,
                max = jsonConf.max,
                min = jsonConf.min,
                units = jsonConf.units,
                enumPairs = jsonConf.enumPairs,
                settingVisibility = jsonConf.settingVisibility,
                visConditions = jsonConf.visConditions
            };
            conf.valueObject = conf.GetTypeValueObject(modules, null);
            return conf;
        }

        /// <summary>
        /// A null Settings or Configs list on the module stays null in the JSON form, through the
        /// null-conditional operators.
        /// </summary>
        public static JSONModule ToJSONModule(this Module module)
        {
            JSONModule mod = new JSONModule
            {
                moduleName = module.moduleName,
                moduleType = module.moduleType,
                moduleModeNum = module.moduleModeNum,
                moduleModeName = module.moduleModeName,
                moduleClassName = module.moduleClassName,
                moduleModeHelp = module.moduleModeHelp,
                moduleIcon = module.moduleIcon,
                displayOrder = module.displayOrder,
                id = module.ID,
                parent = module.parent,
                userLevel = module.userLevel,
                moduleVersion = module.moduleVersion,
                loggingModule = module.loggingModule,
                canInterface = module.canInterface,
                linkGroup = module.linkGroup,
                logTypes = module.logTypes,
                ioDetails = module.ioDetails,
                moduleLimits = module.moduleLimits,
                moduleConnections = module.moduleConnections,
                buttonDetails = module.buttonDetails,
                contextMenuItems = module.contextMenuItems,
                existingModuleConnections = module.existingModuleConnections,
                visConditions = module.visConditions,
                outputCombinations = module.outputCombinations
            };
            mod.Settings = module.Settings?.Select(c=>c.ToJSONConfig()).ToList();
            mod.Configs = module.Configs?.Select(c=>c.ToJSONConfig()).ToList();
            
            return mod;
        }
       
        /// <summary>
        /// The saved value comes from valueObject when one exists, so edits made through
        /// valueObject win over the raw value string. The raw value is used only when valueObject
        /// is null.
        /// </summary>
        public static JSONConfig ToJSONConfig(this Config config)
        {
            return new JSONConfig
            {
                id = config.ID,
                parent = config.parent,
                name = config.name,
                help = config.help,
                userLevel = config.userLevel,
                conditions = config.conditions,
                type = config.type,
                preset = config.preset,
                value = config.valueObject?.ToString() ?? config.value,
                max = config.max,
                min = config.min,
                units = config.units,
                enumPairs = config.enumPairs,
                settingVisibility = config.settingVisibility,
                visConditions = config.visConditions
            };
        }


        /// <summary>
        /// Copies the module recursively: settings and configs are cloned one by one and
        /// re-parented to the copy, and each child module is cloned and attached with AddChild.
        /// TreeNode is copied from the source, so the copy refers to the original's node until a
        /// caller reassigns it.
        /// </summary>
        public static Module Clone(this Module mod)
        {
            Module module = new Module
            {
                TreeNode = mod.TreeNode,
                moduleName= mod.moduleName,
                moduleType = mod.moduleType,
                moduleModeNum= mod.moduleModeNum ,
                moduleModeName = mod.moduleModeName,
                moduleClassName = mod.moduleClassName,
                moduleModeHelp = mod.moduleModeHelp,
                moduleIcon = mod.moduleIcon,
                moduleVersion = mod.moduleVersion,
                displayOrder = mod.displayOrder,
                ID =mod.ID ,
                parent = mod.parent ,
                userLevel = mod.userLevel ,
                deviceType = mod.deviceType,
                loggingModule = mod.loggingModule,
                linkGroup = mod.linkGroup,
                logTypes =mod.logTypes ,
                ioDetails = mod.ioDetails,
                moduleLimits = mod.moduleLimits,
                moduleConnections = mod.moduleConnections,
                buttonDetails = mod.buttonDetails,
                outputCombinations = mod.outputCombinations
            };
            List<Config> configs = new List<Config>(); 
            if (mod.Settings != null)
            {
                foreach (var c in mod.Settings)
                {
                    Config conf = c.Clone();
                    conf.parentModule = module;
                    configs.Add(conf);
                }
            }
            module.Settings = configs ;
            // A fresh list is needed here so Configs does not share the list just given to
            // Settings.
            configs = new List<Config>();
            if (mod.Configs != null)
            {
                foreach (var c in mod.Configs)
                {
                    Config conf = c.Clone();
                    conf.parentModule = module;
                    configs.Add(conf);
                }
            }
            module.Configs = configs ;

            if (mod.Children != null)
            {
                foreach (var c in mod.Children)
                {
                    Module child = c.Clone();
                    module.AddChild(child);
                }
            }
            return module;
        }
        /// <summary>
        /// enumPairs is cloned per element, and valueObject is replaced by its own Clone whenever
        /// it is not null. A null valueObject stays null.
        /// </summary>
        public static Config Clone(this Config conf)
        {
            Config config = new Config
            {
                ID = conf.ID ,
                parent = conf .parent,
                name = conf.name ,
                help = conf.help ,
                units = conf.units ,
                typeEnum = conf.typeEnum ,
                preset = conf.preset,
                value = conf.value ,
                conditions = conf.conditions ,
                userLevel = conf.userLevel,
                management = conf.management ,
                max = conf.max,
                min = conf.min ,
                settingVisibility = conf.settingVisibility ,
                visConditions = conf.visConditions ,
                enumPairs = conf.enumPairs?.Select(ep=>ep.Clone() ).ToList(),
                valueObject = conf.valueObject
            };
            if (conf.valueObject != null)
            {
                config.valueObject = conf.valueObject.Clone();
            }
            return config;
        }

        /// <summary>
        /// Rebuilds a node tree. JSON module nodes go to the other overload, module nodes get a
        /// cloned module, and any other node is copied by text, images, name and the same Tag
        /// object. Modules under a plain node are attached to whatever Parent was when this call
        /// began.
        /// </summary>
        public static TreeNode CloneToModuleTreeNode(this TreeNode node)
        {
            TreeNode newNode = null;
            if (node is JsonModuleTreeNode)
            {
                // Passes a null ModuleCollection, so the converted module and its configs see no
                // collection.
                return  ((node as JsonModuleTreeNode)).CloneToModuleTreeNode(null);
            }else   if (node is ModuleTreeNode)
            {
                // Images and Tag are taken straight from the source node. The module is
                // deep-cloned and then pointed back at this new node.
                newNode = new ModuleTreeNode(node.Text, node.ImageIndex, node.SelectedImageIndex)
                {
                    Name = node.Name,
                    Tag = node.Tag,
                    Module = (node as ModuleTreeNode).Module.Clone()
                };
                (newNode as ModuleTreeNode).Module.TreeNode = newNode;
                // The children brought along by Clone are dropped so that the loop at the end
                // re-adds each child's module from its own cloned node. That way every child
                // module refers to its new tree node.
                Parent = (newNode as ModuleTreeNode).Module;
                // The child modules come back from the node walk below, each with its own node.
                foreach (Module child in Parent.Children)
                    Parent.RemoveChild(child);



            }
            else
            {
                newNode = new TreeNode(node.Text, node.ImageIndex, node.SelectedImageIndex)
                {
                    Name = node.Name,
                    Tag = node.Tag
                };
            }
            // Saved locally because each recursive call below overwrites the shared Parent.
            Module parent = Parent;
            foreach (TreeNode n in node.Nodes)
            {
                TreeNode n2 = n.CloneToModuleTreeNode();
                // A child's own walk sets Parent to its module; later siblings belong here.
                Parent = parent;
                newNode.Nodes.Add(n2);
                if (n2 is ModuleTreeNode)
                {
                    // Only module nodes contribute modules. Plain child nodes are added to the
                    // tree but give Parent no child.
                    Parent.AddChild((n2 as ModuleTreeNode).Module);
                }
            }
            return newNode;
        }

        /// <summary>
        /// Converts the node's JSON module with isCopy false, so every setting and config starts at
        /// its preset, then rebuilds the child nodes. Module children found under them are attached
        /// to this node's module.
        /// </summary>
        public static ModuleTreeNode CloneToModuleTreeNode(this JsonModuleTreeNode node, ModuleCollection modules)
        {
            ModuleTreeNode newNode = null;

            newNode = new ModuleTreeNode(node.Text, node.ImageIndex, node.SelectedImageIndex)
            {
                Name = node.Name,
                Tag = node.Tag,
                Module = node.Module.CloneToModule(modules, false)
            };
            newNode.Module.TreeNode = newNode;
            Parent = newNode.Module;
            foreach (TreeNode n in node.Nodes)
            {
                TreeNode n2 = n.CloneToModuleTreeNode();
                // Restores Parent after the recursive call, which may have set it to a child's
                // module.
                Parent = newNode.Module;
                newNode.Nodes.Add(n2);
                if (n2 is ModuleTreeNode)
                {
                    Parent.AddChild((n2 as ModuleTreeNode).Module);
                }
            }
            return newNode;
        }

        /// <summary>
        /// Counts the module itself: it returns true when this module, or any ancestor up to the
        /// root, has the given class.
        /// </summary>
        public static bool IsDescendantOf(this Module module, ModuleClassEnum moduleClass)
        {
            if (module.moduleClassNum == moduleClass) return true;
            if (module.ParentModule == null) return false;
            return module.ParentModule.IsDescendantOf(moduleClass);
        }

        /// <summary>
        /// Compares the integer moduleType against the enum value, checking this module first and
        /// then each ancestor in turn.
        /// </summary>
        public static bool IsDescendantOf(this Module module, ModuleTypeEnum moduleType)
        {
            if (module.moduleType == (int)moduleType ) return true;
            if (module.ParentModule == null) return false;
            return module.ParentModule.IsDescendantOf(moduleType);
        }

        /// <summary>
        /// Counts matching modules at every depth below the module, without the module itself. For
        /// example, a matching child with one matching grandchild gives 2.
        /// </summary>
        public static int DescendantCount(this Module module, Predicate<Module> pred)
        {
            int count = module.Children.Count(x => pred.Invoke(x));
            foreach (var child in module.Children)
            {
                count += child.DescendantCount(pred);
            }
            return count;
        }

        /// <summary>
        /// Finds the limit entry in device.moduleLimits whose parent type and mode and child type
        /// and mode all match this module and its parent. Returns null for a module with no parent
        /// or when no entry matches.
        /// </summary>
        public static ModuleLimits GetLimits(this Module module, Module device)
        {
            if (module.ParentModule == null) return null;


            int prntModType = module.ParentModule.moduleType;
            int prntModMode = module.ParentModule.moduleModeNum;
            int modType = module.moduleType ;
            int modMode = module.moduleModeNum;
            ModuleLimits limit = device.moduleLimits.FirstOrDefault(x =>
                                           x.moduleParentType == prntModType &&
                                           x.moduleParentMode == prntModMode && 
                                           x.moduleChildType == modType &&
                                           x.moduleChildMode == modMode);
            return limit;
        }
        /// <summary>
        /// Maps each consumer data type to the producer type that can feed it. Any other value,
        /// including null and consumerAudio, gives null.
        /// </summary>
        public static DataTypeEnum? GetProducerPair(this DataTypeEnum? type)
        {
            if (!type.HasValue)
                return null;
            switch (type.Value)
            {
                case DataTypeEnum.consumerList: return DataTypeEnum.producer;
                case DataTypeEnum.consumerU32: return DataTypeEnum.producerU32;
                case DataTypeEnum.consumerOli32: return DataTypeEnum.producerOli32;
                case DataTypeEnum.consumerPwm32: return DataTypeEnum.producerPwm32;
                case DataTypeEnum.consumerListAudio: return DataTypeEnum.producerAudio;
                case DataTypeEnum.consumerColour: return DataTypeEnum.producerColour;
                default: return null;
            }
        }

        /// <summary>
        /// Adds the module before its children, depth first, so parents always precede their
        /// descendants in the collection.
        /// </summary>
        public static void AddModulesHierarchialy(this ModuleCollection modules, Module module)
        {
            modules.Add(module);
            foreach (var child in module.Children)
            {
                modules.AddModulesHierarchialy(child);
            }
        }

        /// <summary>
        /// Covers the same six consumer types that GetProducerPair maps.
        /// </summary>
        public static bool IsConsumer(this Config conf)
        {
            if (conf.typeEnum == DataTypeEnum.consumerList ) return true;
            if (conf.typeEnum == DataTypeEnum.consumerU32) return true;
            if (conf.typeEnum == DataTypeEnum.consumerOli32) return true;
            if (conf.typeEnum == DataTypeEnum.consumerPwm32) return true;
            if (conf.typeEnum == DataTypeEnum.consumerListAudio) return true;
            if (conf.typeEnum == DataTypeEnum.consumerColour) return true;
            return false;
        }

        /// <summary>
        /// List consumers allow as many producers as their max string parses to, and the other
        /// consumers allow one. A max that fails to parse gives uint.MaxValue, which the int cast
        /// turns into -1. A non-consumer type gives 0.
        /// </summary>
        public static int maxProducers(this Config consumer)
        {
            switch (consumer.typeEnum)
            {
                case DataTypeEnum.consumerList: return (int)ToUint(consumer.max);
                    case DataTypeEnum.consumerU32:return 1;
                    case DataTypeEnum.consumerOli32: return 1;
                    case DataTypeEnum.consumerPwm32: return 1;
                    case DataTypeEnum.consumerListAudio: return (int)ToUint (consumer.max);
                    case DataTypeEnum.consumerColour: return 1;
            }
            return 0;
        }


        /// <summary>
        /// Each producer type shares a memory type with its matching consumer types. Audio maps
        /// from three types, and any unlisted type gives NotAllocated.
        /// </summary>
        public static MemoryTypes GetConnectionCollectionType(this DataTypeEnum type)
        {
            switch (type)
            {
                case DataTypeEnum.producer:
                case DataTypeEnum.consumerList: return MemoryTypes.Address;
                case DataTypeEnum.producerU32:
                case DataTypeEnum.consumerU32: return MemoryTypes.AddressU32;
                case DataTypeEnum.producerOli32:
                case DataTypeEnum.consumerOli32: return MemoryTypes.AddressOli32;
                case DataTypeEnum.producerPwm32:
                case DataTypeEnum.consumerPwm32: return MemoryTypes.AddressPwm32;
                case DataTypeEnum.producerAudio:
                case DataTypeEnum.consumerAudio:
                case DataTypeEnum.consumerListAudio: return MemoryTypes.AddressListAudio;
                case DataTypeEnum.producerColour:
                case DataTypeEnum.consumerColour:
                    return MemoryTypes.AddressColour;
                default: return MemoryTypes.NotAllocated;
            }
        }
        /// <summary>
        /// Finds the controlling setting in the owner's Settings by matching its ID to this
        /// setting's parent. With no such setting, this one is always available. Otherwise the
        /// parent's value must equal one of the comma-separated conditions after trimming. For
        /// example, conditions "1, 3" and a parent value " 3" give true.
        /// </summary>
        public static bool IsAvailable(this Config setting)
        {
            Config parent = setting.parentModule.Settings.FirstOrDefault(x => x.ID == setting.parent);
            if (parent ==null)
            return true;
            string[] availableValue = setting.conditions.Split(',');
            for(int i=0; i<availableValue.Length; i++)
            {
                availableValue[i] = availableValue[i].Trim();
            }
            return availableValue.Contains(parent.value.Trim());
        }




        /// <summary>
        /// List consumers are checked on the address Value and the other consumers on its Index,
        /// with the type's MaxValue counted as invalid. Any other data type is never valid.
        /// </summary>
        public static bool IsAddressValid(this address addr, DataTypeEnum dataType)
        {
            switch (dataType)
            {
                case DataTypeEnum.consumerList:// List
                    return addr.Value != uint.MaxValue;
                case DataTypeEnum.consumerU32:// U32
                case DataTypeEnum.consumerOli32:// Oli32
                case DataTypeEnum.consumerPwm32:
                case DataTypeEnum.consumerListAudio:
                case DataTypeEnum.consumerColour: return addr.Index != ushort.MaxValue;
               
                default: return false;
            }
        }

        /// <summary>
        /// Returns every node in the view in depth-first order, each node followed by its whole
        /// subtree.
        /// </summary>
        public static IEnumerable<TreeNode> Descendents(this TreeView view)
        {
            List<TreeNode> descendents = new List<TreeNode>();
            foreach (TreeNode node in view.Nodes)
            {
                descendents.Add(node);
                descendents.AddRange(node.Descendents() );
            }
            return descendents;
        }

        /// <summary>
        /// Returns the node's subtree without the node itself, parents before children.
        /// </summary>
        public static IEnumerable<TreeNode> Descendents(this TreeNode node)
        {
            List<TreeNode> descendents =new List<TreeNode>();
            foreach (TreeNode child in node.Nodes )
            {
                descendents.Add(child);
                descendents.AddRange(child.Descendents());

            }
            return descendents;
        }

        /// <summary>
        /// Chooses black or white text by luma. For example, yellow (255, 255, 0) gives about 0.886
        /// and so black, while blue (0, 0, 255) gives 0.114 and so white.
        /// </summary>
        public static Color GetContrastingColor(this Color color)
        {
            int shade = 0;

            // Luma represents the perceived luminance (brightness) of a color (0-1)
            // Calculate the luma for the given color (https://en.wikipedia.org/wiki/Luma_%28video%29 )
            double luma = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
            if (luma > 0.5) shade = 0; // bright colors - black font
            else shade = 255;
           
            return Color.FromArgb(shade, shade, shade);
        }

        /// <summary>
        /// Walks up from the node itself through its parents to the nearest ModuleTreeNode. Returns
        /// null when no node on the path is a module node.
        /// </summary>
        public static Module GetModule(this TreeNode node) 
        {
            TreeNode mod = node;
            for (; !(mod is ModuleTreeNode) && mod != null; mod = mod.Parent);
            if (mod != null)
                return (mod as ModuleTreeNode).Module;
           
            return null;
        }
        /// <summary>
        /// Accepts decimal text or hex with a 0x or 0X prefix, so "0x1F" gives 31. Any text that
        /// does not parse gives uint.MaxValue, and value must not be null because ToUpper is called
        /// on it.
        /// </summary>
        public static uint ToUint(this string value)
        {
            uint i = 0;
            if (value.ToUpper().StartsWith("0X") )
            {
                if (uint.TryParse(value.ToUpper().Replace("0X",""), System.Globalization.NumberStyles.HexNumber, null, out i))
                    return i;
                return uint.MaxValue;
            }
            if (uint.TryParse(value, out i))
                return i;
            return uint.MaxValue;
        }
        /// <summary>
        /// Hex is parsed as uint and decimal as long, then truncated to the signed width. For
        /// example, "0xFF" as s8 gives -1, "0x8000" as s16 gives -32768 and "200" as s8 gives -56.
        /// A failed parse or any type other than s8, s16 or s32 gives -1.
        /// </summary>
        public static int ToInt(this string value, DataTypeEnum signedType)
        {
            uint ui = 0;
            if (value.ToUpper().StartsWith("0X"))
            {
                if (uint.TryParse(value.ToUpper().Replace("0X", ""), System.Globalization.NumberStyles.HexNumber, null, out ui))
                {
                    if (signedType == DataTypeEnum.s8)
                        return (sbyte)ui;
                    if (signedType == DataTypeEnum.s16)
                        return (short)ui;
                    if (signedType == DataTypeEnum.s32)
                        return (int)ui;
                }
                return -1;
            }
            long i = 0;
            if (long.TryParse(value, out i))
            {
                if (signedType == DataTypeEnum.s8)
                    return (sbyte)i;
                if (signedType == DataTypeEnum.s16)
                    return (short)i;
                if (signedType == DataTypeEnum.s32)
                    return (int)i;
            }
            return -1;
        }
        /// <summary>
        /// Same parsing and truncation as the type-based overload, with widths of 1, 2 or 4 bytes.
        /// Any other byte count gives -1.
        /// </summary>
        public static int ToInt(this string value, int numberOfBytes)
        {
            uint ui = 0;
            if (value.ToUpper().StartsWith("0X"))
            {
                if (uint.TryParse(value.ToUpper().Replace("0X", ""), System.Globalization.NumberStyles.HexNumber, null, out ui))
                {
                    if (numberOfBytes == 1)
                        return (sbyte)ui;
                    if (numberOfBytes == 2)
                        return (short)ui;
                    if (numberOfBytes == 4)
                        return (int)ui;
                }
                return -1;
            }
            long i = 0;
            if (long.TryParse(value, out i))
            {
                if (numberOfBytes == 1)
                    return (sbyte)i;
                if (numberOfBytes == 2)
                    return (short)i;
                if (numberOfBytes == 4)
                    return (int)i;
            }
            return -1;
        }

        /// <summary>
        /// Expands the node and then each ancestor up to the root, so the node ends up visible in
        /// the tree.
        /// </summary>
        public static void ExpandToNode(this TreeNode node)
        {
            node.Expand();
            if (node.Parent != null)
                node.Parent.ExpandToNode();
        }

        /// <summary>
        /// The foreach casts every entry to ToolStripMenuItem, so the collection must hold only
        /// menu items. Returns the first item the predicate accepts, or null if none does.
        /// </summary>
        public static ToolStripMenuItem FirstOrDefault(this ToolStripItemCollection collection, Predicate<ToolStripMenuItem> pred)
        {
            foreach (ToolStripMenuItem item in collection)
            {
                if (pred.Invoke(item))
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Descends into each child before removing it, then removes removePoint from the given
        /// collection.
        /// </summary>
        public static void RemoveRecursively(this TreeNodeCollection treeView, TreeNode  removePoint)
        {
            foreach (TreeNode node in removePoint.Nodes)
            {
                removePoint.Nodes.RemoveRecursively(node);
                removePoint.Nodes.Remove(node);
            }
            treeView.Remove(removePoint);
        }
        /// <summary>
        /// toRemove is copied to an array first, so it may be a lazy query over items itself. Each
        /// entry removes only the first equal element in the list.
        /// </summary>
        public static void Remove<T>(this List<T> items, IEnumerable<T> toRemove )
        {
            T[] remove = toRemove.ToArray();
            for (int i = 0; i < remove.Length; i++)
            {
                items.Remove(remove[i]);
            }
        }
        /// <summary>
        /// Copies up to length items starting at offset and stops at the end of the array. For
        /// example, five items with offset 3 and length 4 give two items.
        /// </summary>
        public static T[] Subset<T>( this T[] items, int offset, int length )
        {
            List<T> subset = new List<T>();
            for (int i = 0; i < length && offset + i < items.Length; i++)
            {
                subset.Add(items[offset + i]);
            }
            return subset.ToArray();
        }
        /// <summary>
        /// Takes everything from offset to the end of the array.
        /// </summary>
        public static T[] Subset<T>(this T[] items, int offset)
        {
            return items.Subset<T>(offset , items.Length - offset );
        }
    }
}
