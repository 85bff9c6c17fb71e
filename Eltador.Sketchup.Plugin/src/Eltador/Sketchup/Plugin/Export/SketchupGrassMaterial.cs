/*
 * Converts grass settings between the renderer's GrassParams and an XML-serializable form that
 * keeps height and height variation as integers scaled by ten. FromGrassParams and ToGrassParams
 * undo each other up to that rounding.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Eltador.RendererApi;

namespace Eltador.Sketchup.Plugin.Export
{
	[Serializable]
	public class SketchupGrassMaterial
	{
		private const float heightModifier = 10f;

		public int Height { get; set; }
		public int HeightVariation { get; set; }

		public static SketchupGrassMaterial FromGrassParams(GrassParams grassParams)
		{
			// Example: a height of 0.37 becomes round(3.7) = 4 and reads back as 0.4, so one tenth
			// is the finest step kept.
			return new SketchupGrassMaterial
				{
					Height = (int)Math.Round(grassParams.Height * heightModifier),
					HeightVariation = (int)Math.Round(grassParams.HeightVariation * heightModifier)
				};
		}

		public static SketchupGrassMaterial CreateDefault()
		{
			return FromGrassParams(GrassParams.Default);
		}

		public GrassParams ToGrassParams()
		{
			// Fields not set below keep their GrassParams.Default values.
			var grassParams = GrassParams.Default;
			grassParams.Height = Height / heightModifier;
			grassParams.HeightVariation = HeightVariation / heightModifier;
			return grassParams;
		}
	}
}
