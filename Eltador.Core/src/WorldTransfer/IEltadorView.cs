using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Renderer;
using Eltador.RendererApi;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Eltador.WorldExport;

namespace Eltador.WorldTransfer
{
    /// <summary>
    /// View interface for communicating the exported world from Cad to Eltador via live update.
    /// 
    /// The order of events is as follows:
    /// 
    /// 1. Handle a live update
    /// 2. Raise UpdateStarted event
    ///    Here, you can show a "processing" banner or something
    /// 3. Raise SendingGeometry event
    ///    Here, you can show a "uploading" banner or something
    /// 4. Enable or replace model geometry in Eltador based on the compare results
    /// 5. Raise UpdateComplete event
    ///    Here, you can clean up banners
    /// </summary>
    public interface IEltadorView : INotifyPropertyChanged
    {
        /// <summary>
        /// Order of raising: UpdateStarted, then SendingGeometry, then UpdateComplete.
        /// </summary>
        event EventHandler<WorldTransferEventArgs>? UpdateStarted;

        event EventHandler<WorldTransferEventArgs>? UpdateComplete;

        event EventHandler<WorldTransferEventArgs>? SendingGeometry;

        /// <summary>
        /// Raised once the first full transfer has completed.
        /// </summary>
        event EventHandler<WorldTransferEventArgs>? InitialUpdateCompleted;

        /// <summary>
        /// Raised when an asset download fails.
        /// </summary>
        event EventHandler<AssetDownloadFailedEventArgs>? AssetDownloadFailed;

        /// <summary>
        /// Associative dict of id-worldgraph instances
        /// </summary>
        IReadOnlyDictionary<EntityPath, SentModelInstance> Instances { get; }

        /// <summary>
        /// Cached container for quick lookup between renderer id (rendererId.ResourceId)
        /// and exported id cad specific path
        /// </summary>
        IReadOnlyDictionary<RendererInstanceId, EntityPath> RendererIdPathLookup { get; }

        /// <summary>
        /// Settable from outside, so the flag is only correct if callers set and clear it around
        /// each update.
        /// </summary>
        bool IsUpdateInProgress { get; set; }

        /// <summary>
        /// Recursively compares and updates/removes models and instances, sending the whole thing once if that doesn't work.
        /// </summary>
        void SendDiffUpdate(ExportedModelInstance root, IDictionary<ExportId, WorldGraphMaterial> materials, bool forceUpdate = false);

        /// <summary>
        /// Irreversibly clears the current model and the instances and sends a new model and instances
        /// </summary>
        void Export(ICadDocument document, ExportedModelInstance root, IDictionary<ExportId, WorldGraphMaterial> materials,
            IEltadorWorldApi worldApi);

        /// <summary>
        /// Sends a new model without taking the IEltadorWorldApi that Export takes.
        /// </summary>
        void SendNewModel(ICadDocument document, ExportedModelInstance root, IDictionary<ExportId, WorldGraphMaterial> materials);

        /// <summary>
        /// Refreshes assets identified by model keys.
        /// </summary>
        void UpdateAssets(IEnumerable<AssetModelKey> keys, Cad.Assets.AssetSourceType assetSourceType);

        /// <summary>
        /// Refreshes assets identified by their ids.
        /// </summary>
        void UpdateAssets(IEnumerable<Guid> assetIds, Cad.Assets.AssetSourceType assetSourceType);

        /// <summary>
        /// Passing null removes the section plane; the dvec4 holds the plane coefficients.
        /// </summary>
        void ApplySectionPlane(dvec4? sectionPlane);

        dvec4? GetAppliedSectionPlane();
    }
}
