/*
 * Turns a Revit light node into a LightContent by reading the node's appearance asset.
 * ConvertLightNode gets the asset from MaterialFinder and passes it to ApplyLightProperties. That
 * method reads values by embedded-string keys through AssetValueReader and sets shape,
 * distribution, color and intensity, in that order. Missing asset values fall back to defaults, so
 * a sparse asset still yields a light. The intensity step relies on the shape and solid angle
 * chosen earlier, so the steps must keep their order.
 */
using Autodesk.Revit.DB;
using GlmSharp;

namespace App
{
  public class LightNodeConverter
  {
    private readonly MaterialFinder materialFinder;

    /// <summary>
    /// Built from negated UnitY, UnitX and UnitZ, so it swaps the X and Y axes and flips the sign
    /// of all three.
    /// </summary>
    public static readonly mat4 AxisFlipMatrix = new mat4(-vec3.UnitY, -vec3.UnitX, -vec3.UnitZ);

    public LightNodeConverter(MaterialFinder materialFinder)
    {
      this.materialFinder = materialFinder;
    }

    /// <summary>
    /// A new LightContent is made on each call, so any property the asset does not set keeps the
    /// value LightContent starts with.
    /// </summary>
    public LightContent ConvertLightNode(LightNode lightNode)
    {
      AppearanceAsset asset = this.materialFinder.GetAsset(lightNode);
      LightContent light = new LightContent();
      this.ApplyLightProperties(asset, light);
      return light;
    }

