/*
 * Lets the user pick a display style for one module setting and stores the choice as a code such
 * as "0x740003" in that setting. The constructor takes the module and the config entry being
 * edited. On load the form reads preview labels from the module's settings, lists every file in
 * the templates folder and every custom stylesheet record, parses the current code and selects its
 * row. Clicking a file row renders a preview page from that file's CSS into the browser control.
 * Save writes the new code into both the config entry and the module's matching setting, then
 * closes with OK; CurrentSelected carries the chosen row between these steps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace OBNOVO
{
    public partial class frmCssEdit : Form
    {
        /// <summary>
        /// Keeps references to the caller's module and config, so everything the form later writes
        /// changes those same objects.
        /// </summary>
        public frmCssEdit(Module PassedInModule, Config c)
        {
            InitializeComponent();
            returnedModule = PassedInModule;
            returnedConfig = c;
           this.Icon = Globals.GetAppIcon();
        }

        /// <summary>
        /// Starts as an empty item with a single subitem, so Save can tell that nothing was chosen.
        /// It is set only on load, by a mouse click on a row, or by adding a custom row.
        /// </summary>
        ListViewItem CurrentSelected = new ListViewItem();

        /// <summary>
        /// Label texts shown on the preview buttons and feedback boxes. They stay empty for modules
        /// other than Command and Status.
        /// </summary>
        string onText = "";
        string offText = "";
        string onFeedback = "";
        string offFeedback = "";

        List<int> used = new List<int>();

        public Module returnedModule
        { get; set; }

        public Config returnedConfig { get; set; }

        /// <summary>
        /// Form Load Event
        /// </summary>
        private void frmCssEdit_Load(object sender, EventArgs e)
        {
            lvwTemplate.MultiSelect = false;

            // Each setting looked up by name here must exist, since .value is read straight off
            // the Find result.
            if (returnedModule.moduleName == "Command")
            {
                 if (returnedModule.moduleModeName == "Event Control")
                {
                    onText = returnedModule.Settings.Find(x => x.name == "Name").value;
                    offText = "";
                    onFeedback = "";
                    offFeedback = "";
                }
                else if (returnedModule.moduleModeName == "Button Control")
                {
                    onText = returnedModule.Settings.Find(w => w.name == "State On Text").value;
                    offText = returnedModule.Settings.Find(x => x.name == "State Off Text").value;
                    onFeedback = returnedModule.Settings.Find(y => y.name == "On Feedback Text").value;
                    offFeedback = returnedModule.Settings.Find(z => z.name == "Off Feedback Text").value;
                }
            }
            else if(returnedModule.moduleName == "Status")
            {
                // Status modules show the module name in both feedback boxes and have no buttons.
                onFeedback = returnedModule.Settings.Find(x => x.name == "Name").value;
                onText = "";
                offText = "";
                offFeedback = returnedModule.Settings.Find(x => x.name == "Name").value;
            }

            // The list must be filled before the stored code is matched against its rows.
            FillLstCSS();

            // A value starting with a dot is replaced with the default code for file template 1,
            // both in the config and in the module setting of the same name.
            if (returnedConfig.value.StartsWith("."))
            {
                returnedConfig.value = "0x740001";
                returnedModule.Settings.Find(x => x.name == returnedConfig.name).value = "0x740001";
            }

            string prefix;

            string value = returnedConfig.value;
            // The code is read as a four-character prefix and a four-digit index: "0x630012" gives
            // prefix "0x63" (custom) and index 12. A value shorter than eight characters throws
            // here.
            prefix = value.Substring(0, 4);
            int ConfigMenuIndex = Convert.ToInt32(value.Substring(4, 4));

            foreach (ListViewItem v in lvwTemplate.Items)
            {

             int index = Convert.ToInt32(v.Text);
             bool isCustom = v.SubItems[1].Text == "Custom";

                // A row matches only when both the index and the kind agree, since a file row and
                // a custom row can share a number; any prefix other than "0x63" matches file rows.
                if (index == ConfigMenuIndex && isCustom == (prefix == "0x63"))
                {
                    v.Selected = true;
                    CurrentSelected = v;

                    // Custom rows get the custom-template explanation instead of a file preview.
                    if (!isCustom)
                    {
                        string fileName = GetCSS(CurrentSelected.Tag.ToString());
                        StyleControl(fileName);
                    }
                    else
                    {
                        customWebView();
                    }
                }
            }
        }

        private void FillLstCSS()
        {
            lvwTemplate.Items.Clear();
            DirectoryInfo d = new DirectoryInfo(System.IO.Path.Combine(Globals.GetFilesDirectoryPath(), @"templates"));

            // File rows are numbered from 1 in the order GetFiles returns them, and that number is
            // what gets saved. Adding, removing or renaming files in the folder can therefore
            // change which file a stored index points to.
            int i = 1;

            foreach (var file in d.GetFiles())
            {
               ListViewItem item = lvwTemplate.Items.Add(i.ToString());
                string key = file.Extension;
                string s = file.Name.Replace(key, "").Trim();
                item.SubItems.Add(file.Name);
                item.Tag = file.FullName;
                i++;
            }

            List<CustomStylesheetHelper.CustomStyleSheetRecord> apps = new List<CustomStylesheetHelper.CustomStyleSheetRecord>();
            // Custom rows use their record's own CSSIndex and carry no Tag, so they never get a
            // file preview.
            apps = CustomStylesheetHelper.GetList();
            if (apps != null)
            {
                foreach (CustomStylesheetHelper.CustomStyleSheetRecord a in apps)
                {
                    ListViewItem item = lvwTemplate.Items.Add(a.CSSIndex.ToString());
                    item.SubItems.Add("Custom");
                }
            }
        }

        /// <summary>
        /// Takes the stylesheet text itself, not a path. The preview markup uses the class names
        /// commandbutton_on/off and feedback_on/off, so a template must define those classes to
        /// show anything styled.
        /// </summary>
        private void StyleControl(string css)
        {
            string btn_on = "commandbutton_on";
            string btn_off = "commandbutton_off";
            string fb_on = "feedback_on";
            string fb_off = "feedback_off";

            string webSource = "<!DOCTYPE html>\r\n";
            webSource += "<html lang =\"en\">";
            webSource += "<head>\r\n" + "<meta charset=\"utf-8\">";
            webSource += "<meta http-equiv=\"X-UA-Compatible\" content=\"IE=Edge\">";
            webSource += "<title>Test</title>";
            webSource += "</head><body style=\"background: black;\">";
            webSource += "<style>" + css + "</style>";
            // Command settings whose name contains TEXT in any letter case fall through to the
            // feedback-only preview, as do all other modules.
            if (returnedModule.moduleName == "Command" && !returnedConfig.name.ToUpper().Contains("TEXT"))
            {
                if (returnedModule.moduleModeName == "Event Control")
                {
                    webSource += "<button class=\"" + btn_on + "\">" + onText + "</button>\r\n";
                }
                else
                {
                    webSource += "<button class=\"" + btn_on + "\">" + onText + "</button>\r\n";
                    webSource += "<button class=\"" + btn_off + "\">" + offText + "</button>\r\n";
                    webSource += "<div class=\"" + fb_on + "\">" + onFeedback + "</div>\r\n";
                    webSource += "<div class=\"" + fb_off + "\">" + offFeedback + "</div>\r\n";
                }
            }
            else
            {
                webSource += "<div class=\"" + fb_on + "\">" + onFeedback + "</div>\r\n";
                webSource += "<div class=\"" + fb_off + "\">" + offFeedback + "</div>\r\n";
            }
            webSource += "</body>";
            webSource += "</html>";

            // Setting DocumentText replaces the whole page each time.
            webView.DocumentText = webSource;
        }

        /// <summary>
        /// Shown instead of a preview for custom rows, because their stylesheet is not in the
        /// templates folder.
        /// </summary>
        private void customWebView()
        {
            string webSource = "<!DOCTYPE html>\r\n";
            webSource += "<html lang =\"en\">";
            webSource += "<head>\r\n" + "<meta charset=\"utf-8\">";
            webSource += "<meta http-equiv=\"X-UA-Compatible\" content=\"IE=Edge\">";
            webSource += "<title>Test</title>";
            webSource += "</head><body style=\"background: black; color: white;\">";
            webSource += "<p>You have selected a custom template.</p> <p>This allows you a custom style sheet on the website but is not able to be shown here. </p><p>Please make sure the custom style sheet contains the following classes named as such:</p><ul><li>EVENT CONTROL: .commandbutton_on</li></ul><ul><li>BUTTON CONTROL: .commandbutton_on</li><li>BUTTON CONTROL: .commandbutton_off</li><li>BUTTON CONTROL: .feedback_on</li><li>BUTTON CONTROL: .feedback_off</li></ul><ul><li>STATUS CONTROL: .feedback_on</li><li>STATUS CONTROL: .feedback_off</li></ul><p>Make a note of the index for when you create the template on the website.</p>";
            webSource += "</body>";
            webSource += "</html>";

            webView.DocumentText = webSource;
        }

        /// <summary>
        /// Cancel Button Event
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Save and Closbutton button event
        /// </summary>
        private void cmdSave_Click(object sender, EventArgs e)
        {
            // The initial placeholder item has only one subitem, so this stops a save when no row
            // was ever chosen.
            if (CurrentSelected.SubItems.Count < 2)
            {
                MessageBox.Show("Please select a template.");
                return;
            }
            // Example: file row "3" becomes "0x740003" and custom row "12" becomes "0x630012".
            // Indexes over four digits are not cut here, but load reads back only four.
            string fLen = "0x";
            if (CurrentSelected.SubItems[1].Text == "Custom")
            {
                fLen = fLen+ "63" + CurrentSelected.Text.PadLeft(4, '0');
        }
            else
            {
            fLen = fLen + "74" + CurrentSelected.Text.PadLeft(4, '0');
            }

            returnedConfig.value = fLen;
            // Here the setting is found by ID, while the load-time reset finds it by name.
            returnedModule.Settings.Find(x => x.ID == returnedConfig.ID).value = returnedConfig.value;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Returns the file's text only if the path still matches a file in the templates folder;
        /// otherwise it returns an empty string, giving a preview with no styling.
        /// </summary>
        private string GetCSS(string fileName)
        {
            string css = "";
            var d = new DirectoryInfo(System.IO.Path.Combine(Globals.GetFilesDirectoryPath(), @"templates"));
            foreach (var file in d.GetFiles())
            {
                if (file.FullName == fileName)
                {
                    css = System.IO.File.ReadAllText(file.FullName);
                }
            }
            return css;
        }
      
        private void cmdCustomTemplate_Click(object sender, EventArgs e)
        {
            // Only an OK result from this dialog matters; nothing else from it is read.
            frmTemplateNumber fTN = new frmTemplateNumber();

            if(fTN.ShowDialog() == DialogResult.OK)
            {
                // The new row's index is one more than the row count before it is added.
                ListViewItem item = lvwTemplate.Items.Add((lvwTemplate.Items.Count + 1).ToString());
                item.SubItems.Add("Custom");
                item.Selected = true;
                CurrentSelected = item;
            }
        }

        private void lvwTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void lvwTemplate_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Clicks on empty space return null and keep the previous choice. Clicking a custom row
        /// updates the choice but leaves the preview as it was.
        /// </summary>
        private void lvwTemplate_MouseClick(object sender, MouseEventArgs e)
        {

            ListViewItem selected_item = lvwTemplate.GetItemAt(e.X, e.Y);
            if (selected_item != null)
            {
                CurrentSelected = selected_item;

                if (CurrentSelected.SubItems[1].Text != "Custom")
                {
                    string fileName = GetCSS(selected_item.Tag.ToString());
                    StyleControl(fileName);
                }
            }
        }
    }
}
