using System.IO;
using Eltador.IO;
using Microsoft.Win32;

namespace Eltador.Registry
{
    /// <summary>
    /// Reads and writes named values under the company key (SOFTWARE\&lt;company&gt;) of the current user's
    /// or the local machine's hive.
    /// </summary>
    public class RegistryStorage
    {
        private static readonly string CompanyPath = Path.Combine("SOFTWARE", CompanyDirectoryConstants.CompanyPathCurrent);

        private readonly IRegistryProvider _registryProvider;

        public RegistryStorage(IRegistryProvider registryProvider)
        {
            _registryProvider = registryProvider;
        }

        public T ReadFromCurrentUser<T>(string name) => Read<T>(_registryProvider.GetCurrentUser(), name);

        public T ReadFromLocalMachine<T>(string name) => Read<T>(_registryProvider.GetLocalMachine(), name);

        public void SaveToCurrentUser(string name, string value) => Save(_registryProvider.GetCurrentUser(), name, value);

        public void SaveToLocalMachine(string name, string value) => Save(_registryProvider.GetLocalMachine(), name, value);

        public void RemoveFromCurrentUser(string name)
        {
            if (!_registryProvider.GetCurrentUser().TryOpenSubKey(CompanyPath, RegistryKeyPermissionCheck.ReadWriteSubTree, out var companyKey))
                return;

            using (companyKey)
            {
                if (companyKey.GetValue(name) != null)
                    companyKey.DeleteValue(name);
            }
        }

        private static T Read<T>(IRegistryKey hive, string name)
        {
            if (!hive.TryOpenSubKey(CompanyPath, out var companyKey))
                return default;

            using (companyKey)
            {
                return companyKey.GetValue(name) is T value ? value : default;
            }
        }

        private static void Save(IRegistryKey hive, string name, string value)
        {
            using var companyKey = hive.CreateSubKey(CompanyPath);
            companyKey.SetValue(name, value, RegistryValueKind.String);
        }
    }
}
