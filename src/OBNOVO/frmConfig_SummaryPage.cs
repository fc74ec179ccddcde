using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        /// <summary>
        /// Returns true only after the draft is displayed. Returns false if Outlook is not
        /// registered or any COM call throws, so callers never see an exception.
        /// </summary>
        private bool TryOpenOutlookWithAttachment(string attachmentPath, string subject)
        {
            try
            {
                // Try to obtain an Outlook instance (late binding to avoid COM references)
                Type outlookType = Type.GetTypeFromProgID("Outlook.Application");
                if (outlookType == null)
                {
                    return false; // Outlook is not registered/available
                }
                // Late binding through a ProgID keeps Outlook optional at build time; a COM
                // failure from here on lands in the catch and yields false.
                dynamic outlookApp = Activator.CreateInstance(outlookType);

                // Create a new mail item (0 = olMailItem)
                dynamic mailItem = outlookApp.CreateItem(0);

                mailItem.Subject = $"Configuration File: {subject}";

                // Keep body minimal; ask user to add To address
                mailItem.Body = "Please find the attached configuration file.";

                // Add the attachment
                mailItem.Attachments.Add(attachmentPath);

                // Show as a draft so the user can edit before sending
                mailItem.Display();

                return true;
            }
            catch
            {
                // As the final fallback, do not throw; caller can decide next step
                return false;
            }
        }

        /// <summary>
        /// Builds the summary table from the loaded modules. It requires at least one module and a
        /// controller module.
        /// </summary>
        public void GenerateSummary()
        {
            //check loaded module, prompt if none.
            if (modules.Count == 0)
            {
                MessageBox.Show("To view the summary, please load a configuration or add items to the device tree.", "Notification");
                return;
            }

            TreeNode selectedNode = CurrentSelectedModuleNodeParent;

            // --- 1. Dataset Preparation ---
            Module controllerModule = modules.FirstOrDefault(x => x.moduleType == 6);
            List<Module> sortedModules = new List<Module>();
            List<Module> configInputs = new List<Module>();
            List<Module> configOutputs = new List<Module>();
            List<Module> sieveSubmodules = new List<Module>();

            List<editorScreen> editorScreens = new List<editorScreen>();

            List<Module> motorFailures = new List<Module>(); // Module 76

            // Without a controller module (type 6), no summary is produced and no message is
            // shown, unlike the empty-modules case above.
            if (controllerModule != null)
            {
                // for inputs and outputs
                foreach (var inputModule in modules)
                {
                    var matchedIo = controllerModule.ioDetails.FirstOrDefault(x =>
                    x.hardwareIndex == inputModule.hardwareIndex);
                    if (matchedIo != null)
                        sortedModules.Add(inputModule);
                }

                // Only the controller's direct Modules are scanned, so nested type 13/14 entries
                // are not collected.
                foreach (var item in controllerModule.Modules)
                    if (item.moduleType == 13 || item.moduleType == 14) { sieveSubmodules.Add(item); }

                //   for functional i/o's
                foreach (var controllerIO in controllerModule.Modules.Where(x => x.moduleType == 87))
                {
                    // One editor screen per type 85 child, taken only from type 87 modules
                    // directly under the controller.
                    foreach (var nestedControllerIO in controllerIO.Children.Where(x => x.moduleType == 85))
                    {
                        editorScreen editorScreenConfig = new editorScreen(nestedControllerIO);
                        editorScreens.Add(editorScreenConfig);
                    }
                }

                foreach (var item in controllerModule.Modules.Where(x => x.moduleType == 76)) { motorFailures.Add(item); }

                // The controller's own enabled inputs and outputs are assigned first, so expansion
                // card entries always follow them in the lists.
                configInputs = controllerModule.Children.Where(x => x.moduleType == 3 && x.IsEnabled).ToList();
                configOutputs = controllerModule.Children.Where(x => x.moduleType == 5 && x.IsEnabled).ToList();

                // Add the enabled inputs and outputs listed on the expansion cards of the configuration
                foreach (var item in modules.Where(x => x.moduleClassNum == ModuleClassEnum.AdditionalControllers && x.ioDetails != null))
                {
                    // Children may be null on an expansion card. That card then adds nothing
                    // instead of failing the whole summary.
                    var confInp = item.Children?
                    .Where(x => x.moduleType == 3 && x.IsEnabled).ToList();
                    if (confInp != null) configInputs.AddRange(confInp);

                    var confOut = item.Children?
                    .Where(x => x.moduleType == 5 && x.IsEnabled).ToList();
                    if (confOut != null) configOutputs.AddRange(confOut);
                }

                // --- 2. Generate HTML Content ---
                SummaryTb.Refresh();


                GenerateAndPreviewTable(configInputs, configOutputs, sieveSubmodules, editorScreens, motorFailures);
            }
        }

    }
}
