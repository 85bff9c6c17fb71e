/*
 * Converts a Revit light node into an exported complex light by reading named properties from the
 * node's light asset. Local functions derive the shape, the distribution, the color and the
 * intensity. The order of the calls matters: GetIntensity reads the solid angle from the
 * distribution and the shape from the area type, so both must be computed first. A missing
 * property falls back to a default: zero for numbers, the first enum member, 6500 K for
 * temperature, and a white filter.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Materials;
using Eltador.Revit.Plugin.Materials.Colors;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Revit.Plugin.RenderingSync.Lights
{
    public class LightParser
    {
        /// <summary>
        /// A matrix built from the negated Y, X and Z unit vectors.
        /// </summary>
        public static readonly dmat4 TransformationToCommonCoordinateSystem = new(-dvec3.UnitY, -dvec3.UnitX, -dvec3.UnitZ);

        public ExportedComplexLight ParseLight(LightNode lightNode)
        {
            var asset = lightNode.GetAsset();
            return ParseGenericPhotometricLightAsset(asset);
        }

        private ExportedComplexLight ParseGenericPhotometricLightAsset(Asset asset)
        {
            // The area type and distribution come first because GetIntensity depends on both
            // results.
            var areaType = GetAreaType();
            var lightDistribution = GetLightDistribution();
            var lightColor = GetLightColor();
            var intensity = GetIntensity();

            return new ExportedComplexLight
            {
                LightShape = areaType.LightShape,
                ShapeParam1 = (float)areaType.PrimaryParameter,
                ShapeParam2 = (float)areaType.SecondaryParameter,
                LightDistribution = lightDistribution.Distribution,
                BeamAngle = (float)lightDistribution.PrimaryParameter,
                Color = lightColor,
                Intensity = intensity,
                IesFile = lightDistribution.IesFile,
                IesFileContent = lightDistribution.IesFileContent,
            };


            (LightShape LightShape, double PrimaryParameter, double SecondaryParameter) GetAreaType()
            {
                // A missing area type becomes Point, the first enum member.
                var type = asset.FindByName("lightobjectareatype")
                    .ParseEnum<LightObjectAreaType>() ?? default;

                switch (type)
                {
                    case LightObjectAreaType.Point:
                        return new ValueTuple<LightShape, double, double>(LightShape.Point, 0, 0);

                    case LightObjectAreaType.Rectangle:
                        // Rectangle dimensions are stored in feet and converted to meters.
                        double length = LengthUnitConverter.FootToMeter(asset.FindByName("rectangle_length")
                            .ParseDouble() ?? default);
                        bool isLinear = asset.FindByName("isLinearLight")
                            .ParseBoolean() ?? default;
                        // A linear light keeps only the length, as the first shape parameter of a
                        // line.
                        if (isLinear)
                        {
                            return new ValueTuple<LightShape, double, double>(LightShape.Line, length, 0);
                        }

                        double width = LengthUnitConverter.FootToMeter(asset.FindByName("rectangle_width")
                            .ParseDouble() ?? default);
                        // Rectangles carry the width as the first parameter and the length as the
                        // second.
                        return new ValueTuple<LightShape, double, double>(LightShape.Rect, width, length);

                    case LightObjectAreaType.Disc:
                        double radius = LengthUnitConverter.FootToMeter(asset.FindByName("disc_radius")
                            .ParseDouble() ?? default);
                        // The radius is doubled, so a 0.25 m radius gives a 0.5 m circle
                        // parameter.
                        double Diameter = radius * 2;

                        var normal = asset.FindByName("disc_normal")
                            .ParseDvec3();

                        return new ValueTuple<LightShape, double, double>(LightShape.Circle, Diameter, 0);
                }

                // Only area type values outside the three handled members reach this line, and
                // they give the default shape with zero sizes.
                return new ValueTuple<LightShape, double, double>(default(LightShape), 0, 0);
            }

            (LightDistribution Distribution, double PrimaryParameter, string IesFile, byte[] IesFileContent, double SolidAngle) GetLightDistribution()
            {
                // A missing distribution becomes Spherical, and the last tuple element is the
                // solid angle that GetIntensity uses.
                var distributions = asset.FindByName("distribution")
                    .ParseEnum<Distribution>() ?? default;

                switch (distributions)
                {
                    case Distribution.Spherical:
                        // A full sphere uses 4π steradians, while the hemispherical case below
                        // uses π.
                        return new ValueTuple<LightDistribution, double, string, byte[], double>(Cad.ExportedWorld.LightDistribution.SPHERICAL, 0.0, null, null, 4 * Math.PI);
                    case Distribution.Hemispherical:
                        return new ValueTuple<LightDistribution, double, string, byte[], double>(Cad.ExportedWorld.LightDistribution.HEMISPHERICAL, 0.0, null, null, Math.PI);
                    case Distribution.Spot:
                        double fallOff = asset.FindByName("fallOff")
                            .ParseDouble() ?? default;
                        double hotSpot = asset.FindByName("hotSpot")
                            .ParseDouble() ?? default;
                        // The solid angle blends a tenth of the falloff cone with half of the
                        // hotspot cone. The falloff angle also becomes the beam angle.
                        double solidAngle = Calculator.SteradiantOfAngle(fallOff) * 0.1 + Calculator.SteradiantOfAngle(hotSpot) * 0.5;
                        return new ValueTuple<LightDistribution, double, string, byte[], double>(LightDistribution.SPOT, fallOff, null, null, solidAngle);
                    case Distribution.Ies:
                        string lightProfileFileName = asset.FindByName("lightProfileFileName")
                            .ParseString();
                        byte[] lightProfileCacheData = asset.FindByName("lightProfileCacheData")
                            .ParseByteArray();
                        // An IES profile is passed on only when both its file name and its cached
                        // data are present. Either way the light is spherical with 4π.
                        if (lightProfileCacheData is not null && !string.IsNullOrEmpty(lightProfileFileName))
                        {
                            return new ValueTuple<LightDistribution, double, string, byte[], double>(Cad.ExportedWorld.LightDistribution.SPHERICAL, 0.0,
                                                                                                     lightProfileFileName, lightProfileCacheData, 4 * Math.PI);
                        }
                        return new ValueTuple<LightDistribution, double, string, byte[], double>(Cad.ExportedWorld.LightDistribution.SPHERICAL, 0.0, null,
                                                                                                 null, 4 * Math.PI);
                }

                // Distribution values outside the handled cases give a solid angle of 1.0, which
                // leaves the intensity unscaled.
                return new ValueTuple<LightDistribution, double, string, byte[], double>(default(LightDistribution), 0.0, null, null, 1.0);
            }

            dvec3 GetLightColor()
            {
                // Without a temperature the light defaults to 6500 K, and without a filter color
                // to ones, so the temperature color passes unchanged through the component-wise
                // product.
                double temperature = asset.FindByName("lightTemperature")
                    .ParseDouble() ?? 6500;
                dvec3 temperatureColor = ColorUtils.GetRgbFromTemperature(temperature);
                dvec3 spectralColor = asset.FindByName("filterColor")
                    .ParseDvec3() ?? dvec3.Ones;

                return temperatureColor * spectralColor;
            }

            double GetIntensity()
            {
                double solidAngle = lightDistribution.SolidAngle;

                var units = asset.FindByName("intensityUnits").ParseEnum<IntensityUnits>();
                double value = asset.FindByName("intensityValue").ParseDouble() ?? default;

                bool isPointLight = areaType.LightShape == LightShape.Point;

                // A missing unit gives an intensity of 0. Point lights are expressed per steradian
                // and other shapes as a total. For example, a 1000 lumen spherical point light
                // gives 1000 / 4π ≈ 79.6, while 100 candela on a rectangle gives 100 × 4π ≈
                // 1256.6.
                if (units != null)
                {
                    switch (units.Value)
                    {
                        case IntensityUnits.LuminousIntensity:
                            return isPointLight ? value : value * solidAngle;
                        case IntensityUnits.LuminousFlux:
                            return isPointLight ? value / solidAngle : value;
                        case IntensityUnits.Illuminance:
                            // Illuminance times distance squared gives intensity by the
                            // inverse-square law, for example 10 at a distance of 2 gives 40.
                            double illuminaceAt = asset.FindByName("illuminanceAt").ParseDouble() ?? default;
                            value = value * illuminaceAt * illuminaceAt;
                            return isPointLight ? value : value * solidAngle;
                        case IntensityUnits.Wattage:
                            // Watts times electrical efficiency gives a flux, which is then
                            // treated like the luminous flux case. A missing efficiency yields 0.
                            double electricalEfficiency = asset.FindByName("electricalEfficiency").ParseDouble() ?? default;
                            value *= electricalEfficiency;
                            return isPointLight ? value / solidAngle : value;
                    }
                }

                return 0.0;
            }
        }

        /// <summary>
        /// Point is the first member, so it is the fallback when the area type is missing.
        /// </summary>
        private enum LightObjectAreaType
        {
            Point,
            Rectangle,
            Disc,
        }

        /// <summary>
        /// Spherical is the first member, so it is the fallback when the distribution is missing.
        /// </summary>
        private enum Distribution
        {
            Spherical,
            Spot,
            Hemispherical,
            Ies,
        }

        /// <summary>
        /// Each member chooses one conversion branch in GetIntensity.
        /// </summary>
        private enum IntensityUnits
        {
            LuminousIntensity,
            LuminousFlux,
            Illuminance,
            Wattage,
        }
    }
}
