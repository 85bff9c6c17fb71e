namespace Eltador.EltadorSettings.Converter
{
  /// <summary>
  /// Converter converts value by multiply it with a given factor.
  /// </summary>
  public class FactorConverter<TSetting> : ISingleValueObjectConverter<TSetting, float>
     where TSetting : ISingleValueObject<float>
  {
    private readonly float _factor;

    /// <summary>
    /// Constructor of <see cref="FactorConverter{TSetting}"/>.
    /// </summary>
    /// <param name="factor">Factor to multiply the value with.</param>
    public FactorConverter(float factor)
    {
      // There is no range check; a factor of 0 makes every value 0.
      _factor= factor;
    }

    /// <inheritdoc />
    public object Convert(float value)
    {
      // Returns a boxed float; e.g. 2.5 with a factor of 4 returns 10.
      return value * _factor;
    }
  }
}
