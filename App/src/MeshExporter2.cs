/*
 * Turns a Revit 3D view into exported geometry. ExportView attaches progress reporting to the
 * context returned by the view resolver, then runs Revit's CustomExporter over the view, which
 * calls back into that context. ToMeshData converts one polymesh from those callbacks into an
 * ExportFace with indices, points, normals and UVs. WorldTransformation combines a shared
 * feet-to-metres scale with an axis reordering.
 */
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using static GlmSharp.mat4;
using GlmSharp;

namespace App
{
    // Prepare geometry for export
    public class MeshExporter2
    {
        private readonly ViewModelResolver exporter;
        private readonly ILogger2          logger;

        public MeshExporter2(
            ViewModelResolver exporter,
            ILogger2          logger)
        {
            this.exporter = exporter;
            this.logger   = logger;
        }

        /// <summary>
        /// 0.3048 is metres per foot, so 10 internal Revit feet become 3.048 units. The matrix
        /// built from UnitX, -UnitZ and UnitY then reorders the axes with one sign flip.
        /// </summary>
        public static mat4 WorldTransformation { get; } = Scale(0.3048f) * new mat4
            (
                GlmSharp.vec3.UnitX,
                -GlmSharp.vec3.UnitZ,
                GlmSharp.vec3.UnitY
            );
        
        public void ExportView(View3D view, DecalScene materialNameProvider, ExportResult progress, CancellationToken cancellationToken)
        {
            var context = exporter.ResolveView(view, materialNameProvider, cancellationToken);
            // Progress is reported only while cancellation has not been requested, so a cancelled
            // export stops updating the progress sink.
            context.ProgressChanged += (s, e) =>
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    progress.Report(ProgressHelper.ProgressMessages.Create(e.Finished, e.Total, 10, string.Format(Resources.TaskMessages.ConvertingDocument, e.CurrentDocument)), 0);
                }
            };
            // When the view ends, this reports 100 percent and marks progress finished. A
            // cancelled run never calls Finished here.
            context.ViewEnded += (s, e) =>
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    progress.Report(ProgressHelper.ProgressMessages.Create(100, Resources.TaskMessages.AddingExportedGeometry), 0);

                    progress.Finished();
                }
            };

            //Export Revit entities
            var revitExporter = new CustomExporter(view.Document, context) { ShouldStopOnError = false };
            using (logger.Start($"Exporting geometry for 3D View '{view.Name}' in '{view.Document.Title}'", "Geometry3dToEltadorConverter"))
            {
                try
                {
                    revitExporter.Export(view);
                }
                catch (ExternalApplicationException)
                {
                    // An exception thrown inside a context callback reaches this point wrapped as
                    // ExternalApplicationException. The context keeps the captured original, and
                    // Throw rethrows it with its original stack trace. If nothing was captured,
                    // the Revit exception propagates unchanged.
                    var innerException = context.InnerException;

                    if (innerException != null)
                    {
                        // if the callback throws an exception (e.g. cancel), then the call to revitExporter.Export 
                        // will also throw an exception and the original exception will be lost - store the original
                        // and re-throw it here
                        innerException.Throw();
                    }
                    throw;
                }
            }
        }

        public static ExportFace ToMeshData(
            PolymeshTopology subMesh)
        {
            var gvm = new ExportFace()
            {
                IsLayerVisible = true,
                IsVisible      = true,
                TriangleIndices = subMesh.GetFacets().SelectMany(facet => new[] { facet.V1, facet.V2, facet.V3}).ToArray()
            };

            gvm.Points = subMesh.GetPoints().Select(XyzExtensions.ToVec3).ToArray();

            switch (subMesh.DistributionOfNormals)
            {
                case DistributionOfNormals.AtEachPoint:
                    gvm.Normals = subMesh.GetNormals().Select(XyzExtensions.ToVec3).ToArray();
                    break;
                case DistributionOfNormals.OnePerFace:
                    // The one face normal is copied once per point so Normals lines up with
                    // Points, e.g. 8 points give 8 identical normals.
                    gvm.Normals = Enumerable.Repeat(XyzExtensions.ToVec3(subMesh.GetNormal(0)), gvm.Points.Length).ToArray();
                    break;
                // Per-facet normals are not converted, so Normals stays unset for these meshes.
                case DistributionOfNormals.OnEachFacet:
                    break;
            }

            if (subMesh.NumberOfUVs > 0)
            {
                gvm.UvsFront = subMesh.GetUVs().Select(UvConverter.ToVec2).ToArray();
            }

            return gvm;
        }
    }
}
