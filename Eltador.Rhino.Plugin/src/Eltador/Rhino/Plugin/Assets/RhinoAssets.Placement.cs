namespace Eltador.Rhino.Plugin.Assets
{
    using Cad.Assets;

    public partial class RhinoAssets
    {
        /// <summary>
        /// Passes a placement of either strategy on as this API's AssetPlaced.
        /// </summary>
        private void OnAssetPlaced(object sender, AssetPlacedEventArgs e)
        {
            AssetPlaced?.Invoke(this, e);
        }
    }
}
