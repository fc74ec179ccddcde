/*
 * Application entry point: joins all command-line arguments into one space-separated string, sets
 * WinForms rendering defaults, calls Globals.SetWorkingDirectory, then runs frmMain with that
 * string.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using OBNOVO;

namespace ALROTO {
  internal static class Program {
    [STAThread]
    static void Main(string[] args) {
      var arg1 = "";
      if (args.Length > 0) { arg1 = string.Join(" ", args); }
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Globals.SetWorkingDirectory();
      Application.Run(new frmMain(arg1));
    }
  }
}
