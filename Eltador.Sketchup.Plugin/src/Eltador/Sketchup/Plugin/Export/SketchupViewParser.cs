/*
 * Converts a SketchUp camera and its view into the CAD camera model, an OrthogonalCamera or a
 * PerspectiveCamera depending on IsPerspective. Both take their position from the eye moved
 * through SketchupGeometryParser.WorldTransformation, and their orientation from the camera's
 * right, direction and up axes rotated by SketchupGeometryParser.WorldRotation.
 */
using Eltador.Cad.Views;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Export
{
	public class SketchupViewParser : ISketchupViewParser
	{
		public Camera ParseCamera(ICamera camera, IView view)
		{
			/** all transformations are in Z-up right handed coordinate space **/
			//all the results should be in meters

			dvec4 worldSpaceEye = SketchupGeometryParser.WorldTransformation * new dvec4(camera.Eye, 1);
			dvec3 direction = camera.Direction;
			dvec3 up = camera.Up;
			dvec3 right = dvec3.Cross(direction, up);
			dquat rotation = Calculator.RotateQuat(dquat.FromMat3(new dmat3(right, direction, up)), SketchupGeometryParser.WorldRotation);

			if (!camera.IsPerspective)
			{
				return new OrthogonalCamera
				{
					Position = worldSpaceEye.xyz,
					Orientation = rotation,
					OrthoWindow = (dvec4)CalculateOrthoWindow(camera, view)
				};
			}
			else
			{
				return new PerspectiveCamera
				{
					Position = worldSpaceEye.xyz,
					Orientation = rotation,
					IsTwoPointPerspective = camera.IsTwoPoint,
					FieldOfView = GetFieldOfViewNew(camera)
				};
			}
		}

		private static vec4 CalculateOrthoWindow(ICamera camera, IView view)
		{
			// OrthographicHeight is in inches; it is converted to meters and halved for the top
			// edge, and the right edge follows from the viewport aspect ratio. A 100-inch height
			// on a 1920×1080 viewport gives top 1.27 and right ≈ 2.26, returned as (-right, right,
			// -top, top).
			var top = (float) LengthUnitConverter.InchToMeter(camera.OrthographicHeight) / 2;
			var right = (float) view.ViewportWidth / view.ViewportHeight * top;
			return new vec4(-right, right, -top, top);
		}

		/// <summary>
		/// FovIsHeight selects a vertical field of view, otherwise horizontal; SketchUp's angle is
		/// in degrees and is converted to radians.
		/// </summary>
		private static FieldOfView GetFieldOfViewNew(ICamera camera)
		{
			return new FieldOfView
			{
				Orientation = camera.FovIsHeight
					? global::Eltador.Cad.Views.FieldOfViewOrientation.Vertical
					: global::Eltador.Cad.Views.FieldOfViewOrientation.Horizontal,
				Angle = Calculator.DegreeToRadian(camera.Fov)
			};
		}
	}
}
