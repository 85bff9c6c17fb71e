/*
 * Turns a lamp's light settings and its named Cinema 4D settings into an exported light plus a
 * placement matrix. TryParseLight first lets the named settings choose the outcome (hidden, IES,
 * area, spot or omni) and falls back to the lamp's own light type only when they choose nothing.
 * Each builder reads color, intensity and, for area shapes, dimensions through shared helpers, so
 * key lookups and unit conversion happen in one place. The only state is the IES locator session
 * given at construction, and only the IES builder uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Cad.ExportedWorld;
using GlmSharp;

namespace Eltador.Archicad.Plugin.RenderingSync.Lights;

public class ArchicadLightParser : IArchicadLightParser
{
  private readonly IIesFileLocatorSession _iesFileLocatorSession;

  public ArchicadLightParser(IIesFileLocatorSession iesFileLocatorSession) => _iesFileLocatorSession = iesFileLocatorSession;

  public bool TryParseLight(LightParams light, IEnumerable<KeyValuePair<string, object>> parameters, out dmat4 transformation, out ExportedLight? resultLight)
  {
    // Wraps each raw value for typed reads; a repeated key makes ToDictionary throw an
    // ArgumentException.
    var c4DParams = parameters.ToDictionary(t => t.Key, t => new Cinema4DParameter(t.Value));
    // HandleSpecialLights returns true whenever the settings decided the outcome, even with a null
    // light, so the simple fallback runs only when no hiding flag, IES flag or known C4D_GEN_TYPE
    // applies.
    if (!HandleSpecialLights(out resultLight, out transformation, light, c4DParams))
      resultLight = CreateSimpleLight(light, c4DParams, out transformation);

    // The transformation is meaningful only when this returns true; a hidden lamp, an unresolved
    // IES file or an unusable area shape gives false.
    return resultLight is not null;
  }

  private bool HandleSpecialLights(out ExportedLight? exportedLight, out dmat4 trans, LightParams light, Dictionary<string, Cinema4DParameter> c4DParams)
  {
    exportedLight = null;
    trans = dmat4.Identity;

    // When this flag is present but not set, the lamp yields no light at all, and the flag is
    // checked before any other setting.
    if (c4DParams.TryGetValue("C4D_DET_SHOWINRENDER", out var c4DDetailsShowrender) && !Convert.ToBoolean(c4DDetailsShowrender.As<double>()))
      return true;

    // Checked before the generic type, so an IES lamp wins even if C4D_GEN_TYPE names Area or
    // Spot; Convert.ToBoolean treats any nonzero number as true.
    if (c4DParams.TryGetValue("C4D_PHO_USEIES", out var c4DPhoUseIes) && Convert.ToBoolean(c4DPhoUseIes.As<double>()))
    {
      exportedLight = CreateIeslight(light, c4DParams, out trans);
      return true;
    }

    // With no type setting, or with an unrecognized name in the switch below, false sends the lamp
    // to CreateSimpleLight.
    if (!c4DParams.TryGetValue("C4D_GEN_TYPE", out var c4DLightType))
      return false;

    switch (c4DLightType.As<string>())
    {
      case "Area":
        // An area light with a missing or unknown shape still returns true with a null light, so
        // it is not retried as a simple light.
        exportedLight = CreateAreaLight(light, c4DParams, out trans);
        break;
      case "Spot":
        exportedLight = CreateSpotLight(light, c4DParams, out trans);
        break;
      case "Omni":
        exportedLight = CreatePointLight(light, c4DParams, out trans);
        break;
      default:
        return false;
    }

    return true;
  }

  private static ExportedLight? CreateSimpleLight(LightParams light, Dictionary<string, Cinema4DParameter> parameters, out dmat4 transformation)
  {
    var color = GetColor(light, parameters);
    var intensity = GetIntensity(parameters, LightUnit.Candela);
    switch (light.Type)
    {
      case ModelerLightType.SpotLight:
        // light.FalloffAngle1 => alpha; light.FalloffAngle2 => beta
        transformation = light.GetTransformationMatrix();
        // The beam angle is twice FalloffAngle2, e.g. 0.5 gives 1.0, and the intensity uses the
        // spherical factor because no solid angle is passed.
        return new ExportedSpotLight
        {
          Color = color,
          Intensity = intensity,
          BeamAngle = light.FalloffAngle2 * 2.0
        };

      case ModelerLightType.PointLight:
        var lightPosition = light.Pos.ToDvec3();
        // A point light needs only a translation to its position, no rotation.
        transformation = dmat4.Translate(lightPosition);
        return new ExportedLight
        {
          Color = color,
          Intensity = intensity
        };

      case ModelerLightType.LineLight:
      case ModelerLightType.AreaLight:
      case ModelerLightType.CircleLight:
      case ModelerLightType.IesLight:
      case ModelerLightType.IesLinearLight:
        // These types have no simple form; null with an identity matrix makes TryParseLight report
        // false.
        transformation = dmat4.Identity;
        return null; // The special lights are handled separately

      // Any other enum value throws rather than being skipped.
      default: throw new ArgumentOutOfRangeException(light.Type.ToString());
    }
  }

  private static ExportedLight? CreateAreaLight(LightParams light, Dictionary<string, Cinema4DParameter> parameters, out dmat4 transformation)
  {
    // Assigned up front because the out parameter must be set on the missing-shape and
    // unknown-shape paths too.
    transformation = dmat4.Identity;
    if (!parameters.TryGetValue("C4D_DET_AREASHAPE", out var shape))
      return null;

    return shape.As<string>() switch
    {
      "Sphere" => CreateSphericalAreaLight(light, parameters, out transformation),
      "Disc" => CreateDiskAreaLight(light, parameters, out transformation),
      "Rectangle" => CreateRectangularAreaLight(light, parameters, out transformation),
      "Line" => CreateLinearAreaLight(light, parameters, out transformation),
      "Cylinder" => CreateLinearAreaLightFromCylinder(light, parameters, out transformation),
      "PCylinder" => CreateLinearAreaLightFromPCylinder(light, parameters, out transformation),
      _ => null
    };
  }

  private static ExportedLight CreatePointLight(LightParams light, Dictionary<string, Cinema4DParameter> parameters, out dmat4 transformation)
  {
    var position = light.Pos.ToDvec3();
    transformation = dmat4.Translate(position);

    return new ExportedPointLight{ Intensity = GetIntensity(parameters, LightUnit.Candela), Color = GetColor(light, parameters) };
  }

  private static ExportedLight CreateSpotLight(LightParams light, Dictionary<string, Cinema4DParameter> parameters, out dmat4 transformation)
  {
    transformation = light.GetTransformationMatrix();
    var angle = GetAngle(light, parameters);
    // This solid-angle value replaces the spherical factor, so a lumen setting is divided by it
    // when converted to candela.
    var steradiant = Calculator.SteradiantOfAngle(angle);
    return new ExportedSpotLight
    {
      Intensity = GetIntensity(parameters, LightUnit.Candela, steradiant),
      Color = GetColor(light, parameters),
      BeamAngle = angle
    };
  }

  private ExportedLight? CreateIeslight(LightParams light, Dictionary<string, Cinema4DParameter> parameters, out dmat4 transformation)
  {
    transformation = light.GetTransformationMatrix();

    // A missing file name or a file the locator cannot resolve gives null, which
    // HandleSpecialLights still counts as handled.
    if (!parameters.TryGetValue("C4D_PHO_FILE", out var file) || !_iesFileLocatorSession.TryGetIesFileContent(file.As<string>(), out var iesFileContent, out var iesFilePath))
      return null;

    return new ExportedIesLight
    {
      Intensity = GetIntensity(parameters, LightUnit.Candela),
      Color = GetColor(light, parameters),
      IesFileContent = iesFileContent,
      IesFile = iesFilePath
    };
  }

  private static ExportedLight? CreateRectangularAreaLight(LightParams light, Dictionary<string, Cinema4DParameter> parameters, out dmat4 transformation)
  {
    transformation = dmat4.Identity;
    // The area builders keep the identity matrix until the dimensions are known, so a null light
    // always comes with identity.
    if (!TryGetDimensions(parameters, out var dimensions))
      return null;

    transformation = light.GetTransformationMatrix();
    // Rectangle intensity is wanted in lumen and uses the hemisphere factor, e.g. 1000 cd becomes
    // about 6283.2 lm; width is X and length is Y.
    return new ExportedRectangularLight
    {
      Intensity = GetIntensity(parameters, LightUnit.Lumen, HemisphericalCdLmConversionFactor),
      Color = GetColor(light, parameters),
      Width = dimensions.x,
      Length = dimensions.y
    };
  }

  private static ExportedLight? CreateLinearAreaLight(LightParams light, Dictionary<string, Cinema4DParameter> parameters, out dmat4 transformation)
  {
    transformation = dmat4.Identity;
    if (!TryGetDimensions(parameters, out var dimensions))
      return null;

    // A Line shape takes its length from the Y dimension and uses the rotated linear-light matrix.
    transformation = light.GetLinearLightRotatedTransformationMatrix();
    return new ExportedLinearLight
    {
      Intensity = GetIntensity(parameters, LightUnit.Candela),
      Color = GetColor(light, parameters),
      Length = dimensions.y
    };
  }

  private static ExportedLight? CreateLinearAreaLightFromCylinder(LightParams light, Dictionary<string, Cinema4DParameter> parameters, out dmat4 transformation)
  {
    transformation = dmat4.Identity;
    if (!TryGetDimensions(parameters, out var dimensions))
      return null;

    // A Cylinder takes its length from the Z dimension, also with the rotated linear-light matrix.
    transformation = light.GetLinearLightRotatedTransformationMatrix();
    return new ExportedLinearLight
    {
      Intensity = GetIntensity(parameters, LightUnit.Candela),
      Color = GetColor(light, parameters),
      Length = dimensions.z
    };
  }

  private static ExportedLight? CreateLinearAreaLightFromPCylinder(LightParams light, Dictionary<string, Cinema4DParameter> parameters, out dmat4 transformation)
  {
    transformation = dmat4.Identity;
    if (!TryGetDimensions(parameters, out var dimensions))
      return null;

    // A PCylinder takes its length from X and uses the plain light matrix instead of the rotated
    // one.
    transformation = light.GetTransformationMatrix();
    return new ExportedLinearLight
    {
      Intensity = GetIntensity(parameters, LightUnit.Candela),
      Color = GetColor(light, parameters),
      Length = dimensions.x
    };
  }

  private static ExportedLight? CreateDiskAreaLight(LightParams light, Dictionary<string, Cinema4DParameter> parameters, out dmat4 transformation)
  {
    transformation = dmat4.Identity;
    if (!TryGetDimensions(parameters, out var dimensions))
      return null;

    // Take the min of width and height for the radius
    var radius = Math.Min(dimensions.x, dimensions.y);

    transformation = light.GetTransformationMatrix();
    // With X 2 and Y 3 the smaller value 2 is halved, giving LightSourceRadius 1.
    return new ExportedDiskLight
    {
      Intensity = GetIntensity(parameters, LightUnit.Lumen, HemisphericalCdLmConversionFactor),
      Color = GetColor(light, parameters),
      LightSourceRadius = radius / 2.0
    };
  }

  private static ExportedLight? CreateSphericalAreaLight(LightParams light, Dictionary<string, Cinema4DParameter> parameters, out dmat4 transformation)
  {
    transformation = dmat4.Identity;
    if (!TryGetDimensions(parameters, out var dimensions))
      return null;

    // Take the min of width, height and length for the radius
    var radius = Math.Min(Math.Min(dimensions.x, dimensions.y), dimensions.z);

    transformation = light.GetTransformationMatrix();
    // A sphere becomes a point light whose source radius is half the smallest dimension, e.g. 4,
    // 2, 6 gives 1; its intensity stays in candela with the spherical factor.
    return new ExportedPointLight
    {
      Intensity = GetIntensity(parameters, LightUnit.Candela),
      Color = GetColor(light, parameters),
      LightSourceRadius = radius / 2.0
    };
  }

  private static dvec3 GetColor(LightParams light, Dictionary<string, Cinema4DParameter> parameters)
  {
    // An explicit color setting overrides the lamp color; it must be a double array with at least
    // three entries, else the cast or the indexing throws.
    if (parameters.TryGetValue("C4D_GEN_COLOR", out var c4DColor))
    {
      var rgb = c4DColor.As<double[]>();
      return new dvec3(rgb[0], rgb[1], rgb[2]);
    }

    return new dvec3(light.LightRgb.Red, light.LightRgb.Green, light.LightRgb.Blue);
  }

  private static double GetAngle(LightParams light, Dictionary<string, Cinema4DParameter> parameters)
  {
    // The outer angle setting is in degrees and gets converted to radians, while the FalloffAngle2
    // fallback is returned unchanged.
    if (parameters.TryGetValue("C4D_DET_OUTERANGLE", out var c4DOuterangle))
      return Calculator.DegreeToRadian(c4DOuterangle.As<double>());

    return light.FalloffAngle2;
  }

  private static bool TryGetDimensions(Dictionary<string, Cinema4DParameter> parameters, out dvec3 dimensions)
  {
    var hasX = parameters.TryGetValue("C4D_DET_AREAX", out var width);
    var hasY = parameters.TryGetValue("C4D_DET_AREAY", out var height);
    var hasZ = parameters.TryGetValue("C4D_DET_AREAZ", out var length);
    // All of X, Y and Z must be present, even for shapes that read only one or two of them.
    if (!hasX || !hasY || !hasZ)
    {
      dimensions = dvec3.Zero;
      return false;
    }

    dimensions = new dvec3(width.As<double>(), height.As<double>(), length.As<double>());
    // An all-zero size counts as missing, so the area builders return null; a single zero axis
    // still passes.
    return !dimensions.Equals(dvec3.Zero);
  }

  enum LightUnit
  {
    Candela,
    Lumen
  }
  
  /// <summary>
  /// Equal to 4π, the steradians of a full sphere: lumen equals candela times 4π for light spread
  /// evenly in all directions.
  /// </summary>
  private const double SphericalCdLmConversionFactor = 12.566370614359172;

  /// <summary>
  /// Equal to 2π, the steradians of a hemisphere, passed by the rectangular and disk builders.
  /// </summary>
  private const double HemisphericalCdLmConversionFactor = 6.283185307179586;
  
  private static double GetIntensity(Dictionary<string, Cinema4DParameter> parameters, LightUnit targetUnit, double cdLmConversionFactor = SphericalCdLmConversionFactor)
  {
    // Unit "lx" of type "Photo" is not supported in Eltador
    // Unit "lm" of type "Axono" is handled as a Input which must be converted
    if (TryGetPhotometricIntensityAndUnit(parameters, out var intensity, out var unit) && IsSupportedPhotometricUnit(unit))
    {
      // Only lm and cd are converted; any other accepted unit is returned as read. E.g. 1000 lm
      // requested in candela with the spherical factor gives about 79.6 cd.
      return targetUnit switch
      {
        LightUnit.Candela => unit == "lm" ? intensity / cdLmConversionFactor : intensity,
        LightUnit.Lumen => unit == "cd" ? intensity * cdLmConversionFactor : intensity,
        _ => intensity
      };
    }

    // Unit "None" of type "Axono" does not exist, so we have to calculate it from the given brightness
    if (TryGetAxonometricIntensity(parameters, out var brightness))
    {
      // The brightness acts as an exponent: in candela 1 gives 1000 and 2 gives 1,000,000; in
      // lumen 2 gives 300,000; 0 gives 1 in either unit.
      return Math.Pow(targetUnit == LightUnit.Lumen ? Math.Sqrt(300_000) : Math.Sqrt(1_000_000), brightness);
    }

    // setting default values as 1000 Candela and 12566.4 Lumen
    return targetUnit == LightUnit.Lumen ? 1000.0 * cdLmConversionFactor : 1000.0;

    // lx is the only rejected photometric unit, so a lux value falls through to the brightness or
    // default path.
    static bool IsSupportedPhotometricUnit(string unit) => unit != "lx";
  }

  private static bool TryGetPhotometricIntensityAndUnit(Dictionary<string, Cinema4DParameter> parameters, out double intensity, out string unit)
  {
    // All three settings are required and the flag must be nonzero; the intensity must be a boxed
    // double and the unit a string, else As throws.
    if (parameters.TryGetValue("C4D_PHO_PHOTOMETRIC", out var c4DPhoPhotometric) && Convert.ToBoolean(c4DPhoPhotometric.As<double>()) && parameters.TryGetValue("C4D_PHO_INTENSITY", out var c4DPhoBrightness) && parameters.TryGetValue("C4D_PHO_UNIT", out var c4DPhoUnit))
    {
      intensity = c4DPhoBrightness.As<double>();
      unit = c4DPhoUnit.As<string>();
      return true;
    }

    intensity = 0.0;
    // unit is null only on a false result, and GetIntensity reads it only after a true one.
    unit = null;
    return false;
  }

  private static bool TryGetAxonometricIntensity(Dictionary<string, Cinema4DParameter> parameters, out double brightness)
  {
    // Read without checking any flag, so it applies whenever the photometric path did not.
    if (parameters.TryGetValue("C4D_GEN_INTENSITY", out var c4DGenBrightness))
    {
      brightness = c4DGenBrightness.As<double>();
      return true;
    }

    brightness = 0.0;
    return false;
  }
}
