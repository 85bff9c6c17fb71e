/*
 * Turns a screenshot resolution choice into a width/height pair. Fixed presets give constant sizes
 * and WINDOW gives null. CUSTOM returns the given x and y, or derives the height from the width
 * and an aspect ratio, with the height capped at 8192.
 */
using System;
using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter
{
  /// <summary>
  /// Converter converts settings screenshot resolution.
  /// </summary>
  public static class SettingsResolutionConverter
  {
    /// <summary>
    /// Converter converts screenshot resolution enum values to corresponding pixel sizes.
    /// </summary>
    public static Tuple<uint, uint> ConvertResolution(ScreenshotResolution resolution, uint x,
                                                      uint y, double? aspectRatio)
    {
      switch (resolution)
      {
        case ScreenshotResolution.WINDOW: return null;
        case ScreenshotResolution._1024:    return new Tuple<uint, uint>(1024, 768);
        case ScreenshotResolution.HD:       return new Tuple<uint, uint>(1280, 720);
        case ScreenshotResolution.FULL_HD:  return new Tuple<uint, uint>(1920, 1080);
        case ScreenshotResolution.ULTRA_HD: return new Tuple<uint,uint>(3840, 2160);
        case ScreenshotResolution.CUSTOM:
          if (aspectRatio != null)
          {
            // The height follows from the width. For example, x = 1920 with ratio 1.7778 gives y =
            // round(1079.98) = 1080. The y passed in is ignored here.
            y = (uint)System.Math.Round(x / aspectRatio.Value);
            // The cap keeps the width/height ratio. For example, x = 16384 at 1.7778 gives y =
            // 9216, which is clamped to 8192, and x becomes round(8192 × 1.7778) = 14564.
            if (y > 8192)
            {
              y = 8192;
              x = (uint)System.Math.Round(y * aspectRatio.Value);
            }
          }

          return new Tuple<uint, uint>(x, y);
        // Any value not listed above throws a plain Exception.
        default: throw new Exception();
      }
    }
  }
}
