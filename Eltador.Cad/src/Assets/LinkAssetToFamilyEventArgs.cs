namespace Eltador.Cad.Assets
{
    /// <summary>
    /// Provides data for the <see cref="ICadAssets.LinkAssetToFamilyRequested" /> event. A handler
    /// answers by setting <see cref="SelectedFamily"/>.
    /// </summary>
    public sealed class LinkAssetToFamilyEventArgs : AsyncEventArgs
    {
        public required AssetReference AssetToLink { get; init; }
        public required FamilyWithLinkedAsset[] AvailableFamilies { get; init; }

        /// <summary>
        /// Gets or sets the family chosen to link the asset to; null when none was chosen.
        /// </summary>
        public Family SelectedFamily { get; set; }
    }
}
