/*
 * Checks the model layer against the shipped module definitions: loading them through TextAsset
 * and cloning them into modules, skipping blank lines in the definition list, keeping module IDs
 * when a handset setting changes, cloning tree nodes together with their modules, moving children
 * in Replace, allocating addresses for producer and consumer links, and compressing logging JSON
 * with LZMA. ShippedDefinitions does its setup lazily. The first test that asks it for a module
 * points the data folder at a temp directory, copies the shipped files there and loads the list.
 * Later tests reuse that state, including the static TextAsset list.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace OBNOVO.Tests
{
    /// <summary>
    /// Points LocalApplicationData at a temp folder (Mono reads XDG_DATA_HOME on each call), copies
    /// the shipped Files/BRANELOR there as the program's start does, and loads the definitions once.
    /// </summary>
    internal static class ShippedDefinitions
    {
        /// <summary>
        /// Lazy runs the setup once per test process, even when tests on several threads ask for a
        /// module at the same moment.
        /// </summary>
        private static readonly Lazy<bool> loaded = new Lazy<bool>(() =>
        {
            // A new GUID folder means the copies at File.Copy never meet an existing file, which
            // File.Copy without overwrite would refuse.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "obnovo-tests-" + Guid.NewGuid().ToString("N")));
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files", "BRANELOR");
            // The target path is read only after the variable is set, so it resolves under the
            // temp folder.
            string target = Globals.GetFilesDirectoryPath();
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Cutting the source prefix keeps each file's path relative to Files/BRANELOR, and
                // the same sub-folders are rebuilt under the target.
                string copy = target + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            TextAsset.LoadAssetList();
            return true;
        });

        public static Module New(int type, int mode, ModuleCollection modules)
        {
            // Reading Value forces the one-time setup before any definition is looked up.
            _ = loaded.Value;
            return TextAsset.GetModuleByModuleTypeAndMode(type, mode).CloneToModule(modules);
        }
    }

    public class ModelTests
    {
        [Fact]
        public void ShippedDefinitionsLoadThroughTextAssetAndBecomeModules()
        {
            var modules = new ModuleCollection();
            // Type 6 mode 0 is the definition the other tests also use as the controller named
            // "Front Panel".
            Module controller = ShippedDefinitions.New(6, 0, modules);
            Assert.Equal("Front Panel", controller.FriendlyName);
            Assert.Equal(ModuleClassEnum.Controllers, controller.moduleClassNum);
            Assert.Contains(controller.Settings, s => s.name == "Configuration Name");
            Assert.Contains(controller.moduleLimits, l => l.moduleChildType == 5 && l.min == 2);

            Module gof = ShippedDefinitions.New(43, 4, modules);
            Assert.Equal(12, gof.Configs.Single(c => c.name == "Channel").enumPairs.Count);

            Module button = ShippedDefinitions.New(86, 0, modules);
            Assert.All(new[] { 18, 19, 20, 21 }, id => Assert.Contains(button.Settings, s => s.ID == id));
            // A colour setting gets its typed value, which gives the value string back.
            Config colour = button.Settings.Single(s => s.ID == 4);
            // The colour's valueObject is a ColourType; opaque white is written back as ARGB hex,
            // with alpha, red, green and blue all FF, giving "#FFFFFFFF".
            Assert.Equal(System.Drawing.Color.White.ToArgb(), ((ColourType)colour.valueObject).Colour.ToArgb());
            Assert.Equal("#FFFFFFFF", colour.ToJSONConfig().value);
        }

        [Fact]
        public void BlankLinesInTheDefinitionListAreSkipped()
        {
            // Called only to trigger the lazy setup, so the list file exists; the module is
            // discarded.
            ShippedDefinitions.New(6, 0, new ModuleCollection());
            string list = Path.Combine(Globals.GetFilesDirectoryPath(), "json", "jsonres.txt");
            string shipped = File.ReadAllText(list);
            try
            {
                // Two CRLF pairs add blank lines at the end of the list.
                File.AppendAllText(list, "\r\n\r\n");
                // Clearing the loaded list first means the lookup below can only succeed through
                // the reload of the padded file.
                TextAsset.textAsset.Clear();
                TextAsset.LoadAssetList();
                Assert.Equal("Front Panel", TextAsset.GetModuleByModuleTypeAndMode(6, 0).moduleModeName);
            }
            finally
            {
                // A load that threw leaves its reader open, and Mono refuses to write into an open
                // file, so the list is written anew.
                File.Delete(list);
                File.WriteAllText(list, shipped);
            }
        }

        [Fact]
        public void HandsetTriggerIdChangeKeepsModuleIdsWithStaticIdsOff()
        {
            var modules = new ModuleCollection();
            // Type 76 mode 0 is the handset; it is added to the collection so it holds an ID
            // before the setting changes.
            Module handset = ShippedDefinitions.New(76, 0, modules);
            modules.Add(handset);
            int id = handset.ID;

            handset.Settings.Single(s => s.name == "Trigger ID").value = "3";

            Assert.Equal(id, handset.ID);
        }

        [Fact]
        public void ClonedTreeNodesGiveModulesWithTheirOwnChildrenOnce()
        {
            var modules = new ModuleCollection();
            Module controller = ShippedDefinitions.New(6, 0, modules);
            // Each input is added both as a child of the controller and as a node under root, so
            // the tree and the module hierarchy match before cloning.
            var root = new ModuleTreeNode { Module = controller };
            foreach (Module input in new[] { ShippedDefinitions.New(3, 0, modules), ShippedDefinitions.New(3, 0, modules) })
            {
                controller.AddChild(input);
                root.Nodes.Add(new ModuleTreeNode { Module = input });
            }
            var clone = (ModuleTreeNode)root.CloneToModuleTreeNode();
            // The clone's node modules must equal its module's children in the same order and
            // number, so no child is added twice.
            Assert.Equal(clone.Nodes.Cast<ModuleTreeNode>().Select(n => n.Module), clone.Module.Children);

            // A palette node clones to a module node of its definition.
            var palette = new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(3, 0) };
            // The palette node is cast to TreeNode so CloneToModuleTreeNode is called through that
            // type; the result carries a module of the definition's type 3.
            Assert.Equal(3, ((ModuleTreeNode)((TreeNode)palette).CloneToModuleTreeNode()).Module.moduleType);
        }

        [Fact]
        public void ReplaceMovesChildrenAndReparentingRaisesParentChanged()
        {
            var modules = new ModuleCollection();
            Module root = new Module { moduleName = "root" };
            Module oldCard = new Module { moduleName = "old" };
            Module newCard = new Module { moduleName = "new" };
            Module c1 = new Module(), c2 = new Module();
            root.AddChild(oldCard);
            oldCard.AddChild(c1);
            oldCard.AddChild(c2);
            modules.AddModulesHierarchialy(root);
            int changes = 0;
            // The handler checks that c1 itself is the sender and counts each raise.
            c1.ParentChanged += (s, e) => { Assert.Same(c1, s); changes++; };

            // Replace re-parents the children while it walks them.
            modules.Replace(oldCard, newCard);

            Assert.Equal(new[] { c1, c2 }, newCard.Children);
            Assert.Empty(oldCard.Children);
            Assert.Equal(new[] { newCard }, root.Children);
            Assert.Equal(newCard.ID, c1.parent);
            // Replace re-parented c1 once, so exactly one event was raised.
            Assert.Equal(1, changes);
            Assert.Same(root, c2.AncestorWhere(m => m.ParentModule == null));
            // root has no parent, so the search finds nothing even with a predicate that always
            // holds; AncestorWhere does not test the module it is called on.
            Assert.Null(root.AncestorWhere(m => true));

            // Adding c1 to the parent it already has raises no further ParentChanged.
            newCard.AddChild(c1);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void AllocatorGivesEachProducerOneAddressAndKeepsConsumerNot()
        {
            var modules = new ModuleCollection();
            Module input1 = ShippedDefinitions.New(3, 0, modules), input2 = ShippedDefinitions.New(3, 0, modules);
            Module output1 = ShippedDefinitions.New(5, 0, modules), output2 = ShippedDefinitions.New(5, 0, modules);
            foreach (Module m in new[] { input1, input2, output1, output2 }) modules.Add(m);
            // P picks each input's producer config and C each output's consumer config.
            Config P(Module m) => m.Configs.Single(c => c.name == "Input Active");
            Config C(Module m) => m.Configs.Single(c => c.name == "Output Trigger");

            var links = new AddressU32Collection(MemoryTypes.AddressList);
            // The third argument marks a logged link (second passes true); the fourth, given only
            // for inverted, yields the Not flag checked below.
            var first = new AddressU32(P(input1), C(output1), false);
            var inverted = new AddressU32(P(input1), C(output2), false, true);
            var second = new AddressU32(P(input2), C(output1), true);
            Assert.True(links.Add(first));
            Assert.True(links.Add(inverted));
            Assert.True(links.Add(second));
            // Same producer and consumer as first, so the collection refuses it as a duplicate.
            Assert.False(links.Add(new AddressU32(P(input1), C(output1), false)));

            var pairs = links.GetFinalAddresses().ToList();
            // Two distinct producers give two entries; input1's entry holds both of its consumers,
            // output1 and output2.
            Assert.Equal(2, pairs.Count);
            Assert.Equal(2, pairs[0].ConsumerAddresses.Count);
            // Second producer: bit 1 of list index 0, with the logging bit (30) of its logged link.
            Assert.Equal(1u | 1u << 30, second.ProducerAddress.Value);
            Assert.Equal(1u, inverted.ConsumerAddress.Not);
            Assert.True(inverted.ConsumerAddress == first.ProducerAddress);
            Assert.True(first.ProducerAddress != second.ProducerAddress);

            // The file's unset marker for 32-bit memories is not a valid address.
            Assert.False(new address { Value = 65535 }.IsAddressValid(DataTypeEnum.consumerU32));
        }

        [Fact]
        public void LoggingModulesCompressToLzmaThatDecompressesToTheirJson()
        {
            var modules = new ModuleCollection();
            modules.Add(ShippedDefinitions.New(6, 0, modules));
            string file = Path.Combine(Path.GetTempPath(), "logging-" + Guid.NewGuid().ToString("N") + ".json");

            // The JSON is also written to file, which the assertions compare with the decompressed
            // bytes.
            byte[] zipped = LoggingModules.GetZippedLoggingModules(modules, file);

            string json = Encoding.ASCII.GetString(SevenZip.Compression.LZMA.SevenZipHelper.Decompress(zipped));
            // Line breaks and spaces are dropped from both sides, so only the content is compared
            // and layout differences do not count.
            Assert.Equal(File.ReadAllText(file).Replace("\r", "").Replace("\n", "").Replace(" ", ""), json.Replace(" ", ""));
            Assert.Contains("\"ModuleFriendlyName\":\"Front Panel\"", json);
        }
    }
}
