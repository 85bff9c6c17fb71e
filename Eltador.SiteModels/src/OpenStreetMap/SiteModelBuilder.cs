/*
 * Turns building, landmark and street outlines into 3D meshes laid over a triangulated elevation
 * model, and adds ground meshes for the terrain triangles. Street areas are cut into pieces along
 * the terrain triangles their outline crosses. Enumerating those pieces records, in two concurrent
 * dictionaries, which street covers which triangle. BuildElevationMeshDelta reads those
 * dictionaries to emit, for each affected triangle, ground with the visible streets cut out plus a
 * slightly lowered, flipped copy of the whole triangle. Build3dModel may run once per instance: it
 * fills the dictionaries through its street meshes and then builds the terrain, while later delta
 * calls rebuild only triangles touched by streets whose visibility changed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Eltador.SiteModels.Elevation;
using EarcutNet;
using GeoAPI.Geometries;
using GlmSharp;
using NetTopologySuite.Geometries;
using Eltador.Base.Extensions;
using Eltador.SiteModels.DataTypes;
using NetTopologySuite.Operation.Buffer;
using Polygon = NetTopologySuite.Geometries.Polygon;
using static System.Linq.Enumerable;

namespace Eltador.SiteModels.OpenStreetMap
{
    public class SiteModelBuilder
    {
        /// <summary>
        /// Visible street set from the previous BuildElevationMeshDelta call; it stays null until
        /// the first call, and that null makes the first call rebuild every terrain triangle.
        /// </summary>
        private ISet<SiteModelStreetMetaData> visibleStreetMeta;
        /// <summary>
        /// Set once the intersection dictionaries have been filled, either by Build3dModel or by
        /// EnsureHasStreetIntersectionData; BuildElevationMeshDelta throws before that.
        /// </summary>
        private bool isStreetIntersectionDataComputed;

        private readonly ElevationData elevationData;
        private readonly IGeometry bounds;

        /// <summary>
        /// In the code shown this serves only as a one-shot flag, which Build3dModel swaps from 0
        /// to 1 atomically.
        /// </summary>
        private int terrainTriangleIndex;

        /// <summary>
        /// Maps each geometry object, compared by reference, to its vertex list with heights; an
        /// entry goes away with its key, so the cache does not keep geometries alive.
        /// </summary>
        private readonly
            ConditionalWeakTable<IGeometry, List<dvec3>> coordinatesMemoizationTable =
                new ConditionalWeakTable<IGeometry, List<dvec3>>();

        private readonly object coordinatesMemoizationTableLock = new object();

        /// <summary>
        /// For each terrain triangle, every street piece overlapping it, stored with the street
        /// part's whole area rather than the piece, so all visible streets on a triangle can be
        /// unioned and cut out.
        /// </summary>
        private readonly ConcurrentDictionary<TerrainTriangle, StreetGeometry[]>
            streetIntersectionData = new ConcurrentDictionary<TerrainTriangle, StreetGeometry[]>();

        /// <summary>
        /// Reverse lookup from a street to the triangles it overlaps, used to pick the triangles to
        /// rebuild when that street's visibility changes.
        /// </summary>
        private readonly ConcurrentDictionary<SiteModelStreetMetaData, TerrainTriangle[]>
            streetIntersectionReverseData = new ConcurrentDictionary<SiteModelStreetMetaData, TerrainTriangle[]>();

        /// <summary>
        /// Equality and hash use only TriangleIndex, so dictionary entries for one triangle merge
        /// even though each split creates a new instance with its own Geometry.
        /// </summary>
        private struct TerrainTriangle
        {
            public Polygon Geometry { get; set; }
            public int TriangleIndex { get; set; }

            public override int GetHashCode()
            {
                return TriangleIndex;
            }

            public override bool Equals(object obj)
            {
                if (obj is TerrainTriangle pair)
                {
                    return pair.TriangleIndex == TriangleIndex;
                }

                return false;
            }
        }

        private struct StreetGeometry
        {
            public SiteModelStreetMetaData  Metadata  { get; set; }
            public IGeometry                FullStreetGeometry { get; set; }
        }
        private readonly object isStreetIntersectionDataComputedLock = new object();

        /// <summary>
        /// Converting the box once lets streets and terrain triangles be clipped against the same
        /// polygon.
        /// </summary>
        public SiteModelBuilder(ElevationData elevationData, BoundingBox bounds)
        {
            this.elevationData = elevationData;
            this.bounds = bounds.GetPolygon();
        }

        /// <summary>
        /// The hidden full-triangle ground is lowered by this amount so it lies just beneath the
        /// visible ground and street meshes instead of in the same plane.
        /// </summary>
        private static readonly dvec3 streetOffset = new dvec3(0, 0, -0.001);

        public SiteModel3dData[] Build3dModel(List<SiteModelPseudo3dData> pseudo3dData)
        {
            // A second call, whether concurrent or later, finds 1 and throws, so Build3dModel
            // splits streets at most once; splitting again would append duplicate entries to the
            // dictionaries.
            if (Interlocked.CompareExchange(ref terrainTriangleIndex, 1, 0) != 0)
                throw new InvalidOperationException("SiteModelBuilder instances can only build one model");

            // Building a street part enumerates its split pieces, which fills the intersection
            // dictionaries as a side effect. PLINQ without AsOrdered does not keep the input
            // order, and parts that produced no mesh are dropped.
            var meshes = pseudo3dData.AsParallel()
                                     .Select(x => Build3dModelPart(x))
                                     .Where(x => x.Meshes.Any())
                                     .ToList();

            // Only streets that produced a mesh count as visible for the first terrain pass.
            var metaData = new HashSet<SiteModelStreetMetaData>(meshes.Select(x => x.MetaData)
                                                                      .OfType<SiteModelStreetMetaData>());
            // The parallel pass above has already filled the intersection data, so the delta call
            // below passes its check.
            isStreetIntersectionDataComputed = true;

            // Without elevation data there are no triangles and splitting recorded nothing, so no
            // terrain segments are added.
            if (!elevationData.IsEmpty)
            {
                meshes.AddRange(BuildElevationMeshDelta(metaData));
            }

            return meshes.ToArray();
        }

        public void EnsureHasStreetIntersectionData(IEnumerable<SiteModelStreetData> allStreets)
        {
            // Concurrent callers wait on the lock and then see the flag; a second enumeration
            // would append every piece to the intersection arrays again.
            lock (isStreetIntersectionDataComputedLock)
            {
                if (isStreetIntersectionDataComputed)
                    return;

                foreach (var (area, material) in allStreets.SelectMany(x => GetGeometry(x)))
                {
                    // Enumerating the street geometry fills the intersection data
                }

                isStreetIntersectionDataComputed = true;
            }
        }

        /// <summary>
        ///   Generates the ground meshes of the terrain triangles touched by streets whose visibility changed
        ///   since the last call, or of all terrain triangles on the first call
        /// </summary>
        public SiteModelTerrainSegment[] BuildElevationMeshDelta(
            ISet<SiteModelStreetMetaData> visibleStreets)
        {
            // Only the flag read is locked; the rest of the method works on the concurrent
            // dictionaries without it.
            lock (isStreetIntersectionDataComputedLock)
            {
                if (!isStreetIntersectionDataComputed)
                    throw new InvalidOperationException(
                        "Generation of terrain data requires running this method first");
            }

            var result = new ConcurrentBag<SiteModelTerrainSegment>();

            // Triangle keys are offsets of a triangle's first corner in
            // elevationData.TriangleIndices, matching how IntersectWithTriangle reads i, i+1 and
            // i+2.
            var changedTriangles = Triangles(visibleStreets);

            HashSet<int> Triangles(ISet<SiteModelStreetMetaData> streets)
            {
                if (visibleStreetMeta == null)
                {
                    // On the first call every triangle is included; for example, a TriangleIndices
                    // array of length 9 gives offsets 0, 3 and 6.
                    return new HashSet<int>(Range(0, this.elevationData.TriangleIndices.Length / 3)
                                           .Select(i => i * 3));
                }

                // The symmetric difference keeps the streets that turned visible or hidden since
                // the last call; a street that is in both sets or in neither changes nothing.
                var changedStreets = new HashSet<SiteModelStreetMetaData>(streets);
                changedStreets.SymmetricExceptWith(visibleStreetMeta);

                // A changed street that never overlapped a triangle has no reverse entry and adds
                // nothing.
                return new HashSet<int>(streetIntersectionReverseData
                                       .Where(kvp => changedStreets.Contains(kvp.Key))
                                       .SelectMany(kvp => kvp.Value)
                                       .Select(x => x.TriangleIndex));
            }

            // Returns without a segment when none of the triangle's streets is visible, because
            // the loop over triangles without visible streets has already emitted plain ground for
            // it.
            void ComputeGeometryInformation(KeyValuePair<TerrainTriangle, StreetGeometry[]> kvp)
            {
                var data = kvp.Value;
                var relevant = data.Where(x => visibleStreets.Contains(x.Metadata));

                if (!relevant.Any())
                    return;

                // The whole triangle goes in first, flipped and lowered by streetOffset, so the
                // segment has a mesh even when the cut-out below throws or leaves nothing.
                var meshes = new List<SiteModelMesh>
                {
                    BuildReversedElevationMesh(kvp.Key.Geometry, new SiteModelHiddenGroundMaterial(), streetOffset)
                };

                try
                {
                    // The stored areas can reach past this triangle, so they are unioned first;
                    // the difference then keeps only the part of this triangle not covered by any
                    // visible street.
                    var intersect = relevant.Select(x => x.FullStreetGeometry)
                                            .Aggregate((a, b) => a.Union(b));
                    var difference = kvp.Key.Geometry.Difference(intersect);

                    // A triangle fully covered by streets leaves an empty difference, and then
                    // only the hidden mesh remains.
                    if (difference.IsValid && !difference.IsEmpty)
                    {
                        meshes.Add(BuildElevationMesh(difference, new SiteModelGroundMaterial(), new dvec3()));
                    }
                }
                catch
                {
                    // Intersect fails? Ignore.
                }

                result.Add(new SiteModelTerrainSegment
                {
                    Meshes = meshes.ToArray(),
                    ElevationTriangleIndex = kvp.Key.TriangleIndex
                });
            }

            // A visible street that never intersected a terrain triangle adds none.
            var streetTriangles = visibleStreets.SelectMany(
                x => (streetIntersectionReverseData.TryGetValue(x, out var triangles) ? triangles : new TerrainTriangle[0]).Select(t => t.TriangleIndex));

            // Triangles touched by no visible street get plain ground clipped to the bounds; a
            // triangle whose clip is empty is skipped.
            foreach (var terrain in changedTriangles.Except(streetTriangles))
            {
                var geometry = IntersectWithTriangle(terrain);
                if (geometry.IsEmpty)
                    continue;

                result.Add(new SiteModelTerrainSegment
                {
                    Meshes = new[]
                    {
                        BuildElevationMesh(geometry, new SiteModelGroundMaterial())
                    },
                    ElevationTriangleIndex = terrain
                });
            }

            // Street-covered triangles are rebuilt in parallel, each adding to the concurrent bag,
            // so the order of the returned segments is not defined.
            Parallel.ForEach(streetIntersectionData.Where(kvp => changedTriangles.Contains(kvp.Key.TriangleIndex)),
                             ComputeGeometryInformation);

            // Stored only after the segments are built, this set becomes the baseline for the next
            // delta.
            visibleStreetMeta = new HashSet<SiteModelStreetMetaData>(visibleStreets);

            return result.ToArray();
        }

        private SiteModelMesh BuildElevationMesh(IGeometry geometry, SiteModelMaterial material,
                                                 dvec3 offset = default(dvec3))
        {
            // ToPolygons drops parts that are not areas, so lines or points yield no vertices.
            var polygons = ToPolygons(geometry);

            // Vertices come from Coordinates in the same ring order that GetTriangleIndices uses,
            // which keeps points and indices aligned; the offset is added after the heights are
            // set.
            return new SiteModelMesh
            {
                Points = polygons.Select(x => Coordinates(x))
                                 .SelectMany(x => x)
                                 .Select(x => x + offset)
                                 .ToArray(),
                TriangleIndices = GetPolygonTriangleIndices(polygons),
                Material = material
            };
        }

        private SiteModelMesh BuildReversedElevationMesh(IGeometry geometry, SiteModelMaterial material,
                                                         dvec3 offset = default(dvec3))
        {
            var mesh = BuildElevationMesh(geometry, material, offset);
            // Reversing the flat index list reverses each triangle's corner order, which flips its
            // facing; for example, 0,1,2,2,3,0 becomes 0,3,2,2,1,0.
            return mesh with { TriangleIndices = mesh.TriangleIndices.Reverse().ToArray() };
        }

        private int[] GetPolygonTriangleIndices(IEnumerable<Polygon> polygons)
        {
            var indexOffset = 0;

            // Earcut numbers each polygon's vertices from 0, so each polygon's indices are shifted
            // by the vertex count of the polygons before it; with 4 and 5 vertices, the second
            // polygon's index 0 becomes 4. The captured counter relies on SelectMany running once
            // and in order.
            return polygons.SelectMany(
                               polygon =>
                               {
                                   var indices = GetTriangleIndices(polygon)
                                                .Select(i => i + indexOffset)
                                                .ToList();
                                   indexOffset += Coordinates(polygon).Count;
                                   return indices;
                               })
                           .ToArray();
        }

        /// <summary>
        /// Buildings and landmarks become extruded parts and streets become surface pieces; any
        /// other subtype throws, and inside the PLINQ query that surfaces as an AggregateException.
        /// </summary>
        private SiteModel3dData Build3dModelPart(SiteModelPseudo3dData _pseudo3dData)
        {
            switch (_pseudo3dData)
            {
                case SiteModelBuildingData pseudo3dData:
                    return new SiteModel3dData {
                        Meshes = Meshes(pseudo3dData.BuildingParts).ToArray(),
                        MetaData = pseudo3dData.MetaData 
                    };
                case SiteModelLandmarkData pseudo3dData:
                    return new SiteModel3dData {
                        Meshes = Meshes(pseudo3dData.BuildingParts).ToArray(),
                        MetaData = pseudo3dData.MetaData 
                    };
                case SiteModelStreetData pseudo3dData:
                    return new SiteModel3dData {
                        Meshes = Meshes(pseudo3dData).ToArray(),
                        MetaData = pseudo3dData.MetaData
                    };
                default:
                    throw new NotSupportedException();
            }
        }

        private IEnumerable<(IGeometry, SiteModelStreetMaterial)> GetGeometry(SiteModelStreetData pseudo3dData)
        {
            // This is lazy: the split, and with it the recording in the intersection dictionaries,
            // happens only when the result is enumerated, and again on every enumeration.
            return pseudo3dData.Parts.SelectMany(
                                    x =>
                                    {
                                        var geometry = GetGeometry(x);
                                        var surfaceType = x.SurfaceType;

                                        // All pieces of one street part share a single material.
                                        var material = new SiteModelStreetMaterial
                                        {
                                            SurfaceType = surfaceType
                                        };

                                        return SplitAreaGeometry(pseudo3dData.MetaData, geometry)
                                              .Select(a => (a, material));
                                    });
        }

        private IEnumerable<SiteModelMesh> Meshes(SiteModelStreetData pseudo3dData)
        {
            // There is one mesh per triangle piece, so a street crossing three triangles yields
            // three meshes.
            return GetGeometry(pseudo3dData).Select(x => BuildElevationMesh(x.Item1, x.Item2));
        }

        private IEnumerable<IGeometry> SplitAreaGeometry(SiteModelStreetMetaData pseudo3dData,
                                                                IGeometry cropped)
        {
            if (elevationData.IsEmpty)
            {
                // Without elevation data there are no terrain triangles to split along
                yield return cropped;

                yield break;
            }

            // The first item of the result lists the triangle offsets that the outline's x,y
            // points pass through, in the convention IntersectWithTriangle reads.
            var path = ElevationInterpolator.IntersectPath(elevationData,
                                                           cropped.Coordinates.Select(
                                                               cb => new dvec2(cb.X, cb.Y)))
                                            .Item1;

            foreach (var intersectIndex in path)
            {
                var intersectedTriangle = IntersectWithTriangle(intersectIndex);
                // The triangle is already clipped to the bounds, so the piece stays inside them as
                // well.
                var intersect = cropped.Intersection(intersectedTriangle);

                if (intersect.IsEmpty)
                    continue;

                // The whole area is stored rather than the piece, so BuildElevationMeshDelta can
                // union the streets and cut them out of the triangle.
                var metaData = new StreetGeometry
                {
                    Metadata = pseudo3dData,
                    FullStreetGeometry = cropped
                };

                var trianglePair = new TerrainTriangle
                {
                    Geometry = intersectedTriangle,
                    TriangleIndex = intersectIndex
                };

               // Each append copies the array, so one triangle collects an entry for every piece
               // that lands on it, even from several parts of the same street.
               streetIntersectionData.AddOrUpdate(trianglePair, new [] { metaData },
                                                  (key, old) => old.Concat(new [] { metaData }).ToArray());

               streetIntersectionReverseData.AddOrUpdate(pseudo3dData, new [] {trianglePair}, 
                                                         (key, old) => old.Concat(new [] { trianglePair }).ToArray());
               yield return intersect;
            }
        }

        private Polygon[] ToPolygons(IGeometry geometry)
        {
            // Multi-geometries are GeometryCollections in NetTopologySuite, so nested collections
            // are flattened to their polygons and all other geometry types yield nothing.
            if (geometry is GeometryCollection collection)
                return collection.Geometries.SelectMany(g => ToPolygons(g)).ToArray();

            if (geometry is Polygon polygon)
                return new[] { polygon };

            return new Polygon[0];
        }

        private IGeometry GetGeometry(StreetPart point)
        {
            // Area parts are returned as given, without the bounds clipping that is applied to
            // buffered lines below.
            if (point.IsArea)
                return point.Geometry;

            var bufferParameters = new BufferParameters
            {
                JoinStyle = GeoAPI.Operation.Buffer.JoinStyle.Mitre,
                EndCapStyle = GeoAPI.Operation.Buffer.EndCapStyle.Flat
            };

            // Buffering a centreline by half the width gives a band of the full width, so a width
            // of 8 gives 4 on each side; flat caps end the band at the endpoints and mitre joins
            // keep its corners sharp.
            var result = point.Geometry.Buffer(point.Width / 2, bufferParameters);

            // With elevation data, SplitAreaGeometry clips against bounded triangles, so clipping
            // here is needed only without it.
            if (elevationData.IsEmpty)
            {
                result = result.Intersection(bounds);
            }

            return result;
        }

        private List<SiteModelMesh> Meshes(IEnumerable<BuildingPart> buildingPart)
        {
            var meshes = new List<SiteModelMesh>();

            var modelPart = 0;

            // All parts of a building share one base height, the highest terrain height among all
            // silhouette vertices, which keeps the model level on a slope. Max needs at least one
            // vertex.
            var maximumElevation = buildingPart.SelectMany(x => Coordinates(x.Silhouette))
                                               .Max((x => x.z));
            foreach (var part in buildingPart)
            {
                var shape = part.Silhouette;
                var wallHeight = part.WallHeight;
                var wallMinimumHeight = part.WallMinimumHeight;
                var wallMaterial = part.GetWallMaterial();
                var roofHeight = part.RoofHeight;
                var roofMaterial = part.GetRoofMaterial();

                var polygonMeshes = new List<SiteModelMesh>();

                foreach (var polygon in ToPolygons(shape))
                {
                    // Parts raised off the ground, or any part when no elevation points exist, get
                    // a bottom face, flipped so that it faces downward.
                    if (wallMinimumHeight != 0 || elevationData.Points.Length == 0)
                    {
                        var bottomLevelMeshes = BuildSurfaceMesh(polygon, wallMaterial,
                                                                 maximumElevation, wallMinimumHeight);
                        polygonMeshes.Add(bottomLevelMeshes with
                        {
                            TriangleIndices = bottomLevelMeshes.TriangleIndices.Reverse().ToArray()
                        });
                    }

                    // The roof cap is flat at the base plus wall height plus roof height; for
                    // example, base 120, wall 9 and roof 3 give z 132.
                    var heightOffset = wallHeight + roofHeight;

                    polygonMeshes.Add(BuildSurfaceMesh(polygon, roofMaterial, maximumElevation, heightOffset));
                    polygonMeshes.Add(BuildWallMesh(polygon, wallMaterial, maximumElevation, heightOffset,
                                                    wallMinimumHeight));
                }

                // Every mesh of one part carries the same ModelPart number, with parts counted
                // from 0.
                meshes.AddRange(polygonMeshes.Select(x => x with { ModelPart = modelPart }));
                modelPart++;
            }

            return meshes;
        }

        private SiteModelMesh BuildSurfaceMesh(IGeometry geometry, SiteModelMaterial material,
                                               double elevationOffset, double heightOffset = 0.0)
        {
            var points = GetPointCoordinates(geometry, elevationOffset, heightOffset);
            // Earcut triangulates the same rings that produced the points, so the indices address
            // them directly.
            var triangleIndices = GetTriangleIndices(geometry);

            return new SiteModelMesh
            {
                Points = points,
                TriangleIndices = triangleIndices.ToArray(),
                Material = material
            };
        }

        private dvec3[] GetPointCoordinates(IGeometry geometry, double elevationOffset,
                                                   double heightOffset = 0.0)
        {
            var geometryCoordinates = Coordinates(geometry);
            if (!geometryCoordinates.Any())
            {
                return new dvec3[0];
            }

            // A zero offset keeps each vertex at its terrain height instead of lifting it to the
            // base, so walls with wallMinimumHeight 0 reach down to the ground.
            if (heightOffset == 0)
                return geometryCoordinates.ToArray();

            // Only the z component is used: every vertex gets elevationOffset + heightOffset,
            // which flattens the ring.
            var heightOffsetVector = new dvec3(0, 0, elevationOffset + heightOffset);

            return geometryCoordinates.Select(x => new dvec3(x.xy, heightOffsetVector.z)).ToArray();
        }

        private SiteModelMesh BuildWallMesh(IGeometry geometry, SiteModelMaterial material,
                                        double elevationOffset, double upperHeightOffset, double lowerHeightOffset = 0.0)
        {
            // The first block holds the ring at lowerHeightOffset and the second holds it at
            // upperHeightOffset, both with equal vertex counts, so vertex k pairs with k + count.
            var upperPoints = GetPointCoordinates(geometry, elevationOffset, lowerHeightOffset);
            var lowerPoints = GetPointCoordinates(geometry, elevationOffset, upperHeightOffset);
            var points = upperPoints.Concat(lowerPoints).ToArray();
            var triangleIndices = GetTriangleBorderIndices(geometry);

            return new SiteModelMesh
            {
                Points = points,
                TriangleIndices = triangleIndices.ToArray(),
                Material = material
            };
        }

        private List<dvec3> Coordinates(IGeometry geometry)
        {

            // The lock is held only for lookups and inserts, so two threads can compute the same
            // geometry. The first stored result is kept and returned to both.
            lock (coordinatesMemoizationTableLock)
            {
                // Keys compare by reference, so equal but distinct geometry objects are computed
                // separately; the returned list is shared with later callers and must not be
                // modified.
                if (coordinatesMemoizationTable.TryGetValue(geometry, out var memoized))
                    return memoized;
            }

            // Rings are taken in ToPolygonList order with closing points dropped, and each vertex
            // is passed through the elevation interpolator.
            var coordinates = ToPolygonList(geometry)
                             .SelectMany(g => ToCoordinates(g))
                             .ToArray()
                             .Select(a => GetElevationPoint(a))
                             .ToList();

            lock (coordinatesMemoizationTableLock)
            {
                // ConditionalWeakTable.Add throws on an existing key, so a result stored meanwhile
                // by another thread is returned instead.
                if (coordinatesMemoizationTable.TryGetValue(geometry, out var stored))
                    return stored;
                coordinatesMemoizationTable.Add(geometry, coordinates);

            }
                    return coordinates;
        }

        private static List<int> GetTriangleIndices(IGeometry geometry)
        {
            var coordinateArrays = ToPolygonList(geometry).Select(g => ToCoordinates(g)).ToArray();

            // Running totals of the ring lengths mark where each ring starts; the last total is
            // the full count, so removing it leaves only the hole starts. A shell of 4 and a hole
            // of 3 give 4, 7 and then 4.
            var holeIndices = coordinateArrays.Select(x => x.Length)
                                              .Aggregate(new List<int>(),
                                                         (indices, length) =>
                                                         {
                                                             indices.Add(indices.LastOrDefault() + length);
                                                             return indices;
                                                         });
            holeIndices.RemoveAt(holeIndices.Count - 1);

            // Earcut takes flat x,y pairs and ignores heights, so triangulation happens in plan
            // view.
            var vertices = coordinateArrays.SelectMany(x => x)
                                           .ToArray()
                                           .SelectMany(c => new[] { c.X, c.Y })
                                           .ToArray();

            return Earcut.Tessellate(vertices, holeIndices);
        }

        /// <summary>
        ///     Takes an start index <paramref name="first" />, an end index <paramref name="second" /> and a number of
        ///     indices named <paramref name="numIndices" />.
        ///     Returns a list of indices which link the start and end by constructing two triangles, namely
        ///     <code>
        ///    {first, first + numIndices, second + numIndices,
        ///     first, second + numIndices, second}
        /// </code>
        /// </summary>
        private static List<int> TriangleIndices(int first, int second, int numIndices)
        {
            // For example, first 2, second 3 and numIndices 8 give 2, 10, 11, 2, 11, 3, the quad
            // between edge 2–3 and its copy 10–11.
            return new List<int>
            {
                first, first + numIndices, second + numIndices, first, second + numIndices, second
            };
        }

        private static IEnumerable<IGeometry> ToPolygonList(IGeometry input)
        {
            if (!(input is Polygon polygon))
                return new[] {input};

            return new[] {polygon.Shell}.Concat(polygon.Holes);
        }

        private static Coordinate[] ToCoordinates(IGeometry geometry)
        {
            if (geometry is Polygon polygon)
            {
                // A polygon yields only its shell; holes reach this method as separate rings
                // through ToPolygonList.
                return ToCoordinates(polygon.Shell);
            }

            var uncorrectedOrientation = geometry.Coordinates;

            if (geometry is ILinearRing ring)
            {
                try
                {
                    // Counter-clockwise rings are reversed, so shells and holes alike come out
                    // clockwise; if the orientation test throws ArgumentException, the ring keeps
                    // its given order.
                    if (ring.IsCCW)
                    {
                        uncorrectedOrientation = uncorrectedOrientation.Reverse().ToArray();
                    }
                }
                catch (ArgumentException)
                {
                }
            }

            if (geometry is ICurve curve)
            {
                if (curve.IsClosed)
                {
                    // A closed curve repeats its first point at the end, and dropping that point
                    // makes a square ring of 5 coordinates yield 4 vertices.
                    return uncorrectedOrientation.Take(curve.NumPoints - 1).ToArray();
                }
            }

            return uncorrectedOrientation;
        }

        private static List<int> GetTriangleBorderIndices(IGeometry geometry)
        {
            var coordinateArrays = ToPolygonList(geometry).Select(g => ToCoordinates(g));
            var indexArrays = coordinateArrays.Select(x => x.Length).ToArray();

            // The total vertex count is the distance from each lower vertex to its copy in the
            // upper block.
            var coordinateCount = indexArrays.Sum();
            var currentIndex = 0;

            var triangleIndices = new List<int>();

            foreach (var indexArraySize in indexArrays)
            {
                // A ring of n vertices has n-1 edges between neighbours, and polygons add the
                // closing edge back to the first vertex, so 4 vertices give quads 0–1, 1–2, 2–3
                // and 3–0.
                var pointCount = indexArraySize - 1;
                var geometryTriangleIndices = new List<int>();

                for (var i = 0; i < pointCount; ++i)
                {
                    geometryTriangleIndices.AddRange(
                        TriangleIndices(currentIndex + i, currentIndex + i + 1, coordinateCount));
                }

                if (geometry is Polygon)
                {
                    geometryTriangleIndices.AddRange(TriangleIndices(currentIndex + pointCount, currentIndex,
                                                                     coordinateCount));
                }

                // Rings after the first are holes, and reversing their index list turns their wall
                // faces the opposite way from the shell's.
                if (currentIndex > 0)
                {
                    geometryTriangleIndices.Reverse();
                }

                triangleIndices.AddRange(geometryTriangleIndices);
                currentIndex += indexArraySize;
            }

            return triangleIndices;
        }

        private Coordinate GetCoordinate(int point)
        {
            // The point is a position in TriangleIndices, which in turn selects the vertex; only
            // its x and y are kept.
            var vec3 = elevationData.Points[elevationData.TriangleIndices[point]];
            return new Coordinate(vec3.x, vec3.y);
        }

        private dvec3 GetElevationPoint(Coordinate coordinate)
        {
            return ElevationInterpolator.InterpolateElevation(elevationData,
                                                              new dvec3(coordinate.X, coordinate.Y, 0));
        }

        private Polygon IntersectWithTriangle(int i)
        {
            // Corner offsets 0, 1, 2 and 0 again close the ring, as a LinearRing requires.
            var triangle = new[] {0, 1, 2, 0}.Select(x => GetCoordinate(i + x)).ToArray();
            var intersection = new Polygon(new LinearRing(triangle)).Intersection(bounds);

            // A clip that is empty or not a single polygon becomes a polygon built with a null
            // shell, which callers test through IsEmpty.
            return intersection as Polygon ?? new Polygon((ILinearRing) null);
        }
    }
}
