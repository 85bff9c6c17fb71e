/*
 * Derives a projection mode from camera parameters, using only fields flagged active. An active
 * projection type wins, and perspective becomes two-point when the two-point flag is active and
 * set. Otherwise an active two-point flag alone decides; with neither, it returns false and
 * reports perspective.
 */
using Eltador.BasicTypes;
using EltadorApi = Eltador.RendererApi.EltadorAPI;

namespace Eltador.Renderer;

public static class CameraParamsExtensions
{
	public static bool TryGetProjectionMode(this EltadorApi.CameraParams cameraParams, out ProjectionModes projectionMode)
	{
		projectionMode = ProjectionModes.PERSPECTIVE;
		if (cameraParams.ActiveFields.HasFlag(EltadorApi.CameraFlags.PROJECTION_TYPE))
		{
			switch (cameraParams.ProjectionType)
			{
				case EltadorApi.ProjectionType.PERSPECTIVE:
					projectionMode = ((cameraParams.ActiveFields.HasFlag(EltadorApi.CameraFlags.TWO_POINT) && cameraParams.TwoPoint) ? ProjectionModes.TWO_POINT : ProjectionModes.PERSPECTIVE);
					return true;
				case EltadorApi.ProjectionType.ORTHO:
					projectionMode = ProjectionModes.ORTHOGRAPHIC;
					return true;
			}
		}
		if (cameraParams.ActiveFields.HasFlag(EltadorApi.CameraFlags.TWO_POINT))
		{
			projectionMode = ((!cameraParams.TwoPoint) ? ProjectionModes.PERSPECTIVE : ProjectionModes.TWO_POINT);
			return true;
		}
		return false;
	}
}
