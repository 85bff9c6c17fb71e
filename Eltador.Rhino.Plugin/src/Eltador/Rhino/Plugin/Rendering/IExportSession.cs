using System;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Views;
using Eltador.Rhino.Plugin.Materials;
using ViewContent = Eltador.Cad.RenderingSync.ViewContent;

namespace Eltador.Cad.Rendering
{
    /// <summary>
    /// One export of a document into the renderer: a full parse in <see cref="Initialize"/>, then diffs
    /// raised as the document changes, optionally batched in an aggregation context.
    /// </summary>
    public interface IExportSession : IDisposable
    {
        ViewContent ViewContent { get; }

        event EventHandler<Camera> CameraDiffUpdate;

        event EventHandler<ExportedWorld.ExportedWorld> ExportedWorldDiffUpdate;

        event EventHandler<SunPosition> SunPositionDiffUpdate;

        event EventHandler<SectionPlane> SectionPlaneDiffUpdate;

        void Initialize(ISynchronizedExportProgress exportProgress);

        void ReplaceMaterial(IRhinoMaterial material, Materials.Material data);

        IDisposable OpenDiffAggregationContext();
    }
}
