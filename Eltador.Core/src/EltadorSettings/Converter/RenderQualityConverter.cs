using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter
{
  /// <summary>
  /// Converter converts settings Render quality to corresponding XML database save state.
  /// </summary>
  public class RenderQualityConverter<TSetting> : ISingleValueObjectConverter<TSetting, RenderQuality>
      where TSetting : ISingleValueObject<RenderQuality>
  {
    /// <inheritdoc />
    public object Convert(RenderQuality value)
    {
      // The numeric value of the enum is what gets stored.
      return value.ToString("D");
    }
  }
}
