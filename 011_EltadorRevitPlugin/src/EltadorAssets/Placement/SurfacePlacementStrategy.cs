/*
 * Places a new instance of an asset's family at a point the user picks in the active view.
 * PlaceAssetAsync wraps the work in the shared placement context and runs PlaceAsset on the Revit
 * API dispatcher. PlaceAsset switches to the active graphical view and asks the user for a point.
 * It then gets or creates the asset's family type, places the instance and writes its parametric
 * options inside one transaction, and finally raises AssetPlaced. A cancel or a failed pick
 * returns early, before the family is fetched.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Eltador.Assets;
using Eltador.Cad.Assets;
using Eltador.Localization;
using Eltador.Revit.Plugin.Revit;
using static Eltador.Localization.Revit;

namespace Eltador.Revit.Plugin.EltadorAssets.Placement
{
    [AssetPlacementType(SurfacePlacementType)]
   public  class SurfacePlacementStrategy : IAssetPlacementStrategy
    {
        /// <summary>
        /// This identifier is shared by the placement-type attribute and the StrategyId of
        /// AssetPlaced.
        /// </summary>
        private const string SurfacePlacementType = "Surface";
        private readonly RevitApiDispatcher _apiDispatcher;
        private readonly IEltadorAssetFamilyCreator _assetFamilyCreator;
        private readonly UIApplication _application;
        private readonly RevitUtils _revitUtils;
        private readonly AssetPlacementContext _placementContext;
        private readonly EltadorAssetManager _assetManager;

        public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

        public string DisplayName => Assets_Placement_Surface;

        public SurfacePlacementStrategy(RevitApiDispatcher apiDispatcher,
            IEltadorAssetFamilyCreator assetFamilyCreator, UIApplication application, RevitUtils revitUtils,
            AssetPlacementContext placementContext, EltadorAssetManager assetManager)
        {
            _apiDispatcher = apiDispatcher;
            _assetFamilyCreator = assetFamilyCreator;
            _application = application;
            _revitUtils = revitUtils;
            _placementContext = placementContext;
            _assetManager = assetManager;
        }


        public async Task<AssetPlacementResult> PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData)
        {
            return await _placementContext.ExecuteAsync(async () => await _apiDispatcher.InvokeAsync(
                () => PlaceAsset(asset, parametricOptionsData), DispatchSource.External));
        }

        private AssetPlacementResult PlaceAsset(PlaceableAsset asset, string parametricOptionsData)
        {
            UIDocument document = _application.ActiveUIDocument;
            // The active graphical view is made the active view first, so the point pick takes
            // place in a view that shows geometry.
            document.ActiveView = document.ActiveGraphicalView;
            var pickPointResult = _revitUtils.SetWorkPlaneAndPickPoint(document, 0f);
            // Canceled is checked before Success, so a user cancel is not reported as an
            // unknown-plane error.
            if (pickPointResult.Canceled)
            {
                return AssetPlacementResult.CreateCanceled(true);
            }

            if (!pickPointResult.Success)
            {
                return AssetPlacementResult.CreateFailed(true, Assets_Placement_UnknownPlaneError_Body);
            }

            // The family type and its parametric-options parameter are prepared by the creator
            // before the transaction below is opened.
            FamilySymbol symbol = _assetFamilyCreator.CreateOrGetAssetFamily(document.Document, asset);
            _assetFamilyCreator.EnsureParametricOptionsParameterExists(symbol);

            using (var transaction = new SafeTransaction(document.Document, Assets_ActivateFamily_Name))
            {
                // An inactive family type has to be activated before instances of it can be
                // placed.
                if (!symbol.IsActive)
                {
                    symbol.Activate();
                }

                var instance = document.Document.Create.NewFamilyInstance(pickPointResult.Point, symbol, null,
                    StructuralType.NonStructural);
                // The options are written in the same transaction as the instance, so one commit
                // stores the instance and its options together.
                _assetManager.WriteParametricOptions(instance, parametricOptionsData);
                transaction.Commit();
            }

            // This is raised only after the commit. An exception thrown earlier reaches the
            // placement context, and no event fires.
            AssetPlaced?.Invoke(this, new AssetPlacedEventArgs
            {
                AssetId = asset.Id, AssetSource = asset.AssetSource,
                StrategyId = SurfacePlacementType
            });
            return AssetPlacementResult.CreateSucceeded(true);
        }
    }
}
