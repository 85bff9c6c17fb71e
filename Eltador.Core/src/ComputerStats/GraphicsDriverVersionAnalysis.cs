/*
 * Decides whether the driver of the first recognised Nvidia or AMD adapter is recent enough by
 * comparing its parsed driver date with a fixed required date for that vendor. A separate, earlier
 * fixed date marks drivers as critically outdated. The constructor does all the work once; IsOk
 * and IsCritical then only compare the stored dates, and ToString lists the public state through
 * reflection.
 */
namespace Eltador.ComputerStats
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public struct GraphicsDriverVersionAnalysis
    {
        public DateTime CriticalDriverDateTimeRequired { get; }

        public DateTime? DriverDateTimeActual => _driverDateTimeActual;

        public DateTime? DriverDateTimeRequired => _driverDateTimeRequired;

        private readonly List<VideoProcessorDesc> _videoProcessorDescs;

        private readonly DateTime? _driverDateTimeActual;

        private readonly DateTime? _driverDateTimeRequired;

        public AdapterType AdapterType { get; }

        public GraphicsDriverVersionAnalysis(List<VideoProcessorDesc> videoProcessorDescs)
        {
            _videoProcessorDescs = videoProcessorDescs;
            _driverDateTimeActual = null;
            _driverDateTimeRequired = null;
            AdapterType = AdapterType.Unknown;

            // The loop stops at the first Nvidia or AMD adapter whose driver date parses, so the
            // actual and required dates are either both set or both null. AdapterType is
            // overwritten for every adapter checked, so if no break happens it ends as the last
            // adapter's type.
            foreach (var vpDesc in _videoProcessorDescs)
            {
                AdapterType = GetAdapterType(vpDesc);

                if (AdapterType != AdapterType.Unknown)
                {
                    _driverDateTimeActual = ParseFromString(vpDesc.DriverDate);

                    if (DriverDateTimeActual.HasValue)
                    {
                        if (AdapterType == AdapterType.Nvidia)
                        {
                            _driverDateTimeRequired = new DateTime(2018, 10, 1);
                            break;
                        }
                        
                        if (AdapterType == AdapterType.Amd)
                        {
                           _driverDateTimeRequired = new DateTime(2018, 12, 1);
                           break;
                        }
                    }
                }
            }


            CriticalDriverDateTimeRequired = new DateTime(2017, 9, 1);
        }

        /// <summary>
        /// Reads the first eight characters as a four-digit year, a two-digit month and a two-digit
        /// day; a null or short string, text that does not parse as numbers, or an impossible date
        /// throws inside and gives null.
        /// </summary>
        private static DateTime? ParseFromString(string dateTime)
        {
            try
            {
                var yearStr = dateTime.Substring(0, 4);
                var monthStr = dateTime.Substring(4, 2);
                var dayStr = dateTime.Substring(6, 2);

                var year = int.Parse(yearStr);
                var month = int.Parse(monthStr);
                var day = int.Parse(dayStr);

                return new DateTime(year, month, day);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static AdapterType GetAdapterType(VideoProcessorDesc videoProcessorDesc)
        {
            // Matching is a lower-cased substring test across all three strings, so text
            // containing "amd" anywhere counts as AMD.
            var adapterCompatibility = videoProcessorDesc.AdapterCompatibility.ToLower();
            var description = videoProcessorDesc.Description.ToLower();
            var videoProcessor = videoProcessorDesc.VideoProcessor.ToLower();

            // Nvidia is tested first, so strings that name both vendors count as Nvidia.
            if (adapterCompatibility.Contains("nvidia") ||
                description.Contains("nvidia") ||
                videoProcessor.Contains("nvidia"))
            {
                return AdapterType.Nvidia;
            }
            
            if (adapterCompatibility.Contains("amd") ||
                description.Contains("amd") ||
                videoProcessor.Contains("amd"))
            {
                return AdapterType.Amd;
            }
            
            return AdapterType.Unknown;
        }

        public bool IsOk()
        {
            // With no recognised adapter or no parseable date there is nothing to compare, so the
            // driver is treated as acceptable.
            if (!DriverDateTimeActual.HasValue || !DriverDateTimeRequired.HasValue)
            {
                return true;
            }

            return DriverDateTimeActual.Value >= DriverDateTimeRequired.Value;
        }

        public bool IsCritical()
        {
            // A driver is critical only if it fails the vendor check and is also older than the
            // fixed critical date; an unknown date is never critical.
            return
                !IsOk() &&
                DriverDateTimeActual.HasValue &&
                DriverDateTimeActual.Value < CriticalDriverDateTimeRequired;
        }

        public override string ToString()
        {
            var analysisType = typeof(GraphicsDriverVersionAnalysis);
            // Collects public fields and then public properties by reflection, reading them from a
            // boxed copy of this struct.
            var fields = analysisType.GetFields();
            var properties = analysisType.GetProperties();
            var thisObject = this;
            var values = new Dictionary<string, object>();

            Array.ForEach(
                fields, field => { values.Add(field.Name, field.GetValue(thisObject)); }
            );

            Array.ForEach(
                properties, property => { if (property.CanRead) values.Add(property.Name, property.GetValue(thisObject)); }
            );

            // Each dictionary entry prints as [Name, Value], and the entries are joined by commas.
            return string.Join(", ", values);
        }
    }
}
