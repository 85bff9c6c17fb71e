/*
 * Places asset instances through Revit's interactive family placement prompt, which can place
 * several before it ends. A DocumentChanged handler is attached only while the prompt runs; it
 * collects added family instances and raises AssetPlaced. Afterwards each collected instance's
 * symbol gets the parameter check, and all instances get the parametric options in one
 * transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Eltador.Cad.Assets;
using Eltador.Revit.Plugin.EmbeddedData;
using Eltador.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.Revit.Plugin.Assets.Placement
{
    public class WorkplanePlacementStrategy : IAssetPlacementStrategy
    {
        private const string WorkplanePlacementType = "Workplane";
        private readonly ICadDispatcher _dispatcher;
        private readonly IEltadorAssetFamilyCreator _assetFamilyCreator;
        private readonly UIApplication _application;
        private readonly AssetPlacementContext _placementContext;
        private readonly EltadorAssetManager _assetManager;
        public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

        public string DisplayName => Localization.Revit.Assets_Placement_Workplane;
        public string PlacementMode => WorkplanePlacementType;

        public WorkplanePlacementStrategy(ICadDispatcher dispatcher, IEltadorAssetFamilyCreator assetFamilyCreator, UIApplication application,
            AssetPlacementContext placementContext, EltadorAssetManager assetManager)
        {
            _dispatcher = dispatcher;
            _assetFamilyCreator = assetFamilyCreator;
            _application = application;
            _placementContext = placementContext;
            _assetManager = assetManager;
        }

        public async Task<AssetPlacementResult> PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData)
        {
            return await _placementContext.ExecuteAsync(async () => await _dispatcher.InvokeAsync(() => PlaceAsset(asset, parametricOptionsData)));
        }

        private AssetPlacementResult PlaceAsset(PlaceableAsset asset, string parametricOptionsData)
        {
            var doc = _application.ActiveUIDocument;
            var family = _assetFamilyCreator.CreateOrGetAssetFamily(doc.Document, asset);
            doc.ActiveView = doc.ActiveGraphicalView;
            var addedFamilyInstances = new List<FamilyInstance>();
            // Attached before the prompt so every placement the prompt commits reaches the
            // handler.
            doc.Document.Application.DocumentChanged += OnDocumentChanged;

            try
            {
                // A user cancel ends the prompt with an exception, so the cleanup and the
                // parameter writes sit in finally and run either way.
                doc.PromptForFamilyInstancePlacement(family);
            }
            finally
            {
                // Detached first so the commit of the transaction below, which also fires
                // DocumentChanged, never reaches the handler.
                doc.Document.Application.DocumentChanged -= OnDocumentChanged;
                foreach (var instance in addedFamilyInstances)
                {
                    // Called once per instance, so a symbol shared by several instances is checked
                    // repeatedly.
                    _assetFamilyCreator.EnsureParametricOptionsParameterExists(instance.Symbol);
                }

                // One transaction covers all instances and is committed even when none were
                // placed.
                using var transaction = new SafeTransaction(doc.Document, Localization.Revit.Assets_Placement_SetParameter_Name);
                foreach (var instance in addedFamilyInstances)
                {
                    _assetManager.WriteParametricOptions(instance, parametricOptionsData);
                }

                transaction.Commit();
            }
            return AssetPlacementResult.CreateSucceeded(true);

            void OnDocumentChanged(object? sender, DocumentChangedEventArgs e)
            {
                // Only commits count, so undoing or redoing a placement adds nothing and raises
                // nothing.
                if (e.Operation != UndoOperation.TransactionCommitted)
                    return;
                // Every FamilyInstance the commit adds is collected, whatever its symbol.
                var newElements = e.GetAddedElementIds(new ElementClassFilter(typeof(FamilyInstance))).Select(x => e.GetDocument().GetElement(x)).Cast<FamilyInstance>().ToArray();
                if (newElements.Length == 0)
                    return;

                addedFamilyInstances.AddRange(newElements);

                // Raised once per commit that adds instances, before their options are written: a
                // commit adding two instances raises it once.
                AssetPlaced?.Invoke(this, new AssetPlacedEventArgs
                {
                    AssetId = asset.Id,
                    AssetSource = asset.AssetSource,
                    Strategy = this
                });
            }
        }
    }
}
