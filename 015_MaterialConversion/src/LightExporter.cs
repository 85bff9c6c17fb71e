/*
 * Converts the plugin's light objects into renderer scene instances. ConvertLight dispatches on
 * the light type. Point, spot and IES lights map straight to renderer light content. A mesh light
 * is looked up among the tessellations and becomes a linear light for a single two-point face, a
 * rectangle light for a single near-rectangular four-point face, or a hidden zero-intensity light
 * when it has no tessellation; anything else is an item built by the injected element resolver.
 * IsResolvable picks out that last case, and CreateResolved builds the emissive resource whose id
 * that item lists as its material.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;

namespace MaterialConversion
{
    //The Class that handles the Conversion to renderer objects
    public class LightExporter : ISceneResolver
    {
        private readonly Logger _logger;
        /// <summary>
        /// Used only by the mesh-light fallback path, which hands the tessellation and material ids
        /// to it instead of building geometry here.
        /// </summary>
        private readonly IElementResolver _elementResolver;

        public LightExporter(Logger logger, IElementResolver elementResolver)
        {
            _logger = logger;
            _elementResolver = elementResolver;
        }

        /// <summary>
        /// Used only for linear lights; because it is right-multiplied onto the position/direction
        /// transform, it reorients the light's local axes before that transform places them.
        /// </summary>
        private static readonly dmat4 FLIP_YZ_UP = new dmat4(dvec3.UnitZ, dvec3.UnitY, -dvec3.UnitX);
        /// <summary>
        /// Plays the same role for spot lights, right-multiplied onto the position/direction
        /// transform.
        /// </summary>
        private static readonly dmat4 RIGHT_HAND_TO_LEFT_HAND = new dmat4(dvec3.UnitX, -dvec3.UnitZ, dvec3.UnitY);

        /// <summary>
        /// Select is lazy, so conversion and any unit warnings happen when the result is
        /// enumerated, and again on every re-enumeration.
        /// </summary>
        public IEnumerable<SceneInstance> ResolveScene(IEnumerable<LightBase> objects, IReadOnlyDictionary<VgsId, IReadOnlyList<ObjectDefinition>> tessellations)
        {
            return objects.Select(o => ConvertLight(o, tessellations));
        }

        /// <summary>
        /// The tessellation dictionary is consulted only for mesh lights.
        /// </summary>
        public SceneInstance ConvertLight(LightBase lightObject, IReadOnlyDictionary<VgsId, IReadOnlyList<ObjectDefinition>> tessellations)
        {
            // A non-metric unit only logs a warning; conversion continues with the same unit and
            // brightness. A null light throws here, before the switch.
            if (!UnitScale.IsMetric(lightObject.Unit))
            {
                ExceptionReporter.ReportWarning(_logger,
                    string.Format(EmbeddedStrings.ReadString(4043), EmbeddedStrings.ReadString(4120), EmbeddedStrings.ReadString(4163), lightObject.Unit, lightObject.Brightness));
            }

            switch (lightObject)
            {
                case DirectionalLight l:
                    return ConvertDirectionalLightSource(l);
                case PointLight l:
                    return ConvertPointLightSource(l);
                case SpotLight l:
                    return ConvertSpotLightSource(l);
                case IesLight l:
                    return ConvertIesLightSource(l);
                case MeshLight l:
                    return ConvertInstancedLightSource(l, tessellations);
                // Any other LightBase subtype is rejected rather than skipped, so enumeration of
                // ResolveScene stops at that element.
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The resource id is the light's own Id, the same value ToVgsId places in MaterialIds in
        /// ConvertInstancedLightSourceAsIfExplicit.
        /// </summary>
        public EmissiveResource CreateResolved(MeshLight lightObject)
        {
            return new EmissiveResource(ToVgsId(lightObject), $"VW_LIGHTSOURCE_{lightObject.Id}", lightObject.Color,
                UnitScale.ComputeScaleSmall(lightObject.Unit, lightObject.Brightness));
        }

        /// <summary>
        /// Repeats the branch order of ConvertInstancedLightSource and returns true exactly when
        /// that method would take the element-resolver path: a non-empty tessellation list that is
        /// neither a single line nor a near-rectangle.
        /// </summary>
        public bool IsResolvable(MeshLight lightObject, IReadOnlyDictionary<VgsId, IReadOnlyList<ObjectDefinition>> tessellations)
        {
            if (!tessellations.TryGetValue(lightObject.TessellationId, out var instanceRecords) ||
                instanceRecords.Count <= 0)
            {
                return false;
            }

            if (HasLinearFace(instanceRecords))
            {
                return false;
            }

            if (HasRectangularFace(instanceRecords))
            {
                return false;
            }

            return true;
        }

        private SceneInstance ConvertInstancedLightSource(MeshLight lightObject, IReadOnlyDictionary<VgsId, IReadOnlyList<ObjectDefinition>> tessellations)
        {
            if (!tessellations.TryGetValue(lightObject.TessellationId, out var instanceRecords) ||
                instanceRecords.Count <= 0)
            {
                return ConvertZeroLightSource(lightObject);
            }

            // The line test runs before the rectangle test; both cannot match, since they need a
            // face of exactly 2 and exactly 4 points.
            if (HasLinearFace(instanceRecords))
            {
                return ConvertFaceToLinearLightSource(lightObject, instanceRecords);
            }

            // A four-point face that fails the rectangularity tolerance falls through to the
            // resolver path.
            if (HasRectangularFace(instanceRecords))
            {
                return ConvertFaceToAreaLightSource(lightObject, instanceRecords);
            }

            return ConvertInstancedLightSourceAsIfExplicit(lightObject, instanceRecords);
        }

        /// <summary>
        /// The transform is a pure translation, so a point light carries no orientation.
        /// </summary>
        private static SceneInstance ConvertPointLightSource(PointLight lightObject)
        {
            var lightSourceSend = new global::PointLight
            {
                Color = lightObject.Color.Values,
                Intensity = UnitScale.ComputeScaleMillion(lightObject.Unit, lightObject.Brightness),
            };

            return ToElement(lightObject.Id, dmat4.Translate(lightObject.Position), lightSourceSend);
        }

        private static SceneInstance ConvertSpotLightSource(SpotLight lightObject)
        {
            var transformation = MatrixMath.CalculateTransform(lightObject.Position, lightObject.Direction) * RIGHT_HAND_TO_LEFT_HAND;
            // BeamAngle doubles OuterAngle, so an outer angle of 30 gives a beam angle of 60.
            var lightSourceSend = new global::SpotLight
            {
                Color = lightObject.Color.Values,
                BeamAngle = lightObject.OuterAngle * 2,
                Intensity = UnitScale.ComputeScaleMillion(lightObject.Unit, lightObject.Brightness),
            };

            return ToElement(lightObject.Id, transformation, lightSourceSend);
        }

        /// <summary>
        /// The light's transform is used unchanged, and the profile contents are sent inline under
        /// a fixed file name.
        /// </summary>
        private static SceneInstance ConvertIesLightSource(IesLight lightObject)
        {
            var lightSourceSend = new global::IesLight
            {
                Color = lightObject.Color.Values,
                IesFileContent = lightObject.IesProfile,
                IesFile = "File.ies",
                Intensity = UnitScale.ComputeScaleMillion(lightObject.Unit, lightObject.Brightness),
            };

            return ToElement(lightObject.Id, lightObject.Transform, lightSourceSend);
        }

        private static SceneInstance ConvertDirectionalLightSource(DirectionalLight lightObject)
        {
            var lightSourceSend = new LightProperties
            {
                Color = lightObject.Color.Values,
                Intensity = 0d
            };

            // The transform is dmat4.Zero, the intensity is 0 and the instance is invisible, so a
            // directional light yields only a hidden instance.
            return ToElement(lightObject.Id, dmat4.Zero, lightSourceSend, null, false);
        }

        /// <summary>
        /// ExtractTransform cannot hit its default here, because HasLinearFace already required
        /// exactly one instance with one sub-instance.
        /// </summary>
        private static SceneInstance ConvertFaceToLinearLightSource(MeshLight lightObject, IReadOnlyList<ObjectDefinition> instanceRecords)
        {
            return ConvertFaceToLinearLightSource(lightObject, ExtractLineInformation(instanceRecords), ExtractTransform(instanceRecords));
        }

        /// <summary>
        /// Length is the endpoint distance times 0.001; endpoints 2000 apart give a Length of 2.0.
        /// </summary>
        private static SceneInstance ConvertFaceToLinearLightSource(MeshLight lightObject, Tuple<vec3,vec3> points, dmat4 transform)
        {
            var lightSourceSend = new LinearLight
            {
                Color = lightObject.Color.Values, Intensity = UnitScale.ComputeScaleMillion(lightObject.Unit,lightObject.Brightness), Length = dvec3.Distance(points.Item1,points.Item2)*0.001
            };

            var facePlaneTransform = CalculateTransform(points.Item1,points.Item2);

            // With the sub-instance transform on the left, the face-plane transform places the
            // light within the tessellation's space first, and the sub-instance transform then
            // places it in the scene.
            return ToElement(lightObject.Id, transform * facePlaneTransform, lightSourceSend);
        }

        private static SceneInstance ConvertFaceToAreaLightSource(MeshLight lightObject, IReadOnlyList<ObjectDefinition> instanceRecords)
        {
            return ConvertFaceToAreaLightSource(lightObject, TryExtractRectangularFace(instanceRecords), ExtractTransform(instanceRecords));
        }

        /// <summary>
        /// The points are read as ordered corners: Length runs along edge 0→1 and Width along edge
        /// 0→3. Corners (0,0,0), (1000,0,0), (1000,1000,0), (0,1000,0) give 1.0 for both.
        /// </summary>
        private static SceneInstance ConvertFaceToAreaLightSource(MeshLight lightObject, vec3[] points, dmat4 transform)
        {
            var lightSourceSend = new RectangleLight
            {
                Color = lightObject.Color.Values,
                Intensity = UnitScale.ComputeScaleMajor(lightObject.Unit,lightObject.Brightness),
                Length = dvec3.Distance(points[0],points[1])*0.001,
                Width = dvec3.Distance(points[0],points[3])*0.001
            };

            var facePlaneTransform = CalculateTransform(points[0],points[1],points[2],points[3]);

            return ToElement(lightObject.Id, transform * facePlaneTransform, lightSourceSend);
        }

        /// <summary>
        /// Layer visibility is always true; only isVisible varies, and it is false for directional
        /// and zero-tessellation lights. The same id goes on both the instance and its definition.
        /// </summary>
        private static SceneInstance ToElement(VgsId instancedLightSourceId, dmat4 transformation, ContentModel lightSourceDefinition, SceneInstance[] subInstances = null, bool isVisible = true)
        {
            return new SceneInstance
            {
                Id = new IValue(instancedLightSourceId),
                IsLayerVisible = true,
                IsVisible = isVisible,
                Transformation = transformation,
                Definition = ToElementDefinition(instancedLightSourceId, lightSourceDefinition, subInstances),
            };
        }

        /// <summary>
        /// SubInstances on the returned definition is never null, because a null argument becomes
        /// an empty array.
        /// </summary>
        private static ObjectDefinition ToElementDefinition(VgsId instancedLightSourceId, ContentModel lightSourceDefinition, SceneInstance[] subInstances = null)
        {
            var instanceDefinition = new ObjectDefinition
            {
                Id = new IValue(instancedLightSourceId),
                Content = lightSourceDefinition,
                SubInstances = subInstances ?? new SceneInstance[0],
            };

            return instanceDefinition;
        }

        /// <summary>
        /// Builds a scene node as if the mesh light were ordinary geometry, with its own id as the
        /// only material. The element resolver then turns the node and the tessellation records
        /// into the instance.
        /// </summary>
        private SceneInstance ConvertInstancedLightSourceAsIfExplicit(MeshLight lightObject, IReadOnlyList<ObjectDefinition> instanceRecords)
        {
            var definition = new SceneNode(lightObject.Id);
            definition.MaterialIds = new[] { ToVgsId(lightObject) };
            definition.TessellationId = lightObject.TessellationId;
            definition.Transform = lightObject.Transform;

            return _elementResolver.ResolveItem(definition, instanceRecords);
        }

        private static VgsId ToVgsId(MeshLight lightObject)
        {
            // Use LightObject Id instead of material Id to upload light as materia as well.
            return lightObject.Id;
        }

        private static bool HasLinearFace(IReadOnlyList<ObjectDefinition> instanceRecords)
        {
            return ExtractLineInformation(instanceRecords) != null;
        }

        /// <summary>
        /// Returns the first two points only when the single face has exactly two; any other count
        /// or shape yields null.
        /// </summary>
        private static Tuple<vec3,vec3> ExtractLineInformation(IReadOnlyList<ObjectDefinition> instances)
        {
            var faceInstance = GetSingleFace(instances);
            if (faceInstance is { Points: { Length: 2 } })
            {
                return new Tuple<vec3, vec3>(faceInstance.Points[0], faceInstance.Points[1]);
            }

            return null;
        }

        /// <summary>
        /// A face is returned only for one shape: one instance, one sub-instance, MeshGeometry
        /// content and one face. The null-conditional checks turn missing sub-instances,
        /// definitions or faces into null instead of an exception.
        /// </summary>
        internal static MeshFace GetSingleFace(IReadOnlyList<ObjectDefinition> instances)
        {
            if (instances.Count == 1)
            {
                if (instances[0].SubInstances?.Length == 1)
                {
                    if (instances[0].SubInstances[0].Definition?.Content is MeshGeometry tessellationData)
                    {
                        if (tessellationData.Faces?.Length == 1)
                        {
                            return tessellationData.Faces[0];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Follows the same one-instance, one-sub-instance path as GetSingleFace; default(dmat4) is
        /// the all-zero matrix.
        /// </summary>
        private static dmat4 ExtractTransform(IReadOnlyList<ObjectDefinition> instances)
        {
            if (instances.Count == 1)
            {
                if (instances[0].SubInstances?.Length == 1)
                {
                    return instances[0].SubInstances[0].Transformation;
                }
            }

            return default(dmat4);
        }

        private static bool HasRectangularFace(IReadOnlyList<ObjectDefinition> instances)
        {
            var points = TryExtractRectangularFace(instances);
            if (points == null)
            {
                return false;
            }

            // Only four-point faces reach this check, which uses a tolerance of 0.01.
            return MatrixMath.ArePointsAlmostRectangular(points[0],points[1],points[2],points[3], 0.01f);
        }

        private static vec3[] TryExtractRectangularFace(IReadOnlyList<ObjectDefinition> instances)
        {
            var faceInstance = GetSingleFace(instances);
            if (faceInstance is { Points: { Length: 4 } })
            {
                return faceInstance.Points;
            }
            return null;
        }

        /// <summary>
        /// For example, start (0,0,0) and end (2000,0,0) give a middle of (1000,0,0) and a
        /// direction of (2000,0,0).
        /// </summary>
        private static dmat4 CalculateTransform(dvec3 start, dvec3 end)
        {
            var middle = (start + end) / 2.0;
            var direction = end-start;
            return MatrixMath.CalculateTransform(middle, direction) * FLIP_YZ_UP;
        }

        private static dmat4 CalculateTransform(dvec3 start, dvec3 end, dvec3 third, dvec3 fourth)
        {
            var vectorX = fourth - start;
            // vectorY is the cross product of the two edges from corner 0, so it is the face
            // normal rather than an in-plane edge. For the square above, (1000,0,0) × (0,1000,0)
            // gives (0,0,1000000), and the center is (500,500,0).
            var vectorY = dvec3.Cross(end - start, vectorX);
            var center = (start + end + third + fourth) / 4d;
            return MatrixMath.CalculatePlaneTransform(center, vectorX, vectorY);
        }

        /// <summary>
        /// Used when the tessellation is missing or empty. It keeps the light's transform but emits
        /// a hidden, zero-intensity instance, so the light still yields an element.
        /// </summary>
        private SceneInstance ConvertZeroLightSource(MeshLight lightObject)
        {
            var lightSourceSend = new LightProperties
            {
                Color = lightObject.Color.Values,
                Intensity = 0d
            };

            return ToElement(lightObject.Id, lightObject.Transform, lightSourceSend, null, false);
        }
    }
}
