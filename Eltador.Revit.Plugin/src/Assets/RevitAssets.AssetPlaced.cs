using Eltador.Async;
using Eltador.Cad.Assets;

namespace Eltador.Revit.Plugin.Assets;

public partial class RevitAssets
{
    /// <summary>
    /// Hands a placement of any of the three strategies on as this host's <see cref="AssetPlaced"/>; the
    /// handlers run asynchronously and what they throw is logged.
    /// </summary>
    private void OnAssetPlaced(object sender, AssetPlacedEventArgs e)
    {
        if (this.AssetPlaced != null)
        {
            this.AssetPlaced.InvokeAsync(this, e).FireAndForget(exception => this._logger.LogException(exception));
        }
    }
}
