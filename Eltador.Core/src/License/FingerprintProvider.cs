/*
 * Builds a machine fingerprint from three sources: the system product UUID read through WMI, the
 * MachineGuid registry value, and a SHA-256 hash of the host name. The two GUIDs are concatenated
 * and XORed byte by byte with the hash. Each lookup has a fallback (Guid.Empty or an empty host
 * name), so those failures still produce a fingerprint rather than an exception.
 */
using Eltador.Registry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Eltador.License
{
    public class FingerprintProvider : IFingerprintProvider
    {
        private readonly IRegistryProvider _registryProvider;

        private readonly ILogger _logger;

        public FingerprintProvider(IRegistryProvider registryProvider, ILogger logger)
        {
            _registryProvider = registryProvider;
            _logger = logger;
        }

        public byte[] GetFingerprint()
        {
            byte[] hostnameBytes = Hash(GetHostname());
            var systemUuid = GetSystemUuid();
            var systemUuidBytes = systemUuid.ToByteArray();
            var machineGuid = GetMachineGuid();
            var machineGuidBytes = machineGuid.ToByteArray();
            // Two 16-byte GUIDs give 32 bytes, matching the 32-byte SHA-256 hash, so Zip pairs
            // every byte and the result is 32 bytes; a failed lookup leaves zeros in its half,
            // where the output equals the hash bytes.
            return Xor(systemUuidBytes.Concat(machineGuidBytes), hostnameBytes);
        }

        public static byte[] Xor(IEnumerable<byte> bytesA, IEnumerable<byte> bytesB)
        {
            // Zip stops at the shorter input, so the result length is the smaller of the two input
            // lengths.
            return bytesA.Zip(bytesB, (a, b) => (byte)(a ^ b)).ToArray();
        }

        private string GetHostname()
        {
            try
            {
                return Environment.MachineName;
            }
            catch (InvalidOperationException)
            {
                _logger.LogWarning("Hostname not found");
                return string.Empty;
            }
        }

        private Guid GetSystemUuid()
        {
            var managementObjectSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");
            ManagementBaseObject instance;
            try
            {
                instance = managementObjectSearcher.Get().OfType<ManagementBaseObject>().FirstOrDefault();
            }
            catch (ManagementException exception)
            {
                _logger.LogException(exception);
                return Guid.Empty;
            }
            // A missing instance or an unparsable UUID property gives Guid.Empty; only a failure
            // of the query itself is logged.
            if (instance != null && Guid.TryParse((string)instance.Properties["UUID"].Value, out Guid result))
            {
                return result;
            }

            return Guid.Empty;
        }

        private Guid GetMachineGuid()
        {
            if (_registryProvider.GetLocalMachine().TryOpenSubKey(@"SOFTWARE\Microsoft\Cryptography", out IRegistryKey subKey) &&
                Guid.TryParse(subKey.GetValue("MachineGuid") as string, out Guid machineGuid))
            {
                return machineGuid;
            }

            return Guid.Empty;
        }

        private static byte[] Hash(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(bytes);
            }
        }
    }
}
