/*
 * Carries asset operations from the renderer side into the CAD host. Each create, transform or
 * delete operation is converted to its CAD counterpart, and the batch runs on the current
 * rendering session. Operations are accepted only for the document the viewport currently renders,
 * and transformation capabilities are passed straight through from the CAD assets.
 */
using Eltador.Cad.FlatWorld;
using System;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Assets.Modification;
using Eltador.Cad.Assets;
using Eltador.Cad.Documents;
using CreateOperation = Eltador.Assets.Modification.CreateOperation;
using DeleteOperation = Eltador.Assets.Modification.DeleteOperation;

namespace Eltador.Proxy.Plugin
{
    public class ProxyAssetModificator : IAssetModificator
    {
        private readonly ICadAssets _cadAssets;
        private readonly CurrentRenderingSessionProvider _currentRenderingSessionProvider;
        private readonly ViewportContextProvider _viewportContextProvider;

        public TransformationCapabilities AssetTransformationCapabilities => _cadAssets.AssetTransformationCapabilities;

        public ProxyAssetModificator(
            ICadAssets cadAssets,
            CurrentRenderingSessionProvider currentRenderingSessionProvider,
            ViewportContextProvider viewportContextProvider)
        {
            _cadAssets = cadAssets;
            _currentRenderingSessionProvider = currentRenderingSessionProvider;
            _viewportContextProvider = viewportContextProvider;
        }

        /// <summary>
        /// The document is compared by reference with the active context's document, so a context
        /// must be set; a mismatch throws before any operation is converted.
        /// </summary>
        public async Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(ICadDocument document, IProgress<int> progress, params IAssetOperation[] operations)
        {
            var renderedDocument = _viewportContextProvider.Context.Document;
            if (document != renderedDocument)
            {
                throw new ArgumentException($"Document {document.Name} is not the rendered document", nameof(document));
            }

            // All operations are converted up front by ToArray, in their original order, so an
            // unsupported one throws before the session runs any of them.
            return await _currentRenderingSessionProvider.CurrentSession.ExecuteAssetOperationsAsync(progress, operations.Select(Convert).ToArray());
        }

        /// <summary>
        /// Each case calls the overload for its concrete type, chosen at compile time, so there is
        /// no recursion back into this method; unknown operation types throw.
        /// </summary>
        private static ICadAssetOperation Convert(IAssetOperation operation)
        {
            switch (operation)
            {
                case CreateOperation createOperation:
                    return Convert(createOperation);
                case DeleteOperation deleteOperation:
                    return Convert(deleteOperation);
                case TransformOperation transformOperation:
                    return Convert(transformOperation);
                default:
                    throw new ArgumentOutOfRangeException(nameof(operation));
            }
        }

        /// <summary>
        /// The source enum is cast by underlying value, so both AssetSourceType enums must keep
        /// matching numeric values. The outline points and triangle indices are assigned as they
        /// are.
        /// </summary>
        private static ICadAssetOperation Convert(CreateOperation createOperation)
        {
            var asset = new PlaceableAsset
            {
                AssetSource = (Cad.Assets.AssetSourceType)createOperation.Source,
                Id = createOperation.Definition.Id,
                Name = createOperation.Definition.Name,
                Points = createOperation.Definition.Outline.Points,
                TriangleIndices = createOperation.Definition.Outline.TriangleIndices
            };

            return new Cad.Assets.CreateOperation
            {
                Asset = asset,
                Transformation = createOperation.Transformation,
                ParametricOptionsData = createOperation.ParametricOptionsData
            };
        }

        /// <summary>
        /// Transforms become ModifyOperations addressed by an instance id, taken from the entity
        /// path with the same converter that builds exported worlds.
        /// </summary>
        private static ICadAssetOperation Convert(TransformOperation transformOperation)
        {
            return new ModifyOperation
            {
                AssetInstanceId = FlatWorldConverterToExportedWorld.ToInstanceId(transformOperation.EntityPath),
                Transformation = transformOperation.Transformation,
                ParametricOptionsData = transformOperation.ParametricOptionsData
            };
        }

        /// <summary>
        /// A delete needs only the instance id, derived from the entity path as for transforms.
        /// </summary>
        private static ICadAssetOperation Convert(DeleteOperation deleteOperation)
        {
            return new Cad.Assets.DeleteOperation
            {
                AssetInstanceId = FlatWorldConverterToExportedWorld.ToInstanceId(deleteOperation.EntityPath)
            };
        }
    }
}
