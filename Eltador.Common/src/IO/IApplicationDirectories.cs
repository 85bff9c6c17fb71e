namespace Eltador.IO
{
    /// <summary>
    /// The directories and files of the Eltador installation (or of a developer build).
    /// </summary>
    public interface IApplicationDirectories
    {
        /// <summary>
        /// Gets the root directory of the installation.
        /// </summary>
        string RootPath { get; }

        /// <summary>
        /// Gets the directory of the renderer binaries.
        /// </summary>
        string PathToRendererBinaries { get; }

        /// <summary>
        /// Gets the directory of the renderer's system textures.
        /// </summary>
        string PathToRendererTextures { get; }

        /// <summary>
        /// Gets the base directory of the localization files.
        /// </summary>
        string LocalizationBaseDir { get; }

        /// <summary>
        /// Gets the directory of the standalone host launcher.
        /// </summary>
        string EltadorStandaloneHostLauncherDir { get; }

        /// <summary>
        /// Gets the path of the glTF asset converter executable.
        /// </summary>
        string AssetConverterGltfExe { get; }
    }
}
