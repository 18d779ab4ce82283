/*
 * Finds an installed updater executable through the registry and offers to launch it, so that
 * installing the current application can finish. Main opens a vendor key under HKLM, walks its
 * application subkeys, and takes the first Settings InstallPath whose folder holds the target
 * executable. The entry assembly's title names the application in each message. If the key or a
 * match is missing, an error box is shown instead.
 */
using System;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace updatestub {
	class Program2 {
		private const string targetExe = "autoupdate.exe";

		static void Main(string[] args) {
			RegistryKey rkBelladexKeys = Registry.LocalMachine.OpenSubKey(@"Software\Belladex");
			string sAppName = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyTitleAttribute))).Title;
			if (rkBelladexKeys == null) {
				MessageBox.Show("Belladex Update must be run to finish installing " + sAppName + " but is unable to be located automatically.  Please try installing again or contact Belladex Help.", "Error", MessageBoxButtons.OK);
				return;
			}
			string[] sBelladexApps = rkBelladexKeys.GetSubKeyNames();
			string sAutoUpdatePath = "";
			// Subkeys with no Settings key or no InstallPath are skipped. If several folders hold
			// the executable, the one enumerated first is used.
			foreach (string sBelladexApp in sBelladexApps) {
				RegistryKey rkBelladexApp = rkBelladexKeys.OpenSubKey(sBelladexApp + @"\Settings");
				if (rkBelladexApp != null) {
					object oInstallPath = rkBelladexApp.GetValue("InstallPath");
					rkBelladexApp.Close();
					// The stored value is turned into text with ToString, and a backslash and the
					// file name are appended before the existence check.
					if (oInstallPath != null && File.Exists(oInstallPath.ToString() + @"\" + targetExe)) {
						sAutoUpdatePath = oInstallPath.ToString();
						break;
					}
				}
			}
			rkBelladexKeys.Close();
			// An empty path means no subkey matched.
			if (sAutoUpdatePath.Length > 0) {
				if (MessageBox.Show("Belladex Update must be run to finish installing " + sAppName + ".  Do you wish to launch this now?", "Launch Updater", MessageBoxButtons.YesNo) == DialogResult.Yes) {
					// The file name stays relative and is paired with the matched install folder
					// as the working directory.
					ProcessStartInfo si = new ProcessStartInfo(targetExe, "/admin");
					si.WorkingDirectory = sAutoUpdatePath;
					Process pr = new Process();
					pr.StartInfo = si;
					pr.Start();
				}
			} else {
				MessageBox.Show("Belladex Update must be run to finish installing " + sAppName + " but is unable to be located automatically.  Please try installing again or contact Belladex.", "Error", MessageBoxButtons.OK);
			}
		}
	}
}
