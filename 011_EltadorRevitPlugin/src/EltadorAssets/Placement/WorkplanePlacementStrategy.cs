using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Eltador.Assets;
using Eltador.Cad.Assets;
using Eltador.Revit.Plugin.Revit;
using Eltador.Localization;

namespace Eltador.Revit.Plugin.EltadorAssets.Placement
{
    /// <summary>
    /// Triggers a Revit-provided workplane element placement mechanism that will automatically set the entered height off ground.
    /// </summary>
    [AssetPlacementType("Workplane")]
    public class WorkplanePlacementStrategy : IAssetPlacementStrategy
    {
        /// <summary>
        /// Value updated several places to store "PlacementType" value for statistic collection (Workplane, N/A).
        /// </summary>
        private const string WorkplanePlacementType = "Workplane";

        /// <summary>
        /// Dispatcher instance for ability to interact with Revit API.
        /// </summary>
        private readonly RevitApiDispatcher _apiDispatcher;

        /// <summary>
        /// Asset family creator instance. 
        /// </summary>
        private readonly IEltadorAssetFamilyCreator _assetFamilyCreator;

        /// <summary>
        /// UI representation of the current Revit session. 
        /// </summary>
        private readonly UIApplication _application;

        /// <summary>
        /// Placement context instance.
        /// </summary>
        private readonly AssetPlacementContext _placementContext;

        /// <summary>
        /// Manager that ensures that asset or symbol has required parameter to store Parametric Options and provides the ability to change state based on live parameters in Revit. 
        /// </summary>
        private readonly EltadorAssetManager _assetManager;

        /// <inheritdoc/>
        public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

        /// <inheritdoc/>
        public string DisplayName => Localization.Revit.Assets_Placement_Workplane;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkplanePlacementStrategy"/> class.
        /// </summary>
        /// <param name="apiDispatcher">Dispatcher instance.</param>
        /// <param name="assetFamilyCreator">Asset family creator instance.</param>
        /// <param name="application">UI representation of the current Revit session.</param>
        /// <param name="placementContext">Placement context instance.</param>
        /// <param name="assetManager">Manager that ensures that asset or symbol has required parameter to store Parametric Options and provides the ability to change state based on live parameters in Revit.</param>
        public WorkplanePlacementStrategy(RevitApiDispatcher apiDispatcher,
            IEltadorAssetFamilyCreator assetFamilyCreator, UIApplication application,
            AssetPlacementContext placementContext, EltadorAssetManager assetManager)
        {
            _apiDispatcher = apiDispatcher;
            _assetFamilyCreator = assetFamilyCreator;
            _application = application;
            _placementContext = placementContext;
            _assetManager = assetManager;
        }

        /// <inheritdoc/>
        public async Task<AssetPlacementResult> PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData)
        {
            // Placement runs through the placement context first and only then on the Revit API
            // dispatcher, because Revit UI and document calls must happen on the API thread.
            return await _placementContext.ExecuteAsync(async () => await _apiDispatcher.InvokeAsync(() => PlaceAsset(asset, parametricOptionsData), DispatchSource.External));
        }

        /// <summary>
        /// Places an asset in the Revit document.
        /// </summary>
        /// <param name="asset">Represents an asset that can be placed.</param>
        /// <param name="parametricOptionsData">Serialized parametric options to write to the placed asset instance.</param>
        private AssetPlacementResult PlaceAsset(PlaceableAsset asset, string parametricOptionsData)
        {
            UIDocument activeUiDocument = _application.ActiveUIDocument;
            FamilySymbol assetFamilySymbol = _assetFamilyCreator.CreateOrGetAssetFamily(activeUiDocument.Document, asset);

            // Placement prompts need a graphical view, so a non-graphical active view, such as a
            // schedule, is swapped for the active graphical one before prompting.
            activeUiDocument.ActiveView = activeUiDocument.ActiveGraphicalView;

            var addedFamilyInstances = new List<FamilyInstance>();
            // The handler is attached just for the duration of the prompt, so it only collects
            // instances created by this placement. It is detached in the finally block, even when
            // the prompt ends by cancel or exception, so it never catches later edits.
            activeUiDocument.Document.Application.DocumentChanged += DocumentChanged;
            try
            {
                activeUiDocument.PromptForFamilyInstancePlacement(assetFamilySymbol);
            }
            finally
            {
                activeUiDocument.Document.Application.DocumentChanged -= DocumentChanged;

                // The parameter must exist on each placed symbol before the transaction below
                // writes values into it.
                foreach (FamilyInstance familyInstance in addedFamilyInstances)
                {
                    _assetFamilyCreator.EnsureParametricOptionsParameterExists(familyInstance.Symbol);
                }

                // The options are written in one transaction after the prompt. The prompt's own
                // commits have ended by then, and DocumentChanged reports after a commit, not
                // inside one.
                using var transaction = new SafeTransaction(activeUiDocument.Document, Localization.Revit.Assets_Placement_SetParameter_Name);
                foreach (FamilyInstance familyInstance in addedFamilyInstances)
                {
                    // Each instance placed in this prompt gets the same serialized options. If
                    // nothing was placed, an empty transaction is committed.
                    _assetManager.WriteParametricOptions(familyInstance, parametricOptionsData);
                }

                transaction.Commit();
            }

            // Success is reported even when the user placed nothing and cancelled the prompt.
            return AssetPlacementResult.CreateSucceeded();

            void DocumentChanged(object sender, DocumentChangedEventArgs e)
            {
                // Undo and redo also raise DocumentChanged, so only fresh commits count as
                // placements. Without this check, redoing an earlier placement would be tagged
                // again.
                if (e.Operation != UndoOperation.TransactionCommitted)
                {
                    return;
                }

                FamilyInstance[] addedInstances = e.GetAddedElementIds(new ElementClassFilter(typeof(FamilyInstance))).Select(e.GetDocument().GetElement).Cast<FamilyInstance>().ToArray();
                if (addedInstances.Length == 0)
                {
                    return;
                }

                // One prompt can commit several times, one per click, so instances build up across
                // events, and AssetPlaced fires once per commit that adds instances.
                addedFamilyInstances.AddRange(addedInstances);

                AssetPlaced?.Invoke(this, new AssetPlacedEventArgs
                {
                    AssetId = asset.Id,
                    AssetSource = asset.AssetSource,
                    StrategyId = WorkplanePlacementType
                });
            }
        }
    }
}
