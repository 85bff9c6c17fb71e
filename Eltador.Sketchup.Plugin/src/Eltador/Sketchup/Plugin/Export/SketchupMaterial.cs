/*
 * Serializable record of an exported SketchUp material: surface scalars, three colors, texture
 * size, four texture slots and nested water and grass parameter objects. The color properties
 * carry XmlElement with SerializableColor, so XmlSerializer writes them through that type.
 * GetTexture and SetTexture let callers address the four texture properties by SketchupTextureSlot
 * instead of by name.
 */
using Eltador.Assets;
using Eltador.RendererApi;
using GlmSharp;
using LightEditing;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Xml.Serialization;

using Color = System.Windows.Media.Color;

namespace Eltador.Sketchup.Plugin.Export
{
	[Serializable]
	public class SketchupMaterial
	{
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor. Properties start at their type
		/// defaults: zero, null, and all-zero (transparent black) colors.
		/// </summary>
		public SketchupMaterial()
		{
		}

		public SketchupMaterialType Type { get; set; }

		public double Opacity { get; set; }

		[XmlElement(Type = typeof(SerializableColor))]
		public Color DiffuseColor { get; set; }
		public double ImageFade { get; set; }

		[XmlElement(Type = typeof(SerializableColor))]
		public Color EmissiveColor { get; set; }
		public double EmissiveStrength { get; set; }

		[XmlElement(Type = typeof(SerializableColor))]
		public Color TintColor { get; set; }

		public double Roughness { get; set; }
		public double BumpAmount { get; set; }
		public double Metallic { get; set; }
		public double Specular { get; set; }
		public double IndexOfRefraction { get; set; }

		public bool IsSolidGlass { get; set; }

		public double TextureWidth { get; set; }
		public double TextureHeight { get; set; }

		public SketchupTexture DiffuseTexture { get; set; }
		public SketchupTexture BumpTexture { get; set; }
		public SketchupTexture RoughnessTexture { get; set; }
		public SketchupTexture MaskTexture { get; set; }

		public SketchupWaterMaterial WaterParameters { get; set; }
		public SketchupGrassMaterial GrassParameters { get; set; }

		/// <summary>
		/// Nothing in this class clamps TextureWidth or TextureHeight to these bounds.
		/// </summary>
		public const float MinimumScale = 3f;

		public const float MaximumScale = 5000f;

		/// <summary>
		/// ALBEDO maps to DiffuseTexture, and the other slots map to the property of the same name.
		/// A slot value outside these four, such as an undefined enum value cast from an integer,
		/// throws ArgumentException.
		/// </summary>
		public SketchupTexture GetTexture(SketchupTextureSlot sketchupTextureSlot)
		{
			switch (sketchupTextureSlot)
			{
				case SketchupTextureSlot.ALBEDO:
					return DiffuseTexture;
				case SketchupTextureSlot.MASK:
					return MaskTexture;
				case SketchupTextureSlot.BUMP:
					return BumpTexture;
				case SketchupTextureSlot.ROUGHNESS:
					return RoughnessTexture;
				default:
					throw new ArgumentException();
			}
		}

		/// <summary>
		/// Uses the same slot-to-property mapping as GetTexture, and passing null empties the slot.
		/// </summary>
		public void SetTexture(SketchupTextureSlot sketchupTextureSlot, SketchupTexture texture)
		{
			switch (sketchupTextureSlot)
			{
				case SketchupTextureSlot.ALBEDO:
					DiffuseTexture = texture;
					break;
				case SketchupTextureSlot.MASK:
					MaskTexture = texture;
					break;
				case SketchupTextureSlot.BUMP:
					BumpTexture = texture;
					break;
				case SketchupTextureSlot.ROUGHNESS:
					RoughnessTexture = texture;
					break;
				default:
					throw new ArgumentException();
			}
		}
	}
}
