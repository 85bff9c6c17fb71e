/*
 * Places one instance of an asset's family at a point the user picks. A canceled or failed pick
 * returns early; otherwise the family is fetched and its parameter ensured, and one transaction
 * creates the instance and writes its parametric options before AssetPlaced is raised.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Eltador.Cad.Assets;
using Eltador.Revit.Plugin.EmbeddedData;
using Eltador.Threading;
using System;
using System.Threading.Tasks;

namespace Eltador.Revit.Plugin.Assets.Placement
{
    public class SurfacePlacementStrategy : IAssetPlacementStrategy
    {
        private const string SurfacePlacementType = "Surface";
        private readonly ICadDispatcher _dispatcher;
        private readonly IEltadorAssetFamilyCreator _assetFamilyCreator;
        private readonly UIApplication _application;
        private readonly RevitUtils _revitUtils;
        private readonly AssetPlacementContext _placementContext;
        private readonly EltadorAssetManager _assetManager;
        public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

        public string DisplayName => Localization.Revit.Assets_Placement_Surface;
        public string PlacementMode => SurfacePlacementType;

        public SurfacePlacementStrategy(ICadDispatcher dispatcher, IEltadorAssetFamilyCreator assetFamilyCreator, UIApplication application,
            RevitUtils revitUtils, AssetPlacementContext placementContext, EltadorAssetManager assetManager)
        {
            _dispatcher = dispatcher;
            _assetFamilyCreator = assetFamilyCreator;
            _application = application;
            _revitUtils = revitUtils;
            _placementContext = placementContext;
            _assetManager = assetManager;
        }

        /// <summary>
        /// The placement context runs a lambda that awaits the dispatcher, which runs the
        /// synchronous PlaceAsset.
        /// </summary>
        public async Task<AssetPlacementResult> PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData)
        {
            return await _placementContext.ExecuteAsync(async () => await _dispatcher.InvokeAsync(() => PlaceAsset(asset, parametricOptionsData)));
        }

        private AssetPlacementResult PlaceAsset(PlaceableAsset asset, string parametricOptionsData)
        {
            var doc = _application.ActiveUIDocument;
            // Switching to the active graphical view first means the pick happens in a graphical
            // view.
            doc.ActiveView = doc.ActiveGraphicalView;

            PickPointResult pointResult = _revitUtils.SetWorkPlaneAndPickPoint(doc, 0);
            // Cancellation is tested before Success, so a pick that is both canceled and
            // unsuccessful is reported as canceled.
            if (pointResult.Canceled)
                return AssetPlacementResult.CreateCanceled(true);
            if (!pointResult.Success)
                return AssetPlacementResult.CreateFailed(true, Localization.Revit.Assets_Placement_UnknownPlaneError_Body);
            // Both calls run only once a usable point exists, and before the transaction opens.
            var family = _assetFamilyCreator.CreateOrGetAssetFamily(doc.Document, asset);
            _assetFamilyCreator.EnsureParametricOptionsParameterExists(family);
            using (var transaction = new SafeTransaction(doc.Document, Localization.Revit.Assets_ActivateFamily_Name))
            {
                // Revit needs a family symbol activated before instances of it are created, and
                // activation must run inside a transaction.
                if (!family.IsActive)
                {
                    family.Activate();
                }

                // Null fills the third argument, so no host or level element is given.
                FamilyInstance? instance = doc.Document.Create.NewFamilyInstance(pointResult.Point, family, null, StructuralType.NonStructural);
                _assetManager.WriteParametricOptions(instance, parametricOptionsData);
                transaction.Commit();
            }

            // Raised only after the commit, and once per call, since each call creates one
            // instance.
            AssetPlaced?.Invoke(this, new AssetPlacedEventArgs
            {
                AssetId = asset.Id,
                AssetSource = asset.AssetSource,
                Strategy = this
            });

            return AssetPlacementResult.CreateSucceeded(true);
        }
    }
}
