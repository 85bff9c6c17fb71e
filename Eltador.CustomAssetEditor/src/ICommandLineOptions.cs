using System;
using System.Globalization;

namespace Eltador.CustomAssetEditor
{
    /// <summary>
    /// Options that control how the editor starts.
    /// </summary>
    public interface ICommandLineOptions
    {
        /// <summary>
        ///     If not empty, this GUID specifies the id of the asset that should be edited.
        /// </summary>
        Guid? AssetId { get; }

        /// <summary>
        ///     If not null, forces the application language to the given culture.
        /// </summary>
        CultureInfo Language { get; }

        /// <summary>
        ///     If true, prints out the (first) top file path in
        ///     %USERPROFILE%/Documents/Eltador/AssetEditor/AssetProjects.
        /// </summary>
        bool PrintOutputDirectory { get; }

        /// <summary>
        ///     If true, we are in batch import mode.
        /// </summary>
        bool BatchImport { get; }

        /// <summary>
        /// Whether to start by creating a new asset.
        /// </summary>
        bool CreateNew { get; }
    }
}
