/*
 * Builds a map from display adapter description to memory size once, at construction, from the
 * registry's display class key, and answers later lookups from that map. An adapter subkey
 * contributes only when it has both a description value and a 64-bit memory size value. Subkeys
 * that cannot be opened or read are skipped, and a security exception while walking the class key
 * returns whatever entries were collected up to that point.
 */
namespace Eltador.ComputerStats
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Eltador.Registry;

    public class RegistryInquirer
    {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive string matching, so callers have to pass
        /// the description text exactly.
        /// </summary>
        private readonly Dictionary<string, ulong> _adapterRamRegistryInformation;
        
        private const string DisplayClassKeyName = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
        private const string AdapterDescriptionValueName = "DriverDesc";
        private const string MemorySizeQWordValueName = "HardwareInformation.qwMemorySize";

        public RegistryInquirer(IRegistryProvider registryProvider)
        {
            _adapterRamRegistryInformation = GetVideoProcessorsAdapterRamRegistryInformation(registryProvider);
        }

        public bool TryGetAdapterRam(string adapterDescription, out ulong adapterRam)
        {
            // Answers from the snapshot taken at construction, so later registry changes are not
            // seen.
            return _adapterRamRegistryInformation.TryGetValue(adapterDescription, out adapterRam);
        }

        private Dictionary<string, ulong> GetVideoProcessorsAdapterRamRegistryInformation(IRegistryProvider registryProvider)
        {
            var result = new Dictionary<string, ulong>();

            try
            {
                // A missing class key simply yields an empty map.
                if (!registryProvider.GetLocalMachine().TryOpenSubKey(DisplayClassKeyName, out var displayClassKey))
                {
                    return result;
                }

                // Disposes the class key after all adapter subkeys have been visited.
                using (displayClassKey)
                {
                    var subkeyNames = displayClassKey.GetSubKeyNames();

                    foreach (var adapterRegistryKeyName in subkeyNames)
                    {
                        // Configuration and Properties subkeys are not adapters and are skipped
                        if (adapterRegistryKeyName == "Configuration" || adapterRegistryKeyName == "Properties")
                        {
                            continue;
                        }

                        if (!TryGetAdapterRamInfo(adapterRegistryKeyName, displayClassKey, out var info))
                        {
                            continue;
                        }

                        // Indexer assignment lets a later subkey overwrite an earlier one with the
                        // same description instead of throwing.
                        result[info.AdapterDescription] = info.AdapterRam;
                    }
                }

                return result;
            }
            catch (System.Security.SecurityException)
            {
                return result;
            }
        }

        private bool TryGetAdapterRamInfo(string adapterRegistryKeyName, IRegistryKey displayClassKey, out AdapterRamInfo info)
        {
            // The out value is preset so that it is defined on every false return.
            info = new AdapterRamInfo(String.Empty, 0);

            try
            {
                if (!displayClassKey.TryOpenSubKey(adapterRegistryKeyName, out var adapterRegistrySubKey))
                {
                    return false;
                }

                using (adapterRegistrySubKey)
                {
                    var adapterRegistrySubKeyValueNames = adapterRegistrySubKey.GetValueNames();

                    // Both values have to be present under their exact names; a subkey missing
                    // either one is not counted as an adapter.
                    if (!adapterRegistrySubKeyValueNames.Contains(AdapterDescriptionValueName) ||
                        !adapterRegistrySubKeyValueNames.Contains(MemorySizeQWordValueName))
                    {
                        return false;
                    }

                    info.AdapterDescription = Convert.ToString(adapterRegistrySubKey.GetValue(AdapterDescriptionValueName));
                    // Convert.ToUInt64 accepts the stored number whatever its boxed integer type;
                    // a value that cannot convert throws and is caught below, which skips the
                    // adapter.
                    info.AdapterRam = Convert.ToUInt64(adapterRegistrySubKey.GetValue(MemorySizeQWordValueName));

                    return true;
                }
            }
            catch
            {
                // A failure on one adapter drops only that adapter and lets the rest of the scan
                // continue.
                return false;
            }
            
        }

        /// <summary>
        /// A mutable carrier, so TryGetAdapterRamInfo can fill in its properties after presetting
        /// an empty instance.
        /// </summary>
        private class AdapterRamInfo
        {
            public string AdapterDescription { get; set; }
            public ulong AdapterRam { get; set; }
            
            public AdapterRamInfo(string description, ulong ram)
            {
                AdapterDescription = description;
                AdapterRam = ram;
            }
        }
    }
}
