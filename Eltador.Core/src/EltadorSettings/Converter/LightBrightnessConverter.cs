namespace Eltador.EltadorSettings.Converter
{
  /// <summary>
  /// Converter converts a percentage value by raising it to a fixed power.
  /// </summary>
  public class LightBrightnessConverter<TSetting>
     : ISingleValueObjectConverter<TSetting, float> where TSetting : ISingleValueObject<float>
  {
    /// <summary>
    /// Percentages are first scaled to 0..1.
    /// </summary>
    private const float PercentageFactor= 0.01f;
    private const float LightBrightnessExp= 4.0f;
    
    /// <inheritdoc />
    public object Convert(float value)
    {
      // Returns a double; e.g. 50 gives 0.5 to the 4th power, 0.0625, and 100 gives 1.
      return System.Math.Pow(value * PercentageFactor, LightBrightnessExp);
    }
  }
}
