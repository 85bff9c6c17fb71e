using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter
{
  /// <summary>
  /// Converter converts settings BitrateMode enum to corresponding XML database save state.
  /// </summary>
  public class BitrateModeConverter<TSetting> : ISingleValueObjectConverter<TSetting, BitrateMode>
      where TSetting : ISingleValueObject<BitrateMode>
  {
    /// <inheritdoc />
    public object Convert(BitrateMode value)
    {
      // "D" writes the enum's underlying number, not its name.
      return value.ToString("D");
    }
  }
}
