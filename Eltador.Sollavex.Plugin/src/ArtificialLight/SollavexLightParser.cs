/*
 * Converts exported light descriptions into renderer model instances. CreateLight dispatches on
 * the light's concrete type. Point, spot, IES and directional lights map straight to renderer
 * light content. Mesh lights are classified by their single tessellation as empty, linear (two
 * points), rectangular (four points forming a rectangle), disk (coplanar points with matching
 * normals at nearly equal distance from the origin) or, failing all of these, geometry built by
 * the injected geometry parser. IsGeometricLight repeats that classification so callers can tell
 * in advance which mesh lights become geometry, and CreateLuminousMaterial gives such lights an
 * emissive material whose id matches the one that geometry references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Geometry;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.ArtificialLight
{
    /// <summary>
    /// Holds only the injected logger and geometry parser; every other helper is static and works
    /// solely from its arguments.
    /// </summary>
    public class SollavexLightParser : ISollavexLightParser
    {
        /// <summary>
        /// Tolerance used for precision sensitive geometric comparisons.
        /// </summary>
        private const double VerticalPositionTolerance = 0.01;

        /// <summary>
        /// Transformations on renderer side
        /// needed so ies light rotations are consistent
        /// </summary>
        private static readonly dmat4 RendererLineLightTransformation = new dmat4(
            dvec3.UnitZ,
            dvec3.UnitY,
            -dvec3.UnitX);

        /// <summary>
        /// Transformations on renderer side
        /// needed so ies light rotations are consistent
        /// </summary>
        private static readonly dmat4 RendererSpotLightTransformation = new dmat4(
            dvec3.UnitX,
            -dvec3.UnitZ,
            dvec3.UnitY);

        /// <summary>
        /// Used only to warn about unsupported brightness units; the light is still converted after
        /// the warning.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Consulted only for mesh lights that match none of the analytic shapes (line, rectangle,
        /// disk).
        /// </summary>
        private readonly ISollavexGeometryParser _geometryParser;

        public SollavexLightParser(ILogger logger, ISollavexGeometryParser geometryParser)
        {
            _logger = logger;
            _geometryParser = geometryParser;
        }

        public IEnumerable<ExportedModelInstance> CreateLights(
            IEnumerable<SollavexLightBase> lights,
            ExportedTessellations tessellations)
        {
            // The projection is lazy, so lights are converted, and any NotSupportedException is
            // thrown, only when the result is enumerated, and again on every enumeration.
            return lights.Select(l => CreateLight(l, tessellations));
        }

        public ExportedModelInstance CreateLight(SollavexLightBase light, ExportedTessellations tessellations)
        {
            // The warning does not stop conversion; the unit is still handed to LightUnitConverter
            // by the specific creator below.
            if (!LightUnitConverter.IsSupportedLightUnit(light.Unit))
            {
                _logger.LogWarning($"{nameof(SollavexLightBase)} unsupported {nameof(LightBrightnessUnit)} {light.Unit} with value {light.Brightness}");
            }

            switch (light)
            {
                case SollavexDirectionalLight directionalLight:
                    return CreateDirectionalLight(directionalLight);
                case SollavexPointLight pointLight:
                    return CreatePointLight(pointLight);
                case SollavexSpotLight spotLight:
                    return CreateSpotLight(spotLight);
                case SollavexIesLight iesLight:
                    return CreateIesLight(iesLight);
                case SollavexMeshLight meshLight:
                    return CreateMeshLight(meshLight, tessellations);
            }

            // Reached for any light subtype not matched above, so a new subtype needs its own case
            // here.
            throw new NotSupportedException();
        }

        private static ExportedModelInstance CreatePointLight(SollavexPointLight light)
        {
            var exportedPointLight = new ExportedPointLight
            {
                Color = light.Color,
                Intensity = LightUnitConverter.GetCandela(light.Unit, light.Brightness),
            };

            // A point light has no orientation, so its placement is a pure translation to its
            // position.
            return CreateLightInstance(light.Id, dmat4.Translate(light.Position), exportedPointLight);
        }

        private static ExportedModelInstance CreateSpotLight(SollavexSpotLight light)
        {
            // The renderer remap is multiplied on the right, so it reorients the light's local
            // axes before the position and direction placement is applied.
            var transform = Calculator.ArbitraryTransformationFromCenterForward(
                                light.Position, light.Direction) * RendererSpotLightTransformation;

            // Example: an OuterAngle of 30 becomes a BeamAngle of 60. Point, spot, IES and linear
            // lights report intensity in candela.
            var exportedSpotLight = new ExportedSpotLight
            {
                Color = light.Color,
                BeamAngle = light.OuterAngle * 2, // Renderer wants the full angle instead of the half +-angle
                Intensity = LightUnitConverter.GetCandela(light.Unit, light.Brightness),
            };

            return CreateLightInstance(light.Id, transform, exportedSpotLight);
        }

        private static ExportedModelInstance CreateIesLight(SollavexIesLight light)
        {
            var exportedPointLight = new ExportedIesLight
            {
                Color = light.Color,
                IesFileContent = light.IesProfile,
                IesFile = "IesProfile.ies", // The IES file name is irrelevant for further handling in the renderer
                Intensity = LightUnitConverter.GetCandela(light.Unit, light.Brightness),
            };

            // Unlike spot and line lights, the light's own transform is used as given, with no
            // renderer remap applied here.
            return CreateLightInstance(light.Id, light.Transform, exportedPointLight);
        }

        private static ExportedModelInstance CreateDirectionalLight(SollavexDirectionalLight light)
        {
            var exportedLight = new ExportedLight
            {
                Color = light.Color,
                Intensity = 0, // Dummy as node has no light associated, causes emulated lighting to fallback to sun light defined in the environment settings
            };

            // A zero matrix and an invisible, zero-intensity node: the node carries only the
            // light's id.
            return CreateLightInstance(light.Id, dmat4.Zero, exportedLight, isVisible: false);
        }

        private ExportedModelInstance CreateMeshLight(SollavexMeshLight light, ExportedTessellations tessellations)
        {
            // A missing tessellation id or an empty tessellation array yields an invisible
            // placeholder rather than an exception.
            if (!tessellations.TryGetValue(light.TessellationId, out var tessellation) || tessellation.Length == 0)
            {
                return CreateEmptyLight(light);
            }

            // The checks run from cheapest to most general; geometric export is the fallback once
            // no analytic shape fits.
            if (IsLinearLight(tessellation))
            {
                return CreateLinearLight(light, tessellation);
            }

            if (IsRectangularLight(tessellation))
            {
                return CreateRectangularLight(light, tessellation);
            }

            // The disk test and the disk construction happen in one call, so the instance comes
            // back through the out parameter.
            if (TryCreateDiskLight(light, tessellation, out var diskLight))
            {
                return diskLight;
            }

            return CreateGeometricLight(light, tessellation);
        }

        public RenderQueueLuminousMaterial CreateLuminousMaterial(SollavexMeshLight light)
        {
            // The material id equals the light id, the same value GetMaterialIdFromLight gives the
            // geometry in CreateGeometricLight, so the mesh's only material slot resolves to this
            // emissive material. Brightness is converted to luminance here, not candela or lumen.
            return new RenderQueueLuminousMaterial(GetMaterialIdFromLight(light),
                                        $"Light: {light.Id}",
                                        light.Color,
                                        LightUnitConverter.GetLuminance(light.Unit, light.Brightness));
        }

        public bool IsGeometricLight(SollavexMeshLight light, ExportedTessellations tessellations)
        {
            // Unlike CreateMeshLight, which builds an empty light for this case, a missing or
            // empty tessellation counts as not geometric here.
            if (!tessellations.TryGetValue(light.TessellationId, out var tessellation) || tessellation.Length == 0)
            {
                return false;
            }

            // These tests must stay in step with CreateMeshLight; if one changes without the
            // other, a light could be exported as geometry without its luminous material, or the
            // reverse.
            if (SollavexLightParser.IsLinearLight(tessellation))
            {
                return false;
            }

            if (SollavexLightParser.IsRectangularLight(tessellation))
            {
                return false;
            }

            // Runs the full disk test, including building a light instance that is then discarded.
            if (SollavexLightParser.IsDiskLight(light, tessellation))
            {
                return false;
            }

            return true;
        }

        private ExportedModelInstance CreateGeometricLight(SollavexMeshLight light, ExportedTessellation[] tessellation)
        {
            // The object gets exactly one material, keyed by the light id, and no proxy data.
            var vwObject = new SollavexObject(
                                    light.Id,
                                    light.TessellationId,
                                    MaterialIds: new[] { GetMaterialIdFromLight(light) },
                                    Transform: light.Transform,
                                    ProxyData: null);

            return _geometryParser.CreateObject(vwObject, tessellation);
        }

        private static VgsId GetMaterialIdFromLight(SollavexMeshLight light)
        {
            return light.Id;
        }

        private static bool IsLinearLight(ExportedTessellation[] tessellation)
        {
            // Exactly one tessellation holding exactly two points; a longer polyline does not
            // qualify.
            var points = GetPoints(tessellation);

            // A straight polyline of 2 consecutive points can be considered linear light.
            return points != null && points.Length == 2;
        }

        internal static dvec3[] GetPoints(ExportedTessellation[] tessellation)
        {
            // Returns null when there is not exactly one tessellation or when its original point
            // array is null or empty.
            if (tessellation.Length == 1 && tessellation[0].Original.Points is { Length: > 0 } points)
            {
                return points;
            }

            return null;
        }

        internal static TessellationSubpart GetOriginalGeometry(ExportedTessellation[] tessellation)
        {
            // Returns null unless exactly one tessellation is present.
            if (tessellation.Length == 1 && tessellation[0].Original is { } original)
            {
                return original;
            }

            return null;
        }

        private static dvec3 GetGeometryTranslation(ExportedTessellation[] tessellation)
        {
            // With zero or several tessellations no single offset applies, so the shape is left
            // untranslated.
            if (tessellation.Length != 1)
            {
                return dvec3.Zero;
            }

            return tessellation[0].GeometryTranslation;
        }

        private static bool IsRectangularLight(ExportedTessellation[] tessellation)
        {
            var points = GetPoints(tessellation);

            // We are looking for rectangle/square lights, however in practice 3D user defined polygon lights are imported as meshes as well.
            // 4 points are required however for a minimal rectangular shape.
            if (points == null || points.Length != 4)
            {
                return false;
            }

            // Point order matters: the points are passed as consecutive corners p0, p1, p2, p3.
            return Calculator.IsRectangle(points[0], points[1], points[2], points[3], VerticalPositionTolerance);
        }

        #region Geometric Shape Transform Calculations

        private static dmat4 CalculateTransformFromPoints(dvec3 p1, dvec3 p2)
        {
            // Example: p1 (0,0,0) and p2 (1000,0,0) give center (500,0,0) and direction
            // (1000,0,0), which the line remap then reorients for the renderer.
            var center = (p1 + p2) / 2;
            var dir = p2 - p1;

            return Calculator.ArbitraryTransformationFromCenterForward(center, dir) * RendererLineLightTransformation;
        }

        private static dmat4 CalculateTransformFromPoints(dvec3 p1, dvec3 p2, dvec3 p3, dvec3 p4)
        {
            var center = (p1 + p2 + p3 + p4) / 4;
            var forward = p4 - p1;
            // Example: corners (0,0,0), (1000,0,0), (1000,500,0), (0,500,0) give center
            // (500,250,0), forward (0,500,0) and up = cross((1000,0,0),(0,500,0)) = (0,0,500000),
            // the rectangle's normal.
            var up = dvec3.Cross(p2 - p1, forward);

            return Calculator.TransformationFromCenterForwardUp(center, forward, up);
        }

        #endregion

        #region Atomic Geometric light types

        private ExportedModelInstance CreateEmptyLight(SollavexMeshLight light)
        {
            // Uses the light's own transform and is hidden, so the node exists with the light's id
            // but nothing is placed or emitted.
            var exportedLight = new ExportedLight
            {
                Color = light.Color,
                Intensity = 0, // Dummy as node has no light associated, causes emulated lighting to fallback to sun light defined in the environment settings
            };

            // This could likely only happen if we failed to extract the tessellation data for some reason,
            // but an existing and emitting light should always have a defined shape. So create an empty light.
            return CreateLightInstance(light.Id, light.Transform, exportedLight, isVisible: false);
        }

        private static bool TryCreateDiskLight(SollavexMeshLight light, ExportedTessellation[] tessellation, out ExportedModelInstance instance)
        {
            instance = null;
            var original = GetOriginalGeometry(tessellation);
            // More than four points are required, which keeps disks apart from two-point lines and
            // four-point rectangles; at least one normal is needed as the plane normal.
            if (original?.Points is not { Length: > 4 } points || original.Normals is not { Length: > 0 } normals)
            {
                return false;
            }
            // normal0 holds the first point, used as the plane's reference point; normal1 is the
            // first normal, used as the plane normal.
            var normal0 = points[0];
            var normal1 = normals[0];

            // All points need to be in the same plane, i.e. the dot product between a point and the normal must be 0.
            for (int i = 1; i < points.Length; i++)
            {
                // Each point's offset from the reference point, projected on the normal, must stay
                // below the 0.01 tolerance.
                if (Math.Abs(dvec3.Dot(points[i] - normal0, normal1)) >= VerticalPositionTolerance)
                {
                    return false;
                }
            }

            // All normals need to be equal, i.e. point in the same direction
            for (int i = 1; i < normals.Length; i++)
            {
                // Every normal must match the first within the same tolerance, so a curved or
                // folded surface is rejected.
                if (!dvec3.ApproxEqual(normal1, normals[i], VerticalPositionTolerance))
                {
                    return false;
                }
            }

            // Distances are measured from the zero vector of the point coordinates. Example: min
            // 498, max 500 give mean 499 and range 4.99; the spread of 2 passes. Min 495, max 500
            // give mean 497.5 and range 4.975; the spread of 5 fails.
            var lengthMin = points.Min(p => p.Length);
            var lengthMax = points.Max(p => p.Length);
            var lengthMean = (lengthMin + lengthMax) / 2;
            const int DivisionsCount = 100;
            // The first rejection condition also fails sets whose distances are all exactly equal,
            // not only sets that are too uneven.
            var range = lengthMean / DivisionsCount;

            // All points need to have the same distance from the origin
            if (lengthMax <= lengthMin || lengthMax - lengthMin >= range)
            {
                return false;
            }

            // It's a disk!
            var exportedDiskLight = new ExportedDiskLight
            {
                Color = light.Color,
                Intensity = LightUnitConverter.GetLumen(light.Unit, light.Brightness),
                LightSourceRadius = 0.001 * lengthMean,
            };

            // The disk sits at the geometry translation and faces along normal1. Its radius is the
            // mean distance times 0.001, so 499 becomes 0.499. Intensity is in lumen, like
            // rectangular lights.
            var transform = Calculator.ArbitraryTransformationFromCenterUp(GetGeometryTranslation(tessellation),
                                normal1);
            instance = CreateLightInstance(light.Id, transform, exportedDiskLight);
            return true;
        }

        private static bool IsDiskLight(SollavexMeshLight light, ExportedTessellation[] tessellation)
        {
            // The same test CreateMeshLight relies on, so both agree on which meshes count as
            // disks.
            return TryCreateDiskLight(light, tessellation, out var _);
        }

        private static ExportedModelInstance CreateLinearLight(SollavexMeshLight light, ExportedTessellation[] tessellation)
        {
            // GetPoints cannot be null here because IsLinearLight has already confirmed two
            // points.
            return CreateLinearLight(light, GetPoints(tessellation), dmat4.Translate(GetGeometryTranslation(tessellation)));
        }

        private static ExportedModelInstance CreateLinearLight(SollavexMeshLight light, dvec3[] linePoints, dmat4 geometryTransformation)
        {
            // Example: endpoints 1200 apart give Length 1.2.
            var lightLength = dvec3.Distance(linePoints[0], linePoints[1]);
            var exportedLight = new ExportedLinearLight
            {
                Color = light.Color,
                Intensity = LightUnitConverter.GetCandela(light.Unit, light.Brightness),
                Length = lightLength * 0.001 // Renderer wants the size in Eltador world units (meters)
            };

            var lightTransform = CalculateTransformFromPoints(linePoints[0], linePoints[1]);

            // The light is placed from its endpoints first, then shifted by the geometry
            // translation.
            return CreateLightInstance(light.Id, geometryTransformation * lightTransform, exportedLight);
        }

        private static ExportedModelInstance CreateRectangularLight(SollavexMeshLight light, ExportedTessellation[] tessellation)
        {
            return CreateRectangularLight(light, GetPoints(tessellation), dmat4.Translate(GetGeometryTranslation(tessellation)));
        }

        private static ExportedModelInstance CreateRectangularLight(SollavexMeshLight light, dvec3[] rectPoints, dmat4 geometryTransformation)
        {
            // Length runs along the p0–p1 edge and Width along the p0–p3 edge; for the corners
            // above, 1000 and 500 become 1.0 and 0.5.
            var distA = dvec3.Distance(rectPoints[0], rectPoints[1]);
            var distB = dvec3.Distance(rectPoints[0], rectPoints[3]);

            var exportedLight = new ExportedRectangularLight
            {
                Color = light.Color,
                Intensity = LightUnitConverter.GetLumen(light.Unit, light.Brightness),
                Length = distA * 0.001,
                Width = distB * 0.001,
            };

            // Uses the same four corners in the same order as the rectangle test, so forward
            // follows the Width edge.
            var lightTransform = CalculateTransformFromPoints(rectPoints[0], rectPoints[1], rectPoints[2], rectPoints[3]);

            return CreateLightInstance(light.Id, geometryTransformation * lightTransform, exportedLight);
        }

        private static ExportedModelInstance CreateLightInstance(VgsId id,
            dmat4 transform,
            ExportedModelContent content, 
            ExportedModelInstance[] subInstances = null,
            bool isVisible = true)
        {
            // Instance and definition share the light's id; the layer is always marked visible,
            // and only isVisible varies.
            return new ExportedModelInstance
            {
                Id = new ExportId(id),
                IsLayerVisible = true,
                IsVisible = isVisible,
                Transformation = transform,
                Definition = CreateLightDefinition(id, content, subInstances),
            };
        }

        private static ExportedModelDefinition CreateLightDefinition(VgsId id, ExportedModelContent content, ExportedModelInstance[] subInstances = null)
        {
            // A null subInstances becomes an empty array, so consumers never see a null list.
            return new ExportedModelDefinition
            {
                Id = new ExportId(id),
                Content = content,
                SubInstances = subInstances ?? Array.Empty<ExportedModelInstance>(),
            };
        }

        #endregion
    }
}
