/*
 * Holds one install entry read from the setup config: its sort order, install kind, label,
 * relative path, accepted exit codes and silent-install arguments. It also decides whether a
 * process exit code counts as success.
 */
using System;

namespace DriverInstaller {
    public class Driver {
        public int Order { get; }
        public DriverType Type { get; }
        public string DisplayName { get; }
        public string Path { get; }
        public string SuccessCodes { get; }
        public string SilentInstallParameter { get; }

        public Driver(int order, DriverType type, string displayName, string path, string successCodes, string silentInstallParameter) {
            Order = order;
            Type = type;
            DisplayName = displayName;
            Path = path;
            SuccessCodes = successCodes;
            SilentInstallParameter = silentInstallParameter;
        }
        
        /// <summary>
        /// Compares exact strings against the comma-separated list and skips empty entries. With
        /// "0,3010", code 3010 succeeds. Entries are not trimmed, so with "0, 3010" the entry "
        /// 3010" never matches.
        /// </summary>
        public bool IsSuccessByCode(int code) {
            string codeString = code.ToString();
            string[] codes = SuccessCodes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string codeItem in codes) {
                if (codeItem == codeString) return true;
            }
            return false;
        }
    }
}
