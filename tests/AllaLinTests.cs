/*
 * Runs AllaLin.exe as a separate mono process against a temporary SystemRoot, then checks its
 * console output and the INF folder under that root. A good run must copy Driver\USB2.0\TAURUS.inf
 * byte for byte to INF\oem0.inf. The failure cases copy the exe into a fresh folder, so the Driver
 * folder beside it either is missing or holds an inf the test wrote. In every failure case the
 * output must not contain "Success" and INF must gain no file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests {
    public class AllaLinTests {
        private static string NewFolder() {
            // The Guid makes each folder unique, so every SystemRoot starts empty and runs never
            // see each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "AllaLinTest-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            return folder;
        }

        // Runs AllaLin.exe under mono with the stand-ins' environment and closed standard input.
        private static string Run(string exe, string systemRoot) {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            // The inherited SystemRoot is removed first, so a null argument really runs the
            // program without the variable; the "Error happens" case relies on this.
            info.EnvironmentVariables.Remove("SystemRoot");
            if (systemRoot != null) {
                info.EnvironmentVariables["SystemRoot"] = systemRoot;
            }
            using (Process process = Process.Start(info)) {
                // Closing input at once gives the program end-of-input, so any console read
                // returns instead of blocking the test.
                process.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a child that fills the pipe
                // cannot stall while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void RegistersTaurusInfInDriverStore() {
            string systemRoot = NewFolder();
            string output = Run(Path.Combine(Application.StartupPath, "AllaLin.exe"), systemRoot);

            Assert.Contains("OS productname : Windows 10 Pro", output);
            Assert.Contains(@"\Driver\USB2.0\TAURUS.inf....Success", output);
            byte[] inf = File.ReadAllBytes(Path.Combine(Application.StartupPath, "Driver", "USB2.0", "TAURUS.inf"));
            // In an empty SystemRoot the first copied inf is expected to be named oem0.inf.
            Assert.Equal(inf, File.ReadAllBytes(Path.Combine(systemRoot, "INF", "oem0.inf")));
        }

        /// <summary>
        /// The cases are: no inf at all; a test-written inf with Version and Strings sections,
        /// which the program reports as Failed; and no SystemRoot variable.
        /// </summary>
        [Theory]
        [InlineData(null, true, @"\Driver\USB2.0\TAURUS.inf isn't exist....Failed")]
        [InlineData("[Version]\r\nClass=USB\r\n[Strings]\r\nSignature=\"$Windows NT$\"\r\n", true, @"\Driver\USB2.0\TAURUS.inf....Failed")]
        [InlineData(null, false, "Error happens : ")]
        public void ReportsFailure(string inf, bool withSystemRoot, string message) {
            string folder = NewFolder();
            string exe = Path.Combine(folder, "AllaLin.exe");
            // Only the exe is copied, so the Driver folder beside it holds exactly what this test
            // creates.
            File.Copy(Path.Combine(Application.StartupPath, "AllaLin.exe"), exe);
            if (inf != null) {
                Directory.CreateDirectory(Path.Combine(folder, "Driver", "USB2.0"));
                File.WriteAllText(Path.Combine(folder, "Driver", "USB2.0", "TAURUS.inf"), inf);
            }
            // A root is created even when it is not passed, so the final assertion always has a
            // path to inspect.
            string systemRoot = NewFolder();

            string output = Run(exe, withSystemRoot ? systemRoot : null);

            Assert.Contains(message, output);
            Assert.DoesNotContain("Success", output);
            // This passes when INF is absent or empty, so a failed run must leave nothing
            // registered.
            Assert.False(Directory.Exists(Path.Combine(systemRoot, "INF")) && Directory.GetFiles(Path.Combine(systemRoot, "INF")).Length > 0);
        }
    }
}
