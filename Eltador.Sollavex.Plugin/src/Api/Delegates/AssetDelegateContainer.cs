namespace Eltador.Sollavex.Plugin.Api.Delegates
{
    /// <summary>
    /// The asset callbacks handed to the host in one struct (IHostApi.RegisterAssetEvents); the
    /// delegates must stay referenced while registered.
    /// </summary>
    public readonly struct AssetDelegateContainer
    {
        public readonly ParameterlessEventHandler OnEndAssetPlacement;
        public readonly AssetPlacedEventHandler OnAssetPlaced;

        public AssetDelegateContainer(ParameterlessEventHandler onEndAssetPlacement, AssetPlacedEventHandler onAssetPlaced)
        {
            OnEndAssetPlacement = onEndAssetPlacement;
            OnAssetPlaced = onAssetPlaced;
        }
    }
}
