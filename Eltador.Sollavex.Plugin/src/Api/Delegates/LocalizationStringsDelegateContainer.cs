namespace Eltador.Sollavex.Plugin.Api.Delegates
{
    /// <summary>
    /// The localization callbacks handed to the host (IHostApi.RegisterLocalization): the host asks
    /// for a string by its key, and for the current language.
    /// </summary>
    public readonly struct LocalizationStringsDelegateContainer
    {
        public readonly StringInOutEventHandler GetLocalizedString;
        public readonly StringOutEventHandler GetLanguage;

        public LocalizationStringsDelegateContainer(StringInOutEventHandler getLocalizedString, StringOutEventHandler getLanguage)
        {
            GetLocalizedString = getLocalizedString;
            GetLanguage = getLanguage;
        }
    }
}
