/*
 * Converts a light node into a LightDefinition by running it through an injected asset converter
 * and reading the resulting asset's parameters. ConvertLightNode delegates to ApplyParameters,
 * which works in order: it sets shape, then distribution, then colour, then intensity. The
 * intensity step depends on the two earlier ones, because it uses the chosen shape and the solid
 * angle taken from the distribution. Every parameter lookup goes through
 * StringResources.ReadString keys, and missing numeric values mostly fall back to zero.
 */
using System;
using Autodesk.Revit.DB;
using GlmSharp;

namespace MaterialConversion
{
    public class PhotometricLightConverter
    {
        /// <summary>
        /// Supplies the asset whose parameters are read, so each conversion relies on what this
        /// converter returns.
        /// </summary>
        private readonly IAssetConverter assetConverter;

        public PhotometricLightConverter(IAssetConverter converter)
        {
            assetConverter = converter;
        }

        /// <summary>
        /// Built from the negated unit Y, X and Z vectors, so it swaps the first two axes and flips
        /// the sign of all three.
        /// </summary>
        public static readonly dmat4 OrientationMatrix = new dmat4(
            -dvec3.UnitY,
            -dvec3.UnitX,
            -dvec3.UnitZ
        );

        /// <summary>
        /// Returns a new definition on every call, so nothing carries over between lights.
        /// </summary>
        public LightDefinition ConvertLightNode(LightNode lightNode)
        {
            var assetNode = assetConverter.Convert(
                    lightNode
            );
            var definition = new LightDefinition();
            ApplyParameters(assetNode, definition);
            return definition;
        }

        private enum ShapeKind
        {
            Point,
            Cylinder,
            Rectangle,
        }

        private enum DistributionKind
        {
            Omnidirectional,
            Conical,
            Hemispherical,
            IesFile,
        }

        private enum IntensityUnit
        {
            Watts,
            Lumens,
            Lux,
            Candela,
        }

