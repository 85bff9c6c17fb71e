using Eltador.Cad.Views;
using GlmSharp;
using Rhino;
using Rhino.DocObjects;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>
	/// Turns a Rhino viewport camera into the renderer's camera, in the exported (Y-up, metres) world.
	/// </summary>
	public class RhinoCameraParser
	{
		/// <summary>Width of the 35 mm film frame the lens length refers to.</summary>
		private const double FilmWidth = 36.0;

		public Camera GetCamera(ViewportInfo viewport, UnitSystem modelUnitSystem)
		{
			var world = RhinoGeometryParser.GetWorldTransformation(modelUnitSystem);
			var position = (world * new dvec4(viewport.CameraLocation.ToGlm(), 1)).xyz;
			var forward = (RhinoGeometryParser.WorldRotation * viewport.CameraDirection.ToGlm()).Normalized;
			var up = (RhinoGeometryParser.WorldRotation * viewport.CameraUp.ToGlm()).Normalized;
			var right = dvec3.Cross(forward, up).Normalized;
			up = dvec3.Cross(right, forward);
			// The camera looks down its local -Z with Y up.
			var orientation = dquat.FromMat3(new dmat3(right, up, -forward));

			if (!viewport.IsPerspectiveProjection)
			{
				return null;
			}

			return new PerspectiveCamera
			{
				Position = position,
				Orientation = orientation,
				FieldOfView = new FieldOfView
				{
					Angle = 2 * System.Math.Atan(FilmWidth / (2 * viewport.Camera35mmLensLength)),
					Orientation = FieldOfViewOrientation.Horizontal,
				},
			};
		}
	}
}
