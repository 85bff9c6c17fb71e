/*
 * Lets the user choose a model family type from the open project documents, then links the asset
 * to that type. PlaceAssetAsync runs the whole flow through AssetPlacementContext, which allows
 * one placement at a time and turns exceptions into failed or canceled results. The list of types
 * is built on the dispatcher, SelectFamilyAsync is awaited, and the link is then written in a
 * second dispatched call. A successful link raises AssetPlaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Eltador.Cad.Assets;
using Eltador.Revit.Plugin.Documents;
using Eltador.Threading;
using Document = Autodesk.Revit.DB.Document;
using RevitLocalization = Eltador.Localization.Revit;
using Family = Eltador.Cad.Assets.Family;

namespace Eltador.Revit.Plugin.Assets.Placement;

/// <summary>
/// Links an asset to an existing model family chosen by the user, instead of placing a new
/// instance.
/// </summary>
public class LinkedFamilyPlacementStrategy : IAssetPlacementStrategy
{
    /// <summary>
    /// Receives the asset to link and every selectable type with its current link, and returns the
    /// chosen Family or null to cancel.
    /// </summary>
    public delegate Task<Family> FamilySelectionAsyncMethod(AssetReference assetToLink, FamilyWithLinkedAsset[] families);

    private const string LinkFamilyPlacementType = "LinkFamily";

    private readonly ICadDispatcher _dispatcher;
    private readonly RevitDocuments _documents;
    private readonly AssetPlacementContext _placementContext;
    private readonly IEltadorAssetFamilyCreator _assetFamilyCreator;
    private readonly EltadorAssetManager _eltadorAssetManager;

    public LinkedFamilyPlacementStrategy(
        ICadDispatcher dispatcher,
        RevitDocuments documents,
        AssetPlacementContext placementContext,
        IEltadorAssetFamilyCreator assetFamilyCreator,
        EltadorAssetManager eltadorAssetManager)
    {
        this._dispatcher = dispatcher;
        this._documents = documents;
        this._placementContext = placementContext;
        this._assetFamilyCreator = assetFamilyCreator;

        this._eltadorAssetManager = eltadorAssetManager;
    }

    public string DisplayName => RevitLocalization.Assets_Placement_LinkedFamily;
    public string PlacementMode => LinkFamilyPlacementType;
    /// <summary>
    /// Invoked without a null check, so it must be assigned before placing; otherwise the
    /// NullReferenceException becomes a failed result through the placement context.
    /// </summary>
    public FamilySelectionAsyncMethod SelectFamilyAsync { get; set; }
    public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

    public async Task<AssetPlacementResult> PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData)
    {
        return await this._placementContext.ExecuteAsync(async () =>
        {
            // Revit API reads run on the UI dispatcher; the selection dialog is awaited between
            // the two dispatched calls.
            FamilyWithLinkedAsset[] selectableFamilies = await this._dispatcher.InvokeAsync(this.GetSelectableItems, DispatchSource.External);
            var assetReference = new AssetReference
            {
                Id = asset.Id,
                AssetSource = asset.AssetSource,
            };
            // Nothing here runs on the dispatcher, so the selection can take as long as the user
            // needs without blocking Revit calls.
            Family selectedFamily = await this.SelectFamilyAsync(assetReference, selectableFamilies);
            // A plain cast, so a selected Family that is not a RevitFamily throws; a null
            // selection means the user canceled.
            var revitFamily = (RevitFamily)selectedFamily;
            if (revitFamily == null)
            {
                // A canceled selection still asks to return to the asset library, matching the
                // results the placement context creates.
                return AssetPlacementResult.CreateCanceled(true);
            }

            return await this._dispatcher.InvokeAsync(() => this.LinkAsset(asset, parametricOptionsData, revitFamily), DispatchSource.External);
        });
    }

    private AssetPlacementResult LinkAsset(PlaceableAsset asset, string parametricOptionsData, RevitFamily family)
    {
        // The family's Document must be a RevitDocument wrapper.
        Document document = ((RevitDocument)family.Document).Document;
        this._assetFamilyCreator.LinkAssetToFamily(document, asset, parametricOptionsData, family.FamilyId);
        // Raised only after LinkAssetToFamily returns, so a throwing link reports a failure and no
        // AssetPlaced event.
        this.AssetPlaced?.Invoke(this, new AssetPlacedEventArgs
        {
            AssetId = asset.Id,
            AssetSource = asset.AssetSource,
            Strategy = this,
        });
        // Success is reported from inside the dispatched call and passes unchanged through
        // ExecuteAsync.
        return AssetPlacementResult.CreateSucceeded(true);
    }

    private FamilyWithLinkedAsset[] GetSelectableItems()
    {
        var selectableFamilies = new List<FamilyWithLinkedAsset>();
        // Family documents are skipped; only project documents are offered.
        foreach (var document in this._documents.GetAllDocuments().Cast<RevitDocument>().Select(doc => doc.Document).Where(AllowAssetPlacement).ToArray())
        {
            // Drops types whose family name starts with the creator's AssetDefinitionPrefix, and
            // types outside model categories such as annotations.
            var familySymbols = new FilteredElementCollector(document)
                .OfClass(typeof(FamilySymbol))
                .Cast<FamilySymbol>()
                .Where(fs =>
                    !fs.FamilyName.StartsWith(this._assetFamilyCreator.AssetDefinitionPrefix)
                    && fs.Category.CategoryType == CategoryType.Model);
            // Items are added per document, so the final array groups types by document in the
            // order GetAllDocuments returns them.
            selectableFamilies.AddRange(CreateSelectableFamilyItems(familySymbols));
        }

        return selectableFamilies.ToArray();
    }

    private static bool AllowAssetPlacement(Document doc)
    {
        return !doc.IsFamilyDocument;
    }

    private List<FamilyWithLinkedAsset> CreateSelectableFamilyItems(IEnumerable<FamilySymbol> familySymbols)
    {
        var selectableFamilies = new List<FamilyWithLinkedAsset>();

        // Sorting is per document only. Example: family "Desk" with type "Large" is shown as "Desk
        // - Large", while a type also named "Desk" is shown as "Desk".
        foreach (FamilySymbol fs in familySymbols.OrderBy(fs => fs.FamilyName))
        {
            // Shows "Family - Type" unless the type name equals the family name.
            string displayName = fs.Name != fs.FamilyName
                ? $"{fs.FamilyName} - {fs.Name}"
                : fs.FamilyName;

            // Maps the Revit document back to its RevitDocument wrapper, which LinkAsset later
            // casts to reach the Revit Document again.
            var familyDocument = this._documents.Get(fs.Document);

            // FamilyId holds the FamilySymbol's id, so the link targets one type of the family,
            // not the family element.
            var family = new RevitFamily
            {
                FamilyId = fs.Id,
                Name = displayName,
                Document = familyDocument,
            };

            // Families already linked carry their current asset reference; unlinked ones get null.
            AssetReference linkedAsset = this._eltadorAssetManager.TryGetAssetData(fs, out var assetData)
                ? new AssetReference
                {
                    Id = assetData.AssetId,
                    AssetSource = assetData.AssetSource,
                }
                : null;

            var selectableFamily = new FamilyWithLinkedAsset
            {
                Family = family,
                LinkedAsset = linkedAsset,
            };
            selectableFamilies.Add(selectableFamily);
        }

        return selectableFamilies;
    }
}
