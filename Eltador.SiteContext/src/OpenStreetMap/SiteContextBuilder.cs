/*
 * Turns pseudo-3D site data (buildings, landmarks and streets) into triangle meshes that sit on a
 * terrain surface, and produces terrain segments with street shapes cut out of the elevation
 * triangles. Street polygons are split along the elevation triangles they cross, and each crossing
 * is recorded in two concurrent maps: triangle to streets, and street to triangles. Later terrain
 * builds read those maps. Either Build3dModel, which may run only once, or
 * EnsureHasStreetIntersectionData fills the maps, and one of them must run before any
 * BuildElevationMeshDelta call. Each later terrain build rebuilds only the triangles crossed by
 * streets whose visibility changed since the previous build, using the set stored in
 * _lastStreetSet. Terrain-elevated outline points are cached per geometry instance, so repeated
 * requests for the same geometry reuse one point list.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Eltador.SiteContext.DataTypes;
using Eltador.SiteContext.Elevation;
using Eltador.SiteContext.Extensions;
using GlmSharp;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Buffer;

namespace Eltador.SiteContext.OpenStreetMap
{
    public class SiteContextBuilder
    {
        /// <summary>
        /// Cache of terrain-elevated outline points per geometry. ConditionalWeakTable matches keys
        /// by reference identity, so only the very same Geometry instance gets a hit, and an entry
        /// goes away when its geometry is collected.
        /// </summary>
        private readonly ConditionalWeakTable<Geometry, List<dvec3>> _silhoutteCache = [];
        private readonly Lock _silhoutteCacheLock = new();
        /// <summary>
        /// For each elevation triangle, the streets whose polygons cross it. FindIntersections
        /// fills it, and the terrain build reads it when cutting streets out of the ground.
        /// </summary>
        private readonly ConcurrentDictionary<ElevationTriangle, StreetTerrainIntersection[]> _terrainStreetIntersectionPerTriangle = [];
        /// <summary>
        /// Reverse map: for each street key, the triangles it crosses. It is used to find the
        /// triangles affected by a visibility change.
        /// </summary>
        private readonly ConcurrentDictionary<SiteContextMetaDataKey, ElevationTriangle[]> _trianglesPerStreet = [];

        /// <summary>
        /// Visible street set from the previous terrain build. While it is null, every triangle
        /// counts as changed.
        /// </summary>
        private ISet<SiteContextMetaDataKey>? _lastStreetSet;
        private readonly Lock _ensureHasStreetIntersectionDataLock = new();
        /// <summary>
        /// Set once the two intersection maps are filled; terrain builds throw while it is false.
        /// </summary>
        private bool _hasStreetIntersectionData;
        private readonly ElevationData _elevationData;
        private readonly Geometry _bounds;
        private bool _started;

        /// <summary>
        /// Moves the hidden underlay 0.001 units down the z axis, just below the ground and street
        /// meshes built from the same triangle.
        /// </summary>
        private static readonly dvec3 StreetUnderlayOffset = new(0, 0, -0.001);

        public SiteContextBuilder(ElevationData elevationData, BoundingBox bounds)
        {
            _elevationData = elevationData;
            _bounds = bounds.GetPolygon();
        }

        /// <summary>
        /// Fills the intersection maps up front and stores visibleStreets as the previous set. The
        /// first terrain build then only rebuilds triangles of streets whose visibility differs
        /// from that set.
        /// </summary>
        public SiteContextBuilder(
            ElevationData elevationData,
            BoundingBox bounds,
            IEnumerable<SiteContextStreetData> allStreets,
            IEnumerable<SiteContextMetaDataKey> visibleStreets
        ) : this(elevationData, bounds)
        {
            EnsureHasStreetIntersectionData(allStreets);
            _lastStreetSet = visibleStreets.ToHashSet();
        }

        public SiteContext3dData[] Build3dModel(List<SiteContextPseudo3dData> pseudo3dData)
        {
            // Interlocked.Exchange returns the old value, so a second call sees true and throws,
            // even when it comes from another thread.
            if (Interlocked.Exchange(ref _started, true))
            {
                throw new InvalidOperationException("Already started.");
            }

            // Items are meshed in parallel and items with no meshes are dropped. Street items go
            // through FindIntersections, which fills the intersection maps as they are enumerated.
            var result = pseudo3dData
                .AsParallel()
                .Select(data => BuildSiteContextData(data))
                .Where(data => data.Meshes.Any())
                .ToList();

            var streetData = result
                .Select(d => d.MetaData)
                .OfType<SiteContextStreetMetaData>()
                .ToHashSet();

            // The street meshes built above have already filled the intersection maps, so the flag
            // is set without another pass.
            _hasStreetIntersectionData = true;

            // Without elevation data no terrain segments are added; FindIntersections also records
            // nothing in that case.
            if (!_elevationData.IsEmpty)
            {
                // streetData holds every street that produced meshes, so all of them count as
                // visible for this terrain build.
                result.AddRange(
                    BuildElevationMeshDelta(streetData)
                );
            }

            return result.ToArray();
        }

        public void EnsureHasStreetIntersectionData(IEnumerable<SiteContextStreetData> allStreets)
        {
            // The lock makes concurrent callers of this method wait, so only the first of them
            // enumerates the streets.
            using var scope = _ensureHasStreetIntersectionDataLock.EnterScope();
            if (_hasStreetIntersectionData)
            {
                return;
            }

            // The loop body is empty because enumerating the lazy GetStreetGeometry and
            // FindIntersections chain is what records each street-triangle crossing. The
            // geometries it yields are discarded.
            foreach (var _ in allStreets.SelectMany(s => GetStreetGeometry(s))) { }

            _hasStreetIntersectionData = true;
        }

        public SiteContextTerrainSegment[] BuildElevationMeshDelta(
            IEnumerable<SiteContextStreetMetaData> visibleStreets, 
            CancellationToken cancellationToken = default)
        {
            // Each metadata entry becomes a street key built from its Id.
            return BuildElevationMeshDelta(visibleStreets.Select(d => new SiteContextMetaDataKey(d.Id, SiteContextMetaDataType.Streets)).ToHashSet(), false, cancellationToken);
        }
        
        public SiteContextTerrainSegment[] BuildElevationMeshDelta(
            IEnumerable<SiteContextMetaDataKey> visibleStreets, 
            CancellationToken cancellationToken = default)
        {
            return BuildElevationMeshDelta(visibleStreets, false, cancellationToken);
        }
        
        /// <summary>
        /// Rebuilds every triangle regardless of the previous visible set, then stores the new set
        /// just as a delta build does.
        /// </summary>
        public SiteContextTerrainSegment[] BuildEvelationMeshFull(
            IEnumerable<SiteContextMetaDataKey> visibleStreets, 
            CancellationToken cancellationToken = default)
        {
            return BuildElevationMeshDelta(visibleStreets, true, cancellationToken);
        }
        
        private SiteContextTerrainSegment[] BuildElevationMeshDelta(
            IEnumerable<SiteContextMetaDataKey> visibleStreets, 
            bool fullRebuild,
            CancellationToken cancellationToken)
        {
            // Only street keys matter; keys of other metadata types are dropped.
            var streetSet = visibleStreets.Where(k => k.Type == SiteContextMetaDataType.Streets).ToHashSet();
            using (_ensureHasStreetIntersectionDataLock.EnterScope())
            {
                if (!_hasStreetIntersectionData)
                {
                    throw new InvalidOperationException("Call Build3dModelAsync or EnsureStreetIntersectionData first.");
                }
            }

            ConcurrentBag<SiteContextTerrainSegment> newSegments = [];
            
            // Example: previous set {A,B}, new set {B,C}. Triangles crossed by A or C are rebuilt,
            // while those crossed only by B are left alone.
            var changedTriangleIndices = GetChangedTriangleIndices(streetSet, fullRebuild);
            // Except removes every triangle crossed by a visible street. Each remaining changed
            // triangle becomes plain ground, namely the triangle clipped to the bounds, and
            // triangles whose clip is empty are skipped.
            foreach (var newTriangle in changedTriangleIndices.Except(streetSet.SelectMany(s => (_trianglesPerStreet.GetValueOrDefault(s) ?? Array.Empty<ElevationTriangle>()).Select(t => t.TriangleIndex))))
            {
                var polygon = GetElevationPolygon(newTriangle);
                if (polygon.IsEmpty)
                {
                    continue;
                }

                newSegments.Add(new()
                {
                    Meshes = [GeometryToMesh(polygon, new SiteContextGroundMaterial())],
                    ElevationTriangleIndex = newTriangle
                });
            }

            // Handles the changed triangles that some street crosses. A cancelled token makes this
            // loop throw OperationCanceledException; the loop above does not observe the token.
            Parallel.ForEach(_terrainStreetIntersectionPerTriangle.Where(kvp => changedTriangleIndices.Contains(kvp.Key.TriangleIndex)), new ParallelOptions { CancellationToken = cancellationToken }, kvp =>
            {
                var intersections = kvp.Value.Where(v => streetSet.Contains(v.MetadataKey));
                // Only hidden streets cross this triangle, so the loop above has already emitted
                // its plain ground.
                if (!intersections.Any())
                {
                    return;
                }

                // A reversed, slightly lowered copy of the whole triangle lies under the street
                // cut-out.
                var meshes = new List<SiteContextMesh>() { GeometryToReversedMesh(kvp.Key.Geometry, new SiteContextHiddenGroundMaterial(), StreetUnderlayOffset) };
                try
                {
                    // FullStreetGeometry is the whole street part polygon rather than its clipped
                    // piece, so the union can reach past the triangle; Difference keeps only the
                    // ground left inside it. If the union or the difference throws, the exception
                    // is discarded and the segment keeps only the underlay mesh.
                    var union = intersections.Select(v => v.FullStreetGeometry).Aggregate((current, other) => current.Union(other));
                    var difference = kvp.Key.Geometry.Difference(union);
                    if (difference.IsValid && !difference.IsEmpty)
                    {
                        meshes.Add(GeometryToMesh(difference, new SiteContextGroundMaterial()));
                    }
                }
                catch
                {
                }
                newSegments.Add(new()
                {
                    Meshes = meshes.ToArray(),
                    ElevationTriangleIndex = kvp.Key.TriangleIndex
                });
            });

            // Stored only when the build completes; a cancellation throws before this line, so the
            // previous set stays in place.
            _lastStreetSet = streetSet;
            return newSegments.ToArray();
        }

        private HashSet<int> GetChangedTriangleIndices(ISet<SiteContextMetaDataKey> visibleStreets, bool fullRebuild)
        {
            if (_lastStreetSet is null || fullRebuild)
            {
                // Each triangle is identified by the offset of its first vertex in
                // TriangleIndices. A length of 9 gives 0, 3 and 6.
                return new(Enumerable.Range(0, _elevationData.TriangleIndices.Length / 3).Select(i => i * 3));
            }

            var streetsDifference = visibleStreets.ToHashSet();
            // The symmetric difference keeps streets that became visible or hidden; streets
            // visible in both calls do not trigger a rebuild.
            streetsDifference.SymmetricExceptWith(_lastStreetSet!);
            return new(_trianglesPerStreet
                .Where(kvp => streetsDifference.Contains(kvp.Key))
                .SelectMany(kvp => kvp.Value)
                .Select(t => t.TriangleIndex));
        }
        
        private SiteContextMesh GeometryToMesh(Geometry geometry, SiteContextMaterial material, dvec3 offset = default)
        {
            // Points and face indices are both built polygon by polygon in the same order, so the
            // shifted indices in faces address the concatenated point array.
            var polygons = SplitMultiPolygon(geometry);
            var faces = PolygonsToFaces(polygons);
            return new()
            {
                Points = polygons.Select(g => GetSilhouettePoints(g)).SelectMany(g => g).Select(v => v + offset).ToArray(),
                TriangleIndices = faces,
                Material = material,
            };
        }

        /// <summary>
        /// Reversing the whole index list reverses each triangle's vertex order, which flips its
        /// winding. For example, [a,b,c,d,e,f] becomes the triangles (f,e,d) and (c,b,a).
        /// </summary>
        private SiteContextMesh GeometryToReversedMesh(Geometry geometry, SiteContextMaterial material, dvec3 offset = default)
        {
            var mesh = GeometryToMesh(geometry, material, offset);
            return mesh with
            {
                TriangleIndices = mesh.TriangleIndices.Reverse().ToArray()
            };
        }

        private int[] PolygonsToFaces(IEnumerable<Polygon> source)
        {
            // The lambda shares offset and advances it after each polygon, which relies on ToArray
            // enumerating in order. Example: if the first polygon has 4 points, its triangles use
            // indices 0 to 3 and the next polygon's triangles start at 4.
            var offset = 0;
            return source.SelectMany(g =>
            {
                var list = GetSilhouetteTessellation(g).Select(i => i + offset).ToList();
                offset += GetSilhouettePoints(g).Count;
                return list;
            }).ToArray();
        }

        /// <summary>
        /// Buildings and landmarks share the building meshing; any other data type throws
        /// NotSupportedException.
        /// </summary>
        private SiteContext3dData BuildSiteContextData(SiteContextPseudo3dData data) => data switch
        {
            SiteContextBuildingData v => new SiteContext3dData { Meshes = GetBuildingMeshes(v.BuildingParts).ToArray(), MetaData = v.MetaData },
            SiteContextLandmarkData v => new SiteContext3dData { Meshes = GetBuildingMeshes(v.BuildingParts).ToArray(), MetaData = v.MetaData },
            SiteContextStreetData v => new SiteContext3dData { Meshes = GetStreetMeshes(v).ToArray(), MetaData = v.MetaData },
            _ => throw new NotSupportedException()
        };
        
        /// <summary>
        /// Each street part becomes a polygon split into per-triangle pieces, all carrying that
        /// part's surface type. The result is lazy, so crossings are recorded only when it is
        /// enumerated.
        /// </summary>
        private IEnumerable<(Geometry, SiteContextStreetMaterial)> GetStreetGeometry(SiteContextStreetData streetData)
        {
            return streetData.Parts.SelectMany(part => {
                var silhouette = this.GetStreetPolygon(part);

                var material = new SiteContextStreetMaterial {
                    SurfaceType = part.SurfaceType
                };

                return FindIntersections(streetData.MetaData, silhouette).Select(g => (g, material));
            });
        }
        
        private IEnumerable<SiteContextMesh> GetStreetMeshes(SiteContextStreetData streetData)
        {
            return GetStreetGeometry(streetData).Select(t => GeometryToMesh(t.Item1, t.Item2));
        }
        
        private IEnumerable<Geometry> FindIntersections(SiteContextStreetMetaData streetData, Geometry streetGeometry)
        {
            // Without elevation the whole street polygon is one piece, and nothing is recorded in
            // the maps.
            if (_elevationData.IsEmpty)
            {
                yield return streetGeometry;
                yield break;
            }

            // IntersectPath gives candidate triangles from the outline's coordinates. Each
            // candidate is clipped, and those with no overlap are skipped.
            var (triangleIndices, _) = ElevationInterpolator.IntersectPath(_elevationData, streetGeometry.Coordinates.Select(c => new dvec2(c.X, c.Y)));
            foreach (var triangleIndex in triangleIndices)
            {
                var triangle = GetElevationPolygon(triangleIndex);
                var result = streetGeometry.Intersection(triangle);
                if (result.IsEmpty)
                {
                    continue;
                }

                // ElevationTriangle equality uses only the index, so every street crossing the
                // same triangle lands under one key.
                var row = new StreetTerrainIntersection() { MetadataKey = new(streetData.Id, SiteContextMetaDataType.Streets), FullStreetGeometry = streetGeometry };
                var triangleRow = new ElevationTriangle() { Geometry = triangle, TriangleIndex = triangleIndex };
                _terrainStreetIntersectionPerTriangle.CreateOrExtendArray(triangleRow, [row]);
                _trianglesPerStreet.CreateOrExtendArray(row.MetadataKey, [triangleRow]);

                yield return result;
            }
        }

        /// <summary>
        /// index is the offset in TriangleIndices of the triangle's first vertex, and the next two
        /// entries give the other corners. Elevation z is dropped, so the triangle is flat in x and
        /// y.
        /// </summary>
        private Polygon GetElevationPolygon(int index)
        {
            Coordinate GetTrianglePoint(int i)
            {
                var p = _elevationData.Points[_elevationData.TriangleIndices[i]];
                return new Coordinate(p.x, p.y);
            }

            var coord0 = GetTrianglePoint(index);
            var coord1 = GetTrianglePoint(index + 1);
            var coord2 = GetTrianglePoint(index + 2);
            var elevationTriangle = new Polygon(new LinearRing(new[] { coord0, coord1, coord2, coord0 }));
            // The triangle is clipped to the site bounds. A result that is not a single Polygon
            // yields an empty polygon, which callers skip.
            return elevationTriangle.Intersection(_bounds) as Polygon ?? new Polygon(null);
        }

        /// <summary>
        /// Flattens nested collections, including MultiPolygon, which derives from
        /// GeometryCollection, into their polygons. Lines and points are dropped.
        /// </summary>
        private Polygon[] SplitMultiPolygon(Geometry geometry) => geometry switch
        {
            GeometryCollection v => v.Geometries.SelectMany(SplitMultiPolygon).ToArray(),
            Polygon v => [v],
            _ => []
        };

        private Geometry GetStreetPolygon(StreetPart part)
        {
            if (part.IsArea)
            {
                return part.Geometry;
            }

            var parameters = new BufferParameters()
            {
                JoinStyle = JoinStyle.Mitre,
                EndCapStyle = EndCapStyle.Flat
            };
            // Buffering a line by half the width on each side gives the full width. For example,
            // width 6 gives 3 on either side, with flat ends and mitred corners.
            var intersection = part.Geometry.Buffer(part.Width / 2, parameters);
            // With elevation data, clipping to the bounds happens through the triangles, which are
            // already clipped.
            if (_elevationData.IsEmpty)
            {
                intersection = intersection.Intersection(_bounds);
            }

            return intersection;
        }

        private List<SiteContextMesh> GetBuildingMeshes(IEnumerable<BuildingPart> parts)
        {
            var result = new List<SiteContextMesh>();
            var modelPart = 0;
            // maxHeight is the highest terrain z under any part's outline. Every part uses it as
            // one flat base, so roofs and raised floors stay level on sloped ground.
            var maxHeight = parts.SelectMany(p => GetSilhouettePoints(p.Silhouette)).Max(v => v.z);
            foreach (var p in parts)
            {
                var silhouette = p.Silhouette;
                var wallHeight = p.WallHeight;
                var wallMinimumHeight = p.WallMinimumHeight;
                var wallMaterial = p.GetWallMaterial();
                var roofHeight = p.RoofHeight;
                var roofMaterial = p.GetRoofMaterial();
                var meshes = new List<SiteContextMesh>();
                foreach (var geometry in SplitMultiPolygon(silhouette))
                {
                    // The floor mesh is reversed so it faces the other way from the roof.
                    if (wallMinimumHeight != 0 || _elevationData.Points.Length == 0)
                    {
                        // create floor only if building has height or no elevation data was found
                        var floorMesh = GetPlaneMesh(geometry, wallMaterial, maxHeight, wallMinimumHeight);
                        meshes.Add(floorMesh with { TriangleIndices = floorMesh.TriangleIndices.Reverse().ToArray() });
                    }
                    // Example: maxHeight 12, WallHeight 9 and RoofHeight 3 give a flat roof at z
                    // 24.
                    var maximumHeight = wallHeight + roofHeight;
                    var roofMesh = GetPlaneMesh(geometry, roofMaterial, maxHeight, maximumHeight);
                    meshes.Add(roofMesh);
                    
                    // Walls run from the floor level up to the roof level. When WallMinimumHeight
                    // is 0, their bottom edge follows the terrain instead.
                    var wallMesh = GetWallMesh(geometry, wallMaterial, maxHeight, maximumHeight, wallMinimumHeight);
                    meshes.Add(wallMesh);
                }
                // ModelPart numbers the parts 0, 1, 2 and so on in input order, so all meshes of
                // one part share a number.
                result.AddRange(meshes.Select(f => f with { ModelPart = modelPart }));
                ++modelPart;
            }

            return result;
        }
        
        private SiteContextMesh GetPlaneMesh(Geometry geometry, SiteContextMaterial material, double baseElevation, double height = 0)
        {
            var points = GetPoints(geometry, baseElevation, height);
            // The tessellation walks the same rings in the same order as GetPoints, so its indices
            // address those points.
            var indices = GetSilhouetteTessellation(geometry);
            return new SiteContextMesh
            {
                Points = points,
                TriangleIndices = indices.ToArray(),
                Material = material,
            };
        }
        
        private dvec3[] GetPoints(Geometry silhouette, double baseElevation, double height = 0)
        {
            var points = GetSilhouettePoints(silhouette);
            if (!points.Any())
            {
                return [];
            }
            
            // Height 0 keeps each point's terrain-interpolated z instead of flattening the
            // outline.
            if (height == 0)
            {
                return points.ToArray();
            }

            // Every point gets z equal to baseElevation + height.
            var maximumHeight = baseElevation + height;
            return points.Select(v => new dvec3(v.xy, maximumHeight)).ToArray();
        }
        
        private SiteContextMesh GetWallMesh(Geometry silhouette, SiteContextMaterial material, double baseElevation, double wallHeight, double wallMinimumHeight = 0)
        {
            // Ground points come first and roof points second. Both halves come from the same
            // outline, so they have equal length and index i + count addresses the point above i.
            var groundPoints = GetPoints(silhouette, baseElevation, wallMinimumHeight);
            var roofPoints = GetPoints(silhouette, baseElevation, wallHeight);
            var points = groundPoints.Concat(roofPoints).ToArray();
            var indices = GetWallTessellation(silhouette);
            return new SiteContextMesh
            {
                Points = points,
                TriangleIndices = indices.ToArray(),
                Material = material,
            };
        }

        private List<dvec3> GetSilhouettePoints(Geometry silhouette)
        {
            // The lock guards only the lookup and the insert; interpolation runs outside it.
            using (_silhoutteCacheLock.EnterScope())
            {
                if (_silhoutteCache.TryGetValue(silhouette, out List<dvec3> value))
                {
                    return value;
                }
            }

            // Each ring, shell first and then holes, contributes its points without the closing
            // repeat, each given its terrain z.
            var list = GetSubGeometries(silhouette)
                 .SelectMany(GetExteriorCoordinates)
                 .ToArray()
                 .Select(c => ElevationInterpolator.InterpolateElevation(_elevationData, new dvec3(c.X, c.Y, 0)))
                 .ToList();

            using(_silhoutteCacheLock.EnterScope())
            {
                _silhoutteCache.Add(silhouette, list);
            }

            return list;
        }

        private static List<int> GetSilhouetteTessellation(Geometry geometry)
        {
            var subGeometries = GetSubGeometries(geometry)
                .Select(GetExteriorCoordinates)
                .ToArray();
            // Builds running sums of the ring lengths; removing the last sum leaves the start
            // offset of each hole. Example: rings of 4, 3 and 5 points give [4, 7, 12], then [4,
            // 7]. GetSubGeometries returns at least one ring, so there is always an entry to
            // remove.
            List<int> holeIndices = subGeometries
                .Select(c => c.Length)
                .Aggregate(new List<int>(), (current, count) =>
                {
                    current.Add(current.LastOrDefault() + count);
                    return current;
                });
            holeIndices.RemoveAt(holeIndices.Count - 1);
            // Earcut takes flat x,y pairs plus the hole start offsets and returns vertex indices,
            // three per triangle.
            return EarcutNet.Earcut.Tessellate(subGeometries.SelectMany(c => c).ToArray().SelectMany(c => new[] { c.X, c.Y }).ToArray(), holeIndices);
        }

        /// <summary>
        /// A polygon is its shell followed by its holes; any other geometry is itself.
        /// </summary>
        private static Geometry[] GetSubGeometries(Geometry geometries) => geometries switch
        {
            Polygon v => [v.Shell, ..v.Holes],
            _ => [geometries]
        };

        private static Coordinate[] GetExteriorCoordinates(Geometry silhouette)
        {
            if (silhouette is Polygon polygon)
            {
                return GetExteriorCoordinates(polygon.Shell);
            }
            
            var result = silhouette.Coordinates;
            if (silhouette is LinearRing ring)
            {
                try
                {
                    // Counter-clockwise rings are reversed, so every ring runs clockwise. If IsCCW
                    // throws ArgumentException, the original order is kept.
                    if (ring.IsCCW)
                    {
                        result = result.Reverse().ToArray();
                    }
                }
                catch (ArgumentException)
                {
                }
            }

            // A closed string repeats its first point at the end, and that repeat is dropped; a
            // square's 5 coordinates become 4.
            if (silhouette is LineString curve && curve.IsClosed)
            {
                return result.Take(curve.NumPoints - 1).ToArray();
            }

            return result;
        }
        
        private static List<int> GetWallTessellation(Geometry silhouette)
        {
            var wallCoordinates = GetSubGeometries(silhouette).Select(GetExteriorCoordinates).ToArray();
            var counts = wallCoordinates.Select(c => c.Length).ToArray();
            // roofOffset is the total ground point count, matching GetWallMesh, where the roof
            // copy follows all ground points.
            var roofOffset = counts.Sum();

            int currentIndex = 0;
            var indices = new List<int>();
            foreach (var count in counts)
            {
                // One quad joins each pair of neighbouring points, and polygons also get a closing
                // quad from the last point back to the first. Example: 4 points give quads 0-1,
                // 1-2, 2-3 and 3-0.
                var segmentCount = count - 1;
                List<int> currentCoordinateIndicies = [];
                for (var i = 0; i < segmentCount; i++)
                {
                    currentCoordinateIndicies.AddRange(GetWallCoordinateTessellation(currentIndex + i, currentIndex + i + 1, roofOffset));
                }
                if (silhouette is Polygon)
                {
                    currentCoordinateIndicies.AddRange(GetWallCoordinateTessellation(currentIndex + segmentCount, currentIndex, roofOffset));
                }

                if (currentIndex > 0)
                {
                    // apparently, only the shell of a polygon requires an inverted face tesselation
                    // so let's just mirror all indices except the first one...
                    currentCoordinateIndicies.Reverse();
                }
                indices.AddRange(currentCoordinateIndicies);

                // The next ring's indices start after this ring's points.
                currentIndex += count;
            }

            return indices;
        }

        /// <summary>
        /// Each quad is split into two triangles: (ground, roof, next roof) and (ground, next roof,
        /// next ground).
        /// </summary>
        private static List<int> GetWallCoordinateTessellation(int groundPointIndex, int nextGroundPointIndex, int roofOffset) => [
            groundPointIndex,
            groundPointIndex + roofOffset,
            nextGroundPointIndex + roofOffset,
            groundPointIndex,
            nextGroundPointIndex + roofOffset,
            nextGroundPointIndex
        ];

        /// <summary>
        /// Equality and hash use only TriangleIndex, so Geometry is ignored when this struct is a
        /// dictionary key.
        /// </summary>
        private struct ElevationTriangle
        {
            public required Polygon Geometry { get; init; }
            public required int TriangleIndex { get; init; }

            public override int GetHashCode()
            {
                return TriangleIndex;
            }

            public override bool Equals(object? obj)
            {
                return obj is ElevationTriangle tri && tri.TriangleIndex == TriangleIndex;
            }
        }

        /// <summary>
        /// Links a street key to the full, unclipped street part polygon that crosses a triangle.
        /// </summary>
        private struct StreetTerrainIntersection
        {
            public required SiteContextMetaDataKey MetadataKey { get; init; }
            public required Geometry FullStreetGeometry { get; init; }
        }
    }
}
