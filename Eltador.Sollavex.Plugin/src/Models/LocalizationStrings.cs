namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// Collects localized strings required for plugin menu entries and error/info messages
    /// as plain data to facilitate passing them between the different modules.
    /// </summary>
    public record LocalizationStrings
    {
        /// <summary>
        /// Gets the string used for naming the undo step when updating a material.
        /// </summary>
        public required string UpdateMaterialUndoName { get; init; }

        /// <summary>
        /// Gets the string used for naming the undo step when inserting materials into the document.
        /// </summary>
        public required string ImportMaterialUndoName { get; init; }

        /// <summary>
        /// Gets the string used as the title for the Eltador Integration welcome message box.
        /// </summary>
        public required string IntegrationMenuTitle { get; init; }

        /// <summary>
        /// Gets the string used as the body for the Eltador Integration welcome message box.
        /// </summary>
        public required string IntegrationMenuBody { get; init; }

        /// <summary>
        /// Gets the string used as help text for asset placement tooltips in modes
        /// that just need informing the user about where they placed the asset.
        /// </summary>
        public required string AssetPlacementHelp { get; init; }

        /// <summary>
        /// Gets the string used as the body for the info window shown upon adding
        /// new materials to the file's palette and when toolbar presets were applied.
        /// </summary>
        public required string PaletteAddedBody { get; init; }

        /// <summary>
        /// Gets the string used as undo step name for undoing renames of views.
        /// </summary>
        public required string RenameViewUndoStepName { get; init; }

        /// <summary>
        ///Gets the string used as undo step name for undoing view creation.
        /// </summary>
        public required string CreateViewUndoStepName { get; init; }
    }
}
