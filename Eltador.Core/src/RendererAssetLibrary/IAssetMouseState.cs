/*
 * Tracks hover and selection of renderer instances. It offers an observable read-only selected
 * collection, a completion event, single and bulk select, deselect and clear calls, a
 * visual-effect reapply, and a selectability check.
 */
using System;
using System.Collections.Generic;

using Eltador.Collections;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.RendererAssetLibrary
{
    public interface IAssetMouseState
    {
        IReadOnlyObservableCollection<RendererInstanceId> SelectedEntities { get; }

        event EventHandler SelectionChangeCompleted;

        bool TryGetLastHoveredEntity(out RendererInstanceId lastHoveredEntity);

        void SelectEntity(RendererInstanceId id);

        void DeselectEntity(RendererInstanceId id);

        /// <summary>
        /// Bulk selection takes ModelEntityId values with one SceneEntityType shared by all of
        /// them, unlike the RendererInstanceId used by the single calls.
        /// </summary>
        void SelectMultipleEntities(IEnumerable<ModelEntityId> entityIds, SceneEntityType entityType);

        void ClearHoveredEntities();

        void ClearAllEntities();

        void ReapplyVisualEffects();

        bool IsAssetSelectable(RendererInstanceId entity);
    }
}
