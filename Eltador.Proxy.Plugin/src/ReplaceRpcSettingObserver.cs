using System.Linq;
using Eltador.EltadorSettings;
using Eltador.WorldExport;
using Eltador.WorldTransfer;

namespace Eltador.Proxy.Plugin
{
    /// <summary>
    /// When the RPC replacement setting changes, the world already sent is sent again, so its RPC
    /// placeholders are replaced or restored at once.
    /// </summary>
    public class ReplaceRpcSettingObserver
    {
        private readonly IEltadorView _eltadorView;
        private readonly IModifiableWorldTree _modifiableWorld;
        private readonly IModifiableMaterialsCollection _modifiableMaterials;
        private readonly ILogger _logger;

        public ReplaceRpcSettingObserver(ISettingsDataProvider settingsDataProvider, IEltadorView eltadorView,
            IModifiableWorldTree modifiableWorld, IModifiableMaterialsCollection modifiableMaterials, ILogger logger)
        {
            _eltadorView = eltadorView;
            _modifiableWorld = modifiableWorld;
            _modifiableMaterials = modifiableMaterials;
            _logger = logger;
            settingsDataProvider.SettingsDataChanged += OnSettingsDataChanged;
        }

        private void OnSettingsDataChanged(object sender, SettingsChangedEventArgs e)
        {
            // Nothing is sent before the first export has filled the world tree.
            if (!e.ChangedSettings.Contains(typeof(Setting.ReplaceRpc)) || _modifiableWorld.RootInstance == null)
            {
                return;
            }

            try
            {
                _eltadorView.SendDiffUpdate(_modifiableWorld.RootInstance, _modifiableMaterials.CreateSnapshot(), true);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
        }
    }
}