        private void ApplyParameters(
            AssetNode assetNode,
            LightDefinition definition)
        {
            // The asset node must also implement IParameterHost, or this cast throws
            // InvalidCastException before any field is set.
            var parameters = (IParameterHost)assetNode;
            // A missing or unparsable shape falls back to the enum default, Point, which leaves
            // ShapeParam1 and ShapeParam2 untouched.
            switch (
                ParameterConverter.ToEnum<
                    ShapeKind
                >(
                    parameters[StringResources.ReadString(6203)]
                ) ?? default
            )
            {
                case ShapeKind.Point:
                    definition.LightShape = CameraTypes.LightShapeType.Point;
                    break;

                case ShapeKind.Cylinder:
                    // The flag decides between a flat disc and a cylinder; a null flag is treated
                    // as a cylinder.
                    switch (
                        ParameterConverter.ToBool(parameters[StringResources.ReadString(6242)])
                    )
                    {
                        case true:
                            definition.LightShape = CameraTypes.LightShapeType.Disc;
                            // Missing dimensions become 0 before the meter conversion, which gives
                            // a zero-sized shape.
                            definition.ShapeParam1 = (float)LengthConverter.ToMeters(ParameterConverter.ToFloat(
                                    parameters[StringResources.ReadString(6269)]
                                ) ?? default);
                            break;

                        default:
                            definition.LightShape = CameraTypes.LightShapeType.Cylinder;
                            definition.ShapeParam1 = (float)LengthConverter.ToMeters(ParameterConverter.ToFloat(
                                    parameters[StringResources.ReadString(6302)]
                                ) ?? default);
                            // The cylinder reuses the same parameter key as the disc radius for
                            // its second dimension.
                            definition.ShapeParam2 = (float)LengthConverter.ToMeters(ParameterConverter.ToFloat(
                                    parameters[StringResources.ReadString(6269)]
                                ) ?? default);
                            break;
                    }
                    break;

                case ShapeKind.Rectangle:
                    definition.LightShape = CameraTypes.LightShapeType.Rectangle;
                    // Doubles the converted length, so a converted 0.25 m becomes a ShapeParam1 of
                    // 0.5.
                    definition.ShapeParam1 = (float)LengthConverter.ToMeters(ParameterConverter.ToFloat(
                            parameters[StringResources.ReadString(6333)]
                        ) ?? default) * 2f;
                    break;
            }

            // Stays 1.0 only if the distribution value matches none of the cases below, because a
            // missing value falls back to Omnidirectional (4π).
            var solidAngle = 1.0;

            switch (
                    ParameterConverter.ToEnum<
                        DistributionKind
                    >(
                        parameters[StringResources.ReadString(6379)]
                    ) ?? default
            )
            {
                case DistributionKind.Omnidirectional:
                    definition.LightDistribution = CameraTypes.LightDistributionType.Spherical;
                    solidAngle = 4.0 * Math.PI;
                    break;

                case DistributionKind.Hemispherical:
                    definition.LightDistribution = CameraTypes.LightDistributionType.Hemispherical;
                    solidAngle = Math.PI;
                    break;

                // Beam angle is also stored on the definition, while the solid angle is a weighted
                // mix of 0.1 of the beam cone plus 0.5 of the field cone.
                case DistributionKind.Conical:
                    definition.LightDistribution = CameraTypes.LightDistributionType.Spot;
                    float beamAngle = ParameterConverter.ToFloat(
                                parameters[StringResources.ReadString(6404)]
                            ) ?? default,
                        fieldAngle = ParameterConverter.ToFloat(
                                parameters[StringResources.ReadString(6419)]
                            ) ?? default;
                    definition.BeamAngle = beamAngle;
                    solidAngle =
                            AngleHelper.SolidAngle(beamAngle)
                            * 0.1
                            + AngleHelper.SolidAngle(fieldAngle)
                            * 0.5
                            ;
                    break;

                // IES lights are treated as spherical for intensity scaling, whatever the profile
                // contains.
                case DistributionKind.IesFile:
                    definition.LightDistribution = CameraTypes.LightDistributionType.Spherical;
                    solidAngle = 4.0 * Math.PI;

                    var iesFile = ParameterConverter.ToText(
                        parameters[StringResources.ReadString(6434)]);
                    var iesFileContent = ParameterConverter.ToBytes(
                        parameters[StringResources.ReadString(6475)]);
                    // The file name and the content are set together or not at all, so a
                    // definition never carries a name without bytes.
                    if (iesFileContent != null && !string.IsNullOrEmpty(iesFile))
                    {
                        definition.IesFile = iesFile;
                        definition.IesFileContent = iesFileContent;
                    }

                    break;
            }

            // A missing colour temperature defaults to 6500 K, and a missing tint defaults to
            // white, so an unset light keeps the colour of 6500 K.
            var temperatureColor = ColorTemperature.FromKelvin(ParameterConverter.ToFloat(
                    parameters[StringResources.ReadString(6518)]
                ) ?? 6500.0f);

            var tint = (ParameterConverter.ToVec3(
                    parameters[StringResources.ReadString(6551)]
                ) ?? vec3.Ones);

            // Multiplies the two colours component by component, which filters the temperature
            // colour through the tint.
            var color = vec3.Mul(temperatureColor, tint);

            ((IPhotometricLight)definition).Color = new double[]
            {
                color[0],
                color[1],
                color[2]
            };

            var intensityUnit = ParameterConverter.ToEnum<IntensityUnit>(
                parameters[StringResources.ReadString(6574)]
            );
            var intensity = ParameterConverter.ToFloat(
                    parameters[StringResources.ReadString(6603)]
                ) ?? default;
            // Reads the shape chosen in the first switch, so the shape must be set before this
            // point.
            var isPoint = definition.LightShape == CameraTypes.LightShapeType.Point;

            // When no unit is given, Intensity is left unassigned instead of being guessed.
            if (intensityUnit.HasValue)
            {
                switch (intensityUnit.Value)
                {
                    // Non-point shapes scale the value by the solid angle, so 10 with an
                    // omnidirectional spread becomes about 125.7.
                    case IntensityUnit.Watts:
                        ((IPhotometricLight)definition).Intensity =
                            isPoint
                            ? intensity
                            : (float)(intensity * solidAngle);
                        break;

                    // For a point light the value is divided across the solid angle, so 1000 with
                    // an omnidirectional spread gives about 79.6; other shapes keep the raw value.
                    case IntensityUnit.Lumens:
                        ((IPhotometricLight)definition).Intensity =
                            isPoint
                            ? (float)(intensity / solidAngle)
                            : intensity;
                        break;

                    case IntensityUnit.Lux:
                        var distance = ParameterConverter.ToFloat(
                                parameters[StringResources.ReadString(6632)]
                            ) ?? default;
                        // Applies the inverse-square law to get intensity from illuminance, so 100
                        // at distance 2 gives 400; a missing distance gives 0.
                        var illuminance = intensity
                            * distance
                            * distance;
                        ((IPhotometricLight)definition).Intensity =
                            isPoint
                            ? illuminance
                            : (float)(illuminance * solidAngle);
                        break;

                    case IntensityUnit.Candela:
                        // A missing factor defaults to 0, which makes the resulting intensity
                        // zero.
                        var factor = ParameterConverter.ToFloat(
                                parameters[StringResources.ReadString(6659)]
                            ) ?? default;
                        var scaled = intensity * factor;
                        ((IPhotometricLight)definition).Intensity =
                            isPoint
                            ? (float)(scaled / solidAngle)
                            : scaled;
                        break;
                }
            }
        }
    }
}
