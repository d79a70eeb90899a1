/*
 * Enables visual styles and runs a MainFrm constructed with true as the application's main window.
 */
using System;
using System.Windows.Forms;

namespace DriverInstaller {
    static class Program {
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.Run(new MainFrm(true));
        }
    }
}
