using System;

namespace Eltador.EltadorSettings.Converter
{
  /// <summary>
  /// Converter converts value by multiply it with a given factor.
  /// </summary>
  public class PercentageFactorConverter<TSetting> : ISingleValueObjectConverter<TSetting, float>
     where TSetting : ISingleValueObject<float>
  {
    private const float percentageFactor= 0.01f;

    /// <inheritdoc />
    public object Convert(float value)
    {
      // E.g. 30 becomes 0.3.
      return value * percentageFactor;
    }
  }
}
