using System.Diagnostics.CodeAnalysis;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// The state of the asset editor.
    /// </summary>
    public enum CustomAssetEditorState
    {
        /// <summary>
        /// Indicates that the asset editor is not running.
        /// </summary>
        NotRunning,

        /// <summary>
        /// Indicates that the the asset editor is running.
        /// </summary>
        Running,
    }
}
