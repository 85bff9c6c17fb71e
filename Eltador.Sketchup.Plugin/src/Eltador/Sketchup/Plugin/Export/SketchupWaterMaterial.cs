/*
 * Converts water settings between the renderer's WaterParams and a serializable form that stores
 * colour as 0–255 bytes and wind as an intensity plus an angle instead of an X/Y vector.
 * FromWaterParams scales and rounds the colour channels, then takes the wind vector's length and
 * its angle via AngleConverter.ToSketchup. ToWaterParams reverses both, rebuilding the vector with
 * cos and sin. Wave height, wave scale and caustics are copied unchanged.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.Windows.Media;
using Eltador.RendererApi;

using GlmSharp;

using LightEditing;

namespace Eltador.Sketchup.Plugin.Export
{
	[Serializable]
	public class SketchupWaterMaterial
	{
		[XmlElement(Type = typeof(SerializableColor))]
		public Color WaterColor { get; set; }

		public float WindIntensity { get; set; }
		public float WindDirectionAngle { get; set; }
		public float WaveHeight { get; set; }
		public float WaveScale { get; set; }
		public float CausticsIntensity { get; set; }

		public static SketchupWaterMaterial FromWaterParams(WaterParams waterParams)
		{
			// Example: 0.5 × 255 = 127.5 rounds to 128, which ToWaterParams reads back as about
			// 0.502. Alpha is fixed at 255.
			var result = new SketchupWaterMaterial
				{
					WaterColor = new Color
						{
							R = (byte)Math.Round(waterParams.WaterColorR * 255f),
							G = (byte)Math.Round(waterParams.WaterColorG * 255f),
							B = (byte)Math.Round(waterParams.WaterColorB * 255f),
							A = 255
						},
					WaveHeight = waterParams.WaveHeight,
					WaveScale = waterParams.WaveScale,
					CausticsIntensity = waterParams.CausticsIntensity
				};

			var windVector = new vec2(waterParams.WindDirectionX, waterParams.WindDirectionY);
			result.WindIntensity = windVector.Length;
			result.WindDirectionAngle = (float)AngleConverter.ToSketchup(windVector.Angle);
			// A NaN angle is stored as 0 so that the serialized value stays a number.
			if (float.IsNaN(result.WindDirectionAngle))
			{
				result.WindDirectionAngle = 0.0f;
			}

			return result;
		}

		public static SketchupWaterMaterial CreateDefault()
		{
			return FromWaterParams(WaterParams.Default);
		}

		public WaterParams ToWaterParams()
		{
			// Fields not set below keep their WaterParams.Default values.
			var waterParams = WaterParams.Default;
			waterParams.WaterColorR = WaterColor.R / 255f;
			waterParams.WaterColorG = WaterColor.G / 255f;
			waterParams.WaterColorB = WaterColor.B / 255f;
			var windIntensity = WindIntensity;
			// Example: intensity 2 at a converted angle of π/2 radians gives X ≈ 0 and Y = 2.
			var windAngle = AngleConverter.FromSketchup(WindDirectionAngle);
			waterParams.WindDirectionX = (float)(windIntensity * Math.Cos(windAngle));
			waterParams.WindDirectionY = (float)(windIntensity * Math.Sin(windAngle));
			waterParams.WaveHeight = WaveHeight;
			waterParams.WaveScale = WaveScale;
			waterParams.CausticsIntensity = CausticsIntensity;
			return waterParams;
		}
	}
}