    private void ApplyLightProperties(
      AppearanceAsset asset,
      LightContent light)
    {
      // A missing source type counts as Point. Each asset read returns a nullable value, and the
      // code below replaces nulls with defaults such as 0 for sizes.
      SourceType? sourceType = AssetValueReader.GetEnum<SourceType>(((ElementAccessor) asset)[EmbeddedStrings.GetString(22712)]);
      switch (sourceType.HasValue ? sourceType.GetValueOrDefault() : SourceType.Point)
      {
        case SourceType.Point:
          light.LightShape = CameraDefinitions.LightShapeType.Point;
          break;
        case SourceType.Spot:
          bool? isRound = AssetValueReader.GetBool(((ElementAccessor) asset)[EmbeddedStrings.GetString(22751)]);
          // A missing round flag reads as false, so a spot without it becomes a rectangle.
          if (isRound.GetValueOrDefault())
          {
            light.LightShape = CameraDefinitions.LightShapeType.Disk;
            float? diameter = AssetValueReader.GetFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(22778)]);
            light.ShapeParam1 = UnitConverter.FeetToMeters((double) (diameter.HasValue ? diameter.GetValueOrDefault() : 0.0f));
          }
          else
          {
            light.LightShape = CameraDefinitions.LightShapeType.Rectangle;
            float? width = AssetValueReader.GetFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(22811)]);
            light.ShapeParam1 = UnitConverter.FeetToMeters((double) (width.HasValue ? width.GetValueOrDefault() : 0.0f));
            // The rectangle length reads the same key as the disk diameter above.
            float? length = AssetValueReader.GetFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(22778)]);
            light.ShapeParam2 = UnitConverter.FeetToMeters((double) (length.HasValue ? length.GetValueOrDefault() : 0.0f));
          }
          break;
        case SourceType.Area:
          light.LightShape = CameraDefinitions.LightShapeType.Sphere;
          float? radius = AssetValueReader.GetFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(22842)]);
          // The radius is converted and then doubled, so ShapeParam1 holds the sphere's diameter;
          // a radius of 1 ft gives twice FeetToMeters(1).
          light.ShapeParam1 = UnitConverter.FeetToMeters((double) (radius.HasValue ? radius.GetValueOrDefault() : 0.0f)) * 2f;
          break;
      }
      // Every listed distribution case overwrites this, so 1.0 stays only for a value outside the
      // enum.
      double solidAngle = 1.0;
      DistributionType? distributionType = AssetValueReader.GetEnum<DistributionType>(((ElementAccessor) asset)[EmbeddedStrings.GetString(22888)]);
      switch (distributionType.HasValue ? distributionType.GetValueOrDefault() : DistributionType.Omnidirectional)
      {
        case DistributionType.Omnidirectional:
          light.LightDistribution = CameraDefinitions.LightDistributionType.Spherical;
          // 4π, the solid angle of a full sphere.
          solidAngle = 12.566370614359172;
          break;
        case DistributionType.Hemispherical:
          light.LightDistribution = CameraDefinitions.LightDistributionType.Hemispherical;
          // Hemispherical lights use π here.
          solidAngle = 3.141592653589793;
          break;
        case DistributionType.Conical:
          light.LightDistribution = CameraDefinitions.LightDistributionType.Conical;
          float? beamAngleValue = AssetValueReader.GetFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(22913)]);
          float beamAngle = beamAngleValue.HasValue ? beamAngleValue.GetValueOrDefault() : 0.0f;
          float? fieldAngleValue = AssetValueReader.GetFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(22928)]);
          float fieldAngle = fieldAngleValue.HasValue ? fieldAngleValue.GetValueOrDefault() : 0.0f;
          light.BeamAngle = beamAngle;
          // Blends the beam and field cones with weights 0.1 and 0.5. Only the beam angle is
          // stored on the light; the field angle feeds this blend alone.
          solidAngle = AngleMath.ConeSolidAngle((double) beamAngle) * 0.1 + AngleMath.ConeSolidAngle((double) fieldAngle) * 0.5;
          break;
        case DistributionType.IesProfile:
          // IES lights are treated as spherical, with 4π for the intensity scaling below.
          light.LightDistribution = CameraDefinitions.LightDistributionType.Spherical;
          solidAngle = 12.566370614359172;
          string iesFile = AssetValueReader.GetString(((ElementAccessor) asset)[EmbeddedStrings.GetString(22943)]);
          byte[] iesFileContent = AssetValueReader.GetBytes(((ElementAccessor) asset)[EmbeddedStrings.GetString(22984)]);
          // The profile is attached only when the file name is non-empty and its bytes are
          // present; otherwise the light stays a plain spherical emitter.
          if (iesFileContent != null && !string.IsNullOrEmpty(iesFile))
          {
            light.IesFile = iesFile;
            light.IesFileContent = iesFileContent;
          }
          break;
      }
      float? temperature = AssetValueReader.GetFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(23027)]);
      // Uses 6500 K when no temperature is stored. The filter defaults to all ones, which leaves
      // the temperature color unchanged.
      vec3 temperatureColor = ColorTemperature.KelvinToRgb(temperature.HasValue ? temperature.GetValueOrDefault() : 6500f);
      vec3? filter = AssetValueReader.GetVector(((ElementAccessor) asset)[EmbeddedStrings.GetString(23060)]);
      vec3 filterColor = filter.HasValue ? filter.GetValueOrDefault() : vec3.Ones;
      // Component-wise product: a filter of (1, 0.5, 0) halves green and removes blue from the
      // temperature color.
      vec3 color = vec3.Mul(temperatureColor, filterColor);
      ((Luminaire) light).Color = new double[3]
      {
        (double) color[0],
        (double) color[1],
        (double) color[2]
      };
      IntensityUnit? intensityUnit = AssetValueReader.GetEnum<IntensityUnit>(((ElementAccessor) asset)[EmbeddedStrings.GetString(23083)]);
      float? intensityValue = AssetValueReader.GetFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(23112)]);
      float intensity = intensityValue.HasValue ? intensityValue.GetValueOrDefault() : 0.0f;
      // Captured here because the final scaling below differs for point lights.
      bool isPointShape = light.LightShape == CameraDefinitions.LightShapeType.Point;
      // With no unit stored, the method returns here and Intensity is never set.
      if (!intensityUnit.HasValue)
        return;
      IntensityUnit unit = intensityUnit.GetValueOrDefault();
      switch (unit)
      {
        case IntensityUnit.Lumens:
        case IntensityUnit.Candela:
          break;
        case IntensityUnit.Lux:
          float? distanceValue = AssetValueReader.GetFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(23141)]);
          float distance = distanceValue.HasValue ? distanceValue.GetValueOrDefault() : 0.0f;
          // Lux is multiplied by the distance squared, e.g. 50 lux at distance 2 gives 200; a
          // missing distance yields 0.
          intensity = intensity * distance * distance;
          break;
        case IntensityUnit.Nits:
          float? areaValue = AssetValueReader.GetFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(23168)]);
          float area = areaValue.HasValue ? areaValue.GetValueOrDefault() : 0.0f;
          // Nits are multiplied by the stored area; a missing area yields 0.
          intensity *= area;
          break;
        default:
          // An unrecognized unit also leaves Intensity unset.
          return;
      }
      // Lumens and Lux stay as they are for point lights and are multiplied by the solid angle for
      // other shapes. Candela and Nits are divided by it for point lights and kept as they are
      // otherwise. For example, 100 candela on an omnidirectional point light gives 100 / 4π ≈
      // 7.96, and 1000 lumens on an omnidirectional disk gives about 12566.
      if (unit == IntensityUnit.Lumens || unit == IntensityUnit.Lux)
        ((Luminaire) light).Intensity = (double) (isPointShape ? intensity : (float) ((double) intensity * solidAngle));
      else
        ((Luminaire) light).Intensity = (double) (isPointShape ? (float) ((double) intensity / solidAngle) : intensity);
    }

    /// <summary>
    /// Each value selects a shape above: Point gives Point, Spot gives Disk or Rectangle, and Area
    /// gives Sphere.
    /// </summary>
    private enum SourceType
    {
      Point,
      Spot,
      Area,
    }

    private enum IntensityUnit
    {
      Lumens,
      Candela,
      Lux,
      Nits,
    }

    /// <summary>
    /// Conical is the only case that reads beam and field angles, and IesProfile the only one that
    /// reads a profile file.
    /// </summary>
    private enum DistributionType
    {
      Omnidirectional,
      Conical,
      Hemispherical,
      IesProfile,
    }
  }
}
