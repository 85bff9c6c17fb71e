using Eltador.EltadorSettings;
using Eltador.FileSystem;
using static Eltador.EltadorSettings.Setting;

namespace Eltador.Assets
{
    /// <summary>
    /// Index of the offline asset library (<see cref="OfflineAssetsDirectory"/>), active only while
    /// <see cref="UseOfflineAssets"/> is set. Its assets stand in for the online library.
    /// </summary>
    public class OfflineAssetIndex : LocalAssetIndex
    {
        private readonly SettingsDataProvider _settingsDataProvider;

        public OfflineAssetIndex(SettingsDataProvider settingsDataProvider, IFileSystemProvider fileSystemProvider, AssetDefinitionParser parser)
            : base(settingsDataProvider, fileSystemProvider, parser)
        {
            _settingsDataProvider = settingsDataProvider;
        }

        public override bool IsActive =>
            _settingsDataProvider.CurrentSettingsData.GetValue<UseOfflineAssets, bool>() && base.IsActive;

        protected override Cad.Assets.AssetSourceType Source => Cad.Assets.AssetSourceType.Remote;

        protected override string GetConfiguredDirectory() =>
            _settingsDataProvider.CurrentSettingsData.GetValue<OfflineAssetsDirectory, string>();
    }
}
