/*
 * Broadcasts the asset placement lifecycle as three events: start, each placed asset, and end.
 * Every raise uses a null-conditional invoke, so with no subscribers it does nothing. Begin asks
 * the license to verify content feature availability before announcing the start.
 */
using Eltador.License;
using System;

namespace Eltador.Assets.Placement
{
	public class AssetPlacementController : IAssetPlacementController
	{
		private readonly IEltadorLicense _eltadorLicense;


		public event EventHandler<AssetPlacementEventArgs>                         AssetPlacementStarted;
		public event EventHandler<ClickTracking.AssetPlacementUserAction>          AssetPlaced;
		public event EventHandler<AssetPlacementCompletionEventArgs>               AssetPlacementEnded;


		public AssetPlacementController (IEltadorLicense eltadorLicense)
		{
			_eltadorLicense = eltadorLicense;
		}


		public void BeginAssetPlacement (AssetPlacementEventArgs e)
		{
			_eltadorLicense.VerifyContentFeatureAvailability();
			AssetPlacementStarted?.Invoke(this, e);
		}


		public void OnAssetPlaced (Guid assetId, AssetSourceType assetSource, string strategyId)
		{
			// A null strategy id is reported as "Generic".
			AssetPlaced?.Invoke(this, new ClickTracking.AssetPlacementUserAction(assetId, strategyId ?? "Generic", assetSource));
		}


		public void OnAssetPlaced (AssetPlacementEventArgs e)
		{
			// A null placement mode, or a mode whose type has no placement-type attribute such as
			// GenericPlacementMode, yields a null name and so reports "Generic".
			OnAssetPlaced(e.Definition.Id, e.AssetSource, e.PlacementMode?.PlacementName);
		}


		public void EndAssetPlacement (bool returnToAssetSelection, bool hasLeftPlacementMode)
		{
			AssetPlacementEnded?.Invoke(this, new AssetPlacementCompletionEventArgs(returnToAssetSelection, hasLeftPlacementMode));
		}
	}
}
