/*
 * Water parameters prepared for XML exchange, with the color carried as a string element and a
 * factory for default values.
 */
using System;
using System.Xml.Serialization;
using Eltador.Cad.Materials;
using Eltador.Materials;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    public class SerializedWaterMaterial
    {
        /// <summary>
        /// Not serialized directly; the WaterColor element is read and written as a string through
        /// WaterColorString.
        /// </summary>
        [XmlIgnore]
        public SerializedColor WaterColor { get; set; }
        
        [XmlElement ("WaterColor")]
        public string WaterColorString
        {
            get { return ColorSerializer.FromColor (WaterColor); }
            set { WaterColor = ColorSerializer.ToColor (value); }
        }

        public bool OverrideWindSettings { get; set; }
        public double WindIntensity { get; set; }
        public double WindDirectionAngle { get; set; }
        public double WaveHeight { get; set; }
        public double WaveScale { get; set; }
        public double CausticsIntensity { get; set; }

        /// <summary>
        /// Builds defaults from the water material keyword constants, with wind overrides off and
        /// wind values taken from the fallback settings. The default water color must be an
        /// ExplicitColor, or the cast throws.
        /// </summary>
        public static SerializedWaterMaterial GetDefault()
        {
            var @default = MaterialKeywordConstants.WaterMaterial;
            return new SerializedWaterMaterial()
            {
                WaterColor = SerializedColor.FromDvec3 ((dvec3) (ExplicitColor) @default.WaterColor),
                WaveHeight = @default.WaveHeight,
                WaveScale = @default.WaveScale,
                CausticsIntensity = @default.CausticsIntensity,
                OverrideWindSettings = false,
                WindIntensity = MaterialConstants.WindSettingsFallback.Intensity,
                WindDirectionAngle = MaterialConstants.WindSettingsFallback.DirectionAngle,
            };
        }
    }
}
