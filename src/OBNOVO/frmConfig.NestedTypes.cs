/*
 * Holds static state shared by every frmConfig instance, helpers that find an I/O module's owning
 * controller and its display name, and small nested types. The name lookup builds on the
 * controller lookup, which climbs the ParentModule links. EasyPrompt shows a blocking OK/Cancel
 * dialog when it is constructed and keeps the user's choice.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace OBNOVO
{
    public partial class frmConfig : Form
    {
        /// <summary>
        /// Static, so one selection is shared by all frmConfig instances for the life of the
        /// process.
        /// </summary>
        public static Module selectedModule = new Module();
        public static List<(Rectangle rect, Module buttonModule)> controlRectangles = new List<(Rectangle, Module)>();
        public static bool ptsButtonIsSelected = false;

        private class relationships
        {
            int Parent;
            int Child;
        }

        /// <summary>
        /// Checks only ancestors, not ioModule itself, and returns the first one whose class is
        /// Controllers or AdditionalControllers. For example, IO -&gt; rack -&gt; controller
        /// returns the controller. It returns null for null input or when no such ancestor exists.
        /// </summary>
        internal static Module GetParentController(Module ioModule)
        {
            if (ioModule == null)
            {
                return null;
            }

            // Walk up the chain: ioModule -> ParentModule -> ParentModule...
            Module current = ioModule.ParentModule;

            while (current != null && current.moduleClassNum != ModuleClassEnum.Controllers && current.moduleClassNum != ModuleClassEnum.AdditionalControllers)
            {
                current = current.ParentModule;
            }

            return current;
        }

        /// <summary>
        /// Returns "" when no controller is found. Otherwise a null or whitespace FriendlyName
        /// falls back to moduleName, then moduleModeName, then "".
        /// </summary>
        internal static string GetParentControllerFriendlyName(Module ioModule)
        {
            Module parent = GetParentController(ioModule);
            if (parent == null)
            {
                return "";
            }

            // Prefer FriendlyName, fallback to moduleName or moduleModeName
            string temp = String.IsNullOrWhiteSpace(parent.FriendlyName) ? (parent.moduleName ?? parent.moduleModeName ?? "") : parent.FriendlyName;
            return temp;
        }

        #region EasyPrompt Class
        /// <summary>
        /// The dialog runs inside the constructor and blocks until it closes, so Result is fixed
        /// once the object exists. Dispose releases the form afterwards.
        /// </summary>
        public class EasyPrompt : IDisposable
        {
            private Form prompt { get; set; }
            public DialogResult Result { get; }

            /// <summary>
            /// Create new instance for EasyPrompt.
            /// </summary>
            /// <param name="text">Text to be shown.</param>
            /// <param name="caption">Caption to be shown.</param>
            public EasyPrompt(string text, string caption)
            {
                Result = ShowDialog(text, caption);
            }

            /// <summary>
            /// Giving each button a DialogResult makes a click close the modal form and return that
            /// value. AcceptButton and CancelButton map Enter to OK and Escape to Cancel.
            /// </summary>
            private DialogResult ShowDialog(string text, string caption)
            {
                prompt = new Form()
                {
                    Width = 500,
                    Height = 150,
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    Text = caption,
                    StartPosition = FormStartPosition.CenterScreen,
                    TopMost = true
                };

                Button confirmation = new Button();
                Button cancel = new Button();

                confirmation.Text = "OK";
                confirmation.Location = new Point(prompt.Right - confirmation.Width * 2 - 30, 75);
                cancel.Text = "Cancel";
                cancel.Location = new Point(confirmation.Right + 5, confirmation.Top);

                confirmation.DialogResult = DialogResult.OK;
                cancel.DialogResult = DialogResult.Cancel;

                prompt.AcceptButton = confirmation;
                prompt.CancelButton = cancel;

                prompt.Controls.Add(confirmation);
                prompt.Controls.Add(cancel);

                Label textLabel = new Label() { Left = 50, Top = 20, Text = text, Dock = DockStyle.Top, TextAlign = ContentAlignment.MiddleCenter };
                prompt.Controls.Add(textLabel);

                return prompt.ShowDialog();
            }

            /// <summary>
            /// The null check covers the case where ShowDialog threw before the form was assigned.
            /// </summary>
            public void Dispose()
            {
                if (prompt != null)
                    prompt.Dispose();
            }
        }

        #endregion

        #region ControllerUpgradeOption Class

        // Private helper class for controller selection
        private class ControllerUpgradeOption
        {
            public int ModeNum { get; set; }
            public string DisplayName { get; set; }
        }
        #endregion
    }
}
