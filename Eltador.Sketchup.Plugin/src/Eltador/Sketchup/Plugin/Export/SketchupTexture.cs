/*
 * A serializable data holder for a texture: its source kind, file path, brightness, inversion
 * flag, a flag for explicit transformation, and a width and height.
 */
using System;

namespace Eltador.Sketchup.Plugin.Export
{
	[Serializable]
	public class SketchupTexture
	{
		public SketchupTextureSource Source { get; set; }

		public string Filepath { get; set; }
		
		public double Brightness { get; set; }

		public bool IsInverted { get; set; }

		public bool UseExplicitTransformation { get; set; }

		public double Width { get; set; }

		public double Height { get; set; }
	}
}
