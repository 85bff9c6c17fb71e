// Stands in for vc_redist.x64.exe, the Visual C++ 2015-2017 x64 runtime installer that
// DependencyInstaller downloads and starts with "/install /passive". Like the real one it
// registers the runtime under the machine's Uninstall key (Mono keeps that registry under
// MONO_REGISTRY_PATH); it exits 0 once that is written and non-zero when it can't be.
using Microsoft.Win32;

namespace VcRedistInstaller
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(
                "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\VC_Redist_x64_14"))
            {
                key.SetValue("DisplayName", "Microsoft Visual C++ 2017 Redistributable (x64)");
            }
            return 0;
        }
    }
}
