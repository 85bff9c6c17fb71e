using Eltador.Cad.Views;
using Rhino;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>
	/// Reads the document sun; null when the sun is off, so the renderer keeps its own.
	/// </summary>
	public class RhinoSunParser
	{
		public SunPosition ParseSun(RhinoDoc doc)
		{
			var sun = doc.Lights.Sun;
			if (!sun.Enabled)
			{
				return null;
			}

			return new ExplicitSunPosition
			{
				Altitude = RhinoMath.ToRadians(sun.Altitude),
				Azimuth = RhinoMath.ToRadians(sun.Azimuth),
			};
		}
	}
}
