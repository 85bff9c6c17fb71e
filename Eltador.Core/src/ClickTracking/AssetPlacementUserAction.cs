/*
 * Serializable user action recording the placement of an asset, tagged AssetPlacement, carrying
 * the asset's Guid, the placement mode as free text and the asset's source type.
 */
using System;
using System.Runtime.Serialization;
using Eltador.Assets;

namespace Eltador.ClickTracking
{
    [DataContract]
    public class AssetPlacementUserAction : UserAction
    {
        public override UserActionType ActionType => UserActionType.AssetPlacement;
        
        [DataMember]
        public Guid AssetId { get; private set; }
        
        [DataMember]
        public string PlacementMode { get; private set; }
        
        [DataMember]
        public AssetSourceType Source { get; private set; }

        public AssetPlacementUserAction(Guid assetId, string placementMode, AssetSourceType source)
        {
            AssetId = assetId;
            PlacementMode = placementMode;
            Source = source;
        }
    }
}
