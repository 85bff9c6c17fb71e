/*
 * Runs a Revit custom export of a 3D view and converts polymesh output into exported faces. Export
 * builds an export context from the factory, turns its progress events into percentage reports,
 * and drives a CustomExporter over the view inside a logging scope. A failure captured by the
 * context is rethrown with its original stack, unless it is a Transform-related argument error,
 * which is only logged. The static matrices map Revit's Z-up coordinates in feet onto a Y-up world
 * in metres, and back.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Eltador.Cad.ExportedWorld;
using Eltador.Logging;
using Eltador.Revit.Plugin.Bootstrapping;
using Eltador.Revit.Plugin.ExtensionMethods;
using GlmSharp;
using XYZ = Autodesk.Revit.DB.XYZ;

namespace Eltador.Revit.Plugin.Export
{
    public class RevitGeometryParser
    {
        /// <summary>
        /// Columns map Revit X to X, Y to -Z and Z to Y, so Revit (0,1,0) becomes (0,0,-1) and up
        /// (0,0,1) becomes (0,1,0).
        /// </summary>
        public static dmat3 WorldRotation { get; } = new dmat3(dvec3.UnitX, -dvec3.UnitZ, dvec3.UnitY);

        /// <summary>
        /// Rotates, then scales by 0.3048 to turn feet into metres.
        /// </summary>
        public static dmat4 WorldTransformation { get; } = dmat4.Scale(0.3048) * new dmat4(WorldRotation);

        /// <summary>
        /// The transposed rotation is the inverse because the rotation is orthonormal, and
        /// 3.280839895013123 is 1/0.3048, turning metres back into feet.
        /// </summary>
        public static dmat4 InverseWorldTransformation { get; } = dmat4.Scale(3.280839895013123) * new dmat4(WorldRotation.Transposed);

        private readonly ExportContextFactory _exportContextFactory;
        private readonly ILogger _logger;

        public RevitGeometryParser(ExportContextFactory exportContextFactory, ILogger logger)
        {
            _exportContextFactory = exportContextFactory;
            _logger = logger;
        }

        public void Export(View3D view, ExportCache exportCache, Cad.IExportProgress exportProgress, System.Threading.CancellationToken cancellationToken)
        {
            ExportContext context = _exportContextFactory.Create(view, exportCache, cancellationToken);
            context.ProgressChanged += (sender, args) =>
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    var description = string.Format(Localization.Commands.Start_Progress_View_Name, args.CurrentDocument);
                    // Integer percentage, e.g. 150 of 600 finished gives 100*150/600 = 25.
                    var progress = 100 * args.Finished / args.Total;
                    exportProgress.ReportProgress(new Cad.ProgressInfo { Progress = progress, Description = description });
                }
            };

            // With ShouldStopOnError false, the export keeps going past element-level errors
            // instead of aborting.
            CustomExporter exporter = new CustomExporter(view.Document, context) { ShouldStopOnError = false };
            using (_logger.BeginScope($"Start export of view {view.Name} in document {view.Document.Title} ...", "Export finished"))
            {
                try
                {
                    exporter.Export(view);
                }
                catch (ExternalApplicationException)
                {
                    // Errors thrown in the context's callbacks surface as
                    // ExternalApplicationException, while the context keeps the original so it can
                    // be logged or rethrown with its own stack trace.
                    var exceptionDispatchInfo = context.InnerException;
                    if (exceptionDispatchInfo?.SourceException is Autodesk.Revit.Exceptions.ArgumentException argumentException && argumentException.StackTrace.Contains("Autodesk.Revit.DB.Transform"))
                    {
                        // Ignore. This exception occurs when attempting to call methods of the Transform struct even when the transform is just one that originated from a previous call.
                        _logger.LogException(exceptionDispatchInfo.SourceException);
                    }
                    else
                    {
                        // Rethrows the captured original if there is one; otherwise the bare throw
                        // rethrows the ExternalApplicationException.
                        exceptionDispatchInfo?.Throw();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Faceted meshes go to ParseFacetedPolymesh. Other meshes keep shared points and take
        /// triangle indices straight from the facets. Normals are per point or one repeated normal,
        /// and UVs are scaled by 0.3048 like positions.
        /// </summary>
        public static ExportedFace ParsePolymesh(PolymeshTopology mesh) => mesh.DistributionOfNormals == DistributionOfNormals.OnEachFacet ? ParseFacetedPolymesh(mesh) : new ExportedFace
        {
            IsLayerVisible = true,
            IsVisible = true,
            TriangleIndices = mesh.GetFacets().SelectMany(x => new[] { x.V1, x.V2, x.V3 }).ToArray(),
            Points = mesh.GetPoints().Select(x => (vec3)x.ToGlm()).ToArray(),
            Normals = mesh.DistributionOfNormals switch
            {
                DistributionOfNormals.AtEachPoint => mesh.GetNormals().Select(x => (vec3)x.ToGlm()).ToArray(),
                DistributionOfNormals.OnEachFacet => Enumerable.Repeat((vec3)mesh.GetNormal(0).ToGlm(), mesh.NumberOfPoints).ToArray(),
                DistributionOfNormals.OnePerFace => Enumerable.Repeat((vec3)mesh.GetNormal(0).ToGlm(), mesh.NumberOfPoints).ToArray(),
                _ => throw new System.ArgumentOutOfRangeException()
            },
            UvsFront = mesh.NumberOfUVs > 0
                ? mesh.GetUVs().Select(uv => (vec2)(uv.ToGlm() * 0.3048)).ToArray()
                : null
        };

        /// <summary>
        /// Gives every facet its own three points so each can carry that facet's normal.
        /// </summary>
        private static ExportedFace ParseFacetedPolymesh(PolymeshTopology mesh)
        {
            // Unshares vertices: flat corner k gets point corners[k] and the normal of facet k/3,
            // so a 2-facet mesh yields 6 points indexed 0 to 5.
            var points = mesh.GetPoints();
            var uvs = mesh.NumberOfUVs > 0 ? mesh.GetUVs() : null;
            var corners = mesh.GetFacets().SelectMany(x => new[] { x.V1, x.V2, x.V3 }).ToArray();
            return new ExportedFace
            {
                IsLayerVisible = true,
                IsVisible = true,
                TriangleIndices = Enumerable.Range(0, corners.Length).ToArray(),
                Points = corners.Select(i => (vec3)points[i].ToGlm()).ToArray(),
                Normals = Enumerable.Range(0, corners.Length).Select(i => (vec3)mesh.GetNormal(i / 3).ToGlm()).ToArray(),
                UvsFront = uvs != null
                    ? corners.Select(i => (vec2)(uvs[i].ToGlm() * 0.3048)).ToArray()
                    : null
            };
        }
    }
}
