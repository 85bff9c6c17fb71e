namespace Eltador.Gui.Assets
{
    /// <summary>
    /// A list view showing lazy load asset snapshots.
    /// </summary>
    public enum AssetSnapshotView
    {
        /// <summary>
        /// Shows asset snapshots of a custom asset category selected in the category panel.
        /// </summary>
        SelectedCategory,

        /// <summary>
        /// Shows favorite asset snapshots of a custom asset category selected in the category panel.
        /// </summary>
        Favorites,

        /// <summary>
        /// Shows new asset snapshots marked as new from within an upgrade context shown in the category panel.
        /// </summary>
        NewAssets
    }
}
