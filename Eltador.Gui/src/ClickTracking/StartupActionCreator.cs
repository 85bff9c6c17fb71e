/*
 * Gathers a snapshot of the machine, host and runtime and packs it into one StartupUserAction.
 * CreateStartupAction queries the injected stats inquirer for machine, CPU, GPU and GPU-feature
 * data. It reads the .NET Framework release from the local-machine registry and probes the default
 * OpenGL device. It then adds the product and host versions, the active language and the
 * personalized-usage-data setting. No state is kept beyond the injected dependencies, so each call
 * gathers everything afresh.
 */
using Eltador.ComputerStats;
using Eltador.ComputerStats.OpenGL;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using static Eltador.EltadorSettings.Setting;
using Eltador.Registry;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Eltador.Gui.ClickTracking
{
    public class StartupActionCreator
    {
        private readonly IProductVersionReader _productVersionReader;
        private readonly ComputerStatsInquirer _computerStatsInquirer;
        private readonly IHostVersionReader _hostVersionReader;
        private readonly ILanguagesProvider _languagesProvider;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly IRegistryProvider _registryProvider;

        public StartupActionCreator(IProductVersionReader productVersionReader, ComputerStatsInquirer computerStatsInquirer, IHostVersionReader hostVersionReader, ILanguagesProvider languagesProvider, ISettingsDataProvider settingsDataProvider, IRegistryProvider registryProvider)
        {
            _productVersionReader = productVersionReader;
            _computerStatsInquirer = computerStatsInquirer;
            _hostVersionReader = hostVersionReader;
            _languagesProvider = languagesProvider;
            _settingsDataProvider = settingsDataProvider;
            _registryProvider = registryProvider;
        }

        public StartupUserAction CreateStartupAction()
        {
            // Machine info is fetched once and reused below for the OS name, OS version and
            // visible memory.
            var machineInfo = _computerStatsInquirer.GetMachineInfo();
            var cpuProfiles = GetCpuProfiles();
            var gpuProfiles = GetGpuProfiles();
            var gpuFeatures = GetGpuFeatures();
            var runtimeProfile = GetRuntimeProfile();

            // OpenGL data is optional: when no default device is returned, the profile stays null
            // and the action is built without it.
            OpenGlProfile openGlProfile = null;
            DeviceInfo openGlInfo = DeviceInfo.GetDefaultDevice();
            if (openGlInfo != null)
            {
                openGlProfile = new OpenGlProfile(openGlInfo.Vendor, openGlInfo.Renderer, openGlInfo.Version);
            }
            // Arguments are positional and must follow the constructor's order; many are strings,
            // so swapping two would still compile.
            return new StartupUserAction(_productVersionReader.ReadVersion(),
                                         machineInfo.OsName,
                                         machineInfo.OsVersion,
                                         _hostVersionReader.HostName,
                                         _hostVersionReader.ReadHostVersion(),
                                         _languagesProvider.ActiveLanguage.Name,
                                         cpuProfiles,
                                         machineInfo.TotalVisibleMemorySizeMb,
                                         gpuProfiles,
                                         openGlProfile,
                                         gpuFeatures,
                                         _settingsDataProvider.CurrentSettingsData.GetValue<SendPersonalizedUsageData, bool>(),
                                         runtimeProfile);
        }

        /// <summary>
        /// Builds the runtime profile from three sources: the registry release value, the
        /// informational version of the assembly defining System.Object, and RuntimeEnvironment's
        /// CLR version. The registry and attribute lookups fall back to the "&lt;error&gt;" marker
        /// when they find nothing.
        /// </summary>
        private RuntimeProfile GetRuntimeProfile()
        {
            const string net4Subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
            const string error = "<error>";

            string GetDotnetFramework()
            {
                if (_registryProvider.GetLocalMachine().TryOpenSubKey(net4Subkey, out var key))
                {
                    // The switch below tests descending thresholds top to bottom, so the first one
                    // not above the value wins: 461814 is below 528040 but at least 461808, giving
                    // "4.7.2".
                    var release = key.GetValue("Release");

                    // A missing or non-integer Release value leaves this at 0, which falls through
                    // to "pre 4.5".
                    int releaseKey = 0;
                    if (release is int)
                    {
                        releaseKey = (int)release;
                    }

                    //according to msdn documentation
                    return releaseKey switch
                    {
                        int version when version >= 533320 => "4.8.1 or later",
                        int version when version >= 528040 => "4.8",
                        int version when version >= 461808 => "4.7.2",
                        int version when version >= 461308 => "4.7.1",
                        int version when version >= 460798 => "4.7",
                        int version when version >= 394802 => "4.6.2",
                        int version when version >= 394254 => "4.6.1",
                        int version when version >= 393295 => "4.6",
                        int version when version >= 379893 => "4.5.2",
                        int version when version >= 378675 => "4.5.1",
                        int version when version >= 378389 => "4.5",
                        _ => "pre 4.5",
                    };
                }
                // Reached only when the v4 Full subkey can't be opened.
                return error;
            }

            // SingleOrDefault yields null when the core library has no informational version
            // attribute, and throws if it has more than one.
            var frameworkName = typeof(object).GetTypeInfo().Assembly.GetCustomAttributes().OfType<AssemblyInformationalVersionAttribute>().SingleOrDefault();

            // A null attribute or null version string both become the error marker.
            string systemObjectAssemblyVersion = frameworkName?.InformationalVersion ?? error;
            return new RuntimeProfile(GetDotnetFramework(), systemObjectAssemblyVersion, RuntimeEnvironment.GetSystemVersion());
        }

        /// <summary>
        /// Numbers CPUs from 0 in the order the inquirer returns them, so two CPUs get ids 0 and 1;
        /// no CPUs gives an empty list.
        /// </summary>
        private System.Collections.Generic.List<CpuProfile> GetCpuProfiles()
        {
            var cpuProfiles = new System.Collections.Generic.List<CpuProfile>();
            var cpus = _computerStatsInquirer.GetCpuInfo();
            uint id = 0;
            foreach (var cpu in cpus)
            {
                cpuProfiles.Add(new CpuProfile(cpu.Name, cpu.Manufacturer, cpu.MaxClockSpeed, cpu.NumberOfCores, id));
                id++;
            }
            return cpuProfiles;
        }

        private System.Collections.Generic.List<GpuProfile> GetGpuProfiles()
        {
            // One GpuProfile per video processor, in the inquirer's order; no processors gives an
            // empty list rather than null.
            return _computerStatsInquirer.GetVideoProcessorInfo()
                                         .Select(processor => new GpuProfile(processor.AdapterCompatibility, processor.AdapterRam, processor.Description, processor.DriverVersion))
                                         .ToList();
        }

        private GpuFeatures GetGpuFeatures()
        {
            // Copies the two feature flags into the serializable GpuFeatures type.
            var features = _computerStatsInquirer.GetGpuFeatures();
            return new GpuFeatures(features.IsHardwareRaytracingSupported, features.IsDlssSpported);
        }
    }
}
