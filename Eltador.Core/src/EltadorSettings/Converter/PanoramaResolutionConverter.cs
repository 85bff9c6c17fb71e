/*
 * Maps each of the three handled PanoramaResolution values to its pixel-size text, for example
 * _4096 to "4096". Any other value, such as an undefined number cast to the enum, throws
 * ArgumentOutOfRangeException.
 */
using Eltador.BasicTypes;
using System;

namespace Eltador.EltadorSettings.Converter
{
  /// <summary>
  /// Converter converts panorama resolution enum values to corresponding texts.
  /// </summary>
  public class PanoramaResolutionConverter<TSetting> : ISingleValueObjectConverter<TSetting, PanoramaResolution>
      where TSetting : ISingleValueObject<PanoramaResolution>
  {
    /// <inheritdoc />
    public object Convert(PanoramaResolution value)
    {
      switch (value)
      {
        case PanoramaResolution._2048: return "2048";
        case PanoramaResolution._4096: return "4096";
        case PanoramaResolution._8192: return "8192";
        default: throw new ArgumentOutOfRangeException(nameof(value), value, null);
      }
    }
  }
}
