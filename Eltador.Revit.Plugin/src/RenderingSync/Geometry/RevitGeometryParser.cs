/*
 * Runs Revit's CustomExporter over a 3D view, using an export context from the factory, and
 * forwards the context's progress as percentages to the progress reporter. It also converts Revit
 * polymesh topology into exported faces. The static matrices convert between Revit's feet-based
 * coordinates and meters, with the axes reordered. The inverse pairs the reciprocal scale with the
 * transposed rotation, which is the inverse of a pure rotation.
 */
using System;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador.Cad.ExportedWorld;
using Eltador.Localization;
using Eltador.Revit.Plugin.DependencyInjection;
using Eltador.Revit.Plugin.Materials;
using Eltador.Revit.Plugin.Materials.Textures;
using GlmSharp;

namespace Eltador.Revit.Plugin.RenderingSync.Geometry
{
    public class RevitGeometryParser
    {
        /// <summary>
        /// A rotation built from the unit vectors X, -Z and Y.
        /// </summary>
        public static dmat3 WorldRotation { get; } = new(dvec3.UnitX, -dvec3.UnitZ, dvec3.UnitY);
        public static dmat4 WorldTransformation { get; } = dmat4.Scale(RevitConstants.FeetToMeter) * new dmat4(WorldRotation);
        public static dmat4 InverseWorldTransformation { get; } = dmat4.Scale(RevitConstants.MeterToFeet) * new dmat4(WorldRotation.Transposed);

        private readonly ExportContextFactory _exportContextFactory;
        private readonly UIApplication _application;
        private readonly ILogger _logger;

        public RevitGeometryParser(ExportContextFactory exportContextFactory, UIApplication application, ILogger logger)
        {
            _exportContextFactory = exportContextFactory;
            _application = application;
            _logger = logger;
        }

        public void Export(View3D view, ExportCache exportCache, ISynchronizedExportProgress exportProgress, CancellationToken cancellationToken)
        {
            var exportContext = _exportContextFactory.Create(view, exportCache, cancellationToken);
            exportContext.ProgressChanged += (_, args) =>
            {
                // Progress is no longer reported once cancellation has been requested.
                if (cancellationToken.IsCancellationRequested)
                    return;

                string message = string.Format(Commands.Start_Progress_View_Name, args.CurrentDocument);
                // Integer division truncates the percentage, for example 1 of 3 finished reports
                // 33.
                int percent = 100 * args.Finished / args.Total;
                exportProgress.ReportProgress(new (percent, message));
            };
            // With ShouldStopOnError false, the export continues past element errors instead of
            // aborting.
            var exporter = new CustomExporter(view.Document, exportContext) { ShouldStopOnError = false };

            using (_logger.BeginScope($"Start export of view {view.Name} in document {view.Document.Title} ...", "Export finished"))
            {
                RevitMultiVersion.ExportView(exporter, _application, view, exportContext, _logger);
                // Throwing after the export turns a cancelled run into an
                // OperationCanceledException for the caller instead of a normal return.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Each facet adds its three vertex indices in turn. Points and normals are narrowed to
        /// float vectors without scaling, while UVs are scaled from feet to meters. One-per-face
        /// normals repeat normal 0 for every point, per-facet normals leave Normals null, and an
        /// unknown distribution throws. UvsFront stays null when the mesh has no UVs.
        /// </summary>
        public static ExportedFace ParsePolymesh(PolymeshTopology mesh)
        {
            return new ExportedFace
            {
                IsLayerVisible = true,
                IsVisible = true,
                TriangleIndices = mesh.GetFacets().SelectMany(x => new[] { x.V1, x.V2, x.V3 }).ToArray(),
                Points = mesh.GetPoints().Select(x => (vec3)x.ToGlm()).ToArray(),
                Normals = mesh.DistributionOfNormals switch
                {
                    DistributionOfNormals.AtEachPoint => mesh.GetNormals().Select(x => (vec3)x.ToGlm()).ToArray(),
                    DistributionOfNormals.OnePerFace => Enumerable.Repeat<vec3>((vec3)mesh.GetNormal(0).ToGlm(), mesh.NumberOfPoints).ToArray(),
                    DistributionOfNormals.OnEachFacet => default,
                    _ => throw new ArgumentOutOfRangeException(),
                },
                UvsFront = mesh.NumberOfUVs > 0
                ? mesh.GetUVs().Select(uv => (vec2)(uv.ToGlm() * RevitConstants.FeetToMeter)).ToArray()
                : null
            };
        }
    }
}
