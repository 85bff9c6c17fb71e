/*
 * Turns the lights of a Rhino document into scene nodes. ConvertLights walks the document's light
 * table, skips deleted entries, converts each light through ConvertLight and gathers the non-null
 * results under one container node with an identity transform. ConvertLight keeps only enabled
 * lights with positive intensity and maps their colour and intensity. It then picks a content type
 * and a node transform for point, spot, linear and rectangular lights, and returns null for any
 * other kind. The export context is used only for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using GlmSharp;

namespace Access
{
    public class LightExporter
    {
        readonly ExportContext exportContext;

        public LightExporter(ExportContext exportContext)
        {
            this.exportContext = exportContext;
        }

        public SceneNode ConvertLights(Rhino.RhinoDoc rhinoDoc)
        {
            var lightList = new List<SceneNode>();
            {
                int count = rhinoDoc.Lights.Count;
                for (int i = 0; i < count; ++i)
                {
                    // A light whose document has been collected raises DocumentCollectedException;
                    // it is logged as a warning and the loop goes on to the next index, so one bad
                    // entry doesn't abort the whole light export.
                    try
                    {
                        var light = rhinoDoc.Lights[i];
                        if (light.IsDeleted)
                            continue;

                        var lightInstance = ConvertLight(light);
                        if (lightInstance != null)
                            lightList.Add(lightInstance);
                    }
                    catch (Rhino.Runtime.DocumentCollectedException ex)
                    {
                        ExportLogger.Log(this.exportContext, ex, null, LogSeverity.Warning);
                    }
                }
            }

            // The container's definition and node share the special lights id, and
            // SceneExporter.ExportDocument appends this node as the last child of the root.
            var contentIdStruct = new SceneDefinition
            {
                Id = ObjectId.SpecialLightsContainer,
                SubInstances = lightList.ToArray()
            };

            return new SceneNode
            {
                Id = ObjectId.SpecialLightsContainer,
                Definition = contentIdStruct,
                Transformation = mat4.Identity,
                IsVisible = true,
                IsLayerVisible = true,
            };
        }

        public SceneNode ConvertLight(LightObject lightObject)
        {
            var light = lightObject.LightGeometry;
            // Disabled lights, and lights with zero or negative intensity, produce no node;
            // ConvertLights drops the null.
            if (!light.IsEnabled || light.Intensity <= 0)
            {
                return null;
            }

            var id = new ObjectId(lightObject.Id);

            // Meters per model unit, e.g. 0.001 for millimetres. It is applied only to the scalar
            // Length and Width below, while positions stay in model units and are scaled by the
            // root node's transform.
            double unitScale = Rhino.RhinoMath.UnitScale(lightObject.Document.ModelUnitSystem, UnitSystem.Meters);

            var position = GeometryConverter.ToGlm(light.Location);
            var layer = lightObject.Document.Layers[lightObject.Attributes.LayerIndex];

            var idstruct = new SceneDefinition
            {
                Id = id
            };

            var contentInstance = new SceneNode()
            {
                Id = id,
                Definition = idstruct,
                IsVisible = !lightObject.IsHidden,
                IsLayerVisible = layer.IsVisible,
                Layer = new ObjectId(layer.Id),
                Transformation = mat4.Translate(position),
            };

            // Convert colors to something sensible.
            var color = new[] { light.Diffuse.R / 255D, light.Diffuse.G / 255D, light.Diffuse.B / 255D };
            // Intensity is mapped exponentially: 0.5 gives 10^3 - 1 = 999 and 1.0 gives 999999,
            // and the -1 makes values near zero map to near zero.
            var intensity = Math.Pow(10, light.Intensity* 6D) - 1;

            if (light.IsPointLight)
            {
                idstruct.Content = new PointLightContent { Intensity = intensity, Color = color };
            }
            else if (light.IsSpotLight)
            {
                // BeamAngle is twice SpotAngleRadians, e.g. a spot angle of 0.5 rad gives a beam
                // angle of 1.0 rad.
                idstruct.Content = new SpotLightContent { Intensity = intensity, Color = color, BeamAngle = light.SpotAngleRadians * 2 };

                var direction = GeometryConverter.ToGlm(light.Direction);
                // Builds an orthogonal frame around the direction: any cross product with
                // direction is perpendicular to it, and up is perpendicular to both, so the node's
                // third axis points along the light.
                var right = vec3.Cross(VectorHelpers.GetPerpendicular(direction), direction);
                var up = vec3.Cross(direction, right);
                contentInstance.Transformation = new mat4(right.Normalized, up.Normalized, direction.Normalized, position);
            }
            else if (light.IsLinearLight)
            {
                idstruct.Content = new LinearLightContent { Intensity = intensity, Color = color, Length = GeometryConverter.ToGlm(light.Length).Length * unitScale };

                // Moves the node from the light's location to the midpoint of its length vector,
                // e.g. location (0,0,0) and length (4,0,0) give (2,0,0).
                position += GeometryConverter.ToGlm(light.Length) / 2;

                var length = GeometryConverter.ToGlm(light.Length);
                // Same frame construction as for spot lights, but with the length vector as the
                // node's second axis.
                var width = vec3.Cross(VectorHelpers.GetPerpendicular(length), length);
                var forward = vec3.Cross(length, width);
                contentInstance.Transformation = new mat4(forward.Normalized, length.Normalized, width.Normalized, position);
            }
            else if (light.IsRectangularLight)
            {
                idstruct.Content = new RectangularLightContent { Intensity = intensity, Color = color, Length = GeometryConverter.ToGlm(light.Length).Length * unitScale, Width = GeometryConverter.ToGlm(light.Width).Length * unitScale };

                // Shifting by half the length and half the width puts the node at the rectangle's
                // centre: location (0,0,0), length (2,0,0) and width (0,4,0) give (1,2,0).
                position += GeometryConverter.ToGlm(light.Length) / 2;
                position += GeometryConverter.ToGlm(light.Width) / 2;

                var length = GeometryConverter.ToGlm(light.Length);
                var width = GeometryConverter.ToGlm(light.Width);
                var direction = GeometryConverter.ToGlm(light.Direction);
                // The axes are the length, width and direction vectors, only normalized, not made
                // orthogonal to each other.
                contentInstance.Transformation = new mat4(length.Normalized, width.Normalized, direction.Normalized, position);
            }
            else
            {
                return null;
            }

            return contentInstance;
        }
    }
}
