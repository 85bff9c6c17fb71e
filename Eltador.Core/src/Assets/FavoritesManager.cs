/*
 * Keeps the favourite variant ids in an in-memory set that is loaded from favorites.json in the
 * user settings directory when the manager is built. Adding and removing change only that set and
 * raise the change event. Nothing reaches disk until StoreFavorites is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Eltador.Assets
{
    public class FavoritesManager : IFavoritesManager
    {
        public event EventHandler<VariantChangedEventArgs>? VariantFavoriteStateChanged;

        private readonly FileSystem.IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;
        private readonly Newtonsoft.Json.JsonSerializer _serializer;
        private readonly string _favoriteIndexLocation;
        /// <summary>
        /// Not readonly because BuildIndex replaces the whole set on a successful load.
        /// </summary>
        private ISet<Guid> _favorites;

        public FavoritesManager(AssetEnvironment environment, FileSystem.IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
            _serializer = new Newtonsoft.Json.JsonSerializer();
            // Starts empty, so the manager still works when the file is missing or cannot be read.
            _favorites = new HashSet<Guid>();

            _favoriteIndexLocation = Path.Combine(environment.UserSettingsDirectory, "favorites.json");

            BuildIndex();
        }

        public void BuildIndex()
        {
            // With no file, the current set is kept as it is.
            if (!_fileSystemProvider.Exists(_favoriteIndexLocation))
            {
                return;
            }

            try
            {
                using (var stringReader = new StringReader(_fileSystemProvider.ReadAllText(_favoriteIndexLocation)))
                using (var reader = new Newtonsoft.Json.JsonTextReader(stringReader))
                {
                    var favorite = _serializer.Deserialize<FavoritesStorage>(reader);
                    // Replaces the set, discarding unstored in-memory changes; the HashSet
                    // collapses duplicate ids read from the file.
                    _favorites = new HashSet<Guid>(favorite.Favorites);
                }
            }
            catch (Exception e)
            {
                // A read or parse failure is only logged and leaves the previous set in place.
                _logger.LogException(e);
            }
        }

        /// <inheritdoc/>
        public bool IsFavorite(Guid variantId)
        {
            return _favorites.Contains(variantId);
        }

        /// <inheritdoc/>
        public bool AddFavorite(Guid variantId)
        {
            // HashSet.Add returns false for an id already present, so no event is raised for a
            // repeat.
            bool added = _favorites.Add(variantId);

            if (added)
            {
                // The event is always tagged with the remote source, whatever the variant's
                // origin.
                VariantFavoriteStateChanged?.Invoke(this, new VariantChangedEventArgs(Cad.Assets.AssetSourceType.Remote, variantId));
            }

            return added;
        }

        /// <inheritdoc/>
        public bool RemoveFavorite(Guid variantId)
        {
            bool removed = _favorites.Remove(variantId);

            if (removed)
            {
                VariantFavoriteStateChanged?.Invoke(this, new VariantChangedEventArgs(Cad.Assets.AssetSourceType.Remote, variantId));
            }

            return removed;
        }

        /// <inheritdoc/>
        public void StoreFavorites()
        {
            // Snapshot of the set at the moment of storing.
            var data = new FavoritesStorage(_favorites.ToArray());

            using (var stringWriter = new StringWriter())
            using (var writer = new Newtonsoft.Json.JsonTextWriter(stringWriter))
            {
                try
                {
                    _serializer.Serialize(writer, data);
                    var jsonData = stringWriter.ToString();
                    _fileSystemProvider.WriteAllText(_favoriteIndexLocation, jsonData);
                }
                catch (Exception e)
                {
                    // Failures are logged and not rethrown, so the caller cannot tell that the
                    // file was not written.
                    _logger.LogException(e);
                }
            }
        }

        /// <inheritdoc/>
        public IEnumerable<Guid> GetIdentifiers()
        {
            // Returns a copy, so later changes to the set do not affect a caller's enumeration.
            return _favorites.ToList();
        }
    }
}
