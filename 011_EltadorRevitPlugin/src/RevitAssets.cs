/*
 * Exposes the Revit asset placement setup to the shared CAD layer. The constructor collects three
 * placement strategies into one array and routes each strategy's AssetPlaced notification to a
 * single handler. It also gives the linked-family strategy a callback that asks event subscribers
 * to choose a family. Family selection and opening the asset library both go through awaited
 * events, so any answer a subscriber writes back is read only after its handlers finish.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Revit.Plugin.EltadorAssets.Placement;

namespace Eltador.Revit.Plugin
{
    /// <inheritdoc />
    public partial class RevitAssets : ICadAssets
    {
        /// <inheritdoc />
        public TransformationCapabilities AssetTransformationCapabilities { get; } = new()
        {
            Mirroring = true
        };

        /// <inheritdoc />
        public IAssetPlacementStrategy[] PlacementStrategies { get; }

        /// <inheritdoc cref="ICadAssets.OpenAssetLibraryRequested"/>
        public event EventHandler<AsyncEventArgs> OpenAssetLibraryRequested;

        /// <inheritdoc cref="ICadAssets.FamilySelectionRequested"/>
        public event EventHandler<FamilySelectionEventArgs> FamilySelectionRequested;

        /// <inheritdoc />
        public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of a <see cref="RevitAssets"/> object.
        /// </summary>
        /// <param name="workplanePlacementStrategy">The strategy to place on a workplane.</param>
        /// <param name="surfacePlacementStrategy">The strategy to place on a surface.</param>
        /// <param name="linkedFamilyPlacementStrategy">The strategy to place linked families.</param>
        /// <param name="logger">The logger.</param>
        public RevitAssets(WorkplanePlacementStrategy workplanePlacementStrategy, SurfacePlacementStrategy surfacePlacementStrategy, LinkedFamilyPlacementStrategy linkedFamilyPlacementStrategy, ILogger logger)
        {
            _logger = logger;

            // When the linked-family strategy needs a family choice, it calls back into this
            // class, and the choice comes from FamilySelectionRequested subscribers.
            linkedFamilyPlacementStrategy.SelectFamilyAsync = RequestSelectFamilyAsync;
            linkedFamilyPlacementStrategy.AssetPlaced += OnAssetPlaced;
            workplanePlacementStrategy.AssetPlaced += OnAssetPlaced;
            surfacePlacementStrategy.AssetPlaced += OnAssetPlaced;

            // The array holds the strategies in the order workplane, surface, then linked family.
            PlacementStrategies = new IAssetPlacementStrategy[]
            {
                workplanePlacementStrategy,
                surfacePlacementStrategy,
                linkedFamilyPlacementStrategy
            };
        }

        /// <inheritdoc />
        public async Task RequestOpenAssetLibraryAsync()
        {
            await OpenAssetLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        /// <summary>
        /// Subscribers store their choice in SelectedFamily on the shared event arguments. Whatever
        /// that property holds after the awaited invocation is returned, which may be null.
        /// </summary>
        private async Task<Family?> RequestSelectFamilyAsync(FamilyWithLinkedAsset[] families)
        {
            var eventArgs = new FamilySelectionEventArgs()
            {
                AvailableFamilies = families
            };

            await FamilySelectionRequested.InvokeAsync(this, eventArgs);
            return eventArgs.SelectedFamily;
        }
    }
}
