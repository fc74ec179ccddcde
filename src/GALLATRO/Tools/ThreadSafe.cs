/*
 * Sets a control's Text or Visible, or a ProgressBar's Value, from any thread by marshalling the
 * call to the control's UI thread when needed.
 */
using System.Windows.Forms;

namespace GALLATRO.Tools
{
    public class ThreadSafe
    {
        public static void SetText(Control ctrl, string text)
        {
            if (ctrl.InvokeRequired)
            {
                // Invoke blocks until the UI thread runs the call, where the recursive call takes
                // the direct branch.
                ctrl.Invoke(new MethodInvoker(() => SetText(ctrl, text)));
            }
            else ctrl.Text = text;
        }
        public static void SetVisibility(Control ctrl, bool visible)
        {
            if (ctrl.InvokeRequired)
            {
                ctrl.Invoke(new MethodInvoker(() => SetVisibility(ctrl, visible)));
            }
            else ctrl.Visible = visible;
        }
        public static void SetValue(ProgressBar ctrl, int Value)
        {
            if (ctrl.InvokeRequired)
            {
                ctrl.Invoke(new MethodInvoker(() => SetValue(ctrl, Value)));
            }
            else ctrl.Value = Value;
        }
    }
}
