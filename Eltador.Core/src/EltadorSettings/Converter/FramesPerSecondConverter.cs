using System;
using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter
{
  /// <summary>
  /// Converter converts settings FrameRate to corresponding XML database save state.
  /// </summary>
  public static class FramesPerSecondConverter
  {
    /// <summary>
    /// Converts or FramesPerSecond enum field to a string.
    /// </summary>
    public static string Convert(FramesPerSecond value)
    {
      // Unlisted enum values throw instead of mapping to a default rate.
      switch (value)
      {
        case FramesPerSecond._25: return "25";
        case FramesPerSecond._30: return "30";
        case FramesPerSecond._60: return "60";
        case FramesPerSecond._120: return "120";
        default: throw new ArgumentOutOfRangeException(nameof(value), value, null);
      }
    }

    /// <summary>
    /// Converter converts settings FrameRate to corresponding XML database save state.
    /// </summary>
    public class SettingConverter<TSetting> : ISingleValueObjectConverter<TSetting, FramesPerSecond>
      where TSetting : ISingleValueObject<FramesPerSecond>
    {
      /// <inheritdoc />
      public object Convert(FramesPerSecond value)
      {
        return FramesPerSecondConverter.Convert(value);
      }
    }
  }
}
