/*
 * Keeps the grace period token as a single string in the current user's registry storage, read,
 * written and removed under one fixed key name.
 */
using Eltador.Registry;

namespace Eltador.License
{
    public class GracePeriodTokenStorage : IGracePeriodTokenStorage
    {
        private const string GracePeriodTokenKeyName = "GracePeriodToken";

        private readonly RegistryStorage _registryStorage;

        public GracePeriodTokenStorage(RegistryStorage registryStorage)
        {
            _registryStorage = registryStorage;
        }

        public string GetToken()
        {
            return _registryStorage.ReadFromCurrentUser<string>(GracePeriodTokenKeyName);
        }

        public void SaveToken(string token)
        {
            // A null token is stored as an empty string rather than passed on.
            _registryStorage.SaveToCurrentUser(GracePeriodTokenKeyName, token ?? string.Empty);
        }

        public void RemoveToken()
        {
            _registryStorage.RemoveFromCurrentUser(GracePeriodTokenKeyName);
        }
    }
}
