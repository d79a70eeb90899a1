/*
 * Drives a MainFrm from the test thread. A 100 ms WinForms timer finds every other open form,
 * records its text, answers it with Answer and closes it, while PumpUntil runs the message loop
 * until a condition holds or time runs out. The timer fires only while messages are pumped, either
 * by PumpUntil or by a message box's own modal loop. That is how a box opened inside a click or
 * Close gets answered before that call returns. The assembly attribute turns off parallel tests,
 * because all of them share one Setup.xml path and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: Xunit.v3.Parallelization(Mode = Xunit.Sdk.ParallelMode.None)]

namespace Tests {
    // Shows a MainFrm, pumps its messages and answers every message box it opens.
    sealed class FormDriver : IDisposable {
        /// <summary>
        /// Text of each answered box, in the order the timer closed them.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// The result given to every box; tests set it before the action that opens one.
        /// </summary>
        public DialogResult Answer = DialogResult.OK;
        public readonly Form Form;
        public readonly ListView Drivers;
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public FormDriver(Form form) {
            Form = form;
            Drivers = (ListView)form.Controls["lvDrivers"];
            timer.Interval = 100;
            timer.Tick += (s, e) => {
                // ToList takes a snapshot because closing a box changes OpenForms while it is
                // being enumerated.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList()) {
                    // Mono's message box keeps its text in this field; its Text is the caption.
                    Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    // DialogResult is set before Close, so the code that showed the box receives
                    // Answer.
                    box.DialogResult = Answer;
                    box.Close();
                }
            };
            timer.Start();
            // Show, not ShowDialog, returns control to the test; the form only reacts while
            // messages are pumped.
            Form.Show();
        }

        /// <summary>
        /// Overwrites the Setup.xml beside the test binary. The config is inserted raw, so callers
        /// can pass malformed XML such as an unclosed Hash.
        /// </summary>
        public static string WriteSetup(string config, string drivers) {
            string file = Path.Combine(Application.StartupPath, "Setup.xml");
            File.WriteAllText(file, "<Root><SetupConfig>" + config + "</SetupConfig><Drivers>" + drivers + "</Drivers></Root>");
            return file;
        }

        /// <summary>
        /// Values go in unescaped. By default the path and parameter are empty and the success
        /// codes are "0".
        /// </summary>
        public static string Driver(string order, string type, string name, string path = "", string codes = "0", string parameter = "") {
            return string.Format("<Driver><Order>{0}</Order><Type>{1}</Type><DisplayName>{2}</DisplayName><Path>{3}</Path>"
                + "<SuccessCodes>{4}</SuccessCodes><SilentInstallParameter>{5}</SilentInstallParameter></Driver>", order, type, name, path, codes, parameter);
        }

        /// <summary>
        /// done() is checked once more after the loop, so a condition met on the last pump counts.
        /// A timeout returns false instead of throwing, which leaves the caller to assert.
        /// </summary>
        public bool PumpUntil(Func<bool> done, int seconds = 30) {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < deadline) {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>
        /// Holds the item text followed by its subitems, for example {"1", "First", "Ready"}.
        /// </summary>
        public string[] Row(int index) {
            return Drivers.Items[index].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
        }

        /// <summary>
        /// The form may already be disposed, because closing a modeless form disposes it.
        /// </summary>
        public void Dispose() {
            timer.Dispose();
            if (!Form.IsDisposed) {
                Form.Dispose();
            }
        }
    }
}
