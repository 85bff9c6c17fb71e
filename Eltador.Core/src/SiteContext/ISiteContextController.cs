/*
 * Contract for managing imported site context. It covers import with progress reporting and
 * cancellation, removal, saving and loading visibility, model outlines, and rebuilding terrain
 * from visible streets. It also offers an edit mode for translating or rotating the context.
 * Transformation edits are kept as a pending matrix, set by callers or changed by the renderer,
 * and then applied or discarded as a whole. Property changes are raised through
 * INotifyPropertyChanged.
 */
using GlmSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Gui;
using Eltador.RendererApi;
using Eltador.SiteContext.DataTypes;

namespace Eltador.SiteContext
{
    public interface ISiteContextController : INotifyPropertyChanged
    {
        IReadOnlyCollection<SiteContextMetaData> LoadedMetaData { get; }

        /// <summary>
        /// Try pattern: the out parameters are only meaningful when the method returns true.
        /// </summary>
        bool TryLoadImportParameters(out SiteContextImportParameters importParameters);

        Task ImportSiteContextAsync(SiteContextImportParameters importParameters, IProgressInfo progressInfo, CancellationToken cancellationToken);

        Task RemoveSiteContextAsync();

        SiteContextVisibility LoadVisibility();

        Task SaveVisibilityAsync(SiteContextVisibility visibility);

        Task<ICadModelOutlines> LoadModelOutlinesAsync(CancellationToken cancellationToken = default);

        void RebuildTerrain(IEnumerable<SiteContextStreetMetaData> visibleStreets);

        SiteContextInteractionTool ActiveTool { get; }

        bool IsTranslating { get; }

        GroupTranslationDirection TranslationDirection { get; set; }

        bool HasPendingTransformationChanges { get; }

        vec3 CadModelPivot { get; }

        Task EnterTransformationEditModeAsync(CancellationToken cancellationToken = default);

        void CancelOngoingTransformationOperation();

        mat4 GetEffectiveTransformation();

        void SetPendingTransformation(mat4 transformation);

        bool TrySwitchTool(SiteContextInteractionTool tool);

        /// <summary>
        /// The event argument is the changed pending matrix.
        /// </summary>
        event EventHandler<mat4>? PendingTransformationChangedByRenderer;

        Task ApplyTransformationChangesAsync();

        Task DiscardTransformationChangesAsync();

		Task<IEnumerable<SiteContextMetaData>> GetOverlappingItemsAsync();
	}
}
