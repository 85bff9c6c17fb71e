using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.FileSystem;
using Newtonsoft.Json;

namespace Eltador.Materials.Library
{
    /// <summary>
    /// Keeps the ids of the user's favourite materials, loaded from and stored to
    /// "favorites.json" in the material library's user directory.
    /// </summary>
    public class MaterialFavoritesManager
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;
        private readonly string _favoritesFile;
        private readonly HashSet<Guid> _favorites = new HashSet<Guid>();

        public MaterialFavoritesManager(MaterialEnvironment environment, IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
            _favoritesFile = Path.Combine(environment.UserSettingsDirectory, "favorites.json");

            // An unreadable file leaves the list empty and is only logged.
            try
            {
                if (_fileSystemProvider.Exists(_favoritesFile))
                {
                    _favorites.UnionWith(JsonConvert.DeserializeObject<Guid[]>(_fileSystemProvider.ReadAllText(_favoritesFile)) ?? Array.Empty<Guid>());
                }
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        public bool IsFavorite(Guid materialId) => _favorites.Contains(materialId);

        public bool AddFavorite(Guid materialId) => _favorites.Add(materialId);

        public bool RemoveFavorite(Guid materialId) => _favorites.Remove(materialId);

        public void StoreFavorites()
        {
            try
            {
                _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(_favoritesFile));
                _fileSystemProvider.WriteAllText(_favoritesFile, JsonConvert.SerializeObject(_favorites.ToArray()));
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }
    }
}
