/*
 * Reads and writes a license key string in the registry, under either the local-machine or the
 * current-user hive, and fetches the keys linked to the signed-in account through the
 * authentication manager.
 */
using System.Threading.Tasks;
using Eltador.Registry;
using Eltador.UserAccounts;

namespace Eltador.License
{
    public class LicenseKeyStorage : ILicenseKeyStorage
    {
        /// <summary>
        /// Both hives use this one value name, so the machine and user keys are kept apart only by
        /// hive.
        /// </summary>
        private const string LicenseKeyName = "LicenseKey";

        private readonly RegistryStorage _registryStorage;
        private readonly ChaosAuthenticationManager _chaosAuthenticationManager;

        public LicenseKeyStorage(RegistryStorage registryStorage, ChaosAuthenticationManager chaosAuthenticationManager)
        {
            _registryStorage = registryStorage;
            _chaosAuthenticationManager = chaosAuthenticationManager;
        }

        public string GetMachineDefaultLicense()
        {
            return _registryStorage.ReadFromLocalMachine<string>(LicenseKeyName);
        }

        public string GetUserLicense()
        {
            return _registryStorage.ReadFromCurrentUser<string>(LicenseKeyName);
        }

        public void SaveMachineDefaultLicense(string licenseKey)
        {
            // A null key is stored as an empty string, so the value is written rather than
            // skipped.
            _registryStorage.SaveToLocalMachine(LicenseKeyName, licenseKey ?? string.Empty);
        }

        public void SaveUserLicense(string licenseKey)
        {
            _registryStorage.SaveToCurrentUser(LicenseKeyName, licenseKey ?? string.Empty);
        }

        /// <summary>
        /// Account keys come from the authentication manager, not the registry, and its task is
        /// returned without being awaited here.
        /// </summary>
        public Task<string[]> GetUserAccountLicensesAsync()
        {
            return _chaosAuthenticationManager.GetAssociatedLicenseKeysAsync();
        }
    }
}
