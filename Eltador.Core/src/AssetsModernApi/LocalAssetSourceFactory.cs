using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.FileSystem;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Eltador.EltadorSettings.Setting;

namespace Eltador.AssetsModernApi
{
    /// <summary>
    /// Builds <see cref="LocalAssetSource"/>s. An offline asset catalogue is a directory holding
    /// <see cref="MetadataFileName"/> (the assets, as the asset service returns them),
    /// <see cref="CategoriesFileName"/> and <see cref="TagsFileName"/>, with the render data in
    /// RendererData/{asset id}.zip. A directory of legacy definition files ("*_definition.json") is a
    /// legacy asset directory, read by the legacy asset loaders instead.
    /// </summary>
    public class LocalAssetSourceFactory : ILocalAssetSourceFactory
    {
        public const string MetadataFileName = "Metadata.json";
        public const string CategoriesFileName = "Categories.json";
        public const string TagsFileName = "Tags.json";

        private readonly SettingsDataProvider _settingsDataProvider;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILanguagesProvider _languagesProvider;

        public LocalAssetSourceFactory(SettingsDataProvider settingsDataProvider, IFileSystemProvider fileSystemProvider,
            ILanguagesProvider languagesProvider)
        {
            _settingsDataProvider = settingsDataProvider;
            _fileSystemProvider = fileSystemProvider;
            _languagesProvider = languagesProvider;
        }

        public LocalAssetSource FromEmptyResult()
        {
            return new LocalAssetSource(Array.Empty<AssetResponse>(), _languagesProvider);
        }

        /// <summary>
        /// The catalogue in the offline assets directory; empty when that directory holds none.
        /// </summary>
        public LocalAssetSource FromOfflineAssets()
        {
            string directory = _settingsDataProvider.CurrentSettingsData.GetValue<OfflineAssetsDirectory, string>();
            if (string.IsNullOrEmpty(directory) || !_fileSystemProvider.Exists(Path.Combine(directory, MetadataFileName)))
            {
                return FromEmptyResult();
            }

            return new LocalAssetSource(
                LoadMetadata(Path.Combine(directory, MetadataFileName)),
                Load<AssetCategory>(Path.Combine(directory, CategoriesFileName)),
                Load<AssetTag>(Path.Combine(directory, TagsFileName)),
                directory,
                _languagesProvider);
        }

        public async Task<LocalAssetSource> FromQueryAsync(Task<AssetQueryResult> queryTask, CancellationToken cancellationToken = default)
        {
            AssetQueryResult result = await queryTask.WaitAsync(cancellationToken).ConfigureAwait(false);
            return new LocalAssetSource(await result.GetAllDataAsync(cancellationToken).ConfigureAwait(false), _languagesProvider);
        }

        public bool IsLegacyAssetDirectory(string directory)
        {
            return !string.IsNullOrEmpty(directory)
                   && _fileSystemProvider.DirectoryExists(directory)
                   && !_fileSystemProvider.Exists(Path.Combine(directory, MetadataFileName))
                   && _fileSystemProvider.EnumerateFiles(directory, "*_definition.json", SearchOption.AllDirectories).Any();
        }

        public AssetResponse[] LoadMetadata(string path)
        {
            return Load<AssetResponse>(path);
        }

        /// <summary>
        /// A missing file holds nothing.
        /// </summary>
        private T[] Load<T>(string path)
        {
            if (!_fileSystemProvider.Exists(path))
            {
                return Array.Empty<T>();
            }

            return JsonConvert.DeserializeObject<T[]>(_fileSystemProvider.ReadAllText(path)) ?? Array.Empty<T>();
        }
    }
}
