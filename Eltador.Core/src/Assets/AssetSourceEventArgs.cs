/*
 * Event data naming which asset source an event concerns.
 */
using System;

namespace Eltador.Assets
{
    public class AssetSourceEventArgs : EventArgs
    {
        public AssetSourceType AssetSource { get; }

        public AssetSourceEventArgs(AssetSourceType assetSource)
        {
            AssetSource = assetSource;
        }
    }
}
