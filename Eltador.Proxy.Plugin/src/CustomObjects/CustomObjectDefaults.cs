/*
 * Supplies the starting values for newly created lights and sounds. Each property builds a new
 * object on every read, so callers can copy one with `with` or change it without affecting what
 * later reads return.
 */
using Eltador.Cad.CustomObjects;

namespace Eltador.Proxy.Plugin.CustomObjects
{
	public static class CustomObjectDefaults
	{
		public static SphericalLight SphericalLight => new SphericalLight
		{
			LuminousIntensity = 1000,
			LightSourceRadius = 0
		};

		/// <summary>
		/// The beam angle is given as 60 degrees and stored in the radians that
		/// Calculator.DegreeToRadian returns.
		/// </summary>
		public static SpotLight SpotLight => new SpotLight
		{
			LuminousIntensity = 1000,
			BeamAngle = Calculator.DegreeToRadian(60)
		};

		public static LinearLight LinearLight => new LinearLight
		{
			LuminousIntensity = 1000,
			Length = 0.3
		};

		public static RectangularLight RectangularLight => new RectangularLight
		{
			LuminousPower = 1000,
			Length = 0.2,
			Width = 0.2
		};

		public static DiskLight DiskLight => new DiskLight
		{
			LuminousPower = 1000,
			LightSourceRadius = 0.3
		};

		public static Sound Sound => new Sound
		{
			Volume = 100,
			DistanceAtZeroVolume = 20,
			DistanceAtFullVolume = 1
		};
	}
}
