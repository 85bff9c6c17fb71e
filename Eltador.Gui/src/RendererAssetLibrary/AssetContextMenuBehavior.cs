/*
 * Drives the context menu for placed assets in the renderer. GetAssetContextAsync turns the last
 * hovered instance into an (instance id, placement definition) pair, and the Can* checks take that
 * pair. Every check goes through CanExecuteSelectionCommands, which needs a non-null definition,
 * the Selection tool to be active and the hovered instance to be selectable. Selecting and
 * deleting both read or change the selection held by the mouse state. Deletion goes on to the
 * interaction controller.
 */
using Eltador.Renderer;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.Gui.RendererAssetLibrary
{
    public sealed class AssetContextMenuBehavior : ObservableObject, IAssetContextMenuBehavior
    {
        private readonly Eltador.RendererAssetLibrary.IAssetMouseState _assetMouseState;
        private readonly IRendererAssetWorldState _rendererAssetWorldState;
        private readonly Eltador.RendererAssetLibrary.IRendererAssetInteractionController _rendererAssetInteractionController;
        private readonly Eltador.RendererAssetLibrary.IAssetPlacementDefinitionProvider _assetPlacementDefinitionProvider;

        public AssetContextMenuBehavior(
            Eltador.RendererAssetLibrary.IAssetMouseState assetMouseState,
            IRendererAssetWorldState rendererAssetWorldState,
            Eltador.RendererAssetLibrary.IRendererAssetInteractionController rendererAssetInteractionController,
            Eltador.RendererAssetLibrary.IAssetPlacementDefinitionProvider assetPlacementDefinitionProvider)
        {
            _assetMouseState = assetMouseState;
            _rendererAssetWorldState = rendererAssetWorldState;
            _rendererAssetInteractionController = rendererAssetInteractionController;
            _assetPlacementDefinitionProvider = assetPlacementDefinitionProvider;
        }

        public async Task<(RendererInstanceId instanceId, Eltador.RendererAssetLibrary.AssetPlacementDefinition asset)> GetAssetContextAsync()
        {
            // When nothing has been hovered, the result is a default id paired with a null
            // definition. Because of the null-definition test, every Can* check then returns
            // false.
            if (_assetMouseState.TryGetLastHoveredEntity(out var instanceId))
            {
                var assetData = await _assetPlacementDefinitionProvider.GetAssetDefinitionAsync(instanceId);
                return (instanceId, assetData);
            }

            return (default, null);
        }

        public bool CanExecuteSelectionCommands(RendererInstanceId instanceId, Eltador.RendererAssetLibrary.AssetPlacementDefinition assetContext) =>
            assetContext != null
            && _rendererAssetInteractionController.ActiveTool == Eltador.RendererAssetLibrary.AssetInteractionTool.Selection
            && _assetMouseState.IsAssetSelectable(instanceId);

        public bool CanSelectMatchingInstances(RendererInstanceId instanceId, Eltador.RendererAssetLibrary.AssetPlacementDefinition asset)
        {
            if (!CanExecuteSelectionCommands(instanceId, asset))
            {
                return false;
            }

            // With exactly one entity selected, the command is offered whatever that entity's
            // variant is. With more, all of them must share the menu asset's variant id. For
            // example, two selected entities of variant A with a menu asset of A gives true; if
            // one of them is variant B, it gives false.
            switch (_assetMouseState.SelectedEntities.Count)
            {
                case 0:
                    return false;
                case 1:
                    return true;
                default:
                    return _assetMouseState.SelectedEntities.All(entity => _rendererAssetWorldState.GetVariantId(entity) == asset.VariantId);
            }
        }

        public void SelectMatchingInstances(Eltador.RendererAssetLibrary.AssetPlacementDefinition asset)
        {
            if (asset == null)
            {
                throw new ArgumentNullException(nameof(asset));
            }

            // The definition is converted to a model key, whose variant id and source are used to
            // look up the loaded geometry models and the placeholder model.
            var assetModelKey = (AssetModelKey)asset;

            if (_rendererAssetWorldState.TryGetModels(assetModelKey.VariantId, assetModelKey.Source, out var models))
            {
                // Geometry instances from every model of the variant are collected into one list,
                // so they are passed in a single SelectMultipleEntities call rather than one call
                // per model.
                var entitiesToSelect = new System.Collections.Generic.List<Eltador.RendererApi.ModelEntityId>();

                foreach (var model in models)
                {
                    var modelEntities = _rendererAssetWorldState
                        .GetInstanceIds((uint)model.ModelId, Eltador.RendererApi.SceneEntityType.GEOMETRY)
                        .Select(instanceId => new Eltador.RendererApi.ModelEntityId((uint)model.ModelId, instanceId));

                    entitiesToSelect.AddRange(modelEntities);
                }

                _assetMouseState.SelectMultipleEntities(entitiesToSelect, Eltador.RendererApi.SceneEntityType.GEOMETRY);
            }

            // Placeholder instances are selected in a separate call with their own entity type.
            // This runs even when no geometry models were found, so an asset shown only as a
            // placeholder is still selected.
            if (_rendererAssetWorldState.TryGetPlaceholderModel(assetModelKey, out var placeholderModel))
            {
                var placeholderInstanceIds = _rendererAssetWorldState
                    .GetInstanceIds(placeholderModel.Id, Eltador.RendererApi.SceneEntityType.PLACEHOLDER)
                    .Select(instanceId => new Eltador.RendererApi.ModelEntityId(placeholderModel.Id, instanceId));
                _assetMouseState.SelectMultipleEntities(placeholderInstanceIds, Eltador.RendererApi.SceneEntityType.PLACEHOLDER);
            }
        }

        public bool CanDeleteSelectedAssets(RendererInstanceId instanceId, Eltador.RendererAssetLibrary.AssetPlacementDefinition asset) =>
            CanExecuteSelectionCommands(instanceId, asset)
            && _assetMouseState.SelectedEntities.Count > 0;

        public void DeleteSelectedAssets()
        {
            if (_assetMouseState.SelectedEntities.Count > 0)
            {
                // The ids are copied into an array before ClearAllEntities runs. This way the list
                // passed to DeleteEntities does not depend on the selection collection after it
                // has been cleared.
                var entitiesToDelete = _assetMouseState.SelectedEntities.ToArray();
                _assetMouseState.ClearAllEntities();
                _rendererAssetInteractionController.DeleteEntities(entitiesToDelete);
            }
        }
    }
}
