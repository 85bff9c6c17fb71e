using Eltador.EltadorSettings;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    /// <summary>
    /// The renderer window's caption: the user's custom caption when it is enabled and set, else
    /// the branded caption (product name and version).
    /// </summary>
    public class EltadorWindowCaptionManager : ObservableObject, IEltadorWindowCaptionManager
    {
        private const string ProductName = "Eltador";

        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly IEltadorInstance _eltadorInstance;
        private readonly IProductVersionReader _productVersionReader;

        public EltadorWindowCaptionManager(ISettingsDataProvider settingsDataProvider, IEltadorInstance eltadorInstance, IProductVersionReader productVersionReader)
        {
            _settingsDataProvider = settingsDataProvider;
            _eltadorInstance = eltadorInstance;
            _productVersionReader = productVersionReader;
        }

        private bool IsCustomCaption =>
            _settingsDataProvider.CurrentSettingsData.GetValue<Setting.CustomWindowCaptionEnabled, bool>() &&
            !string.IsNullOrWhiteSpace(_settingsDataProvider.CurrentSettingsData.GetValue<Setting.CustomWindowCaption, string>());

        public string Caption => IsCustomCaption
            ? _settingsDataProvider.CurrentSettingsData.GetValue<Setting.CustomWindowCaption, string>()
            : BrandedCaption;

        public string BrandedCaption => $"{ProductName} {_productVersionReader.ReadVersion()}";

        /// <summary>
        /// Sends the current caption to the running renderer and notifies about the change.
        /// </summary>
        public void SetCaption()
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                if (apiScope.TryGetSettingsApi(out var settingsApi))
                {
                    settingsApi.SetSettingsValue("w_captionMode", GetCaptionModeString());
                    settingsApi.SetSettingsValue("w_captionString", Caption);
                }
            }

            RaisePropertyChanged(nameof(Caption));
        }

        /// <summary>
        /// "1" for a custom caption, "0" for the branded one.
        /// </summary>
        public string GetCaptionModeString()
        {
            return IsCustomCaption ? "1" : "0";
        }
    }
}
