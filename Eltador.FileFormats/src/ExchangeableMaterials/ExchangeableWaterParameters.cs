/*
 * Holds water settings as plain serializable properties with no logic; colour and wind direction
 * are float arrays whose lengths nothing here checks.
 */
using System;

namespace Eltador.FileFormats.ExchangeableMaterials
{
    [Serializable]
    public class ExchangeableWaterParameters
    {
        public float[] WaterColor { get; set; }
        public float CausticsIntensity { get; set; }
        public bool OverrideWindSettings { get; set; }
        public float[] WindDirection { get; set; }
        public float WaveHeight { get; set; }
        public float WaveScale { get; set; }
    }
}
