/*
 * Collects descriptions of the machine's video adapters, processors, operating system and GPU
 * feature support by mapping raw records from the system information provider into plain
 * description objects. Video adapter memory comes from the registry reader when it knows the
 * adapter's description, and otherwise from the provider's own value. The driver analysis is built
 * from a fresh adapter list, and GPU feature flags are queried through a scoped hardware API and
 * cached after the first success.
 */
namespace Eltador.ComputerStats
{
    using System;
    using System.Collections.Generic;
    using System.Management;

    using Eltador.Registry;
    using Eltador.RendererApi;
    using Eltador.SystemInformation;

    public class ComputerStatsInquirer
    {
        private readonly RegistryInquirer _registryInquirer;

        private readonly IEltadorInstance _eltadorInstance;

        private readonly ILogger _logger;

        private readonly ISystemInformationProvider _systemInformationProvider;

        /// <summary>
        /// Holds the feature result once a query succeeds; failed queries leave it null, so the
        /// next call tries again.
        /// </summary>
        private GpuFeaturesDesc _gpuFeatureDesc;

        public ComputerStatsInquirer(RegistryInquirer registryInquirer, IEltadorInstance eltadorInstance, ILogger logger,
            ISystemInformationProvider systemInformationProvider)
        {
            _registryInquirer = registryInquirer;
            _eltadorInstance = eltadorInstance;
            _logger = logger;
            _systemInformationProvider = systemInformationProvider;
        }

        public List<VideoProcessorDesc> GetVideoProcessorInfo()
        {
            var vpDescs = new List<VideoProcessorDesc>();

            foreach (var gpu in this._systemInformationProvider.GetVideoControllers())
            {
                // The registry lookup is keyed by the exact adapter description; a miss falls back
                // to the provider's value, and a missing provider value becomes 0.
                if (!this._registryInquirer.TryGetAdapterRam(gpu.Description, out var ram))
                {
                    ram = gpu.AdapterRam ?? 0;
                }

                var vpDesc = new VideoProcessorDesc
                {
                    AdapterCompatibility = gpu.AdapterCompatibility,
                    Description = gpu.Description,
                    VideoProcessor = gpu.VideoProcessor,
                    DriverDate = gpu.DriverDate,
                    DriverVersion = gpu.DriverVersion,
                    AdapterRam = ram
                };

                vpDescs.Add(vpDesc);
            }

            return vpDescs;
        }

        public List<CpuDesc> GetCpuInfo()
        {
            var cpuDescs = new List<CpuDesc>();

            foreach (var cpu in this._systemInformationProvider.GetProcessors())
            {
                var cpuDesc = new CpuDesc
                {
                    Name = cpu.Name,
                    Manufacturer = cpu.Manufacturer,
                    MaxClockSpeed = cpu.MaxClockSpeed ?? 0,
                    NumberOfCores = cpu.NumberOfCores ?? 0
                };

                cpuDescs.Add(cpuDesc);
            }

            return cpuDescs;
        }

        public MachineDesc GetMachineInfo()
        {
            var machineDesc = new MachineDesc
            {
                UserName = Environment.UserName,
                MachineName = Environment.MachineName,
            };

            var osInfo = _systemInformationProvider.GetOperatingSystemInformation();
            // Without operating system data, only the user and machine names are filled in.
            if (osInfo != null)
            {
                machineDesc.OsVersion = osInfo.Version;
                // Converts kilobytes to megabytes by integer division, so 16777216 KB gives 16384
                // MB; a missing value gives 0.
                machineDesc.TotalVisibleMemorySizeMb = (osInfo.TotalVisibleMemorySizeKb ?? 0) / 1024;
                
                string name = osInfo.Name;
                // Keeps only the part of the name before the first '|' character.
                machineDesc.OsName = name.Substring(0, name.IndexOf('|'));
            }

            return machineDesc;
        }

        public GraphicsDriverVersionAnalysis MakeGraphicsDriverVersionAnalysis()
        {
            // Queries the video adapters again on each call instead of reusing an earlier list.
            return new GraphicsDriverVersionAnalysis(GetVideoProcessorInfo());
        }

        public GpuFeaturesDesc GetGpuFeatures()
        {
            try
            {
                if (_gpuFeatureDesc != null)
                {
                    return _gpuFeatureDesc;
                }

                EltadorResult? result = null;

                // The scope is disposed on leaving this block, including on the early return after
                // a successful query.
                using (var apiScope = _eltadorInstance.BeginApiScope())
                {
                    if (apiScope.TryGetHardwareApi(out var hardwareApi))
                    {
                        result = hardwareApi.GetSupportedGPUFeatureFlags(out var gpuFeatureFlags);
                        if (result == EltadorResult.OK)
                        {
                            // Assigning and returning in one step caches the flags, so later calls
                            // skip the API.
                            return _gpuFeatureDesc = new GpuFeaturesDesc(gpuFeatureFlags);
                        }
                    }
                }

                // The result is still null when no hardware API was available, so the warning then
                // carries no result code.
                var error = result.HasValue ? $" Result: {result.Value}" : string.Empty;

                _logger.LogWarning("Failed to determine available GPU features." + error);
            }
            catch (Exception e)
            {
                _logger.LogException(e, "An error occurred while trying to determine available GPU features");
            }

            // Reached after a logged failure or exception; this fallback reports no features and
            // is not cached.
            return new GpuFeaturesDesc(GpuFeatureFlags.NONE);
        }
    }
}
