using System;
using System.IO;

namespace Eltador.Assets
{
    /// <summary>
    /// Where the asset library keeps its per-user files.
    /// </summary>
    public class AssetEnvironment
    {
        /// <summary>
        /// Per-user directory of the asset library (favourites, dates of new items).
        /// </summary>
        public string UserSettingsDirectory { get; init; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Eltador", "Assets");

        /// <summary>
        /// Directory of the cached asset definition files, named "{assetId}.json".
        /// </summary>
        public string MetaDataDirectory => Path.Combine(UserSettingsDirectory, "MetaData");
    }
}
