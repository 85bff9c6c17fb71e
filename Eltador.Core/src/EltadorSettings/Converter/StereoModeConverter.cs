using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter
{
  /// <summary>
  /// Converter converts settings StereoMode enum to corresponding XML database save state.
  /// </summary>
  public class StereoModeConverter<TSetting> : ISingleValueObjectConverter<TSetting, StereoMode>
      where TSetting : ISingleValueObject<StereoMode>
  {
    /// <inheritdoc />
    public object Convert(StereoMode value)
    {
      // Written as the enum's number, like the other enum converters.
      return value.ToString("D");
    }
  }
}
