/*
 * Drives Revit's CustomExporter over a 3D view and converts its geometry into Eltador types.
 * Export creates an export context and forwards its progress events as percentages. It runs the
 * export inside a logging scope and then surfaces cancellation. ParsePolymesh turns one Revit
 * polymesh into an ExportedFace. The static matrices hold the foot-to-metre scale and the Y/Z axis
 * swap between the two coordinate systems.
 */
using System;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador.Cad;
using Eltador.Cad.ExportedWorld;
using Eltador.Core;
using Eltador.Localization;
using Eltador.Revit.Plugin.DependencyInjection;
using Eltador.Revit.Plugin.Materials.Textures;
using GlmSharp;

namespace Eltador.Revit.Plugin.RenderingSync.Geometry
{
    public class RevitGeometryParser
    {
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
            var context = _exportContextFactory.Create(view, exportCache, cancellationToken);
            // Progress reports are dropped once cancellation is requested. The value is Finished
            // scaled by 100 over Total, so for example 3 of 8 documents done gives 37.
            context.ProgressChanged += (sender, args) =>
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    var progressText = string.Format(Commands.Start_Progress_View_Name, args.CurrentDocument);
                    var progressValue = 100 * args.Finished / args.Total;
                    exportProgress.ReportProgress(new ProgressInfo(progressValue, progressText));
                }
            };

            // With ShouldStopOnError false, the exporter carries on past errors instead of
            // stopping the export.
            var ce = new CustomExporter(view.Document, context) { ShouldStopOnError = false };
            using (_logger.BeginScope($"Start export of view {view.Name} in document {view.Document.Title} ...",
                       "Export finished"))
            {
                RevitMultiVersion.ExportView(ce, _application, view, context, _logger);

                // This turns a cancelled but normally returning export into an
                // OperationCanceledException for the caller.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        public static ExportedFace ParsePolymesh(PolymeshTopology mesh)
        {
            var result = new ExportedFace
            {
                IsLayerVisible = true,
                IsVisible = true,
                TriangleIndices = ParseTriangles(),
                Points = ParseVertices(),
                Normals = ParseNormals(),
                UvsFront = ParseUvs()
            };
            return result;

            int[] ParseTriangles()
            {
                // Each facet adds its three vertex indices, so n facets give an array of 3n ints.
                return mesh.GetFacets()
                    .SelectMany(x =>
                        new[]
                        {
                            x.V1,
                            x.V2,
                            x.V3,
                        })
                    .ToArray();
            }

            vec3[] ParseVertices()
            {
                // Points are narrowed from double to float vectors.
                return mesh.GetPoints().Select(x => (vec3)x.ToGlm()).ToArray();
            }
            vec3[] ParseNormals()
            {
                switch (mesh.DistributionOfNormals)
                {
                    case DistributionOfNormals.AtEachPoint:
                        return mesh.GetNormals().Select(x => (vec3)x.ToGlm()).ToArray();
                    case DistributionOfNormals.OnePerFace:
                        // The single face normal is repeated once per point, so the array matches
                        // Points in length.
                        return Enumerable.Repeat((vec3)mesh.GetNormal(0).ToGlm(), mesh.NumberOfPoints).ToArray();
                    case DistributionOfNormals.OnEachFacet:
                        return null;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

            }
            vec2[] ParseUvs()
            {
                if (mesh.NumberOfUVs > 0)
                {
                    // UVs are scaled by 0.3048, the same foot-to-metre factor used in
                    // WorldTransformation.
                    return mesh.GetUVs().Select(uv => (vec2)(uv.ToGlm() * 0.3048)).ToArray();
                }

                return null;
            }
        }

        // Y and Z is swapped between Revit and Eltador
        public static dmat3 WorldRotation { get; } = new dmat3(dvec3.UnitX, -dvec3.UnitZ, dvec3.UnitY);

        // All unit conversions and axis swapping
        public static dmat4 WorldTransformation { get; } = dmat4.Scale(0.3048) *
                                                           new dmat4(WorldRotation);

        /// <summary>
        /// 3.280839895013123 is 1/0.3048. The transposed rotation inverts the orthonormal
        /// WorldRotation, and because the scale is uniform the order of the two factors does not
        /// matter.
        /// </summary>
        public static dmat4 InverseWorldTransformation { get; } = dmat4.Scale(3.280839895013123) *
                                                                  new dmat4(WorldRotation.Transposed);
    }
}
