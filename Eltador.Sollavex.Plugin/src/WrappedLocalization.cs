/*
 * Passes the plug-in's string lookup and language query to the host as unmanaged callbacks: the
 * callback container is built from the two static methods below and handed to the host API.
 */
using System.Globalization;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Api.LowLevel;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// Hands the host the plug-in's localized strings: the host asks for a string by its resource
    /// key (Sollavex resources first, then Commands) and for the current language.
    /// </summary>
    public class WrappedLocalization : UnmanagedCallbackHandler<LocalizationStringsDelegateContainer>
    {
        private readonly IHostApi _hostApi;

        public WrappedLocalization(IHostApi hostApi)
        {
            _hostApi = hostApi;

            // Called only after _hostApi is assigned, because the register and unregister
            // overrides use it.
            InitializeUnmanagedCallbacks();
        }

        protected override LocalizationStringsDelegateContainer CreateCallbackContainer() => new(GetLocalizedString, GetLanguage);

        protected override void RegisterCallbacks(LocalizationStringsDelegateContainer callbacks) => _hostApi.RegisterLocalization(callbacks);

        protected override void UnregisterCallbacks() => _hostApi.UnregisterLocalization();

        public static string GetLocalizedString(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            // Lookup falls through Sollavex, then Commands, then the key itself, so a missing
            // resource shows its key instead of null.
            return Localization.Sollavex.ResourceManager.GetString(key, Localization.Sollavex.Culture)
                   ?? Localization.Commands.ResourceManager.GetString(key, Localization.Commands.Culture)
                   ?? key;
        }

        /// <summary>
        /// With no Sollavex culture set, the current UI culture decides; for example, de-DE gives
        /// "de".
        /// </summary>
        public static string GetLanguage() => (Localization.Sollavex.Culture ?? CultureInfo.CurrentUICulture).TwoLetterISOLanguageName;
    }
}
