/*
 * Contract for showing site context in the renderer. It can send or remove the context with or
 * without a world update, highlight, hide and show items, update terrain, and report bounding box
 * and overlap queries. During interactive editing it can swap the context for a placeholder and
 * back. Mouse input arrives through RendererMouseEvent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.RendererApi;
using Eltador.SiteContext.DataTypes;
using GlmSharp;

namespace Eltador.SiteContext
{
    public interface ISiteContextVisualizer
    {
        event EventHandler<SiteContextMouseInteractionEventArgs> RendererMouseEvent;

        mat4 SiteContextTransformation { get; }

        bool IsAnySiteContextElementVisible { get; }

        /// <summary>
        /// Computes a matrix asynchronously from a target position relative to the center plus a
        /// rotation value.
        /// </summary>
        Task<mat4> GetAlignmentTransformationAsync(vec3 targetSitePositionRelativeToCenter, double rotation);

        void SendSiteContextWithWorldUpdate(SiteContextTransferArgs transferArgs);

        void SendSiteContext(SiteContextTransferArgs transferArgs);

        void RemoveSiteContextWithWorldUpdate();

        void RemoveSiteContext();

        void ResetSiteContextState();

        Task<IEnumerable<SiteContextMetaData>> GetOverlappingItemsAsync();

        void SetItemHighlights(IEnumerable<SiteContextMetaData> items, IVisualEffect effect);

        void HideItems(IEnumerable<SiteContextMetaData> items);

        void ShowItems(IEnumerable<SiteContextMetaData> items);

        void ReplaceSiteContextWithPlaceholder(CancellationToken cancellationToken = default);

        /// <summary>
        /// The transformation is optional; null passes no updated matrix.
        /// </summary>
        void ReplacePlaceholderWithSiteContext(mat4? updatedTransformation = null);

        void UpdateTerrain(IEnumerable<SiteContextTerrainSegment> terrainDelta);

        void UpdateSiteContextPlaceholderTransformation(mat4 updatedPlaceholderSiteContextTransformation);

        Task<RendererApi.BoundingBox> GetBoundingBoxAsync();

        void EnterInteractiveMode();

        void LeaveInteractiveMode();
    }
}
