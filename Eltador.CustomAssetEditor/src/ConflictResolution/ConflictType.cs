namespace Eltador.CustomAssetEditor.ConflictResolution
{
    /// <summary>
    /// The outcome of merging a category or asset with what is on disk; None means no conflict.
    /// </summary>
    public enum ConflictType
    {
        /// <summary>
        ///     Category or asset was successfully merged.
        /// </summary>
        None,
        
        /// <summary>
        ///     Conflict is due to category modification.
        /// </summary>
        CategoryModified,

        /// <summary>
        ///     Conflict is due to category deletion.
        /// </summary>
        CategoryDeleted,

        /// <summary>
        ///     Conflict is due to creation of a different category with the same name as one already present in the disk.
        /// </summary>
        CategoryDuplicate,

        /// <summary>
        ///     Conflict is due to asset deletion.
        /// </summary>
        AssetDeleted,
        
        /// <summary>
        ///     Conflict is due to asset recategorization.
        /// </summary>
        AssetRecategorized
    }
}
