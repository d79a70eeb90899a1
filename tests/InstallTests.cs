/*
 * Runs real installs through MainFrm(false) using shell scripts written into InstallTest beside
 * the test binary. It then checks each row's status, each script's side effects, the oem*.inf
 * copies under SystemRoot\INF, the install log, and the lines of SystemRoot\shutdown.log, which
 * the tests count as restart requests. SystemRoot must be set for the test process, because
 * Path.Combine throws on null when the class initialises. The log keeps lines from earlier runs,
 * so each test compares counts against the value taken before it starts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DriverInstaller;
using Xunit;

namespace Tests {
    public class InstallTests {
        private const string Config = "<Title>Install</Title><Note>n</Note><Hash>AAAA</Hash>";
        /// <summary>
        /// Shared by both tests; only the first deletes it beforehand.
        /// </summary>
        private static readonly string Folder = Path.Combine(Application.StartupPath, "InstallTest");
        private static readonly string ShutdownLog = Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "shutdown.log");

        private static void Write(string name, string text) {
            string file = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            // chmod lets the scripts be started; noexec.exe is written without it so that it
            // fails.
            Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
        }

        private static string[] ShutdownRequests() {
            return File.Exists(ShutdownLog) ? File.ReadAllLines(ShutdownLog) : new string[0];
        }

        [Fact]
        public void InstallRunsEachDriverAndWritesLog() {
            if (Directory.Exists(Folder)) {
                Directory.Delete(Folder, true);
            }
            // The Guid line makes this run's content unique, so the check on the INF store finds
            // this copy among oem*.inf files left by earlier runs.
            string inf = "[Version]\r\nSignature=\"$Windows NT$\"\r\n; " + Guid.NewGuid() + "\r\n";
            Write("Inf/sub/test.inf", inf);
            // The script records its arguments in setup.args and exits 7, which the success codes
            // "0,7" accept.
            Write("setup.exe", "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/setup.args\"\nexit 7\n");
            Write("ok.cmd", "echo ran > \"" + Folder + "/ok.ran\"\n");
            Write("fail.cmd", "exit 1\n");
            File.WriteAllText(Path.Combine(Folder, "noexec.exe"), "#!/bin/sh\n");
            string log = Path.Combine(Folder, "install.log");
            // Expected outcomes by order: 0 Error exit 5, 1 Finished 0, 2 Finished 7, 3 Finished
            // 0, 4 Error 1, 5 Error 2.
            FormDriver.WriteSetup(Config + "<WriteLog>True</WriteLog><LogFile>" + log + "</LogFile>",
                FormDriver.Driver("0", "exe", "Not executable", @"InstallTest\noexec.exe")
                + FormDriver.Driver("1", "inf", "Inf", @"InstallTest\Inf")
                + FormDriver.Driver("2", "exe", "Exe", @"InstallTest\setup.exe", "0,7", "/S /v")
                + FormDriver.Driver("3", "cmd", "Cmd", @"InstallTest\ok.cmd")
                + FormDriver.Driver("4", "cmd", "Failing cmd", @"InstallTest\fail.cmd")
                + FormDriver.Driver("5", "exe", "Missing exe", @"InstallTest\missing.exe"));
            int restarts = ShutdownRequests().Length;

            using (FormDriver driver = new FormDriver(new MainFrm(false))) {
                // Answering No to the restart prompt must leave the form visible and add no
                // shutdown request.
                driver.Answer = DialogResult.No;
                Assert.True(driver.PumpUntil(() => driver.Drivers.Items.Count == 6));
                ((Button)driver.Form.Controls["btnInstall"]).PerformClick();
                Assert.True(driver.PumpUntil(() => driver.Messages.Count == 1, 60));

                Assert.StartsWith("You MUST restart this computer", driver.Messages[0]);
                Assert.Equal(new[] { "Error", "Finished", "Finished", "Finished", "Error", "Error" },
                    Enumerable.Range(0, 6).Select(i => driver.Row(i)[2]));
                string infStore = Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "INF");
                Assert.Contains(Directory.GetFiles(infStore, "oem*.inf"), f => File.ReadAllText(f) == inf);
                Assert.Equal("/S /v\n", File.ReadAllText(Path.Combine(Folder, "setup.args")));
                Assert.True(File.Exists(Path.Combine(Folder, "ok.ran")));
                Assert.True(driver.Form.Visible);
                Assert.Equal(restarts, ShutdownRequests().Length);

                // The log is read only after Close, and the assertions expect all six Exit Code
                // lines there by then.
                driver.Form.Close();
                string[] lines = File.ReadAllLines(log);
                Assert.Equal(new[] { "Exit Code:5", "Exit Code:0", "Exit Code:7", "Exit Code:0", "Exit Code:1", "Exit Code:2" },
                    lines.Where(l => l.StartsWith("Exit Code:")));
                // The two spaces after "Name:" are part of the expected line.
                Assert.Contains("Name:  Missing exe", lines);
                Assert.Contains("Parameter:/S /v", lines);
            }
        }

        [Fact]
        public void ClosingIsRefusedWhileInstallingAndYesRestarts() {
            Write("wait.cmd", "exit 0\n");
            FormDriver.WriteSetup(Config, FormDriver.Driver("1", "cmd", "Cmd", @"InstallTest\wait.cmd"));
            int restarts = ShutdownRequests().Length;

            using (FormDriver driver = new FormDriver(new MainFrm(false))) {
                // Yes answers both the refusal box and the later restart prompt.
                driver.Answer = DialogResult.Yes;
                Assert.True(driver.PumpUntil(() => driver.Drivers.Items.Count == 1));
                ((Button)driver.Form.Controls["btnInstall"]).PerformClick();
                // Close is called straight after the click, while the install is still running.
                // The refusal box is answered inside Close, so Messages already holds it on the
                // next line.
                driver.Form.Close();
                Assert.Equal(new[] { "You CANNOT quit until installation is finished." }, driver.Messages);
                Assert.True(driver.Form.Visible);

                // After the install, answering Yes is expected to hide the form and append a
                // shutdown request.
                Assert.True(driver.PumpUntil(() => !driver.Form.Visible && ShutdownRequests().Length > restarts, 60));
                Assert.StartsWith("You MUST restart this computer", driver.Messages[1]);
                Assert.StartsWith("shutdown.exe /r /t 2:", ShutdownRequests().Last());
            }
        }
    }
}
