/*
 * Exposes the Revit asset placement strategies and passes their requests on to the rest of the
 * application through async events. The constructor points each strategy's AssetPlaced event to
 * one handler. It also gives the linked-family strategy a callback that asks listeners to pick a
 * family for an asset.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Eltador.Cad.Assets;
using Eltador.Revit.Plugin.Assets.Placement;
using Family = Eltador.Cad.Assets.Family;

namespace Eltador.Revit.Plugin.Assets;

public partial class RevitAssets : ICadAssets
{
    private readonly ILogger _logger;

    public RevitAssets(
        WorkplanePlacementStrategy workplanePlacementStrategy,
        SurfacePlacementStrategy surfacePlacementStrategy,
        LinkedFamilyPlacementStrategy linkedFamilyPlacementStrategy,
        ILogger logger)
    {
        this._logger = logger;
        // The linked-family strategy calls this back when it needs a family chosen. The answer
        // comes from the LinkAssetToFamilyRequested handlers.
        linkedFamilyPlacementStrategy.SelectFamilyAsync = this.RequestSelectFamilyAsync;

        linkedFamilyPlacementStrategy.AssetPlaced += OnAssetPlaced;
        workplanePlacementStrategy.AssetPlaced += OnAssetPlaced;
        surfacePlacementStrategy.AssetPlaced += OnAssetPlaced;

        // The strategies are listed in this order: workplane, surface, then linked family.
        this.PlacementStrategies = new IAssetPlacementStrategy[]
        {
            workplanePlacementStrategy,
            surfacePlacementStrategy,
            linkedFamilyPlacementStrategy,
        };
    }

    public event EventHandler<AsyncEventArgs> OpenAssetLibraryRequested;

    public IAssetPlacementStrategy[] PlacementStrategies { get; }

    public TransformationCapabilities AssetTransformationCapabilities { get; } = new()
    {
        Mirroring = true,
    };

    public async Task RequestOpenAssetLibraryAsync()
    {
        await this.OpenAssetLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
    }

    private async Task<Family> RequestSelectFamilyAsync(AssetReference assetToLink, FamilyWithLinkedAsset[] families)
    {
        var eventArgs = new LinkAssetToFamilyEventArgs
        {
            AssetToLink = assetToLink,
            AvailableFamilies = families,
        };

        // The handlers are awaited before the arguments are read, so the family a handler selected
        // is what gets returned.
        await this.LinkAssetToFamilyRequested.InvokeAsync(this, eventArgs);
        return eventArgs.SelectedFamily;
    }

    public event EventHandler<LinkAssetToFamilyEventArgs> LinkAssetToFamilyRequested;

    public event EventHandler<AssetPlacedEventArgs> AssetPlaced;
}
