namespace ClippingPlanes
{
	using GlmSharp;
	using Rhino;
	using Rhino.Display;
	using Rhino.DocObjects;
	using Rhino.Geometry;
	using Rhino.Geometry.Intersect;
	using System;

	/// <summary>
	/// A class for helping the plugin make proper use of Rhino's camera API.
	/// </summary>
	public class CameraParamsExtractor
	{
		private readonly SceneTransform mSceneTransform;

		/// <summary>
		/// Initializes a new instance of the <see cref="CameraParamsExtractor"/> class.
		/// </summary>
		/// <param name="sceneTransform">The provider of the document's coordinate system transform.</param>
		public CameraParamsExtractor(SceneTransform sceneTransform)
		{
			this.mSceneTransform = sceneTransform;
		}

		/// <summary>
		/// Gets the <see cref="Viewports.CameraParams"/> for a given document.
		/// </summary>
		/// <param name="rhinoDoc">The Rhino document.</param>
		/// <returns>A <see cref="Viewports.CameraParams"/> instance.</returns>
		public Viewports.CameraParams GetCameraParams(RhinoDoc rhinoDoc)
		{
			RhinoViewport activeViewport = this.GetPerspectiveViewport(rhinoDoc);
			return this.BuildCameraParams(rhinoDoc, activeViewport);
		}

		/// <summary>
		/// Gets the <see cref="Viewports.CameraParams"/> for a given document and viewport.
		/// </summary>
		/// <param name="rhinoDoc">The Rhino document.</param>
		/// <param name="viewport">The viewport.</param>
		/// <returns>A <see cref="Viewports.CameraParams"/> instance.</returns>
		public Viewports.CameraParams BuildCameraParams(RhinoDoc rhinoDoc, RhinoViewport viewport)
		{
			var t = this.mSceneTransform.GetDocumentTransform(rhinoDoc);
			return this.BuildCameraParams(viewport, t);
		}

		/// <summary>
		/// Gets the <see cref="Viewports.CameraParams"/> for a given document and viewport info.
		/// </summary>
		/// <param name="rhinoDoc">The Rhino document.</param>
		/// <param name="viewport">The viewport info.</param>
		/// <returns>A <see cref="Viewports.CameraParams"/> instance.</returns>
		public Viewports.CameraParams BuildCameraParams(RhinoDoc rhinoDoc, ViewportInfo viewport)
		{
			var t = this.mSceneTransform.GetDocumentTransform(rhinoDoc);
			return this.BuildCameraParams(viewport, t);
		}

		/// <summary>
		/// Gets the active perspective viewport of the document or falls back to another perspective viewport.
		/// </summary>
		/// <param name="rhinoDoc">The Rhino document.</param>
		/// <returns>The <see cref="RhinoViewport"/> that is the best match, or the active viewport if no perspective viewport is found.</returns>
		public RhinoViewport GetPerspectiveViewport(RhinoDoc rhinoDoc)
		{
			// Throws if the document has no active view.
			var result = rhinoDoc.Views.ActiveView.MainViewport;

			if (result.IsPerspectiveProjection)
			{
				return result;
			}

			// The first perspective view in enumeration order wins.
			foreach (var view in rhinoDoc.Views)
			{
				var candidate = view.MainViewport;

				if (candidate.IsPerspectiveProjection)
				{
					return candidate;
				}
			}

			// With no perspective view anywhere, the result may be a parallel projection.
			return result;
		}

		/// <summary>
		/// Gets the horizontal FOV of the given viewport.
		/// </summary>
		/// <param name="viewport">The viewport.</param>
		/// <returns>The FOV in degrees, or <c>null</c> if the viewport is not a perspective projection.</returns>
		public double ? GetCameraAngleDegrees(RhinoViewport viewport)
		{
			if (viewport.IsPerspectiveProjection)
			{
				// Rhino reports half angles, so the full horizontal FOV is twice that (half 0.5236
				// rad gives 60 degrees).
				if (viewport.GetCameraAngle(out var _, out var _, out var halfHorizontalAngle))
				{
					return AngleConverter.RadToDeg(halfHorizontalAngle * 2);
				}
			}

			return default;
		}

		private Viewports.CameraParams BuildCameraParams(RhinoViewport viewport, mat4 t)
		{
			var target = this.GetViewportTarget(viewport);
			// If the target coincides with the camera, dir has zero length and cannot give a yaw
			// or pitch.
			var dir = target - viewport.CameraLocation;
			dir.Unitize();

			var result = default(Viewports.CameraParams);

			// w = 1 so the document transform's translation moves the position.
			var loc = t * new vec4(viewport.CameraLocation.ToVec3(), 1f);
			result.x = loc.x;
			result.y = loc.y;
			result.z = loc.z;

			// w = 0 so translation is ignored for a direction. The result is renormalized because
			// t may scale.
			var dirTransformed = t * new vec4(dir.ToVec3(), 0f);
			dirTransformed = dirTransformed.Normalized;

			// Yaw is in radians and is 0 when looking along -z. Looking along -x gives atan2(1, 0)
			// = pi/2.
			result.yaw = (float)Math.Atan2(-dirTransformed.x, -dirTransformed.z);
			// Pitch is the elevation above the x-z plane, in [-pi/2, pi/2]. Straight up (0, 1, 0)
			// gives pi/2.
			result.pitch = (float)Math.Atan2(dirTransformed.y, Math.Sqrt(dirTransformed.x * dirTransformed.x + dirTransformed.z * dirTransformed.z));

			return result;
		}

		/// <summary>
		/// This mirrors the RhinoViewport overload step for step, and both must stay in step.
		/// </summary>
		private Viewports.CameraParams BuildCameraParams(ViewportInfo viewport, mat4 t)
		{
			var target = this.GetViewportTarget(viewport);
			var dir = target - viewport.CameraLocation;
			dir.Unitize();

			var result = default(Viewports.CameraParams);

			var loc = t * new vec4(viewport.CameraLocation.ToVec3(), 1f);
			result.x = loc.x;
			result.y = loc.y;
			result.z = loc.z;

			var dirTransformed = t * new vec4(dir.ToVec3(), 0f);
			dirTransformed = dirTransformed.Normalized;

			result.yaw = (float)Math.Atan2(-dirTransformed.x, -dirTransformed.z);
			result.pitch = (float)Math.Atan2(dirTransformed.y, Math.Sqrt(dirTransformed.x * dirTransformed.x + dirTransformed.z * dirTransformed.z));

			return result;
		}

		private Point3d GetViewportTarget(RhinoViewport viewport)
		{
			if (!viewport.IsTwoPointPerspectiveProjection)
			{
				return viewport.CameraTarget;
			}

			// In two-point perspective the target is where the ray through the client-area centre
			// meets the camera-frame plane moved to CameraTarget. Any failed step, such as the ray
			// being parallel to the plane, falls back to CameraTarget.
			var viewportSize = viewport.Size;
			var centerClient = new Point2d((double)viewportSize.Width / 2, (double)viewportSize.Height / 2);
			var centerLine = viewport.ClientToWorld(centerClient);
			if (viewport.GetCameraFrame(out var targetPlane))
			{
				if (targetPlane.Translate(viewport.CameraTarget - targetPlane.Origin))
				{
					if (Intersection.LinePlane(centerLine, targetPlane, out var distance))
					{
						return centerLine.PointAt(distance);
					}
				}
			}

			return viewport.CameraTarget;
		}

		private Point3d GetViewportTarget(ViewportInfo viewport)
		{
			// Only the direction from the camera to this point is used, so its distance does not
			// matter.
			return viewport.FrustumCenterPoint(1d);
		}
	}
}
