/*
 * Reads deployment switches from the registry under SOFTWARE and the company path. It looks in the
 * current-user hive before the local-machine one. The first hive that yields a string wins;
 * otherwise the default applies.
 */
using Eltador.IO;
using Eltador.Registry;
using System;
using System.IO;

namespace Eltador
{
    public class DeploymentSettingsProvider
    {
        private readonly IRegistryProvider _registryProvider;

        public DeploymentSettingsProvider(IRegistryProvider registryProvider)
        {
            _registryProvider = registryProvider;
        }

        /// <summary>
        /// A switch is on only for the exact string "1", and missing values give "", so the switch
        /// is off. Example: "0" in current user and "1" in local machine gives false.
        /// </summary>
        public bool IsFirstStepsWindowSuppressed => ReadCompanyRegistryValue("SuppressFirstStepsWindow") == "1";
        public bool IsGraphicsDriverWarningSuppressed => ReadCompanyRegistryValue("SuppressGraphicsDriverWarning") == "1";
        public bool IsUpdateNotificationsSuppressed => ReadCompanyRegistryValue("SuppressUpdateNotifications") == "1";
        public string InstallerLanguage => ReadCompanyRegistryValue(nameof(InstallerLanguage));

        /// <summary>
        /// A null result means nothing was found in that hive, so the lookup falls through to the
        /// next one.
        /// </summary>
        private string ReadCompanyRegistryValue(string key, string defaultValue = "")
        {
            var valueString = ReadCompanyRegistryValue(_registryProvider.GetCurrentUser(), key);
            if (valueString != null)
            {
                return valueString;
            }

            valueString = ReadCompanyRegistryValue(_registryProvider.GetLocalMachine(), key);
            if (valueString != null)
            {
                return valueString;
            }

            return defaultValue;
        }

        /// <summary>
        /// Returns null when the subkey cannot be opened, when the value is not a string, or when
        /// reading throws; the opened key is disposed in every case.
        /// </summary>
        private string ReadCompanyRegistryValue(IRegistryKey registryRoot, string key)
        {
            var companyPath = Path.Combine("SOFTWARE", CompanyDirectoryConstants.CompanyPathCurrent);
            if (!registryRoot.TryOpenSubKey(companyPath, out var companyKey))
            {
                return null;
            }

            using (companyKey)
            {
                try
                {
                    return companyKey.GetValue(key) as string;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
