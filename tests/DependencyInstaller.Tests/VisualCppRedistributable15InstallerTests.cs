using System.IO;
using System.Net;
using DependencyInstaller;
using Microsoft.Win32;
using Xunit;

namespace DependencyInstaller.Tests
{
    // Mono's registry is emulated in files; MONO_REGISTRY_PATH (read on first use) points HKLM at a folder beside the tests.
    // Every https download is served from a local file instead, so no test reaches the network.
    public class VisualCppRedistributable15InstallerTests : System.IDisposable
    {
        /// <summary>
        /// Runner looks for the runtime under this HKLM key, so the constructor empties it before
        /// each test.
        /// </summary>
        const string UninstallKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        static readonly string StandInInstaller = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "VcRedistInstaller.exe");
        static readonly string RegistryPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "registry");
        /// <summary>
        /// The file that answers every https request. It is static because ServedFile is registered
        /// once, and each test sets it before Runner.Run.
        /// </summary>
        static string served;

        class ServedFile : IWebRequestCreate
        {
            /// <summary>
            /// The requested address is ignored, so pointing served at a file that does not exist
            /// makes any download fail.
            /// </summary>
            public WebRequest Create(System.Uri uri) => WebRequest.Create(new System.Uri(served));
        }

        static VisualCppRedistributable15InstallerTests()
        {
            // This must run before the registry is first touched, and the static constructor runs
            // before the instance constructor uses it.
            System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryPath);
            WebRequest.RegisterPrefix("https://", new ServedFile());
        }

        public VisualCppRedistributable15InstallerTests()
        {
            // With false, this does not throw when the key is absent, as on the first run.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            Registry.LocalMachine.CreateSubKey(UninstallKey).Dispose();
            served = StandInInstaller;
        }

        public void Dispose() => File.Delete(Path.Combine(Path.GetTempPath(), "vc_redist.x64.exe"));

        static void Register(string keyName, string displayName)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey + "\\" + keyName))
            {
                if (displayName != null)
                {
                    key.SetValue("DisplayName", displayName);
                }
            }
        }

        static bool StandInRan()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey + "\\VC_Redist_x64_14"))
            {
                return key != null;
            }
        }

        [Fact]
        public void RunDownloadsAndInstallsWhenNoMatchingRuntimeIsRegistered()
        {
            // Each entry is a near miss: the wrong architecture, the wrong year, or not a runtime
            // at all.
            Register("a", "Microsoft Visual C++ 2017 x86 Redistributable");
            Register("b", "Microsoft Visual C++ 2013 x64 Redistributable");
            Register("c", "Microsoft Visual C++ 2015 x64 Debug Tools");

            Runner.Run();

            Assert.True(StandInRan());
        }

        /// <summary>
        /// Display names match without regard to case, and a key with no DisplayName matches by its
        /// key name.
        /// </summary>
        [Theory]
        [InlineData("{F1E7}", "microsoft visual c++ 2015 X64 Minimum Runtime - 14.0.24215")]
        [InlineData("Visual C++ 2017 x64 Redistributable", null)]
        public void RunLeavesARegisteredRuntimeAlone(string keyName, string displayName)
        {
            Register(keyName, displayName);
            // If Runner tried to download anyway, the missing file would make it throw, so the
            // test would fail instead of passing quietly.
            served = StandInInstaller + ".missing";

            Runner.Run();

            Assert.False(StandInRan());
        }

        [Fact]
        public void FailedDownloadIsReported()
        {
            served = StandInInstaller + ".missing";

            var ex = Assert.Throws<DependencyDownloadFailedException>(() => Runner.Run());
            Assert.StartsWith("Error downloading https://", ex.Message);
        }

        [Fact]
        public void InstallerExitCodeIsReported()
        {
            // The installer inherits a registry path it cannot create, so it exits non-zero.
            System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(StandInInstaller, "registry"));
            try
            {
                var ex = Assert.Throws<DependencyInstallFailedException>(() => Runner.Run());
                Assert.EndsWith("Installer ExitCode: 1", ex.Message);
            }
            finally
            {
                // This restores the path for later tests. This process has already read it, so
                // only the child installer saw the change.
                System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryPath);
            }
        }
    }
}
