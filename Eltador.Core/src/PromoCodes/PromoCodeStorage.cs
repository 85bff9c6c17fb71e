/*
 * Stores the sets of asset and material promo code strings as JSON in a folder under the user's
 * local application data, and keeps a copy in memory. LoadPromoCodes reads the file once and
 * serves the cached value after that. StorePromoCodes writes the file, replaces the cache and
 * raises PromoCodesChanged. All file access goes through IFileSystemProvider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eltador.FileSystem;
using Newtonsoft.Json;

namespace Eltador.PromoCodes
{
    [Serializable]
    public struct PromoCodeData
    {
        public ISet<string> AssetCodes { get; init; }
        public ISet<string> MaterialCodes { get; init; }
    }

    public class PromoCodeStorage : IPromoCodeStorage
    {
        private static readonly string StorageDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Eltador");
        private static readonly string StorageFile = Path.Combine(StorageDirectory, "contentPromoCodes.json");

        private readonly IFileSystemProvider _fileSystemProvider;
        private PromoCodeData? _cachedPromoCodeData;

        /// <inheritdoc cref="IPromoCodeStorage.PromoCodesChanged" />
        public event EventHandler PromoCodesChanged;

        public PromoCodeStorage(IFileSystemProvider fileSystemProvider)
        {
            _fileSystemProvider = fileSystemProvider;
        }

        /// <summary>
        /// The first call fills the cache, either from the file or with two empty sets. Later calls
        /// never read the file again, so outside changes stay unseen for the life of this instance.
        /// A missing file yields empty sets, and nothing is written to disk.
        /// </summary>
        public PromoCodeData LoadPromoCodes()
        {
            if (_cachedPromoCodeData == null)
            {
                if (_fileSystemProvider.Exists(StorageFile))
                {
                    var storedPromoCodeData = _fileSystemProvider.ReadAllText(StorageFile);
                    _cachedPromoCodeData = JsonConvert.DeserializeObject<PromoCodeData>(storedPromoCodeData);
                }
                else
                {
                    _cachedPromoCodeData = new PromoCodeData
                    {
                        AssetCodes = new HashSet<string>(),
                        MaterialCodes = new HashSet<string>()
                    };
                }
            }

            return _cachedPromoCodeData.Value;
        }

        /// <summary>
        /// Creates the directory if it is missing. The cache and the event are updated only after
        /// the write succeeds; if WriteAllText throws, the old cache stays and no event fires.
        /// </summary>
        public void StorePromoCodes(PromoCodeData promoCodeData)
        {
            if (!_fileSystemProvider.DirectoryExists(StorageDirectory))
            {
                _fileSystemProvider.CreateDirectory(StorageDirectory);
            }

            var content = JsonConvert.SerializeObject(promoCodeData);
            _fileSystemProvider.WriteAllText(StorageFile, content);

            // Copying the struct copies only references to the caller's sets. If the caller later
            // mutates those sets, the cache changes too, and no event is raised.
            _cachedPromoCodeData = promoCodeData;

            PromoCodesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
