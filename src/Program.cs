/*
 * Finds an installed updater through the local-machine registry and offers to launch it so an
 * install can finish. Main reads the entry assembly's title for its messages. It scans each
 * subkey's Settings key for an InstallPath folder that holds the updater executable. If the parent
 * key is missing or no folder qualifies, it shows an error; otherwise a Yes answer starts the
 * updater with an admin argument.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Reflection;

namespace updatestub
{
    class Program
    {
        private const string targetExe = "autoupdate.exe";
        
        static void Main(string[] args)
        {
            RegistryKey companyKey = Registry.LocalMachine.OpenSubKey("Software\\Belladex");
            // The title is read before the null check so both error messages can name the
            // application.
            string appName = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyTitleAttribute))).Title;
            if(companyKey == null) 
            {
                MessageBox.Show("Belladex Update must be run to finish installing " + appName + " but is unable to be located automatically.  Please try installing again or contact Belladex Help.",
                    "Error", MessageBoxButtons.OK);
                return;
            }

            string[] subkeys = companyKey.GetSubKeyNames();
            // An empty string marks "not found", which the Length test below relies on.
            string foundPath = "";

            foreach(string subkey in subkeys)
            {
                RegistryKey key = companyKey.OpenSubKey(subkey + "\\Settings");
                if(key != null)
                {
                    object value = key.GetValue("InstallPath");
                    key.Close();
                    if(value != null)
                    {
                        // A path only counts if the executable actually exists there, so stale
                        // InstallPath entries are skipped.
                        if(File.Exists(value.ToString() + "\\" + targetExe))
                        {
                            foundPath = value.ToString();
                            // The first qualifying subkey in enumeration order wins.
                            break;
                        }
                    }
                }
            }
            companyKey.Close();

            if(foundPath.Length > 0)
            {
                if (MessageBox.Show("Belladex Update must be run to finish installing " + appName + ".  Do you wish to launch this now?",
                    "Launch Updater", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    ProcessStartInfo start = new ProcessStartInfo(targetExe, "/admin");
                    // The updater runs with the found folder as its working directory, and Main
                    // returns without waiting for it to exit.
                    start.WorkingDirectory = foundPath;

                    Process p = new Process() {StartInfo = start};
                    p.Start();
                }
            }
            else
            {
                MessageBox.Show("Belladex Update must be run to finish installing " + appName + " but is unable to be located automatically.  Please try installing again or contact Belladex.",
                    "Error", MessageBoxButtons.OK);
            }
        }
    }
}
