/*
 * Exposes the plugin's asset features: two placement strategies, the supported transformation
 * kinds, and events for opening the asset library or linking an asset to a family. Placement
 * events from both strategies are routed into OnAssetPlaced.
 */
namespace Eltador.Rhino.Plugin.Assets
{
    using System;
    using System.Threading.Tasks;
    using Cad.Assets;

    public partial class RhinoAssets : ICadAssets
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Declares that arbitrary matrices, mirroring and non-uniform scaling are accepted for
        /// asset transformations.
        /// </summary>
        public TransformationCapabilities AssetTransformationCapabilities { get; } = new()
        {
            ArbitraryMatrix = true, Mirroring = true, NonUniformScaling = true
        };

        public RhinoAssets(
            SurfacePlacementStrategy surfacePlacementStrategy,
            BaseplanePlacementStrategy baseplanePlacementStrategy,
            ILogger logger)
        {
            _logger = logger;
            surfacePlacementStrategy.AssetPlaced += OnAssetPlaced;
            baseplanePlacementStrategy.AssetPlaced += OnAssetPlaced;

            // Surface placement comes first, then baseplane placement.
            PlacementStrategies = new IAssetPlacementStrategy[] { surfacePlacementStrategy, baseplanePlacementStrategy };
        }

        public IAssetPlacementStrategy[] PlacementStrategies { get; }

        public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

        public async Task RequestOpenAssetLibraryAsync()
        {
            // Raises OpenAssetLibraryRequested through InvokeAsync and awaits the result.
            await OpenAssetLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        public event EventHandler<AsyncEventArgs> OpenAssetLibraryRequested;

        public event EventHandler<LinkAssetToFamilyEventArgs> LinkAssetToFamilyRequested;
    }
}
