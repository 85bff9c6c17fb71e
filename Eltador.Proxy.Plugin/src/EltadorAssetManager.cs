/*
 * Bridges Eltador's asset placement controller and the CAD host: a started placement becomes a
 * PlaceableAsset handed to the host strategy of the chosen mode, and the host's placed events go
 * back to the controller. A counter of placements in progress tells the controller whether the
 * placement now ending is the last one open.
 */
using System;
using System.Threading.Tasks;
using Eltador.Assets;
using Eltador.Assets.Placement;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Localization;
using AssetDefinition = Eltador.Assets.AssetDefinition;

namespace Eltador.Proxy.Plugin
{

	public class EltadorAssetManager
	{
	    private readonly IAssetPlacementController _placementController;
	    private readonly AssetPlacementModeAdapter _placementModeAdapter;
	    private readonly IAssetPlacementModeProvider _placementModeProvider;
	    private readonly IInteractionProvider _interactionProvider;
		private int _pendingPlacementOperations;

		public EltadorAssetManager(IAssetPlacementController placementController, AssetPlacementModeAdapter placementModeAdapter, 
			IAssetPlacementModeProvider placementModeProvider, IInteractionProvider interactionProvider,
			ILogger logger, ICadAssets cadAssets)
		{
			_placementController = placementController;
			_placementModeAdapter = placementModeAdapter;
			_placementModeProvider = placementModeProvider;
			_interactionProvider = interactionProvider;

			cadAssets.AssetPlaced += OnAssetPlaced;
			// Async void handler: the event raiser never sees its exceptions, so they are caught
			// and logged here.
			_placementController.AssetPlacementStarted += async (_, e) =>
			{
				try
				{
					await OnAssetPlacementStartedAsync(e);
				}
				catch (Exception ex)
				{
					logger.LogException(ex);
				}
			};
		}

		private async Task OnAssetPlacementStartedAsync(AssetPlacementEventArgs e)
		{
			// A null mode is replaced with the provider's default, the first host strategy, while
			// the definition, source and ParametricOptionsData are carried into the new args.
			if (e.PlacementMode == null)
			{
				e = new AssetPlacementEventArgs(e.Definition, e.AssetSource, _placementModeProvider.DefaultPlacementMode, e.ParametricOptionsData);
			}

			var placeableAsset = CreatePlaceableAsset(e.Definition, e.AssetSource);
			var placementStrategy = _placementModeAdapter.GetProxyPlacementStrategy(e.PlacementMode);
			await PlaceAssetAsync(placeableAsset, null, placementStrategy);
		}

		private void OnAssetPlaced(object sender, AssetPlacedEventArgs e)
		{
			// The two AssetSourceType enums are converted by cast in both directions, so they must
			// keep matching numeric values; a null strategy passes a null mode.
			_placementController.OnAssetPlaced(e.AssetId, (Eltador.Assets.AssetSourceType)e.AssetSource, e.Strategy?.PlacementMode);
		}

		private static PlaceableAsset CreatePlaceableAsset(AssetDefinition definition, Eltador.Assets.AssetSourceType source)
		{
		    return new PlaceableAsset
		    {
		        AssetSource = (Cad.Assets.AssetSourceType)source,
		        Id = definition.Id,
		        Name = definition.Name,
		        Points = definition.Outline.Points,
		        TriangleIndices = definition.Outline.TriangleIndices
		    };
		}

		/// <summary>
		/// Counter example: with two placements open, the first to finish takes the count from 2 to
		/// 1 and reports false, the second takes it from 1 to 0 and reports true. The decrement
		/// sits in finally, so a throwing strategy still gives back its count; the exception then
		/// propagates and EndAssetPlacement is not reached.
		/// </summary>
		private async Task PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData, IAssetPlacementStrategy placementStrategy)
		{
			System.Threading.Interlocked.Increment(ref _pendingPlacementOperations);

			bool isLastOpenAssetPlacementMode;
			AssetPlacementResult result;
			try
			{
				result = await placementStrategy.PlaceAssetAsync(asset, parametricOptionsData);
				if (result.HasFailed)
				{
					// A failed placement shows its error to the user before the placement ends;
					// the result is still passed to EndAssetPlacement.
					_interactionProvider.RequestAcknowledgment(Localization.Assets.Library_Title, Localization.Assets.Placement_Error_Body + $"\n\n{result.ErrorMessage}");
				}
			}
			finally
			{
				isLastOpenAssetPlacementMode = System.Threading.Interlocked.Decrement(ref _pendingPlacementOperations) == 0;
			}

			_placementController.EndAssetPlacement(result.ShouldReturnToAssetLibrary, isLastOpenAssetPlacementMode);
		}

	}

}
