/*
 * Runs a form that, once shown, loads Setup.xml from the executable's folder. If asked to, it
 * checks an RSA-encrypted hash against the title and line count, then builds a sorted driver list
 * and shows one row per driver. Install starts a background worker that installs each driver in
 * turn through pnputil, the driver's own executable or cmd. The worker reports each row index with
 * a status text, and the UI thread paints it into the Status column. The shared isInstalling flag
 * blocks closing while the worker runs, and when it completes the user is offered a restart.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.Threading;
using System.Globalization;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace DriverInstaller {
    /// <summary>
    /// The config's lowercase Type text "inf", "exe" or "cmd" selects one of these kinds, and each
    /// kind picks a different install routine in the worker loop.
    /// </summary>
    public enum DriverType {
        INF,
        EXE,
        CMD
    }
    
    public partial class MainFrm : Form {
        /// <summary>
        /// When true, the Hash node must decrypt to the expected title-and-line-count text, or
        /// loading fails.
        /// </summary>
        private bool bCheck;
        /// <summary>
        /// Set on Install click and cleared when the worker completes; while it is true, every
        /// close attempt is cancelled.
        /// </summary>
        private bool isInstalling;
        private string startupPath;
        private string configFile;
        /// <summary>
        /// Filled while loading and sorted before display, so list index i is both ListView row i
        /// and the progress index the worker reports.
        /// </summary>
        private List<Driver> drivers;
        /// <summary>
        /// Stays null unless the config enables logging. It is opened while loading, written from
        /// the worker thread and closed in FormClosing.
        /// </summary>
        private StreamWriter logWriter;
        /// <summary>
        /// Returned in place of an exit code when a driver's folder or file is missing, so they
        /// pass through the same success-code check and log.
        /// </summary>
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_PATH_NOT_FOUND = 3;
        
        public MainFrm(bool bcheckHash) {
            InitializeComponent();
            Opacity = 0.9;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Text = "";
            AcceptButton = btnInstall;
            
            bCheck = bcheckHash;
            isInstalling = false;
            startupPath = Application.StartupPath;
            // Resolved against the executable's folder, not the current working directory.
            configFile = Path.Combine(startupPath, "Setup.xml");

            lvDrivers.View = View.Details;
            lvDrivers.FullRowSelect = true;
            lvDrivers.GridLines = true;
            lvDrivers.Columns.Add("Index", 100, HorizontalAlignment.Left);
            lvDrivers.Columns.Add("Description", 500, HorizontalAlignment.Left);
            // Width -2 lets the last column size itself to the remaining width.
            lvDrivers.Columns.Add("Status", -2, HorizontalAlignment.Left);

            // A 1-pixel-wide, 25-pixel-tall image list has no images and serves only to raise the
            // row height of the details view.
            ImageList il = new ImageList();
            il.ImageSize = new Size(1, 25);
            lvDrivers.SmallImageList = il;

            lbNote.Text = "";
            btnInstall.Text = "Install";
            bgworkerInstaller.WorkerReportsProgress = true;
        }

        /// <summary>
        /// Runs the load steps in order: parse, sort, then fill rows. A missing file or a missing
        /// Title, Note or Hash gives its own message. Bad Base64, a hash mismatch or a Driver node
        /// lacking a child falls to the generic handler, which shows the exception text. Every
        /// failure closes the form.
        /// </summary>
        private void MainFrm_Shown(object sender, EventArgs e) {
            try {
                if (!File.Exists(configFile)) throw new FileNotFoundException();

                this.GetDriversFromConfigFile();
                this.SortDriversListByOrder();
                this.AddDriversToForm();
            }
            catch (XmlException) {
                MessageBox.Show(this, "Setup.xml has error.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
            catch (FileNotFoundException) {
                MessageBox.Show(this, "Setup.xml not found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
            catch (Exception ex) {
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }

        /// <summary>
        /// Refuses to close during installation; otherwise closes the log so buffered lines reach
        /// the file.
        /// </summary>
        private void MainFrm_FormClosing(object sender, FormClosingEventArgs e) {
            if (isInstalling) {
                MessageBox.Show(this, "You CANNOT quit until installation is finished.", "Please Wait", MessageBoxButtons.OK, MessageBoxIcon.Information);
                e.Cancel = true;
                return;
            }

            if (logWriter != null) {
                logWriter.Close();
                logWriter.Dispose();
                logWriter = null;
            }
        }

        /// <summary>
        /// A missing Title or Note, or a missing or blank Hash, throws XmlException. Hash is
        /// required even when checking is off.
        /// </summary>
        private void GetDriversFromConfigFile() {
            XmlDocument configXml = new XmlDocument();
            configXml.Load(configFile);

            XmlNode titleNode = configXml.SelectSingleNode("/Root/SetupConfig/Title");
            if (titleNode == null) throw new XmlException();
            this.Text = titleNode.InnerText.Trim();

            XmlNode noteNode = configXml.SelectSingleNode("/Root/SetupConfig/Note");
            if (noteNode == null) throw new XmlException();
            this.lbNote.Text = noteNode.InnerText.Trim();
            
            XmlNode hashNode = configXml.SelectSingleNode("/Root/SetupConfig/Hash");
            if (hashNode == null || string.IsNullOrWhiteSpace(hashNode.InnerText)) {
                throw new XmlException();
            }
            
            // The Hash text is Base64 of RSA PKCS#1 v1.5 encrypted UTF-8 text. It must decrypt to
            // the title without spaces, a hyphen and the config's line count: a title "My Drivers"
            // in a 40-line file must give "MyDrivers-40".
            if (bCheck) {
                string signedFileName = hashNode.InnerText.Trim();
                string rsaKeyValue = "<RSAKeyValue>RSA_PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(rsaKeyValue);
                byte[] signedBytes = rsa.Decrypt(Convert.FromBase64String(signedFileName), false);
                string originalFileName = Encoding.UTF8.GetString(signedBytes);
                rsa.Clear();
                // Counts every line of Setup.xml, blank ones included, so adding or removing any
                // line breaks the match.
                int configFileRows = File.ReadAllLines(this.configFile).Length;
                if (string.Format("{0}-{1}", this.Text.Replace(" ", ""), configFileRows) != originalFileName) {
                    throw new NotSupportedException("Driver package not supported.");
                }
            }

            this.drivers = new List<Driver>();
            XmlNodeList driverNodes = configXml.SelectNodes("/Root/Drivers/Driver");
            // Every Driver node needs all six child elements. A missing one makes SelectSingleNode
            // return null, the InnerText access throws, and loading aborts.
            foreach(XmlNode driver in driverNodes) {
                string order = driver.SelectSingleNode("./Order").InnerText;
                string driverType = driver.SelectSingleNode("./Type").InnerText;
                string displayName = driver.SelectSingleNode("./DisplayName").InnerText;
                string path = driver.SelectSingleNode("./Path").InnerText;
                string successCodes = driver.SelectSingleNode("./SuccessCodes").InnerText;
                string silentInstallParameter = driver.SelectSingleNode("./SilentInstallParameter").InnerText;

                // Matching is case-sensitive, so any other value, such as "EXE", silently skips
                // the entry.
                DriverType type;
                if (driverType.Equals("exe")) {
                    type = DriverType.EXE;
                }
                else if (driverType.Equals("inf")) {
                    type = DriverType.INF;
                }
                else if (driverType.Equals("cmd")) {
                    type = DriverType.CMD;
                }
                else {
                    continue;
                }

                // An entry whose Order is not an integer is dropped as well.
                int orderNumber;
                if (int.TryParse(order, out orderNumber)) {
                    this.drivers.Add(new Driver(orderNumber, type, displayName, path, successCodes, silentInstallParameter));
                }
            }

            // 是否寫入 Log
            try {
                // A missing WriteLog or LogFile node, or a log path that cannot be opened, is
                // swallowed and leaves logging off. The comparison upper-cases with en-US rules,
                // so "true" in any letter case turns logging on. An existing log file is
                // overwritten.
                string writeLog = configXml.SelectSingleNode("/Root/SetupConfig/WriteLog").InnerText;
                if (writeLog.ToUpper(new CultureInfo("en-US", false)).Equals("TRUE")) {
                    string logPath = configXml.SelectSingleNode("/Root/SetupConfig/LogFile").InnerText;
                    logWriter = new StreamWriter(logPath, false, Encoding.UTF8);
                }
            } catch {
                logWriter = null;
            }
        }

        private void SortDriversListByOrder() {
            drivers.Sort(DriverSortMethod);
        }

        /// <summary>
        /// Subtracting orders sorts ascending: orders 5 and 2 give 3, so 2 comes first. List.Sort
        /// is not stable, so drivers with equal Order may appear in either order.
        /// </summary>
        private int DriverSortMethod(Driver driver1, Driver driver2) {
            return driver1.Order - driver2.Order;
        }

        private void AddDriversToForm() {
            for (int i = 0; i < drivers.Count; i++) {
                // The Index column shows the 1-based position after sorting, not the configured
                // Order value.
                ListViewItem item = new ListViewItem(new string[] { (i+1).ToString(), drivers[i].DisplayName, "Ready" });
                // Without this, the Status subitem's own ForeColor set in OnStatusUpdated would be
                // ignored.
                item.UseItemStyleForSubItems = false;
                lvDrivers.Items.Add(item);
            }
        }
        
        /// <summary>
        /// The path is relative to the executable's folder and must name a directory with at least
        /// one .inf somewhere below it. pnputil gets that folder's *.inf pattern with /subdirs, so
        /// nested INF files are also added and installed. Its exit code is returned for the
        /// SuccessCodes check.
        /// </summary>
        private int InstallInfDriver(string path) {
            string dir = Path.Combine(startupPath, path);
            if (!Directory.Exists(dir)) return ERROR_PATH_NOT_FOUND;
            
            string[] infFiles = Directory.GetFiles(dir, "*.inf", SearchOption.AllDirectories);
            if (infFiles.Length == 0) return ERROR_FILE_NOT_FOUND;

            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.FileName = "pnputil.exe";
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;
            processInfo.Arguments = string.Format("/add-driver \"{0}\" /subdirs /install", dir + @"\*.inf");
            
            using (Process process = new Process()) {
                process.StartInfo = processInfo;
                process.Start();
                process.WaitForExit();
            
                return process.ExitCode;
            }
        }
        
        /// <summary>
        /// Runs the executable hidden with the configured silent parameter and blocks the worker
        /// until it exits; the exit code is the result.
        /// </summary>
        private int InstallExeDriver(string path, string parameter) {
            string filepath = Path.Combine(startupPath, path);
            if (!File.Exists(filepath)) return ERROR_FILE_NOT_FOUND;

            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.FileName = filepath;
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;
            processInfo.Arguments = parameter;            

            using (Process process = new Process()) {
                process.StartInfo = processInfo;
                process.Start();
                process.WaitForExit();

                return process.ExitCode;
            }
        }
		
		/// <summary>
		/// Runs the script through cmd /c with the quoted full path and returns cmd's exit code.
		/// SilentInstallParameter is not passed here.
		/// </summary>
		private int InstallCmdDriver(string path) {
            string filepath = Path.Combine(startupPath, path);
            if (!File.Exists(filepath)) return ERROR_FILE_NOT_FOUND;

            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.FileName = "cmd.exe";
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;
            processInfo.Arguments = string.Format("/c \"{0}\"", filepath);

            using (Process process = new Process()) {
                process.StartInfo = processInfo;
                process.Start();
                process.WaitForExit();

                return process.ExitCode;
            }
        }

        /// <summary>
        /// The flag is set before the worker starts so closing is refused at once. The button is
        /// never re-enabled, so installation runs at most once per form.
        /// </summary>
        private void BtnInstall_Click(object sender, EventArgs e) {
            isInstalling = true;
            btnInstall.Enabled = false;
            bgworkerInstaller.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a pool thread and touches the UI only through ReportProgress, whose percentage
        /// argument carries the row index instead of a percentage.
        /// </summary>
        private void BgworkerInstaller_DoWork(object sender, DoWorkEventArgs e) {
            for(int i = 0; i < drivers.Count; i++) {
                bgworkerInstaller.ReportProgress(i, "Installing");
                int exitCode = 0;
                
                try {
                    if (drivers[i].Type == DriverType.INF)
                        exitCode = this.InstallInfDriver(drivers[i].Path);
                    else if(drivers[i].Type == DriverType.EXE)
                        exitCode = this.InstallExeDriver(drivers[i].Path, drivers[i].SilentInstallParameter);
                    else
                        exitCode = this.InstallCmdDriver(drivers[i].Path);
                }
                catch (Win32Exception ex) {
                    // A failure to launch the process surfaces as Win32Exception, and its native
                    // code stands in as the exit code, so the success check and log still run.
                    exitCode = ex.NativeErrorCode;
                }

                // Each index is reported twice: first Installing, then Error or Finished.
                if (!drivers[i].IsSuccessByCode(exitCode))
                    bgworkerInstaller.ReportProgress(i, "Error");
                else
                    bgworkerInstaller.ReportProgress(i, "Finished");

                if (logWriter != null) {
                    this.WriteLog(drivers[i], exitCode);
                }
                
                // Waits one second after each driver before the next one starts.
                Thread.Sleep(1000);
            }
        }
        
        /// <summary>
        /// Writes one block per driver with its config fields and the resulting exit code, then a
        /// blank line; called only when logWriter is not null.
        /// </summary>
        private void WriteLog(Driver driver, int code) {
            logWriter.WriteLine("Name:  " + driver.DisplayName);
            logWriter.WriteLine("Type:  " + driver.Type.ToString());
            logWriter.WriteLine("Path:  " + driver.Path);
            logWriter.WriteLine("Codes: " + driver.SuccessCodes);
            logWriter.WriteLine("Parameter:" + driver.SilentInstallParameter);
            logWriter.WriteLine("Exit Code:" + code.ToString());
            logWriter.WriteLine();
        }

        /// <summary>
        /// Runs on the UI thread; ProgressPercentage is the driver index and UserState is the
        /// status text.
        /// </summary>
        private void BgworkerInstaller_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            this.OnStatusUpdated(e.ProgressPercentage, (string)e.UserState);
        }

        private void BgworkerInstaller_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            OnInstallationDone();
        }

        /// <summary>
        /// Colors the Status cell red for Error, green for Installing and blue for anything else,
        /// which the worker only sends as Finished.
        /// </summary>
        private void OnStatusUpdated(int index, string status) {
            lvDrivers.Items[index].SubItems[2].Text = status;
            if (status.Equals("Error"))
                lvDrivers.Items[index].SubItems[2].ForeColor = Color.Red;
            else if (status.Equals("Installing"))
                lvDrivers.Items[index].SubItems[2].ForeColor = Color.Green;
            else
                lvDrivers.Items[index].SubItems[2].ForeColor = Color.Blue;
        }

        /// <summary>
        /// Clears isInstalling first so the Close after Yes is not cancelled. shutdown.exe /r /t 2
        /// restarts after two seconds, while No leaves the form open with Install disabled.
        /// </summary>
        private void OnInstallationDone() {
            isInstalling = false;
            if (MessageBox.Show(this, "You MUST restart this computer for the changes to take effect.\nDo you want to restart now?", "Done", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                Process.Start("shutdown.exe", "/r /t 2");
                this.Close();
            }
        }
    }
}
