/*
 * Makes sure a 64-bit Visual C++ 2015 or 2017 runtime is present on the machine. It looks through
 * the machine-wide Uninstall registry entries for a matching display name. If none is found, it
 * downloads the redistributable into the temp folder and runs it, waiting for it to finish.
 * Download errors surface as DependencyDownloadFailedException, and unexpected installer exit
 * codes surface as DependencyInstallFailedException.
 */
using System;
using System.Net;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

namespace DependencyInstaller
{
    public static class VisualCppRedistributable15Installer
    {
        private const string DownloadUrl = "https://download.microsoft.com/download/9/3/F/93FCF1E7-E6A4-478B-96E7-D4B285925B00/vc_redist.x64.exe";
        private const string ExeFileName = "vc_redist.x64.exe";

        /// <summary>
        /// A name qualifies only if it contains "Visual C++ " followed directly by one of these
        /// years.
        /// </summary>
        static readonly string[] AcceptedYears = { "2015", "2017" };

        public static void Run()
        {
            if (IsInstalled())
            {
                return;
            }
            else
            {
                Install();
            }
        }

        /// <summary>
        /// All three tests must pass. "Microsoft Visual C++ 2017 x64 Minimum Runtime" matches,
        /// while the same name with x86 fails the first test.
        /// </summary>
        static bool IsMatchingUninstallKey(string name)
        {
            if (!name.CaseInsensitiveContains("x64"))
            {
                return false;
            }
            if (!name.CaseInsensitiveContains("Runtime") && !name.CaseInsensitiveContains("Redistributable"))
            {
                return false;
            }
            foreach (var year in AcceptedYears)
            {
                if (name.CaseInsensitiveContains("Visual C++ " + year))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares case-insensitively using invariant culture, so "X64" counts as "x64".
        /// </summary>
        static bool CaseInsensitiveContains(this string hayStack, string needle)
        {
            return hayStack.IndexOf(needle, StringComparison.InvariantCultureIgnoreCase) != -1;
        }

        static bool IsInstalled()
        {
            using (var key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall"))
            {
                // A missing Uninstall key counts as not installed, so Install runs.
                if (key == null)
                {
                    return false;
                }
                foreach (string subKeyName in key.GetSubKeyNames())
                {
                    using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                    {
                        if (subKey == null)
                        {
                            continue;
                        }
                        // Without a DisplayName, the full registry path of the subkey is tested
                        // instead. That path includes the subkey name.
                        string displayName = subKey.GetValue("DisplayName")?.ToString() ?? subKey.Name;
                        if (IsMatchingUninstallKey(displayName))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        static void Install()
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    // Any failure here, including network or file-write errors, is wrapped with
                    // the URL in the message.
                    webClient.DownloadFile(DownloadUrl, Path.Combine(Path.GetTempPath(), ExeFileName));
                }
            }
            catch (Exception ex)
            {
                throw new DependencyDownloadFailedException("Error downloading " + DownloadUrl, ex);
            }

            var proc = Process.Start(Path.Combine(Path.GetTempPath(), ExeFileName), "/install /passive");
            // Blocks until the installer exits, so that ExitCode can be read.
            proc.WaitForExit();
            // 3010: restart required, 1641: restart initiated, 1638: another version already installed
            if (proc.ExitCode != 0 && proc.ExitCode != 3010 && proc.ExitCode != 1641 && proc.ExitCode != 1638)
            {
                // Any other exit code is fatal. The message includes the code, and there is no
                // inner exception.
                throw new DependencyInstallFailedException("VisualCppRedistributable15: Installer ExitCode: " + proc.ExitCode, null);
            }
        }
    }
}
