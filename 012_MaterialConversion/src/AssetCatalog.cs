/*
 * Exposes an empty item list, rebuilt on each read, and raises Changed with empty arguments
 * through the shared event dispatcher.
 */
using System;
using System.Threading.Tasks;

namespace MaterialConversion
{
    public class AssetCatalog : IAssetCatalog2
    {
        public AssetCatalog()
        {
        }


        public AssetItem[] Items => new AssetItem[0];


        public event ChangedHandler Changed;


        public async Task NotifyAsync()
        {
            await EventDispatcher.InvokeAsync(Changed, this, EventArgs.Empty);
        }
    }
}
