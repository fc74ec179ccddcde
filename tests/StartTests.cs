using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OBNOVO.Tests
{
    /// <summary>The main window and its configuration form, made as the program's start makes them.</summary>
    public class StartTests
    {
        static void OnSta(Action body)
        {
            Exception error = null;
            var thread = new Thread(() => { try { body(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) throw new Exception(error.Message, error);
        }

        /// <summary>Closes the release notes the first start shows, as a user would.</summary>
        static System.Windows.Forms.Timer CloseReleaseNotes()
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) => { foreach (var f in Application.OpenForms.OfType<ReleaseNotesForm>().ToList()) f.Close(); };
            timer.Start();
            return timer;
        }

        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        [Fact]
        public void ConfigurationFormShowsTheControllerRootAndTheDefinitionsInItsPalette()
        {
            ShippedDefinitions.New(6, 0, new ModuleCollection());
            OnSta(() =>
            {
                using (var main = new frmMain(""))
                using (var form = new frmConfig(main, ""))
                {
                    form.Show();
                    Assert.Equal("frmConfig", form.Name);
                    Assert.Equal("Controller", form.tvDevice.Nodes["DeviceRoot"].Text);
                    var palette = Field<ModulesUserControl>(form, "modulesUserControl11");
                    var nodes = palette.Controls.OfType<TreeView>().Single().Nodes.Cast<TreeNode>().SelectMany(Flatten).Select(n => n.Text);
                    Assert.Contains("Controller: Front Panel", nodes);
                    form.Close();
                }
            });
        }

        static System.Collections.Generic.IEnumerable<TreeNode> Flatten(TreeNode n) => new[] { n }.Concat(n.Nodes.Cast<TreeNode>().SelectMany(Flatten));

        [Fact]
        public void ProgramStartShowsTheMainWindowWithTheConfigurationForm()
        {
            ShippedDefinitions.New(6, 0, new ModuleCollection());
            string title = null, root = null;
            OnSta(() =>
            {
                Globals.SetWorkingDirectory();
                using (var timer = CloseReleaseNotes())
                {
                    var main = new frmMain("");
                    main.Shown += (s, e) =>
                    {
                        title = main.Text;
                        root = main.MdiChildren.OfType<frmConfig>().Single().tvDevice.Nodes["DeviceRoot"].Text;
                        main.BeginInvoke((Action)main.Close);
                    };
                    Application.Run(main);
                }
            });
            Assert.Equal("WDCNX Configuration Editor RELEASE VERSION: Build 2.161.0.0", title);
            Assert.Equal("Controller", root);
        }
    }
}
