/*
 * Converts a Revit light's asset into an ExportedComplexLight. ParseGenericPhotometricLightAsset
 * computes shape, distribution, colour and intensity in that order. The order matters because
 * GetIntensity reads results from the first two. Asset values are found by property name, and
 * missing values mostly fall back to defaults.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.Utility;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Materials;
using Eltador.Revit.Plugin.Materials.Colors;
using Eltador.UnitConversion;
using GlmSharp;
using LightDistribution = Eltador.Cad.ExportedWorld.LightDistribution;
using LightShape = Eltador.Cad.ExportedWorld.LightShape;

namespace Eltador.Revit.Plugin.RenderingSync.Lights
{
    public class LightParser
    {
        public static readonly dmat4 TransformationToCommonCoordinateSystem = new dmat4(
            -dvec3.UnitY, -dvec3.UnitX, -dvec3.UnitZ
        );

        public ExportedComplexLight ParseLight(LightNode lightNode)
        {
            var asset = lightNode.GetAsset();

            var materialInfo = ParseGenericPhotometricLightAsset(asset);
            return materialInfo;
        }

        /// <summary>
        /// The local functions capture asset and the tuples computed above them, so these four
        /// calls must stay in this order.
        /// </summary>
        private ExportedComplexLight ParseGenericPhotometricLightAsset(Asset asset)
        {
            var areaType = GetLightShape();
            var lightDistribution = GetLightDistribution();
            var color = GetColor();
            var intensity = GetIntensity();

            var result = new ExportedComplexLight
            {
                LightShape = areaType.LightShape,
                ShapeParam1 = (float)areaType.Param1,
                ShapeParam2 = (float)areaType.Param2,
                LightDistribution = lightDistribution.PhotometricDistribution,
                BeamAngle = (float)lightDistribution.Angle,
                Color = color,
                Intensity = intensity,
                IesFile = lightDistribution.File,
                IesFileContent = lightDistribution.Content,
            };

            return result;

            // Revit LightShape gives us information about the shape of the light surface, i.e. point / rectangular /
            // disc etc. In addition, in case of a rectangular surface Revit allows a "linear" setting where the
            // remaining dimension is assumed to be a generally small value
            (LightShape LightShape, double Param1, double Param2) GetLightShape()
            {
                // A missing or unparsable area type defaults to Point, the first enum value.
                // Values outside the three listed ones fall to Ies.
                var shapeProperty = RevitMultiVersion.FindByName(asset, "lightobjectareatype").ParseEnum<LightObjectAreaType>().GetValueOrDefault();
                switch (shapeProperty)
                {
                    case LightObjectAreaType.Point:
                        return (LightShape.Point, 0, 0);
                    case LightObjectAreaType.Rectangle:
                        var length = RevitMultiVersion.FindByName(asset, "rectangle_length").ParseDouble();
                        // Revit lengths are in feet. For example, 4 ft becomes 1.2192 m.
                        var lengthInMeters = LengthUnitConverter.FootToMeter(length.GetValueOrDefault());
                        var linearLightProperty = RevitMultiVersion.FindByName(asset, "isLinearLight").ParseBoolean();
                        if (linearLightProperty == true)
                        {
                            // A linear light keeps only its length, and the width is set to 0.
                            return (LightShape.Linear, lengthInMeters, 0);
                        }

                        var width = RevitMultiVersion.FindByName(asset, "rectangle_width").ParseDouble();
                        var widthInMeters = LengthUnitConverter.FootToMeter(width.GetValueOrDefault());
                        return (LightShape.Rectangular, widthInMeters, lengthInMeters);
                    case LightObjectAreaType.Disc:
                        var diameter = RevitMultiVersion.FindByName(asset, "disc_radius").ParseDouble();
                        // The stored radius is doubled into a diameter in metres. For example, 0.5
                        // ft becomes 0.1524 m, then 0.3048 m.
                        var diameterInMeters = LengthUnitConverter.FootToMeter(diameter.GetValueOrDefault()) * 2;
                        var discDirection = RevitMultiVersion.FindByName(asset, "disc_normal").ParseDvec3();
                        return (LightShape.Disc, diameterInMeters, 0);
                    default:
                        return (LightShape.Ies, 0, 0);
                }
            }

            (LightDistribution PhotometricDistribution, double Angle, string File, byte[] Content,
                double Steradiant) GetLightDistribution()
            {
                // The last tuple element is a solid-angle value used by GetIntensity: 4π for
                // spherical, π for hemispherical, and 1 for unknown distributions.
                var distribution = RevitMultiVersion.FindByName(asset, "distribution").ParseEnum<Distribution>().GetValueOrDefault();
                switch (distribution)
                {
                    case Distribution.Spherical:
                        return (LightDistribution.Omni, 0, null, null, 4 * Math.PI);
                    case Distribution.Hemispherical:
                        return (LightDistribution.Hemispherical, 0, null, null, Math.PI);
                    case Distribution.Spot:
                        var fallOff = RevitMultiVersion.FindByName(asset, "fallOff").ParseDouble().GetValueOrDefault();
                        var hotSpot = RevitMultiVersion.FindByName(asset, "hotSpot").ParseDouble().GetValueOrDefault();
                        // The spot value weights the falloff angle's solid angle by 0.1 and the
                        // hotspot's by 0.5.
                        var area = (Calculator.SteradiantOfAngle(fallOff) * 0.1) +
                                   (Calculator.SteradiantOfAngle(hotSpot) * 0.5);
                        return (LightDistribution.Spot, fallOff, null, null, area);
                    case Distribution.Ies:
                        var fileName = RevitMultiVersion.FindByName(asset, "lightProfileFileName").ParseString();
                        var cacheData = RevitMultiVersion.FindByName(asset, "lightProfileCacheData").ParseByteArray();
                        // The IES file is passed on only when both its name and its cached bytes
                        // exist. Otherwise the light is exported as plain omni.
                        if (cacheData != null && !string.IsNullOrEmpty(fileName))
                        {
                            return (LightDistribution.Omni, 0, fileName, cacheData, 4 * Math.PI);
                        }

                        return (LightDistribution.Omni, 0, null, null, 4 * Math.PI);
                    default:
                        return (LightDistribution.None, 0, null, null, 1);
                }
            }

            dvec3 GetColor()
            {
                var temperature = RevitMultiVersion.FindByName(asset, "lightTemperature").ParseDouble();
                // A missing temperature defaults to 6500. A missing filter defaults to all ones,
                // leaving the temperature colour unchanged by the component-wise product.
                var temperatureColor = ColorUtils.GetRgbFromTemperature(temperature ?? 6500);
                var filter = RevitMultiVersion.FindByName(asset, "filterColor").ParseDvec3();
                var filterColor = filter ?? dvec3.Ones;
                return temperatureColor * filterColor;
            }

            // Point lights use the raw value for luminous intensity and divide flux by the solid
            // angle. Other shapes multiply intensity by the solid angle and use flux directly. A
            // missing unit, or one not listed here, yields 0.
            double GetIntensity()
            {
                var area = lightDistribution.Steradiant;
                var intensityUnitProperty = RevitMultiVersion.FindByName(asset, "intensityUnits").ParseEnum<IntensityUnits>();
                var intensityValue = RevitMultiVersion.FindByName(asset, "intensityValue").ParseDouble().GetValueOrDefault();

                bool isPointLight = areaType.LightShape == LightShape.Point;
                if (intensityUnitProperty != null)
                    switch (intensityUnitProperty)
                    {
                        case IntensityUnits.LuminousIntensity:
                            return isPointLight ? intensityValue : intensityValue * area;
                        case IntensityUnits.LuminousFlux:
                            return isPointLight ? intensityValue / area : intensityValue;
                        case IntensityUnits.Illuminance:
                            double illuminanceAt = RevitMultiVersion.FindByName(asset, "illuminanceAt").ParseDouble().GetValueOrDefault();
                            // Illuminance times distance squared gives intensity. For example, 100
                            // at distance 2 becomes 400 before the luminous-intensity branch.
                            intensityValue = intensityValue * illuminanceAt * illuminanceAt;
                            goto case IntensityUnits.LuminousIntensity;
                        case IntensityUnits.Wattage:
                            var electricalEfficiency = RevitMultiVersion.FindByName(asset, "electricalEfficiency").ParseDouble().GetValueOrDefault();
                            // Watts times efficiency gives flux. For example, 60 × 15 = 900, which
                            // an omni point light then divides by 4π to about 71.6.
                            intensityValue *= electricalEfficiency;
                            goto case IntensityUnits.LuminousFlux;
                    }

                return 0;
            }
        }

        /// <summary>
        /// These names are matched against the enum values that ParseEnum reads from the asset.
        /// </summary>
        private enum LightObjectAreaType
        {
            Point,
            Rectangle,
            Disc,
        }

        private enum Distribution
        {
            Spherical,
            Spot,
            Hemispherical,
            Ies
        }

        private enum IntensityUnits
        {
            LuminousIntensity,
            LuminousFlux,
            Illuminance,
            Wattage
        }
    }
}
