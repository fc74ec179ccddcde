/*
 * Shows a small borderless, always-on-top popup that reports how many configuration warnings were
 * found and offers to view or dismiss them. ShowNotification places it near the owner's top-right
 * corner, starting just above the owner, and starts two timers. fadeTimer drives the fade-in with
 * a downward slide and, once isClosing is set, the fade-out that ends in Close, while
 * autoHideTimer starts closing after ten seconds. The view button, the dismiss button and the
 * auto-hide timer all go through CloseNotification, so the fade-out starts only once. A View
 * Warnings click is reported through ViewWarningsClicked before the fade-out, and a left mouse
 * press lets the popup be dragged.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OBNOVO
{
    public class WarningNotification : Form
    {
        private Label lblTitle;
        private Label lblMessage;
        private Button btnViewWarnings;
        private Button btnDismiss;
        private Timer fadeTimer;
        private Timer autoHideTimer;
        /// <summary>
        /// Final Top the slide-in stops at, set by ShowNotification before the timers start.
        /// </summary>
        private int targetY;
        /// <summary>
        /// Switches FadeTimer_Tick from fading in to fading out; it is never cleared, since the
        /// form closes at the end of the fade-out.
        /// </summary>
        private bool isClosing;

        public event EventHandler ViewWarningsClicked;

        public WarningNotification(int warningCount)
        {
            InitializeNotification(warningCount);
        }

        private void InitializeNotification(int warningCount)
        {
            // Form settings
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.Size = new Size(350, 120);
            this.BackColor = Color.FromArgb(240, 240, 240);
            this.ShowInTaskbar = false;
            this.TopMost = true;
            // Starts invisible so the fade-in is the first thing the user sees.
            this.Opacity = 0;

            // Draw border
            this.Paint += WarningNotification_Paint;

            // Title label
            lblTitle = new Label();
            lblTitle.Text = "⚠ Configuration Warnings";
            lblTitle.Font = new Font("Segoe UI", 10, FontStyle.Bold);
            lblTitle.ForeColor = Color.FromArgb(220, 20, 20); // Red color
            lblTitle.Location = new Point(15, 15);
            lblTitle.AutoSize = true;
            this.Controls.Add(lblTitle);

            // Message label
            lblMessage = new Label();
            // Gives singular text only for exactly one warning, e.g. 1 becomes "1 warning" and 0
            // or 3 become "0 warnings" and "3 warnings".
            lblMessage.Text = $"{warningCount} warning{(warningCount != 1 ? "s" : "")} detected in your configuration";
            lblMessage.Font = new Font("Segoe UI", 9);
            lblMessage.ForeColor = Color.FromArgb(60, 60, 60);
            lblMessage.Location = new Point(15, 40);
            lblMessage.Size = new Size(320, 20);
            this.Controls.Add(lblMessage);

            // View Warnings button
            btnViewWarnings = new Button();
            btnViewWarnings.Text = "View Warnings";
            btnViewWarnings.Font = new Font("Segoe UI", 9);
            btnViewWarnings.Size = new Size(110, 30);
            btnViewWarnings.Location = new Point(15, 75);
            btnViewWarnings.BackColor = Color.FromArgb(220, 20, 20); // Red background
            btnViewWarnings.ForeColor = Color.White;
            btnViewWarnings.FlatStyle = FlatStyle.Flat;
            btnViewWarnings.FlatAppearance.BorderSize = 0;
            btnViewWarnings.Cursor = Cursors.Hand;
            btnViewWarnings.Click += BtnViewWarnings_Click;
            this.Controls.Add(btnViewWarnings);

            // Dismiss button (X)
            btnDismiss = new Button();
            btnDismiss.Text = "✕";
            btnDismiss.Font = new Font("Segoe UI", 10, FontStyle.Bold);
            btnDismiss.Size = new Size(30, 30);
            // At x 310 and 30 wide, the button ends at 340, inside the 350-pixel form width.
            btnDismiss.Location = new Point(310, 10);
            btnDismiss.BackColor = Color.Transparent;
            btnDismiss.FlatStyle = FlatStyle.Flat;
            btnDismiss.FlatAppearance.BorderSize = 0;
            btnDismiss.FlatAppearance.MouseOverBackColor = Color.FromArgb(200, 200, 200);
            btnDismiss.ForeColor = Color.FromArgb(100, 100, 100);
            btnDismiss.Cursor = Cursors.Hand;
            btnDismiss.Click += BtnDismiss_Click;
            this.Controls.Add(btnDismiss);

            // Fade timer
            fadeTimer = new Timer();
            // A short tick so the opacity and position steps below look like a smooth animation.
            fadeTimer.Interval = 10;
            fadeTimer.Tick += FadeTimer_Tick;

            // Auto-hide timer (10 seconds)
            autoHideTimer = new Timer();
            autoHideTimer.Interval = 10000; // 10 second
            autoHideTimer.Tick += AutoHideTimer_Tick;
        }

        private void WarningNotification_Paint(object sender, PaintEventArgs e)
        {
            using (Pen borderPen = new Pen(Color.FromArgb(220, 20, 20), 3))
            {
                // Inset by one pixel and shortened by three so the 3-pixel pen stays within the
                // client area.
                e.Graphics.DrawRectangle(borderPen, 1, 1, this.Width - 3, this.Height - 3);
            }
        }

        /// <summary>
        /// Does nothing if the owner is missing or already disposed, so the popup is never shown
        /// and its timers never start.
        /// </summary>
        public void ShowNotification(Form owner)
        {
            if (owner == null || owner.IsDisposed)
                return;

            // Get the screen the form is on
            Screen screen = Screen.FromControl(owner);

            // Calculate position (top-right of owner form, above it)
            int x = owner.Right - this.Width - 20;
            // Example: with owner.Top 100 and height 120, the popup starts at y -20 and slides to
            // targetY 120, which takes 28 ticks of 5 pixels.
            int y = owner.Top - this.Height; // Start position (above owner)
            targetY = owner.Top + 20; // Target position (just below owner's top edge)

            // Ensure it stays on screen
            if (x + this.Width > screen.WorkingArea.Right)
                x = screen.WorkingArea.Right - this.Width - 20;

            if (x < screen.WorkingArea.Left)
                x = screen.WorkingArea.Left + 20;

            this.Location = new Point(x, y);

            // Start animation
            this.Show();
            // Show comes first so the form is on screen before the first tick changes Opacity and
            // Top.
            fadeTimer.Start();
            autoHideTimer.Start();
        }

        private void FadeTimer_Tick(object sender, EventArgs e)
        {
            if (isClosing)
            {
                // Fade out
                if (this.Opacity > 0)
                {
                    // Steps of 0.1 per tick; the else branch stops the timer and closes once
                    // Opacity has reached 0.
                    this.Opacity -= 0.1;
                }
                else
                {
                    fadeTimer.Stop();
                    this.Close();
                }
            }
            else
            {
                // Fade in and slide down
                if (this.Opacity < 1)
                {
                    // At 0.15 per tick, opacity passes 1 after seven ticks, well before the slide
                    // ends.
                    this.Opacity += 0.15;
                }

                if (this.Top < targetY)
                {
                    this.Top += 5; // Slide down
                }

                // The timer stops only when both the fade and the slide are done, so whichever
                // finishes first does not end the other.
                if (this.Opacity >= 1 && this.Top >= targetY)
                {
                    fadeTimer.Stop();
                }
            }
        }

        private void AutoHideTimer_Tick(object sender, EventArgs e)
        {
            // Stops itself so auto-hide happens once; CloseNotification stops it again, which is
            // harmless.
            autoHideTimer.Stop();
            CloseNotification();
        }

        private void BtnViewWarnings_Click(object sender, EventArgs e)
        {
            // Fire event to open Errors window
            ViewWarningsClicked?.Invoke(this, EventArgs.Empty);
            CloseNotification();
        }

        private void BtnDismiss_Click(object sender, EventArgs e)
        {
            CloseNotification();
        }

        private void CloseNotification()
        {
            // The flag makes repeated calls (a button click racing the auto-hide) start the
            // fade-out only once.
            if (!isClosing)
            {
                isClosing = true;
                // Restarting fadeTimer works whether the fade-in is still running or has already
                // stopped, because FadeTimer_Tick now takes the fade-out branch.
                autoHideTimer.Stop();
                fadeTimer.Start();
            }
        }

        /// <summary>
        /// Disposes the two timers, which are not in the Controls collection, before the base class
        /// disposes the labels and buttons.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                fadeTimer?.Dispose();
                autoHideTimer?.Dispose();
            }
            base.Dispose(disposing);
        }

        // Make form draggable
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                NativeMethods.ReleaseCapture();
                // Releasing mouse capture and sending WM_NCLBUTTONDOWN (0xA1) with HTCAPTION (0x2)
                // makes Windows treat the press as one on a title bar, so the borderless form can
                // be dragged.
                NativeMethods.SendMessage(this.Handle, 0xA1, 0x2, 0);
            }
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

            [DllImport("user32.dll")]
            public static extern bool ReleaseCapture();
        }
    }
}
