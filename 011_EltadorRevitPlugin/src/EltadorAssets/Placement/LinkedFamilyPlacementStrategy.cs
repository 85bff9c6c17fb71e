/*
 * Links an asset to an existing family type that the user picks from the open project documents,
 * instead of placing a new instance. PlaceAssetAsync runs inside the shared placement context. It
 * first collects model-category family types on the Revit API dispatcher, then awaits the
 * SelectFamilyAsync callback for the user's choice, and finally dispatches LinkAsset to attach the
 * asset and raise AssetPlaced. A null choice gives a canceled result. If SelectFamilyAsync is
 * unset, invoking it throws, and the context reports that as a failure.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Eltador.Assets;
using Eltador.Cad.Assets;
using Eltador.Localization;
using Eltador.Revit.Plugin.Revit;
using Eltador.Revit.Plugin.EltadorAssets.Placement;
using static Eltador.Localization.Revit;
using Family = Eltador.Cad.Assets.Family;

namespace Eltador.Revit.Plugin.EltadorAssets.Placement
{
    [AssetPlacementType(LinkFamilyPlacementType)]
    public class LinkedFamilyPlacementStrategy : IAssetPlacementStrategy
    {
        /// <summary>
        /// This identifier is used both in the placement-type attribute and as the StrategyId of
        /// AssetPlaced events.
        /// </summary>
        private const string LinkFamilyPlacementType = "LinkFamily";
        private readonly RevitApiDispatcher _apiDispatcher;
        private readonly RevitDocuments _documents;
        private readonly AssetPlacementContext _placementContext;
        private readonly IEltadorAssetFamilyCreator _assetFamilyCreator;
        private readonly EltadorAssetManager _eltadorAssetManager;

        public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

        public string DisplayName => Assets_Placement_LinkedFamily;

        public delegate Task<Family> FamilySelectionAsyncMethod(FamilyWithLinkedAsset[] families);

        /// <summary>
        /// Receives every selectable family type together with any asset already linked to it, and
        /// returns the chosen family or null.
        /// </summary>
        public FamilySelectionAsyncMethod SelectFamilyAsync { get; set; }

        public LinkedFamilyPlacementStrategy(RevitApiDispatcher apiDispatcher, RevitDocuments documents,
            AssetPlacementContext placementContext, IEltadorAssetFamilyCreator assetFamilyCreator,
            EltadorAssetManager eltadorAssetManager)
        {
            _apiDispatcher = apiDispatcher;
            _documents = documents;
            _placementContext = placementContext;
            _assetFamilyCreator = assetFamilyCreator;
            _eltadorAssetManager = eltadorAssetManager;
        }

        public async Task<AssetPlacementResult> PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData)
        {
            return await _placementContext.ExecuteAsync(async () =>
            {
                // Reading the documents goes through the dispatcher. The selection callback is
                // awaited afterwards, outside the dispatcher.
                var selectableItems =  await _apiDispatcher.InvokeAsync(GetSelectableItems, DispatchSource.External);
                // The cast expects one of the RevitFamily objects built in
                // CreateSelectableFamilyItems. A null result passes the cast and is handled below,
                // while any other Family type throws InvalidCastException, which the context
                // reports as a failure.
                var selectedFamily = (RevitFamily)await SelectFamilyAsync(selectableItems);
                if (selectedFamily == null)
                {
                    return AssetPlacementResult.CreateCanceled(true);
                }

                return await _apiDispatcher.InvokeAsync(() => LinkAsset(asset, parametricOptionsData, selectedFamily),
                    DispatchSource.External);
            });            
        }

        private AssetPlacementResult LinkAsset(PlaceableAsset asset, string parametricOptionsData, RevitFamily family)
        {
            // The family's Document is the wrapper returned by RevitDocuments.Get, so the native
            // Revit document is unwrapped from it here.
            var document = ((RevitDocument)family.Document).Document;

            // No instance is created here. The asset is only attached to the chosen family, and
            // the event still fires with this strategy's id.
            _assetFamilyCreator.LinkAssetToFamily(document, asset, parametricOptionsData, family.FamilyId);

            AssetPlaced?.Invoke(this, new AssetPlacedEventArgs
            {
                AssetId = asset.Id,
                AssetSource = asset.AssetSource,
                StrategyId = LinkFamilyPlacementType
            });
            return AssetPlacementResult.CreateSucceeded(true);
        }

        private FamilyWithLinkedAsset[] GetSelectableItems()
        {
            var selectables = new List<FamilyWithLinkedAsset>();
            // Family documents are filtered out, so only project documents contribute family
            // types.
            var documents = _documents.GetAllDocuments().Cast<RevitDocument>()
                .Select(doc => doc.Document)
                .Where(AllowAssetPlacement)
                .ToArray();

            foreach (var document in documents)
            {
                // Keeps only types whose family name lacks the asset-definition prefix and whose
                // category is a model category, so families made for assets are not offered.
                var loadedFamilies = new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                    .Where(fs => !fs.FamilyName.StartsWith(_assetFamilyCreator.AssetDefinitionPrefix) && fs.Category.CategoryType == CategoryType.Model);
                

                selectables.AddRange(CreateSelectableFamilyItems(loadedFamilies));
            }
            
            return selectables.ToArray();
        }

        private static bool AllowAssetPlacement(Document doc)
        {
            return !doc.IsFamilyDocument;
        }

        private List<FamilyWithLinkedAsset> CreateSelectableFamilyItems(IEnumerable<FamilySymbol> familySymbols)
        {
            var selectables = new List<FamilyWithLinkedAsset>();
            // Types are sorted by family name within each document, and types of the same family
            // keep their collection order because OrderBy is stable.
            foreach (var fs in familySymbols.OrderBy(fs => fs.FamilyName))
            {
                // For example, family "Desk" with type "Large" is shown as "Desk - Large", while a
                // type named "Desk" like its family is shown as just "Desk".
                var fullName = fs.Name != fs.FamilyName ? fs.FamilyName + " - " + fs.Name : fs.FamilyName;
                var document = _documents.Get(fs.Document);
                var family = new RevitFamily
                {
                    FamilyId = fs.Id,
                    Name = fullName,
                    Document = document
                };

                // The tuple from TryGetAssetData supplies the asset id and source. Types without
                // stored asset data get a null LinkedAsset.
                AssetReference linkedAsset = _eltadorAssetManager.TryGetAssetData(fs, out var assetData) ? 
                    new AssetReference { Id = assetData.Item1, AssetSource = assetData.Item2 } : null;
                var selectable = new FamilyWithLinkedAsset
                {
                    Family = family,
                    LinkedAsset = linkedAsset
                };

                selectables.Add(selectable);
            }

            return selectables;
        }
    }
}
