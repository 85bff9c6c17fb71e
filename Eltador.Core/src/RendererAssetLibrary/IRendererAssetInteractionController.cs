/*
 * Change-notifying controller state covers the active tool, pending changes, single placement and
 * customizing. It adds a per-instance pending operation lookup and calls to place, customize,
 * delete and replace assets.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Eltador.Assets;
using Eltador.Assets.Customization;
using Eltador.Assets.Modification;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.RendererAssetLibrary
{
    public interface IRendererAssetInteractionController
        : INotifyPropertyChanged
    {
        AssetInteractionTool ActiveTool { get; }

        bool HasPendingChanges { get; }

        bool IsPlacingSingleAsset { get; }

        bool IsCustomizing { get; }

        IAssetOperation GetPendingOperation(RendererInstanceId instanceId);

        /// <summary>
        /// Placement returns the new RendererInstanceId for one definition and placeholder
        /// transformation.
        /// </summary>
        RendererInstanceId PlaceAsset(AssetPlacementDefinition definition, PlaceholderTransformation placeholderTransformation);

        /// <summary>
        /// customizations is nullable, so null can be passed for a set of instances.
        /// </summary>
        void CustomizeAssets(
            IEnumerable<RendererInstanceId> instances,
            PlacedAssetCustomizations? customizations);

        /// <summary>
        /// Batch form: each tuple pairs its own instances with their own optional customizations,
        /// all in one call.
        /// </summary>
        void CustomizeAssets(
            IEnumerable<(IEnumerable<RendererInstanceId> instances, PlacedAssetCustomizations? customizations)> values);

        void DeleteEntities(IEnumerable<RendererInstanceId> entities);

        /// <summary>
        /// Returns RendererInstanceIds for the replaced entities, in the way PlaceAsset returns one
        /// for a single placement.
        /// </summary>
        IEnumerable<RendererInstanceId> ReplaceEntities(IEnumerable<RendererInstanceId> entities, AssetPlacementDefinition definition);
    }
}
