/*
 * Translates cameras between the CAD view model and the renderer's CameraParams, in both
 * directions. ToCameraParams picks the projection from the concrete camera subclass.
 * FromCameraParams picks the subclass from ProjectionType and copies optional values only when
 * their CameraFlags bit is set in ActiveFields. The two directions are not symmetric: AspectRatio
 * is derived on the way back from Resolution but is never written on the way out.
 */
using Eltador.Cad.Views;
using static Eltador.RendererApi.EltadorAPI;
using GlmSharp;
using System;

namespace Eltador.ViewManagement
{
    /// <summary>
    /// Static class to convert between parameters of the EltadorApiWrapper and the
    /// CadBase abstractions.
    /// </summary>
    public static class CameraConverter
    {
        public static CameraParams ToCameraParams(Camera camera)
        {
            // A null camera matches no type pattern and lands in the default branch, so it throws
            // just like an unsupported subclass.
            switch (camera)
            {
                case PerspectiveCamera perspectiveCamera:
                    var transmitterCameraParams = new CameraParams
                    {
                        ProjectionType = ProjectionType.PERSPECTIVE,
                        Position = (vec3)perspectiveCamera.Position,
                        Orientation = (quat)perspectiveCamera.Orientation,
                        TwoPoint = perspectiveCamera.IsTwoPointPerspective,
                    };

                    // Field of view is optional, and SetFov is skipped when it is null; any
                    // orientation other than Vertical maps to FovType.HORIZONTAL.
                    if (perspectiveCamera.FieldOfView != null)
                    {
                        transmitterCameraParams.SetFov(
                            (float)perspectiveCamera.FieldOfView.Angle,
                            perspectiveCamera.FieldOfView.Orientation == FieldOfViewOrientation.Vertical ? FovType.VERTICAL : FovType.HORIZONTAL);
                    }

                    return transmitterCameraParams;
                case OrthogonalCamera orthogonalCamera:
                    return new CameraParams
                    {
                        ProjectionType = ProjectionType.ORTHO,
                        Position = (vec3)orthogonalCamera.Position,
                        Orientation = (quat)orthogonalCamera.Orientation,
                        OrthoWindow = (vec4)orthogonalCamera.OrthoWindow,
                    };
                default:
                    throw new ArgumentOutOfRangeException(nameof(camera), "Invalid camera type");
            }
        }

        public static Camera FromCameraParams(CameraParams cameraParams)
        {
            switch (cameraParams.ProjectionType)
            {
                case ProjectionType.PERSPECTIVE:
                    // Each optional value is read only when its flag is active; otherwise
                    // two-point falls back to false, and aspect ratio and field of view fall back
                    // to null.
                    var twoPoint = cameraParams.ActiveFields.HasFlag(CameraFlags.TWO_POINT) ? cameraParams.TwoPoint : false;
                    // The cast makes the division floating-point, so a 1920 by 1080 resolution
                    // gives an aspect ratio of about 1.778.
                    double? aspectRatio = cameraParams.ActiveFields.HasFlag(CameraFlags.RESOLUTION)
                        ? cameraParams.Resolution.x / ((double)cameraParams.Resolution.y)
                        : null;
                    FieldOfView fieldOfView =
                        cameraParams.ActiveFields.HasFlag(CameraFlags.FOV)
                        ? new FieldOfView
                        {
                            Angle = cameraParams.Fov,
                            Orientation = cameraParams.FovType == FovType.VERTICAL ? FieldOfViewOrientation.Vertical : FieldOfViewOrientation.Horizontal,
                        }
                        : null;
                    return new PerspectiveCamera
                    {
                        Position = cameraParams.Position,
                        Orientation = cameraParams.Orientation,
                        FieldOfView = fieldOfView,
                        IsTwoPointPerspective = twoPoint,
                        AspectRatio = aspectRatio,
                    };
                case ProjectionType.ORTHO:
                    return new OrthogonalCamera
                    {
                        Position = cameraParams.Position,
                        Orientation = cameraParams.Orientation,
                        OrthoWindow = cameraParams.OrthoWindow,
                    };
                default:
                    // Any projection type other than PERSPECTIVE or ORTHO throws.
                    throw new ArgumentOutOfRangeException(nameof(cameraParams), "Invalid projection type");
            }
        }
    }
}
