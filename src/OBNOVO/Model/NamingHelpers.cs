using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>Names of modules among their siblings and labels of tree nodes.</summary>
    public static class NamingHelpers
    {
        public static string GetUniqueModuleNodeName(Module module)
        {
            return module.FriendlyName;
        }

        /// <summary>
        /// The module's name, or, when another sibling already has it, the name followed by the
        /// lowest number from 2 that no sibling has ("Input", "Input 2", ...).
        /// </summary>
        public static string GetUniqueModuleName(Module module, IEnumerable<Module> siblings)
        {
            string name = module.FriendlyName;
            HashSet<string> taken = new HashSet<string>((siblings ?? Enumerable.Empty<Module>()).Where(m => m != module).Select(m => m.FriendlyName));
            if (!taken.Contains(name))
                return name;
            int n = 2;
            while (taken.Contains(name + " " + n))
                n++;
            return name + " " + n;
        }

        public static string GetConsumerConnectionName(Module producerModule, Config producer)
        {
            return producerModule.FriendlyName + " -> " + producer.name;
        }

        public static void SetModuleAndModuleNodeName(TreeNode node, Module module, IEnumerable<Module> siblings)
        {
            module.FriendlyName = GetUniqueModuleName(module, siblings);
            if (node != null)
                node.Text = GetUniqueModuleNodeName(module);
        }
    }
}
