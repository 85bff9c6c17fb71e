/*
 * Converts the visual asset of a Revit light node into an ExportedComplexLight. ParseLight takes
 * the node's asset, and the private parsers each read named asset properties: emitter shape and
 * size, beam distribution with its solid angle, colour, and intensity. The shape and the
 * distribution's solid angle from the first two steps feed the intensity step. Any missing
 * property falls back to a fixed default, so an incomplete asset still yields a light.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Revit.Plugin.Export
{
    /// <summary>
    /// Holds no state, so one instance can parse any number of lights.
    /// </summary>
    public class LightParser
    {
        /// <summary>
        /// Members are matched against the asset's "distribution" value by ParseEnum.
        /// </summary>
        private enum Distribution
        {
            Spherical,
            Spot,
            Hemispherical,
            Ies,
        }

        private enum LightObjectAreaType
        {
            Point,
            Rectangle,
            Disc,
        }

        private enum IntensityUnits
        {
            LuminousIntensity,
            LuminousFlux,
            Illuminance,
            Wattage
        }

        /// <summary>
        /// Built from the negated Y, X and Z unit axes in that order, so it swaps X and Y and
        /// inverts all three axes.
        /// </summary>
        public static readonly dmat4 TransformationToCommonCoordinateSystem = new dmat4(-dvec3.UnitY, -dvec3.UnitX, -dvec3.UnitZ);

        public ExportedComplexLight ParseLight(LightNode lightNode)
        {
            var asset = lightNode.GetAsset();
            return ParseGenericPhotometricLightAsset(asset);
        }

        private ExportedComplexLight ParseGenericPhotometricLightAsset(Autodesk.Revit.DB.Visual.Asset asset)
        {                        
            // The shape is parsed before the intensity because intensity conversion depends on
            // whether the light is a point.
            var areaType = ParseAreaType(asset);
            var lightDistribution = ParseDistribution(asset);           
            var temperatureColor = ParseColor(asset);
            // Item5 is the solid angle in steradians that the intensity conversion multiplies or
            // divides by.
            var intensity = ParseIntensity(ref asset, temperatureColor, areaType.Item1, areaType.Item2,
                    lightDistribution.Item1, lightDistribution.Item5);

            var eltadorLight = new ExportedComplexLight()
            {
                LightShape = areaType.Item1,
                ShapeParam1 = (float)areaType.Item2,
                ShapeParam2 = (float)areaType.Item3,
                LightDistribution = lightDistribution.Item1,
                BeamAngle = (float)lightDistribution.Item2,
                Color = temperatureColor,
                Intensity = intensity,
                IesFile = lightDistribution.Item3,
                IesFileContent = lightDistribution.Item4
            };

            return eltadorLight;
        }

        private (LightShape Shape, double Param1, double Param2) ParseAreaType(
            Autodesk.Revit.DB.Visual.Asset asset)
        {
            // A missing or unmatched area type is treated as a point light.
            var areaType = asset.FindByName("lightobjectareatype").ParseEnum<LightObjectAreaType>() ?? LightObjectAreaType.Point;

            switch (areaType)
            {
                case LightObjectAreaType.Point:
                    return (LightShape.Point, default, default);                    

                case LightObjectAreaType.Rectangle:

                    // Asset lengths are in feet and are converted to meters here.
                    var rectLength = asset.FindByName("rectangle_length").ParseDouble() ?? 0.0;
                    rectLength = LengthUnitConverter.FootToMeter(rectLength);

                    if (asset.FindByName("isLinearLight").ParseBoolean() == true)
                    {
                        // A linear light keeps only its length, in the first parameter.
                        return (LightShape.Line, rectLength, default);
                    }
                    else
                    {
                        var rectWidth = asset.FindByName("rectangle_width").ParseDouble() ?? 0.0;
                        rectWidth = LengthUnitConverter.FootToMeter(rectWidth);

                        // Width comes first and length second, which is the reverse of the order
                        // the values are read in.
                        return (LightShape.Rectangle, rectWidth, rectLength);
                    }

                case LightObjectAreaType.Disc:

                    var diameter = (asset.FindByName("disc_radius").ParseDouble() ?? 0.0);
                    // The asset stores a radius, so the converted value is doubled; a radius of
                    // 0.5 ft becomes 0.1524 m and a diameter of 0.3048 m.
                    diameter = LengthUnitConverter.FootToMeter(diameter) * 2.0;

                    var normal = asset.FindByName("disc_normal").ParseDvec3();

                    return (LightShape.Disc, diameter, default);

                default:
                    return default;
            }
        }

        /// <summary>
        /// The last element is the solid angle the light covers: 4π for spherical, π for
        /// hemispherical, and a weighted estimate for spots.
        /// </summary>
        private (LightDistribution DistributionType, double AngleInDegrees, string IesFileName, byte[] IesFileContent, double Area)
            ParseDistribution(Autodesk.Revit.DB.Visual.Asset asset)
        {
            var distributionType = asset.FindByName("distribution").ParseEnum<Distribution>() ?? Distribution.Spherical;

            switch (distributionType)
            {
                case Distribution.Spherical:
                    return (LightDistribution.Spheric, default, null, null, 4.0 * System.Math.PI);

                case Distribution.Hemispherical:
                    return (LightDistribution.Hemispheric, default, null, null, System.Math.PI);

                case Distribution.Spot:
                    var fallOffDegrees = (asset.FindByName("fallOff").ParseDouble() ?? 0.0);
                    var hotSpotDegrees = (asset.FindByName("hotSpot").ParseDouble() ?? 0.0);
                    // The spot's solid angle weights the falloff cone by 0.1 and the hotspot cone
                    // by 0.5 and adds them. The reported beam angle is the falloff angle.
                    var area = Calculator.SteradiantOfAngle(fallOffDegrees) * 0.1 +
                                    Calculator.SteradiantOfAngle(hotSpotDegrees) * 0.5;
                    return (LightDistribution.Spotlight, fallOffDegrees, null, null, area);

                case Distribution.Ies:
                    var lightProfileFileName = asset.FindByName("lightProfileFileName").ParseString();
                    var lightProfileCacheData = asset.FindByName("lightProfileCacheData").ParseByteArray();
                    // IES data is passed on only when both the file name and the cached bytes are
                    // present. Both branches report a spheric distribution with a 4π solid angle.
                    if (lightProfileCacheData != null && !string.IsNullOrEmpty(lightProfileFileName))
                    {
                        return (LightDistribution.Spheric, 0.0, lightProfileFileName, lightProfileCacheData, 4.0 * System.Math.PI);
                    }
                    else
                    {
                        return (LightDistribution.Spheric, 0.0, null, null, 4.0 * System.Math.PI);
                    }

                default:
                    return (default(LightDistribution), default, null, null, 1.0d);
            }
        }


        private dvec3 ParseColor(Autodesk.Revit.DB.Visual.Asset asset)
        {
            var temperature = asset.FindByName("lightTemperature").ParseDouble();
            // A missing colour temperature defaults to 6500 K.
            var temperatureRgb = ColorUtils.GetRgbFromTemperature(temperature ?? 6500.0);            

            var filterColor = asset.FindByName("filterColor").ParseDvec3();            
            var filterFarbe = filterColor ?? dvec3.Ones;

            // The filter colour tints the temperature colour component by component. With no
            // filter it is white, which leaves the temperature colour unchanged.
            return temperatureRgb * filterFarbe;
        }

        private double ParseIntensity(ref Autodesk.Revit.DB.Visual.Asset asset,
            dvec3 temperatureColor,
            LightShape lightShape, double lightShapeParam1,
            LightDistribution lightDistribution, double lightDistributionArea)
        {
            var isPointLamp = lightShape == LightShape.Point;

            var intensityUnit = asset.FindByName("intensityUnits").ParseEnum<IntensityUnits>();
            var intensityValue = asset.FindByName("intensityValue").ParseDouble() ?? 0.0d;

            // With no unit given, the intensity is 0 regardless of the value.
            if (intensityUnit != null)
            {
                switch (intensityUnit)
                {
                    case IntensityUnits.LuminousIntensity:
                        if (!isPointLamp)
                        {
                            // Candela are scaled to a flux by the solid angle; for example, 100 cd
                            // on a spherical rectangle gives 100 × 4π ≈ 1256.6.
                            intensityValue = intensityValue * lightDistributionArea;
                        }
                        return intensityValue;

                    case IntensityUnits.LuminousFlux:
                        if (!isPointLamp)
                        {
                            return intensityValue;
                        }
                        else
                        {
                            // A point lamp needs candela, so its flux is spread over the solid
                            // angle; for example, 1000 lm spherical gives 1000 / 4π ≈ 79.6.
                            return intensityValue / lightDistributionArea;
                        }

                    case IntensityUnits.Illuminance:
                        var illuminanceAt = asset.FindByName("illuminanceAt").ParseDouble() ?? 0.0d;
                        // Lux measured at a distance is turned into candela by multiplying by the
                        // distance squared; 50 at 2 gives 200. That value then takes the luminous
                        // intensity path.
                        intensityValue = intensityValue * illuminanceAt * illuminanceAt;
                        goto case IntensityUnits.LuminousIntensity;

                    case IntensityUnits.Wattage:

                        var efficiencyValue = asset.FindByName("electricalEfficiency").ParseDouble() ?? 0.0d;
                        // Watts times efficiency give lumens; 60 W at 15 gives 900. That value
                        // then takes the luminous flux path.
                        intensityValue *= efficiencyValue;
                        goto case IntensityUnits.LuminousFlux;
                }
            }

            return 0.0d;
        }
    }
}
