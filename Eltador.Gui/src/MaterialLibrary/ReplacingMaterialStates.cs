namespace Eltador.Gui.MaterialLibrary
{
    /// <summary>
    /// Possible states of replacing a material.
    /// </summary>
    public enum ReplacingMaterialStates
    {
        /// <summary>
        /// No material is selected yet.
        /// </summary>
        NoSelection,

        /// <summary>
        /// No material is selected yet and no preview can be shown.
        /// </summary>
        NoSelection_CannotPreview,

        /// <summary>
        /// Preview is being shown.
        /// </summary>
        Previewing,

        /// <summary>
        /// Preview failed.
        /// </summary>
        PreviewFailed,

        /// <summary>
        /// No other material is currently being applied.
        /// </summary>
        ReadyToConfirm,

        /// <summary>
        /// Material is being applied.
        /// </summary>
        Applying,

        /// <summary>
        /// Applied replacing successfully.
        /// </summary>
        Applied,
    }
}
