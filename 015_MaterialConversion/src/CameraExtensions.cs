/*
 * Treats a camera as orthographic exactly when its view-plane distance is zero.
 */
using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
	public static class CameraExtensions
	{
		public static bool IsOrthographic(this SollavexCamera camera)
		{
			return camera.ViewPlaneDistance == 0.0;
		}
	}
}
