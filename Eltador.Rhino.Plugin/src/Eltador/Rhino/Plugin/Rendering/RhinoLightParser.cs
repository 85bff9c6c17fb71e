/*
 * Converts Rhino lights into exported instances grouped under one lights container. ParseAllLights
 * walks the light table by index and skips deleted entries. ParseLight filters out lights that are
 * invalid, disabled, zero-intensity or of an unsupported style. CreateExportedLight then builds
 * the light record and a local transform whose columns are the light's axes and its position.
 * Point, spot, linear and rectangular styles each get their own builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.ExportedWorld;
using Eltador.UnitConversion;
using Eltador.Rhino.Plugin.Rendering;
using GlmSharp;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Eltador.Rhino.Plugin.Rendering
{
    public class RhinoLightParser
    {
	    private readonly ILogger _logger;

	    /// <summary>
	    /// Any other light style, such as directional, makes the light invalid, so ParseLight
	    /// returns null for it.
	    /// </summary>
	    public bool IsSupportedLight(Light lightGeometry) => lightGeometry.IsPointLight ||
															lightGeometry.IsSpotLight ||
															lightGeometry.IsLinearLight ||
															lightGeometry.IsRectangularLight;

		public bool IsValidLight(Light lightGeometry) => lightGeometry.IsValid &&
														lightGeometry.IsEnabled &&
														lightGeometry.Intensity > 0 &&
														IsSupportedLight(lightGeometry);

        private static (ExportedLight Light, dmat4 Transformation) CreateExportedLight(UnitSystem modelUnitSystem, Light lightGeometry)
        {
            var position = lightGeometry.Location.ToGlm();
            // Rhino intensity is mapped exponentially: 0.5 gives 10^3−1 = 999 and 1 gives 999999.
            // Zero would give 0, but IsValidLight already rejects it.
            var luminousIntensity = Math.Pow(10, lightGeometry.Intensity * 6) - 1;
            var color = new dvec3(
                ColorUnitConverter.RgbSingleToLinearSingle(lightGeometry.Diffuse.R),
                ColorUnitConverter.RgbSingleToLinearSingle(lightGeometry.Diffuse.G),
                ColorUnitConverter.RgbSingleToLinearSingle(lightGeometry.Diffuse.B));
            // Only the lengths of linear and rectangular lights are scaled to meters here.
            // Positions stay in model units, because the root instance's transform scales the
            // whole lights container.
            var documentScale = RhinoMath.UnitScale(modelUnitSystem, UnitSystem.Meters);

            if (lightGeometry.IsPointLight)
            {
                return CreatePointLight(luminousIntensity, color, position);
            }

            if (lightGeometry.IsSpotLight)
            {
                return CreateSpotLight(lightGeometry, luminousIntensity, color, position);
            }

            if (lightGeometry.IsLinearLight)
            {
                return CreateLinearLight(lightGeometry, luminousIntensity, color, documentScale, position);
            }

            if (lightGeometry.IsRectangularLight)
            {
                return CreateRectangularLight(lightGeometry, luminousIntensity, color, documentScale, position);
            }

            // This is reached only through ParseLight, whose IsValidLight check admits just the
            // four styles above.
            throw new ArgumentOutOfRangeException($"Unknown type of light {lightGeometry.LightStyle}");
        }

        private static (ExportedLight Light, dmat4 transformation) CreateRectangularLight (Light lightGeometry,
            double luminousIntensity,
            dvec3 color,
            double documentScale,
            dvec3 position)
        {
            var exportedLight = new ExportedRectangularLight
            {
                Intensity = luminousIntensity,
                Color = color,
                Length = lightGeometry.Length.ToGlm().Length * documentScale,
                Width = lightGeometry.Width.ToGlm().Length * documentScale
            };

            // Moves Location from the corner to the centre: a corner (0,0,0) with length (2,0,0)
            // and width (0,1,0) gives (1,0.5,0).
            position += lightGeometry.Length.ToGlm() / 2;
	        position += lightGeometry.Width.ToGlm() / 2;

	        var vectorLength = lightGeometry.Length.ToGlm();
	        var vectorWidth = lightGeometry.Width.ToGlm();
	        var vectorDirection = lightGeometry.Direction.ToGlm();

	        // The light's local X, Y and Z columns are the length, width and facing direction, and
	        // position is the translation.
	        var transformation = new dmat4(vectorLength.Normalized,
		        vectorWidth.Normalized,
		        vectorDirection.Normalized,
		        position);

            return (exportedLight, transformation);
        }

        private static (ExportedLight Light, dmat4 Transformation) CreateLinearLight(Light lightGeometry,
            double luminousIntensity,
            dvec3 color,
            double documentScale,
            dvec3 position)
        {
            var exportedLight = new ExportedLinearLight
            {
                Intensity = luminousIntensity,
                Color = color,
                Length = lightGeometry.Length.ToGlm().Length * documentScale
            };

            position += lightGeometry.Length.ToGlm() / 2;

            var vectorLength = lightGeometry.Length.ToGlm();
            // The cross product with a non-parallel helper gives a width perpendicular to the
            // length. The direction is perpendicular to both, so the frame is orthogonal by
            // construction.
            var vectorWidth = dvec3.Cross(Calculator.GetNonParallelVector(vectorLength), vectorLength);
            var vectorDirection = dvec3.Cross(vectorLength, vectorWidth);
            var transformation = new dmat4(vectorDirection.Normalized,
	            vectorLength.Normalized,
	            vectorWidth.Normalized,
	            position);

            return (exportedLight, transformation);
        }

        private static (ExportedLight Light, dmat4 Transformation) CreateSpotLight(Light lightGeometry,
            double luminousIntensity,
            dvec3 color,
            dvec3 position)
        {
            var exportedLight = new ExportedSpotLight
            {
                Intensity = luminousIntensity,
                Color = color,
                BeamAngle = lightGeometry.SpotAngleRadians * 2
            };

            var vectorDirection = lightGeometry.Direction.ToGlm();
            // Same helper-vector construction as the linear light, but here the facing direction
            // is the local Z axis.
            var vectorWidth = dvec3.Cross(Calculator.GetNonParallelVector(vectorDirection), vectorDirection);
            var vectorLength = dvec3.Cross(vectorDirection, vectorWidth);

            var transformation = new dmat4(vectorWidth.Normalized,
                vectorLength.Normalized,
                vectorDirection.Normalized,
                position);

            return (exportedLight, transformation);
        }

        private static (ExportedLight Light, dmat4 Transformation) CreatePointLight(double luminousIntensity,
            dvec3 color,
            dvec3 position)
        {
            var exportedLight = new ExportedPointLight
            {
                Intensity = luminousIntensity,
                Color = color
            };
            // Point lights need no orientation, only a translation.
            var transformation = dmat4.Translate(position);

            return (exportedLight, transformation);
        }

        public RhinoLightParser(ILogger logger)
        {
	        _logger = logger;
        }

        public ExportedModelInstance ParseAllLights(RhinoDoc doc)
        {
	        var lightObjects = new List<ExportedModelInstance>();
	        var count = doc.Lights.Count;

	        for (var lightIndex = 0 ; lightIndex < count; lightIndex++)
	        {
		        // A DocumentCollectedException for one index is logged and the loop moves on to
		        // the remaining lights.
		        try
		        {
			        var light = doc.Lights[lightIndex];

			        if (light.IsDeleted) continue;

			        var parsedLight = ParseLight(light);

			        if (parsedLight != null)
			        {
				        lightObjects.Add(parsedLight);
			        }
		        }
		        catch (global::Rhino.Runtime.DocumentCollectedException exception)
		        {
			        _logger.LogException(exception);
		        }
	        }

	        // The definition and the instance share the SpecialLightsContainer id, and the
	        // identity transform leaves positioning to the root.
	        var definition = new ExportedModelDefinition()
	        {
		        Id = ExportId.SpecialLightsContainer,
		        SubInstances = lightObjects.ToArray()
	        };

	        var result = new ExportedModelInstance()
	        {
		        Id = ExportId.SpecialLightsContainer,
		        Definition = definition,
		        Transformation = dmat4.Identity,
		        IsVisible = true,
		        IsLayerVisible = true
	        };

	        return result;
        }

        public ExportedModelInstance ParseLight(LightObject light)
        {
	        if (!IsValidLight(light.LightGeometry)) return null;

	        var layer = light.Document.Layers[light.Attributes.LayerIndex];
	        var id = new ExportId(light.Id);
	        var (content, transformation) = CreateExportedLight(light.Document.ModelUnitSystem, light.LightGeometry);
	        var definition = new ExportedModelDefinition
	        {
		        Id = id,
		        Content = content
	        };

	        // Visibility here depends only on the hidden flag; there is no page-space check like
	        // the one applied to geometry.
	        var result = new ExportedModelInstance
	        {
		        Id = id,
		        Definition = definition,
		        IsVisible = !light.IsHidden,
		        IsLayerVisible = layer.IsVisible,
		        Layer = new ExportId(layer.Id),
		        Transformation = transformation
	        };

	        return result;
        }
    }
}
