/*
 * Unpacks two driver INF files embedded in the assembly into a folder under the common
 * application-data directory, then has SetupCopyOEMInf copy each one into the system INF store.
 * The constructor must run first because it creates that folder. GetRole drives the sequence: both
 * files must extract before any install is tried, and installation stops at the first INF that
 * fails. Every step appends to one shared StringBuilder, which GetRole writes to Install.log at
 * the end, even after a caught exception.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;


namespace DriverInstaller
{
    public class Installer
    {
        /// <summary>
        /// Values for the media-type argument of SetupCopyOEMInf; both calls below pass SPOST_NONE
        /// with an empty location.
        /// </summary>
        public enum OemSourceMediaType
        {
            SPOST_NONE = 0,
            SPOST_PATH = 1,
            SPOST_URL = 2,
            SPOST_MAX = 3
        }

        public enum OemCopyStyle
        {
            SP_COPY_NEWER = 0x00000004,
            SP_COPY_NEWER_ONLY = 0x00010000,
            SP_COPY_OEMINF_CATALOG_ONLY = 0x00040000,
        }

        /// <summary>
        /// With a null destination buffer of size 0, the call reports only success or failure, and
        /// requiredSize receives the length the destination name would need.
        /// </summary>
        [DllImport(@"setupapi.dll", SetLastError = true)]
        public static extern bool SetupCopyOEMInf(
        string sourceInfFileName,
        string oemSourceMediaLocation,
        OemSourceMediaType oemSourceMediaType,
        OemCopyStyle copyStyle,
        string destinationInfFileName,
        int destinationInfFileNameSize,
        ref int requiredSize,
        string destinationInfFileNameComponent);

        /// <summary>
        /// Receives both extracted INF files and Install.log; set only by the constructor.
        /// </summary>
        private string _commonDirectory;
        /// <summary>
        /// Collects messages from every step; it reaches disk only at the end of GetRole.
        /// </summary>
        private StringBuilder _history;

        public Installer()
        {
            // The vendor folder is created first, then its Drivers subfolder, so both exist before
            // any extraction.
            _commonDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CYMENEX");

            if (!Directory.Exists(_commonDirectory))
                Directory.CreateDirectory(_commonDirectory);

            _commonDirectory = Path.Combine(_commonDirectory, "Drivers");

            if (!Directory.Exists(_commonDirectory))
                Directory.CreateDirectory(_commonDirectory);

            _history = new StringBuilder();
        }

        /// <summary>
        /// When readKey is true, the console waits for a key after installing so the output stays
        /// visible.
        /// </summary>
        public void GetRole(bool readKey)
        {
            // Check if the user is an Administrator
            bool bInstalled = false;
            try
            {
                _history.AppendLine("Starting Diver Installation");

                // Makes the thread principal a WindowsPrincipal, so the PrincipalPermission demand
                // on DoInstall checks the current Windows user's groups.
                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                _history.AppendLine("Set Principal Policy");

                Console.WriteLine(Environment.NewLine);

                Console.Clear();
                Console.WriteLine("Installing Drivers...");

                // The && short-circuits: if the first resource is missing, the second is not
                // extracted and nothing is installed.
                if (ExtractResource("elmo2238_64.inf") && ExtractResource("SpectrometerDriver.inf"))
                {
                    // A non-administrator makes the demand on DoInstall throw a SecurityException,
                    // which the catch below logs and shows.
                    bInstalled = DoInstall();
                }

                if (readKey)
                    Console.ReadKey();
            }
            catch (Exception ex)
            {
                ExceptionLog("Failed to install drivers", ex);

                MessageBox.Show("Error:\n\n" + ex.Message);
                bInstalled = false;
            }
            finally
            {
                // Runs after both success and the catch, so a result line is always printed.
                Console.WriteLine(bInstalled ? "\nDriver Installation Complete!" : "\n-----\nDriver Installation FAILED!\n-----");
            }

            // Sits outside the try, so a failure to write the log reaches the caller.
            File.WriteAllText(Path.Combine(_commonDirectory, "Install.log"), _history.ToString());

        }

        private void ExceptionLog(string text, Exception ex)
        {
            _history.AppendLine(text);
            _history.AppendLine(ex.Message);
            _history.AppendLine(ex.StackTrace);
        }

        private bool ExtractResource(string driver)
        {
            bool bExtract = false;
            // For example, "SpectrometerDriver.inf" becomes
            // "DriverInstaller.Resources.SpectrometerDriver.inf", the manifest name the build
            // gives a file in the Resources folder.
            string sResource = string.Format("DriverInstaller.Resources.{0}", driver);

            try
            {
                using (Stream resource = GetType().Assembly.GetManifestResourceStream(sResource))
                {
                    if (resource == null)
                    {
                        _history.AppendLine(string.Format("Could not find resource [{0}]", sResource));
                    }
                    else
                    {
                        string path = Path.Combine(_commonDirectory, driver);
                        // The buffer is sized to the whole resource so the file is written in one
                        // call.
                        byte[] data = new byte[resource.Length];
                        resource.Read(data, 0, data.Length);
                        File.WriteAllBytes(path, data);

                        _history.AppendLine(string.Format("Extracted [{0}]", driver));
                        bExtract = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLog(string.Format("Failed to extract [{0}]", sResource), ex);
            }

            return bExtract;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = @"BUILTIN\Administrators")]
        private bool DoInstall()
        {
            // The second INF is tried only if the first returns true.
            return DoInstall("elmo2238_64.inf") && DoInstall("SpectrometerDriver.inf");
        }

        private bool DoInstall(string driver)
        {
            bool bInstalled = false;

            try
            {

                // Path to the *.inf
                string driverPath = Path.Combine(_commonDirectory, driver);
                int result = 0;

                // Returns false on failure; SetLastError = true keeps the Win32 code for
                // GetLastWin32Error to read right after.
                bInstalled = SetupCopyOEMInf(driverPath, "", OemSourceMediaType.SPOST_NONE, OemCopyStyle.SP_COPY_NEWER, null, 0, ref result, null);
                if (!bInstalled)
                {
                    var error = Marshal.GetLastWin32Error();
                    // Win32Exception turns the numeric error into the system's message text.
                    var message = new Win32Exception(error).Message;
                    _history.AppendLine(message);
                    Console.WriteLine(message);
                    // Blocks until Enter is pressed, so the error stays on screen before GetRole
                    // goes on.
                    Console.ReadLine();
                }
            }
            catch (Exception ex)
            {
                ExceptionLog(string.Format("Failed to install driver [{0}]", driver), ex);
            }

            return bInstalled;
        }

        /// <summary>
        /// Writes a resource to an explicit path; a missing resource returns silently with nothing
        /// written.
        /// </summary>
        private void ExtractResource(string resource, string path)
        {
            using (Stream stream = GetType().Assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    return;
                }

                byte[] ba = new byte[stream.Length];
                stream.Read(ba, 0, ba.Length);
                File.WriteAllBytes(path, ba);
            }
        }

        /// <summary>
        /// Extracts both resources straight into the Windows INF directory, then passes only the
        /// first to SetupCopyOEMInf.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = @"BUILTIN\Administrators")]
        private bool InstallDriver()
        {
            ExtractResource("DriverInstaller.Resources.elmo2238_64.inf", @"C:\Windows\inf\elmo2238_64.inf");
            ExtractResource("DriverInstaller.Resources.Spectrometer.inf", @"C:\Windows\inf\SpectrometerDriver.inf");

            // Path to the *.inf
            string driverPath = @"C:\Windows\inf\elmo2238_64.inf" + '\0';
            int result = 0;

            return SetupCopyOEMInf(driverPath, "", OemSourceMediaType.SPOST_NONE, OemCopyStyle.SP_COPY_NEWER, null, 0, ref result, null);
        }
    }
}
