/*
 * Runs the configuration form's tab switching, summary printing, flash erase and device tree
 * search. The search keeps a list of matching tree nodes and an index into it. Typing rebuilds the
 * list, and Enter or the up and down buttons move the index with wraparound. The current match is
 * shown by recoloring its node, and ResetAllNodeColors undoes that. A flash erase runs on a worker
 * task: it connects to the port when exactly one is available, waits up to two seconds for device
 * info, then erases while forwarding progress to the form's overall progress handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using GALLATRO.UserControls;
using System.Text.Json;
using System.Drawing;
using System.Resources;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using NAudio.Wave;
using System.Security.Policy;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace OBNOVO
{
    public partial class frmConfig : System.Windows.Forms.Form
    {
        #region Private Fields
        /// <summary>
        /// Its isOpen flag decides whether eraseDeviceFlash must connect first, and the port is
        /// handed to the erase routine.
        /// </summary>
        private SerialPortTools.GALLATROSerialPort serialPort;
        /// <summary>
        /// Its OperationComplete event and DeviceInfo tell eraseDeviceFlash that a fresh connection
        /// is ready.
        /// </summary>
        private global::DeviceComms.GALLATRODevice gallatroDevice;
        #endregion Private Fields

        
        /// <summary>
        /// The summary is rebuilt each time its tab is selected, and warnings are regenerated for
        /// both the Upload/Download and Warnings tabs; Config and Console trigger nothing.
        /// </summary>
        private void tabselectedIndexChanged(object sender, EventArgs e)
        {
            if(this.tabMain.SelectedTab == this.tabSummary)
            {
                this.GenerateSummary();
            }
            else if (this.tabMain.SelectedTab == this.tabUpDown)
            {
                this.GenerateWarnings();
            }
            else if (this.tabMain.SelectedTab == this.tabWarnings)
            {
                this.GenerateWarnings();
            }
        }
        
        
        // Mono's WebBrowser implements neither dialog; the user is told instead of the program ending.
        private void btn_SumPrint_Click(object sender, EventArgs e)
        {
            try { this.SummaryTb.ShowPrintDialog(); }
            catch (NotImplementedException ex) { MessageBox.Show(ex.Message, "Print", MessageBoxButtons.OK, MessageBoxIcon.Information); }
        }

        private void btn_Preview_Click(object sender, EventArgs e)
        {
            try { this.SummaryTb.ShowPrintPreviewDialog(); }
            catch (NotImplementedException ex) { MessageBox.Show(ex.Message, "Print Preview", MessageBoxButtons.OK, MessageBoxIcon.Information); }
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {

        }

        private void splitContainer3_Panel2_Paint(object sender, PaintEventArgs e)
        {

        }

        private void JsonPrintbtn_Click(object sender, EventArgs e)
        {
            this.GenerateTeleJson();
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {

        }

        #region Device Reset

        /// <summary>
        /// Switches to the Upload/Download tab on the calling thread, then does the work on a
        /// thread-pool task, so the caller returns before the erase finishes.
        /// </summary>
        internal void eraseDeviceFlash()
        {
            if (this.tabMain.SelectedTab != tabUpDown)
            {
                this.tabMain.SelectedTab = tabUpDown;
            }
            Task.Run(new System.Action(() =>
            {
                if (!this.serialPort.isOpen)
                {
                    var devices = this.serialPortUserControl.AvailablePorts;
                    // Connects automatically only when exactly one port is listed: two or more ask
                    // the user to choose, none asks for the device to be plugged in, and both
                    // cases end without erasing.
                    if (devices.Count() > 1)
                    {
                        MessageBox.Show("Please connect to a COM device");
                        return;
                    }
                    else if (devices.Count() == 0)
                    {
                        MessageBox.Show("Please connect your device to the PC");
                        return;
                    }
                    else
                    {
                        this.ConnectToDevice(devices.First());
                    }
                    // The handler sets the event only when a GetDeviceInfo operation completes
                    // with DeviceInfo filled in, and it is detached after the wait so it does not
                    // stay subscribed to the device.
                    ManualResetEvent info = new ManualResetEvent(false);
                    EventHandler<global::DeviceComms.OperationCompleteEventArgs> comp = (snd, e) =>
                    {
                        if (e.Operation == global::DeviceComms.GALLATRODevice.Operation.GetDeviceInfo
                                    && this.gallatroDevice.DeviceInfo != null)
                        {
                            info.Set();
                        }
                    };
                    this.gallatroDevice.OperationComplete += comp;
                    info.WaitOne(2000);
                    this.gallatroDevice.OperationComplete -= comp;
                    // WaitOne(0) reads the event state without blocking; if device info did not
                    // arrive within 2000 ms, the erase is abandoned without a message.
                    if (!info.WaitOne(0))
                    {
                        return;
                    }
                }
                // Adapts the erase routine's (percent, text) callback to the form's progress
                // handler, passing a null sender and the text as the user state.
                Action<int, String> progress = (prog, __) =>
                {
                    GallatroDevice_OverallProgressChanged(null, new ProgressChangedEventArgs(prog, __));
                };
                // A default CancellationToken can never be cancelled, so once started the erase
                // runs to the end.
                this.gallatroDevice.EraseEntireFlashDoWorkHandler(progress, new CancellationToken(), serialPort);
            }));
        }
        #endregion

        private void textBox1_TextChanged(object sender, EventArgs e)
        {

        }

        private void lblMessage_Click(object sender, EventArgs e)
        {

        }

        private void btnClearSearch_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Matches are stored in tree pre-order, and currentIndex points at the highlighted one;
        /// the search handler resets both on every text change.
        /// </summary>
        List<TreeNode> filteredModules = new List<TreeNode>(); // to store all matched nodes
        int currentIndex = 0;

        /// <summary>
        /// Clear raises TextChanged when there was text, which empties the match list through
        /// searchBox_TextChanged.
        /// </summary>
        private void btnClearSearch_Click_1(object sender, EventArgs e)
        {
            this.ResetAllNodeColors();
            searchBox.Clear();
        }

        private void btnCloseSearch_Click(object sender, EventArgs e)
        {
            searchBox.Text = string.Empty;
            pnlSearch.Visible = false;
            this.ResetAllNodeColors();
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on node text, so "amp" matches both
        /// "Amplifier" and "Preamp 2". The first match is highlighted, selected and scrolled into
        /// view.
        /// </summary>
        private void searchBox_TextChanged(object sender, EventArgs e)
        {
            string query = searchBox.Text.Trim();
            filteredModules.Clear();
            currentIndex = 0;
            this.ResetAllNodeColors();

            if (query != "")
            {
                foreach(TreeNode node in this.tvDevice.Nodes)
                {
                    SearchNodes(node, query);
                }
                
                if (filteredModules.Count > 0)
                {
                    var firstCandidate = filteredModules[0];
                    if (firstCandidate != null && firstCandidate.TreeView != null)
                    {
                        firstCandidate.BackColor = SystemColors.Highlight;
                        firstCandidate.ForeColor = Color.White;
                        firstCandidate.TreeView.SelectedNode = firstCandidate;
                        firstCandidate.EnsureVisible();
                    }
                }
                searchCount.Text = "Search Result: " + filteredModules.Count.ToString();
            }
            else if (query != null)
            {
                this.ResetAllNodeColors();
            }
        }

        /// <summary>
        /// Each node is tested before its children, so results follow the tree from top to bottom
        /// as it appears fully expanded.
        /// </summary>
        private void SearchNodes(TreeNode currentNode, string query)
        {
            if (currentNode.Text.ToLower().Contains(query.ToLower()))
            {
                filteredModules.Add(currentNode);      
            }
            foreach (TreeNode childNode in currentNode.Nodes)
            {
                SearchNodes(childNode, query);
            }
        }

        /// <summary>
        /// Enter steps forward with wraparound, e.g. with 3 matches index 2 goes to 0. Because
        /// typing already highlights index 0, the first Enter moves to the second match.
        /// </summary>
        private void searchBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && filteredModules.Count > 0)
            {
                currentIndex = (currentIndex + 1) % filteredModules.Count;
                this.ResetAllNodeColors();
                var candidate = filteredModules[currentIndex];
                if (candidate != null && candidate.TreeView != null)
                {
                    candidate.BackColor = SystemColors.Highlight;
                    candidate.ForeColor = Color.White;
                    candidate.TreeView.SelectedNode = candidate;
                    candidate.EnsureVisible();
                }
                e.Handled = true;  // Stop ding sound
                return;
            }
        }

        /// <summary>
        /// Only nodes still carrying the highlight color are changed, so other custom node colors
        /// survive a search.
        /// </summary>
        private void ResetAllNodeColors()
        {
            // Loop through all root nodes and reset their colors recursively
            foreach (TreeNode node in tvDevice.Nodes)
            {
                ResetNodeColorsRecursive(node);
            }
        }

        private void ResetNodeColorsRecursive(TreeNode node)
        {
            if (node == null)
                return;

            if (node.BackColor == SystemColors.Highlight)
            {
                // Restores fixed Window and Black colors rather than the node's earlier colors.
                node.BackColor = SystemColors.Window;
                node.ForeColor = Color.Black;
            }

            foreach (TreeNode childNode in node.Nodes)
            {
                ResetNodeColorsRecursive(childNode);
            }
        }

        /// <summary>
        /// Steps backward with wraparound, e.g. with 4 matches index 0 becomes 3.
        /// </summary>
        private void btnUpSearch_Click(object sender, EventArgs e)
        {
            if (filteredModules.Count == 0) return;

            currentIndex--;
            if (currentIndex < 0)
            {
                currentIndex = filteredModules.Count - 1;
            }
            HighlightCurrentNode();
        }

        private void btnDownSearch_Click(object sender, EventArgs e)
        {
            if (filteredModules.Count == 0) return;

            currentIndex = (currentIndex + 1) % filteredModules.Count;
            HighlightCurrentNode();
        }

        /// <summary>
        /// A node removed from the tree after the search has a null TreeView and is skipped, but it
        /// keeps its slot in the list until the text changes.
        /// </summary>
        private void HighlightCurrentNode()
        {
            this.ResetAllNodeColors();
            var candidate = filteredModules[currentIndex];
            if (candidate != null && candidate.TreeView != null)
            {
                candidate.BackColor = SystemColors.Highlight;
                candidate.ForeColor = Color.White;
                candidate.TreeView.SelectedNode = candidate;
                candidate.EnsureVisible();
            }
        }




    }
}
