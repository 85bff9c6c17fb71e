using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Eltador.EltadorSettings;
using Eltador.FileFormats.AssetFormat;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.FileSystem;
using static Eltador.EltadorSettings.Setting;

namespace Eltador.Assets
{
    /// <summary>
    /// Index of the assets in the user's local assets directory (<see cref="LocalAssetsDirectory"/>).
    /// An asset is a definition file named "{id}_definition.json" anywhere below the directory; the
    /// folder holding it is the asset's data directory.
    /// </summary>
    public class LocalAssetIndex : IAssetIndex
    {
        private const string DefinitionFileSuffix = "_definition.json";

        private readonly SettingsDataProvider _settingsDataProvider;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly AssetDefinitionParser _parser;
        private readonly object _lock = new object();
        private Task<Dictionary<Guid, string>> _index;
        private IFileSystemWatcher _watcher;

        public event EventHandler AssetsChanged;

        public event EventHandler<AssetChangedEventArgs> AssetChanged;

        public LocalAssetIndex(SettingsDataProvider settingsDataProvider, IFileSystemProvider fileSystemProvider, AssetDefinitionParser parser)
        {
            _settingsDataProvider = settingsDataProvider;
            _fileSystemProvider = fileSystemProvider;
            _parser = parser;
        }

        public bool NeedsRefresh { get; private set; }

        public string SourceDirectory => GetConfiguredDirectory();

        public virtual bool IsActive => !string.IsNullOrEmpty(SourceDirectory) && _fileSystemProvider.DirectoryExists(SourceDirectory);

        /// <summary>
        /// The source this index reports in <see cref="AssetChanged"/>.
        /// </summary>
        protected virtual Cad.Assets.AssetSourceType Source => Cad.Assets.AssetSourceType.Local;

        protected virtual string GetConfiguredDirectory() =>
            _settingsDataProvider.CurrentSettingsData.GetValue<LocalAssetsDirectory, string>();

        /// <summary>
        /// Scans the source directory once; later calls reuse the scan until <see cref="ForceRefresh"/>.
        /// </summary>
        public Task FillIndexAsync() => GetIndexAsync();

        public async Task<IQueryable<KeyValuePair<Guid, AssetDefinitionHead>>> GetQueryableDefinitionHeadsAsync()
        {
            Dictionary<Guid, string> index = await GetIndexAsync().ConfigureAwait(false);
            var heads = new List<KeyValuePair<Guid, AssetDefinitionHead>>();
            foreach (KeyValuePair<Guid, string> entry in index)
            {
                // Unreadable definitions are left out of the query rather than failing it.
                AssetDefinitionHead head = _parser.TryParseHead(await _fileSystemProvider.ReadAllTextAsync(entry.Value).ConfigureAwait(false));
                if (head != null)
                {
                    heads.Add(new KeyValuePair<Guid, AssetDefinitionHead>(entry.Key, head));
                }
            }

            return heads.AsQueryable();
        }

        /// <summary>
        /// Throws a <see cref="KeyNotFoundException"/> for an id the index does not hold.
        /// </summary>
        public async Task<string> GetAssetDefinitionPathAsync(Guid identifier)
        {
            Dictionary<Guid, string> index = await GetIndexAsync().ConfigureAwait(false);
            if (!index.TryGetValue(identifier, out string path))
            {
                throw new KeyNotFoundException($"The asset {identifier} is not in the index of '{SourceDirectory}'.");
            }

            return path;
        }

        public async Task<string> GetAssetDataPathAsync(Guid identifier) =>
            Path.GetDirectoryName(await GetAssetDefinitionPathAsync(identifier).ConfigureAwait(false));

        /// <summary>
        /// The synchronous lookup of the file providers; false when the id is unknown or its file is gone.
        /// </summary>
        public bool TryGetAssetDefinitionPath(Guid identifier, out string path)
        {
            path = null;
            return GetIndexAsync().GetAwaiter().GetResult().TryGetValue(identifier, out path) && _fileSystemProvider.Exists(path);
        }

        public void ForceRefresh()
        {
            lock (_lock)
            {
                _index = null;
                NeedsRefresh = false;
            }

            AssetsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void StartTrackingChanges()
        {
            lock (_lock)
            {
                if (_watcher != null || !IsActive)
                {
                    return;
                }

                _watcher = _fileSystemProvider.CreateFileSystemWatcher(SourceDirectory, "*" + DefinitionFileSuffix, WatcherSpecs.Default);
                _watcher.Created += OnDefinitionFileChanged;
                _watcher.Changed += OnDefinitionFileChanged;
                _watcher.Deleted += OnDefinitionFileChanged;
                _watcher.Renamed += OnDefinitionFileChanged;
                _watcher.Activate();
            }
        }

        public void StopTrackingChanges()
        {
            lock (_lock)
            {
                _watcher?.Deactivate();
                _watcher?.Dispose();
                _watcher = null;
            }
        }

        private void OnDefinitionFileChanged(object sender, FileSystemEventArgs e)
        {
            NeedsRefresh = true;
            if (TryGetAssetId(e.FullPath, out Guid assetId))
            {
                AssetChanged?.Invoke(this, new AssetChangedEventArgs(Source, assetId));
            }

            AssetsChanged?.Invoke(this, EventArgs.Empty);
        }

        private Task<Dictionary<Guid, string>> GetIndexAsync()
        {
            lock (_lock)
            {
                return _index ??= Task.Run(BuildIndex);
            }
        }

        private Dictionary<Guid, string> BuildIndex()
        {
            var index = new Dictionary<Guid, string>();
            if (!IsActive)
            {
                return index;
            }

            foreach (string file in _fileSystemProvider.EnumerateFiles(SourceDirectory, "*" + DefinitionFileSuffix, SearchOption.AllDirectories))
            {
                // The first definition found for an id wins; copies elsewhere in the tree are ignored.
                if (TryGetAssetId(file, out Guid assetId) && !index.ContainsKey(assetId))
                {
                    index[assetId] = file;
                }
            }

            return index;
        }

        private static bool TryGetAssetId(string definitionFile, out Guid assetId)
        {
            assetId = Guid.Empty;
            string fileName = Path.GetFileName(definitionFile);
            return fileName.EndsWith(DefinitionFileSuffix, StringComparison.OrdinalIgnoreCase)
                   && Guid.TryParse(fileName.Substring(0, fileName.Length - DefinitionFileSuffix.Length), out assetId)
                   && string.Equals(fileName, AssetPackageSerializer.GetAssetDefinitionFilename(assetId), StringComparison.OrdinalIgnoreCase);
        }
    }
}
