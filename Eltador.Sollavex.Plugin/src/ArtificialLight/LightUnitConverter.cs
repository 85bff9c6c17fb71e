/*
 * Maps a brightness value between 0 and 2 onto an exponential curve to give lumen, candela or
 * luminance figures, and maps a luminance figure back to brightness with the matching logarithm.
 * Only the Intensity unit goes through the curve; any other unit gets a fixed fallback value.
 */
using System;
using Eltador.Sollavex.Plugin.Models;
using LightBrightnessUnit = Eltador.Sollavex.Plugin.RenderQueue.Models.LightBrightnessUnit;

namespace Eltador.Sollavex.Plugin.ArtificialLight
{
  public static class LightUnitConverter
  {
    /// <summary>
    /// Each maximum is the value returned at full brightness 2, because the curve raises the
    /// maximum to the power brightness / 2.
    /// </summary>
    private const double MaxLumen = 300000.0;
    private const double MaxLuminance = 100000.0;
    private const double MaxCandela = 1000000.0;
    private const double FallbackIntensity = 1000.0;
    private const double MaxSollavexBrightness = 2.0;

    public static double GetLumen(LightBrightnessUnit unit, double brightness)
    {
      return LightUnitConverter.GetFromPercentage(unit, brightness, MaxLumen);
    }

    public static double GetCandela(LightBrightnessUnit unit, double brightness)
    {
      return LightUnitConverter.GetFromPercentage(unit, brightness, MaxCandela);
    }

    public static double GetLuminance(LightBrightnessUnit unit, double brightness)
    {
      return LightUnitConverter.GetFromPercentage(unit, brightness, MaxLuminance);
    }

    private static double GetFromPercentage(
      LightBrightnessUnit unit,
      double brightness,
      double intensityMax)
    {
      // Any unit other than Intensity skips the curve and returns 1000, whatever the brightness.
      if (!LightUnitConverter.IsSupportedLightUnit(unit))
        return FallbackIntensity;
      // The clamp is only from above, so a brightness of 3 acts as 2. Negative values pass through
      // and give results below 1.
      brightness = Math.Min(brightness, MaxSollavexBrightness);
      return LightUnitConverter.ScaleExponentially(intensityMax, brightness, MaxSollavexBrightness);
    }

    public static bool IsSupportedLightUnit(LightBrightnessUnit unit)
    {
      return unit == LightBrightnessUnit.Intensity;
    }

    private static double ScaleExponentially(
      double intensityMax,
      double brightness,
      double brightnessMax)
    {
      // Example: the lumen maximum 300000 at brightness 1 gives 300000^0.5, about 547.7.
      // Brightness 0 gives 1.
      return Math.Pow(intensityMax, brightness / brightnessMax);
    }

    public static double GetIntensityFromLuminance(this double intensity)
    {
      return LightUnitConverter.ScaleLogarithmically(MaxLuminance, intensity, MaxSollavexBrightness);
    }

    private static double ScaleLogarithmically(
      double intensityMax,
      double intensity,
      double brightnessMax)
    {
      // This is the inverse of the exponential curve. For luminance, 100000 gives 2, about 316.2
      // gives 1 and 1 gives 0. Inputs of 0 or below give -Infinity or NaN from Math.Log.
      return Math.Log(intensity, intensityMax) * brightnessMax;
    }
  }
}
