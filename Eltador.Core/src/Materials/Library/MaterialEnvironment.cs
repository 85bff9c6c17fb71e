using System;
using System.IO;

namespace Eltador.Materials.Library
{
    /// <summary>
    /// Where the material library keeps its per-user files.
    /// </summary>
    public class MaterialEnvironment
    {
        /// <summary>
        /// Per-user directory of the material library (favourites, dates of new items).
        /// </summary>
        public string UserSettingsDirectory { get; init; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Eltador", "Materials");
    }
}
