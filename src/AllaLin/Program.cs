using System;
using System.Runtime.InteropServices;

namespace AllaLin
{
	class Program
	{
		[DllImport("Setupapi.dll")]
		public static extern void InstallHinfSection([In] IntPtr hwnd, [In] IntPtr ModuleHandle,
			[In,MarshalAs(UnmanagedType.LPWStr)] string CmdLineBuffer,int nCmdShow );

		[DllImport("setupapi.dll")]
		public static extern Boolean SetupCopyOEMInf(string SourceInfFileName, string OEMSourceMediaLocation,
													  OemSourceMediaType OEMSourceMediaType, OemCopyStyle CopyStyle,
													  string DestinationInfFileName, int DestinationInfFileNameSize,
													  ref Int32 RequiredSize, string DestinationInfFileNameComponent);

		internal enum OemSourceMediaType
		{
			SPOST_NONE = 0,
			SPOST_PATH = 1,
			SPOST_URL = 2,
			SPOST_MAX = 3
		}

		internal enum OemCopyStyle
		{
			SP_COPY_DELETESOURCE = 0x0001,      // delete source cabinet/file after copy
			SP_COPY_REPLACEONLY = 0x0002,       // copy only if target file already present
			SP_COPY_NEWER = 0x0004,             // copy only if source newer than or same as target
			SP_COPY_NEWER_OR_SAME = SP_COPY_NEWER,
			SP_COPY_NOOVERWRITE = 0x0008,       // copy only if target doesn't exist
			SP_COPY_NODECOMP = 0x0010,          // don't decompress the source file while copying
			SP_COPY_LANGUAGEAWARE = 0x0020,     // don't overwrite file of different language
			SP_COPY_SOURCE_ABSOLUTE = 0x0040,   // SourceFile is a full path
			SP_COPY_SOURCEPATH_ABSOLUTE = 0x0080, // SourcePathRoot is the full path
			SP_COPY_IN_USE_NEEDS_REBOOT = 0x0100,  // System needs reboot if file in use
			SP_COPY_FORCE_IN_USE = 0x0200,         // Force target-in-use behavior
			SP_COPY_NOSKIP = 0x0400,              // Skip is disallowed for this file or section
			SP_FLAG_CABINETCONTINUATION = 0x0800,   // The file being copied is a cabinet. The
													// presence of this flag means that next
													// flag is not meaningless, but is required.
			SP_COPY_FORCE_NOOVERWRITE = 0x1000,   // like NOOVERWRITE but no callback
			SP_COPY_FORCE_NEWER = 0x2000,         // like NEWER but no callback
			SP_COPY_WARNIFSKIP = 0x4000,       // system critical file: warn if user tries to skip
			SP_COPY_NOBROWSE = 0x8000,         // files cannot be located using browsing (cat/inf only)
			SP_COPY_NEWER_ONLY = 0x10000,       // copy only if file exists and is newer than target
			SP_COPY_SOURCE_SIS_MASTER = 0x20000,    // source is single-instance store master (NT only)
			SP_COPY_OEMINF_CATALOG_ONLY = 0x40000,    // (WinXP and later)  Only reinstall oem inf SPOST_PATH if source is catalog
			SP_COPY_REPLACE_BOOT_FILE = 0x80000,     // (Vista and later) file is needed early in boot process; replace and mark for delay replacement if required.
			SP_COPY_NOPRUNE = 0x100000,    // (Vista and later) never prune this file (never remove the last instance of it when the driver using it was deleted.)
		}

		static void Main(string[] args)
		{
			try
			{
				string CurPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

				// Takes the first two characters, e.g. "C:" from "C:\Windows"; throws if
				// SystemRoot is unset, landing in the catch below.
				string SystemDiskDriveLetter = Environment.GetEnvironmentVariable("SystemRoot").Substring(0, 2);

				OperatingSystem os = Environment.OSVersion;
				// OpenSubKey returns null if the key is missing, and GetValue then throws, which
				// the catch reports.
				string productname = (string)Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").GetValue("ProductName");

				// Reports the bitness of this process, not of Windows: a 32-bit process on 64-bit
				// Windows prints 32.
				string WindowsArchitecture = (IntPtr.Size * 8).ToString();

				Console.WriteLine("Check the environment information.....");
				Console.WriteLine("OS : {0}", os.VersionString);
				Console.WriteLine("OS productname : {0}", productname);
				Console.WriteLine("OS bits : {0}", WindowsArchitecture);

				string filename;
				Console.WriteLine("Driver Installing...............");

				filename = @"\Driver\USB2.0\TAURUS.inf";

				// CurPath has no trailing separator and filename starts with one, so plain
				// concatenation yields a full path, e.g. C:\Tool + \Driver\USB2.0\TAURUS.inf.
				if (System.IO.File.Exists(CurPath + filename))
				{
					// The byte count only seeds RequiredSize; with a null destination buffer and
					// size 0, SetupCopyOEMInf does not return the stored name, so this value is
					// never read back as a result.
					Int32 inffilesize = System.IO.File.ReadAllBytes(CurPath + filename).Length;
					// SPOST_PATH with a null media location records the INF's own folder as the
					// source, so Windows can later find the package files beside TAURUS.inf when
					// installing the driver.
					if (!SetupCopyOEMInf(CurPath + filename, null, OemSourceMediaType.SPOST_PATH, 0, null, 0, ref inffilesize, null))
					{
						Console.WriteLine("Driver Installing:" + CurPath + filename + "....Failed");
					}
					else
					{
						Console.WriteLine("Driver Installing:" + CurPath + filename + "....Success");
					}

				}
				else
				{
					Console.WriteLine("{0} isn't exist....Failed", CurPath + filename);
				}


				Console.Write("...");
				System.Threading.Thread.Sleep(1000);
				Console.Write("...");
				System.Threading.Thread.Sleep(1000);
				Console.Write("...");
				System.Threading.Thread.Sleep(1000);
				Console.Write("...");
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error happens : {0}", ex.Message);
				// Waits for Enter only on error so the message stays visible; the normal path
				// closes after the three-second pause.
				Console.ReadLine();
			}

		}
	}
}
