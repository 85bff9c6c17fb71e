using Eltador.RendererApi;

namespace Eltador.StandaloneExport
{
    /// <summary>
    /// Provides an interface for compiling and exporting standalone applications
    /// </summary>
    public interface IStandaloneExporter
    {
        /// <summary>
        /// Temporary folder used while exporting; Cleanup clears it.
        /// </summary>
        string TargetTempDir { get; }

        void Cleanup();

        /// <summary>
        /// When useCustomCaptionIcon is false, the default caption icon is used.
        /// </summary>
        void CompileScene(StandaloneLoaderCompiler compiler, string outputFileName, bool useCustomCaptionIcon = false);

        void ExportScene(string standaloneName, StandaloneMode mode);
    }
}
