/*
 * Reads processor, video controller and operating system details from WMI's root\CIMV2 namespace
 * and turns each returned management object into a plain information object. Every query builds
 * its own searcher, enumerates the results and reads each property through one of the two
 * SafeQuery helpers, so one unreadable property is logged as a warning and does not abort the
 * query. A failing query is logged and gives a partial list or null instead of throwing. Missing
 * text properties come back as the text "null" and missing numeric ones as their default value.
 */
namespace Eltador.ComputerStats
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;

    using Eltador.SystemInformation;

    public partial class SystemInformationProvider : ISystemInformationProvider
    {
        private readonly ILogger _logger;

        /// <summary>
        /// The one logger receives both whole-query errors and per-property warnings.
        /// </summary>
        public SystemInformationProvider(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// WMI failures are logged and yield whatever items were gathered before the error,
        /// possibly none.
        /// </summary>
        public IEnumerable<ProcessorInformation> GetProcessors()
        {
            var processors = new List<ProcessorInformation>();

            try
            {
                var query = new ObjectQuery("SELECT * FROM Win32_Processor");
                // A new searcher is created on every call and nothing is cached, so each call runs
                // a fresh WMI query.
                var searcher = new ManagementObjectSearcher("root\\CIMV2", query.QueryString);

                foreach (var queryObj in searcher.Get())
                {
                    processors.Add(new ProcessorInformation
                    {
                        Name = SafeQuery(queryObj, "Name"),
                        Manufacturer = SafeQuery(queryObj, "Manufacturer"),
                        MaxClockSpeed = SafeQuery<uint>(queryObj, "MaxClockSpeed"),
                        NumberOfCores = SafeQuery<uint>(queryObj, "NumberOfCores"),
                    });
                }
            }
            catch (Exception exc)
            {
                _logger.LogException(exc, "An error occurred while querying for WMI data");
            }

            return processors;
        }

        /// <summary>
        /// Each controller becomes one entry, in WMI's order, and the driver analysis walks the
        /// entries in that order.
        /// </summary>
        public IEnumerable<VideoControllerInformation> GetVideoControllers()
        {
            var controllers = new List<VideoControllerInformation>();

            try
            {
                var query = new ObjectQuery("SELECT * FROM Win32_VideoController");
                var searcher = new ManagementObjectSearcher("root\\CIMV2", query.QueryString);

                foreach (var queryObj in searcher.Get())
                {
                    // DriverDate stays as raw WMI date text, which starts with yyyyMMdd digits and
                    // is parsed later by the driver analysis.
                    controllers.Add(new VideoControllerInformation
                    {
                        AdapterCompatibility = SafeQuery(queryObj, "AdapterCompatibility"),
                        Description = SafeQuery(queryObj, "Description"),
                        AdapterRam = SafeQuery<uint>(queryObj, "AdapterRAM"),
                        VideoProcessor = SafeQuery(queryObj, "VideoProcessor"),
                        DriverDate = SafeQuery(queryObj, "DriverDate"),
                        DriverVersion = SafeQuery(queryObj, "DriverVersion"),
                    });
                }
            }
            catch (Exception exc)
            {
                _logger.LogException(exc, "An error occurred while querying for WMI data");
            }

            return controllers;
        }

        public OperatingSystemInformation GetOperatingSystemInformation()
        {
            try
            {
                var query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                var searcher = new ManagementObjectSearcher("root\\CIMV2", query.QueryString);

                // Only the first returned instance is used; no instances yields null.
                var result = from ManagementBaseObject queryObj in searcher.Get() select new OperatingSystemInformation
                {
                    Name = SafeQuery(queryObj, "Name"),
                    TotalVisibleMemorySizeKb = SafeQuery<ulong>(queryObj, "TotalVisibleMemorySize"),
                    Version = SafeQuery(queryObj, "Version")
                };

                return result.FirstOrDefault();
            }
            catch (Exception exc)
            {
                _logger.LogException(exc, "An error occurred while querying for WMI data");
                // A null result makes GetMachineInfo leave every OS field unset.
                return null;
            }
        }

        /// <summary>
        /// Missing or unreadable properties come back as the literal text "null", never a null
        /// reference.
        /// </summary>
        private string SafeQuery(ManagementBaseObject queryObj, string property)
        {
            try
            {
                // A property that exists but holds a null value also gives "null".
                return queryObj[property]?.ToString() ?? "null";
            }
            catch (Exception exc)
            {
                _logger.LogException(exc, $"Exception querying '{property}'", LogLevel.Warning);
                return "null";
            }
        }

        /// <summary>
        /// Missing or unreadable properties, or values of another type, come back as default(T).
        /// </summary>
        private T SafeQuery<T>(ManagementBaseObject queryObj, string property)
        {
            try
            {
                // The test is an exact type match with no conversion. With T as uint, a value
                // stored as another numeric type gives 0, so T must match the WMI property type.
                return queryObj[property] is T value ? value : default;
            }
            catch (Exception exc)
            {
                _logger.LogException(exc, $"Exception querying '{property}'", LogLevel.Warning);
                return default;
            }
        }
    }
}
