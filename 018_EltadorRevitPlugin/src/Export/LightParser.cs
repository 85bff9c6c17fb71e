/*
 * Converts a Revit light node's rendering asset into an ExportedComplexLight by reading named
 * asset properties. ParseLight fetches the asset, then shape, distribution, color and intensity
 * are each read separately, and where a lookup parses to null a default is substituted. The
 * distribution step also returns a solid angle in steradians, which the intensity step uses to
 * convert between candela and flux-style values. Point lights end up in candela terms, and every
 * other shape ends up in flux terms.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.Utility;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Export.Materials;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Revit.Plugin.Export {
  public class LightParser {
    public ExportedComplexLight ParseLight(LightNode lightNode)
    {
      var asset = lightNode.GetAsset();

      var exportedLight = ParseGenericPhotometricLightAsset(asset);
      return exportedLight;
    }

    /// <summary>
    /// Its three basis vectors swap X with Y and negate every axis.
    /// </summary>
    public static readonly dmat4 TransformationToCommonCoordinateSystem = new dmat4(
      -dvec3.UnitY,
      -dvec3.UnitX,
      -dvec3.UnitZ
    );

    private enum LightObjectAreaType
    {
      Point,
      Rectangle,
      Disc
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

    private ExportedComplexLight ParseGenericPhotometricLightAsset(Asset asset)
    {
      var areaType = GetLightShape(asset);
      var lightDistribution = GetLightDistribution(asset);
      var color = GetLightColor(asset);
      // Must run after the shape and distribution lookups, because it takes the shape and the
      // solid angle (Item5) that they produced.
      var intensity = GetLightIntensity(asset, areaType.Item1, lightDistribution.Item5);
      return new ExportedComplexLight
      {
        LightShape = areaType.Item1,
        ShapeParam1 = (float)areaType.Item2,
        ShapeParam2 = (float)areaType.Item3,
        LightDistribution = lightDistribution.Item1,
        BeamAngle = (float)lightDistribution.Item2,
        Color = color,
        Intensity = intensity,
        IesFile = lightDistribution.Item3,
        IesFileContent = lightDistribution.Item4
      };
    }

    /// <summary>
    /// The two numbers are sizes in meters: (width, length) for a rectangle, (length, 0) for a
    /// linear light and (diameter, 0) for a disc. For example, a disc radius of 0.5 ft becomes
    /// 0.1524 m, doubled to 0.3048 m.
    /// </summary>
    private (LightShape, double, double) GetLightShape(Asset asset)
    {
      var areaType = RevitMultiVersion.FindByName(asset, "lightobjectareatype").ParseEnum<LightObjectAreaType>() ?? LightObjectAreaType.Point;

      switch (areaType)
      {
        case LightObjectAreaType.Point:
          return (LightShape.Point, 0, 0);
        case LightObjectAreaType.Rectangle:
          var length = RevitMultiVersion.FindByName(asset, "rectangle_length").ParseDouble() ?? 0;
          var isLinearLighting = RevitMultiVersion.FindByName(asset, "isLinearLight").ParseBoolean();

          // A nullable result, so a missing or unparsable flag counts as not linear.
          if (isLinearLighting == true)
          {
            return (LightShape.Linear, LengthUnitConverter.FootToMeter(length), 0);
          }
          var width = RevitMultiVersion.FindByName(asset, "rectangle_width").ParseDouble() ?? 0;
          return (LightShape.Rectangle, LengthUnitConverter.FootToMeter(width), LengthUnitConverter.FootToMeter(length));
        case LightObjectAreaType.Disc:
          var radius = RevitMultiVersion.FindByName(asset, "disc_radius").ParseDouble() ?? 0;
          var diameter = LengthUnitConverter.FootToMeter(radius) * 2;
          var surfaceNormal = RevitMultiVersion.FindByName(asset, "disc_normal").ParseDvec3();
          return (LightShape.Disc, diameter, 0);
      }

      // Reached only for an enum value outside the three named cases.
      return (LightShape.None, 0, 0);
    }

    /// <summary>
    /// Returns the distribution, the beam angle (the raw fallOff value for spots, otherwise 0), the
    /// IES file name and bytes, and a solid angle: 4π for spherical and π for hemispherical.
    /// </summary>
    private (LightDistribution, double beamAngle , string, byte[], double) GetLightDistribution(Asset asset)
    {
      var distribution = RevitMultiVersion.FindByName(asset, "distribution").ParseEnum<Distribution>() ?? Distribution.Spherical;

      switch (distribution)
      {
        case Distribution.Spherical:
          return (LightDistribution.Spherical, 0, null, null, 4 * Math.PI);
        case Distribution.Hemispherical:
          return (LightDistribution.Hemispherical, 0, null, null, Math.PI);
        case Distribution.Spot:
          var cone = RevitMultiVersion.FindByName(asset, "fallOff").ParseDouble() ?? 0;
          var core = RevitMultiVersion.FindByName(asset, "hotSpot").ParseDouble() ?? 0;
          // Weighted sum of the solid angles of the outer cone and the hot spot.
          var steradiant = Calculator.SteradiantOfAngle(cone) * (0.1) + Calculator.SteradiantOfAngle(core) * (0.5);
          return (LightDistribution.Spot, cone, null, null, steradiant);
        case Distribution.Ies:
          var iesProfileFileName = RevitMultiVersion.FindByName(asset, "lightProfileFileName").ParseString();
          var iesProfileFileData = RevitMultiVersion.FindByName(asset, "lightProfileCacheData").ParseByteArray();
          // Both the name and the cached bytes are needed to attach the profile; otherwise the
          // light is exported as plain spherical with no file. An IES light is exported as
          // spherical in either case.
          if (iesProfileFileData != null && !string.IsNullOrEmpty(iesProfileFileName))
          {
            return (LightDistribution.Spherical, 0, iesProfileFileName, iesProfileFileData, 4 * Math.PI);
          }
          return (LightDistribution.Spherical, 0, null, null, 4 * Math.PI);
      }
   
      return (LightDistribution.AutoGenerated, 0, null, null, 1.0);
    }

    private dvec3 GetLightColor(Asset asset)
    {
      // Falls back to 6500 K when no temperature is present. The filter multiplies per channel,
      // and its default of ones leaves the color unchanged.
      var temperature = RevitMultiVersion.FindByName(asset, "lightTemperature").ParseDouble() ?? 6500;
      var colorFromTemperature = ColorUtils.GetRgbFromTemperature(temperature);

      var lightFilterColor = RevitMultiVersion.FindByName(asset, "filterColor").ParseDvec3() ?? dvec3.Ones;
      return colorFromTemperature * lightFilterColor;
    }

    private double GetLightIntensity(Asset asset, LightShape lightShape, double beamAngleSteradiant)
    {
      var intensityUnits = RevitMultiVersion.FindByName(asset, "intensityUnits").ParseEnum<IntensityUnits>();
      var intensityValue = RevitMultiVersion.FindByName(asset, "intensityValue").ParseDouble() ?? 0;

      // Point lights report candela, and all other shapes report a flux-style value.
      bool usesCandelas = lightShape == LightShape.Point;

      if (intensityUnits != null)
      {
        switch (intensityUnits.Value)
        {
          case IntensityUnits.LuminousIntensity:
            if (usesCandelas)
            {
              return intensityValue;
            }
            // Candela times steradians; for example, 100 cd on a hemispherical light gives 100·π ≈
            // 314.16.
            return intensityValue * beamAngleSteradiant;
          case IntensityUnits.LuminousFlux:
            if (!usesCandelas)
            {
              return intensityValue;
            }
            // For example, 1000 on a spherical point light gives 1000 / (4π) ≈ 79.58 cd.
            return intensityValue / beamAngleSteradiant;
          case IntensityUnits.Illuminance:
            var distance = RevitMultiVersion.FindByName(asset, "illuminanceAt").ParseDouble() ?? 0;
            // Illuminance times distance squared gives a candela value (the inverse-square law),
            // which is then handled like LuminousIntensity. A missing distance yields 0.
            intensityValue *= distance * distance;
            if (usesCandelas)
            {
              return intensityValue;
            }
            return intensityValue * beamAngleSteradiant;
          case IntensityUnits.Wattage:
            var efficiency = RevitMultiVersion.FindByName(asset, "electricalEfficiency").ParseDouble() ?? 0;
            // Wattage times efficiency gives a flux value, which is then handled like
            // LuminousFlux. A missing efficiency yields 0.
            intensityValue *= efficiency;
            if (!usesCandelas)
            {
              return intensityValue;
            }
            return intensityValue / beamAngleSteradiant;
        }
      }


      // Reached when the units property is missing or does not parse.
      return 0;
    }
  }
}
