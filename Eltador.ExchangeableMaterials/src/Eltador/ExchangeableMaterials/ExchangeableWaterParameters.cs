/*
 * Serializable water settings carried in a material's WaterParameters; the packer and serializer
 * copy it as ordinary JSON data without reading its values.
 */
using System;

namespace Eltador.ExchangeableMaterials
{
  [Serializable]
  public class ExchangeableWaterParameters
  {
    public ExchangeableWaterParameters() { }

    public Single[] WaterColor { get; set; }

    public Single CausticsIntensity { get; set; }

    public Boolean OverrideWindSettings { get; set; }

    public Single[] WindDirection { get; set; }

    public Single WaveHeight { get; set; }

    public Single WaveScale { get; set; }
  }
}
