/*
 * Runs a Revit custom export of a 3D view through a placer obtained from the dependency resolver,
 * forwards the placer's progress events as percentage reports, and converts Revit polymesh
 * topology into mesh data. The static constructor builds a world transform that turns Revit's Z-up
 * feet into Y-up meters, plus its inverse, and binds a CustomExporter method found by reflection
 * into a reusable delegate. If that method is missing, type initialization fails. Errors raised
 * inside the placer arrive as an external application exception, and the placer's captured inner
 * exception is rethrown unless it is an argument exception whose stack trace matches a stored
 * marker, which is logged as a warning instead.
 */
using Autodesk.Revit.DB;
using Eltador.Localization;
using GlmSharp;
using System;
using System.Linq;
using System.Threading;

namespace MaterialConversion
{
    public class SceneExporter
    {
        private readonly DependencyResolver dependencyResolver;
        private readonly Logger logger;
        private static readonly Action<CustomExporter, View3D> doMethod;
        private static readonly dmat3 worldRotation;

        static SceneExporter()
        {
            // Columns X, -Z, Y send input z to output y and input y to output -z, so a Z-up point
            // (0, 0, 1) becomes (0, 1, 0).
            worldRotation = new dmat3(dvec3.UnitX, -dvec3.UnitZ, dvec3.UnitY);
            // 0.3048 meters per foot; the scale is uniform, so its order relative to the rotation
            // does not matter. A point 10 feet up ends at y = 3.048.
            WorldTransformation = dmat4.Scale(0.3048) * new dmat4(WorldRotation);
            // 3.2808... is 1 / 0.3048, and the rotation is orthonormal, so its transpose is its
            // inverse.
            InverseWorldTransformation = dmat4.Scale(3.280839895013123)  * new dmat4(WorldRotation.Transposed);
            // Looks up a single-parameter overload taking a View3D by a stored name and turns it
            // into a delegate once for all exports.
            var method = typeof(CustomExporter).GetMethod(StringResources.ReadString(14639), new[] { typeof(View3D) });
            if (method == null) throw new MissingMethodException(typeof(CustomExporter).FullName, StringResources.ReadString(14639));
            doMethod = (Action<CustomExporter, View3D>)method.CreateDelegate(typeof(Action<CustomExporter, View3D>));
        }

        public SceneExporter(DependencyResolver dependencyResolver, Logger logger)
        {
            this.dependencyResolver = dependencyResolver;
            this.logger = logger;
        }

        public static dmat3 WorldRotation { get => worldRotation; }

        public static dmat4 WorldTransformation { get; }

        public static dmat4 InverseWorldTransformation { get; }

        public void ExportScene(View3D view3D, PaintingDocument document, IViewRequest progressSink, CancellationToken cancellationToken)
        {
            var placer = dependencyResolver.ResolvePlacer(view3D, document, cancellationToken);

            EventHandler<ProgressTracker.ProgressEventArgs> handler = (o, args) =>
            {
                // After cancellation, reports are dropped rather than passed to the sink.
                if (!cancellationToken.IsCancellationRequested)
                {
                    string description = string.Format(Commands.Start_Progress_Scene_Name, args.CurrentDocument);
                    // Integer percentage, e.g. Finished 550 of Total 1100 gives 50.
                    int progress = 100 * args.Finished / args.Total;
                    progressSink.ReportProgress(new ProgressReport { Progress = progress, Description = description });
                }
            };

            placer.ProgressChanged += handler;
            // With ShouldStopOnError false, Revit keeps exporting past per-element errors instead
            // of aborting.
            var customExporter = new CustomExporter(view3D.Document, placer){ShouldStopOnError = false};
        
            using (logger.StartTimedLogger(StringResources.ReadString(14474) + view3D.Name + StringResources.ReadString(14517) + view3D.Document.Title + StringResources.ReadString(14544), StringResources.ReadString(14553)))
            {
                try
                {
                    doMethod(customExporter, view3D);
                }
                catch (Autodesk.Revit.Exceptions.ExternalApplicationException)
                {
                    var innerException = placer.InnerException;
                    if (innerException?.SourceException is Autodesk.Revit.Exceptions.ArgumentException argumentException)
                    {
                        if(argumentException.StackTrace.Contains(StringResources.ReadString(14584)))
                        {
                            Log2.LogWarning(logger, innerException.SourceException);
                            // Returning here treats the export as finished after logging the
                            // warning.
                            return;
                        }
                    }

                    // Rethrows the placer's captured exception with its original stack. When none
                    // was captured, the Revit exception is rethrown.
                    innerException?.Throw();
                    throw;
                }
            }
        }

        public static MeshData BuildMesh(PolymeshTopology revitMesh)
        {
            MeshData mesh = new MeshData
            {
                IsLayerVisible = true,
                IsVisible = true
            };
            // Each facet contributes its three vertex indices in order, so two facets yield six
            // indices into Points.
            mesh.TriangleIndices = revitMesh.GetFacets().SelectMany(x => new[] { x.V1, x.V2, x.V3 }).ToArray();
            mesh.Points = revitMesh.GetPoints().Select(x => (vec3)VectorConverter.Convert(x)).ToArray();

            switch (revitMesh.DistributionOfNormals)
            {
                case DistributionOfNormals.AtEachPoint:
                    // Per-point normals line up index for index with Points.
                    mesh.Normals = revitMesh.GetNormals().Select(x => (vec3)VectorConverter.Convert(x)).ToArray();
                    break;
                case DistributionOfNormals.OnEachFacet:
                    // Per-facet normals cannot be stored on shared points, so none are set and
                    // each facet keeps its own orientation.
                    break;
                // Normals are also left unset for a single mesh-wide normal.
                case DistributionOfNormals.OncePerMesh:
                    break;
            }

            // UVs are copied only when present, so UvsFront stays unset for untextured meshes.
            if (revitMesh.NumberOfUVs > 0)
            {
                mesh.UvsFront = revitMesh.GetUVs().Select(x => UvConverter.Convert(x)).ToArray();
            }
            return mesh;
        }
    }
}
