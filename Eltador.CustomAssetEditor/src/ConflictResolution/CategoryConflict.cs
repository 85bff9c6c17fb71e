using Eltador.CustomAssetEditor.Categories;

namespace Eltador.CustomAssetEditor.ConflictResolution
{
    /// <summary>
    /// One clash between local changes and what another session saved. A struct: a search that finds no conflict
    /// gives the default value, whose Category is null.
    /// </summary>
    public struct CategoryConflict
    {
        /// <summary>
        /// The category the conflict is about: the one on disk for duplicates, modifications and recategorisations.
        /// </summary>
        public Category Category { get; set; }

        /// <summary>
        /// The local category that was merged into <see cref="Category"/> (duplicates only).
        /// </summary>
        public Category ConflictingLocalCategory { get; set; }

        /// <summary>
        /// Title of the asset, for asset conflicts.
        /// </summary>
        public string AssetName { get; set; }

        public ConflictType ConflictType { get; set; }
    }
}
