using Eltador.Archicad.Plugin.Geometry;

namespace Eltador.Archicad.Plugin
{
    public class ArchicadCameraParser
    {
        #region Private Members

        private readonly IHostApi _hostApi;

        #endregion

        #region Constructors

        public ArchicadCameraParser(IHostApi hostApi)
        {
            _hostApi = hostApi;
        }

        #endregion

        #region Statics

        private static readonly dvec3 EltadorLookAt = new dvec3(0, 0, -1);
        private static readonly dvec3 EltadorRightDir = new dvec3(1, 0, 0);

        #endregion

        #region Public methods

        /// <summary>
        /// Builds the zoom box from the orthogonal camera's centre, scaled to screen pixels by the
        /// window width over the ortho window width.
        /// </summary>
        public API_Box ParseZoomWindow(OrthogonalCamera camera, API_3DWindowInfo windowInfo)
        {
            int halfHorizontalScreenSize = windowInfo.HorizontalSize / 2;
            int halfVerticalScreenSize = windowInfo.VerticalSize / 2;

            dmat3 archicadWorldRotation = ArchicadCoordinateSystem.WorldRotation;
            dmat3 zoomWorldRotation = archicadWorldRotation.Inverse; // In practice the zoom world rotation is the inverse of Archicad's world rotation
            // The camera position is first taken out of camera space and then out of the Archicad
            // world rotation, so x and z are plan coordinates.
            dvec3 centerInWorldSpace = zoomWorldRotation * (camera.Orientation.Inverse * camera.Position);

            // Convert 3D coordinates to 2D coordinates.
            double x = centerInWorldSpace.x;
            double y = centerInWorldSpace.z;

            // Example: a 1000 px wide window with OrthoWindow.x = -25 and y = 25 gives a factor of
            // 20 pixels per unit. A zero-width ortho window divides by zero.
            double factor = windowInfo.HorizontalSize / (camera.OrthoWindow.y - camera.OrthoWindow.x);

            // Move the zoomWindow to camera's 2D coordinates and keeps the z axis to prevent missing rendering object.
            double xMax = halfHorizontalScreenSize - x * factor;
            double yMax = -halfVerticalScreenSize - y * factor;
            double yMin = factor;
            double xMin = factor;

            return new API_Box
            {
                xMax = xMax,
                yMax = yMax,
                xMin = xMin,
                yMin = yMin,
            };
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Maps Archicad's right, forward and up axes onto a quaternion and then applies the world
        /// rotation, so the result is in renderer space.
        /// </summary>
        private static PerspectiveCamera ConvertToPerspectiveCamera(PerspectiveCameraInfo camera)
        {
            dvec3 cameraPosition = (ArchicadCoordinateSystem.WorldTransformation * camera.Position.ToDVec4()).xyz;

            dvec3 forward = camera.ViewDirection.ToDVec3().Normalized; // Normalize coordinates
            dvec3 up = camera.UpDirection.ToDVec3().Normalized;
            // Forward crossed with up must be non-zero, so the view and up directions must not be
            // parallel.
            dvec3 cameraRight = dvec3.Cross(forward, up);

            dquat archicadCameraOrientation = dquat.FromMat3(new dmat3(cameraRight, forward, up));
            dquat orientation = archicadCameraOrientation.RotateQuat(ArchicadCoordinateSystem.WorldRotation);

            FieldOfView fieldOfView = new FieldOfView
            {
                Orientation = FieldOfViewOrientation.Horizontal,
                Angle = Calculator.DegreeToRadian(camera.HorizontalFieldOfView)
            };

            return new PerspectiveCamera
            {
                Position = cameraPosition,
                Orientation = orientation,
                FieldOfView = fieldOfView,
            };
        }

        /// <summary>
        /// Only the rotation part of the inverse projection is kept, and the window extents are
        /// derived from the draw rect divided by the zoom scale.
        /// </summary>
        private OrthogonalCamera ConvertToOrthogonalCamera(OrthoCameraInfo camera)
        {
            // The OrthoInverseProjection gives as a sheared and rotated transformation, but we care about the rotation only.
            dmat3 archicadOrientation = camera.OrthoInverseProjection.ToDMat3();
            dmat3 worldRotatedOrientation = ArchicadCoordinateSystem.WorldRotation * archicadOrientation;

            // As OrthoInverseProjection can contain scaling and shear, normalize all columns to ensure we aren't inverting the rotation by accident.
            dquat cameraOrientation = new dmat3(
                worldRotatedOrientation.Column0.Normalized,
                worldRotatedOrientation.Column1.Normalized,
                worldRotatedOrientation.Column2.Normalized).ToQuaternion;

            ZoomData zoomData = camera.ZoomData;

            ShortRect drawRect = camera.DrawRect;
            // A zero zoom scale would give infinite extents.
            double left = drawRect.Left / zoomData.ScaleX;
            double right = drawRect.Right / zoomData.ScaleX;
            double top = drawRect.Top / zoomData.ScaleY;
            double bottom = drawRect.Bottom / zoomData.ScaleY;

            // In Archicad's coordinate system, the window's size is referred to the given zoom's 100% state,
            // e.g., window's height is 600 with zoom 50% is 300 and with 200% is 1200.
            double halfWindowWidth = (right - left) / 2.0;
            double halfWindowHeight = (bottom - top) / 2.0;
            // The ortho window is laid out as (left, right, bottom, top) and is always centred on
            // zero.
            dvec4 orthoWindow = new dvec4(-halfWindowWidth, halfWindowWidth, -halfWindowHeight, halfWindowHeight);

            double tx = zoomData.OffsetX / zoomData.ScaleX - halfWindowWidth;
            double ty = zoomData.OffsetY / zoomData.ScaleY + halfWindowHeight; // Workaround: The y axis of ortho window has the opposite direction with the ty.

            int altitude = 100; // The orthogonal camera's position, e.g., (0, 0, 100) when elevation is 0.
            // The fixed altitude puts the camera 100 units off the view plane, so geometry at
            // elevation 0 lies in front of it.
            dvec4 position = ArchicadCoordinateSystem.WorldTransformation * new dvec4(-tx, -altitude, -ty, 1.0);
            dvec4 rotatedPosition = cameraOrientation * position;

            return new OrthogonalCamera
            {
                OrthoWindow = orthoWindow,
                Position = rotatedPosition.xyz,
                Orientation = cameraOrientation,
            };
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Throws InvalidOperationException when the host cannot report the current sight.
        /// </summary>
        public Camera GetCurrentCamera()
        {
            HostApiErrCode result = _hostApi.ACWAPI_GetCurrentSight(out CameraInfo cameraInfo);
            if (result != HostApiErrCode.NoError)
            {
                throw new InvalidOperationException($"Failed to query the camera from Archicad: {result}");
            }

            return ParseCamera(cameraInfo);
        }

        public Camera ParseCamera(CameraInfo camera)
        {
            if (camera.IsPerspective)
            {
                return ConvertToPerspectiveCamera(camera.PerspectiveCameraInfo);
            }

            return ConvertToOrthogonalCamera(camera.OrthoCameraInfo);
        }

        /// <summary>
        /// Any camera type other than orthogonal or perspective leaves the projection unchanged.
        /// </summary>
        public static void UpdateProjectionInfoFromCameraParams(ref ProjectionInfoParams projection3DInfo, Camera camera)
        {
            switch (camera)
            {
                case OrthogonalCamera orthographicCamera:
                    projection3DInfo.isPersp = false;
                    projection3DInfo.axono = GetAxonometricParameters(orthographicCamera);
                    break;

                case PerspectiveCamera perspectiveCamera:
                    projection3DInfo.isPersp = true;
                    projection3DInfo.persp = GetPerspectiveParameters(perspectiveCamera);
                    break;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The azimuth comes from the look direction projected onto the xz plane. A look direction
        /// straight down y normalises a zero vector.
        /// </summary>
        private static AxonometricParams GetAxonometricParameters(OrthogonalCamera camera)
        {
            var lookAt = camera.Orientation * EltadorLookAt;
            var lookDir2D = lookAt.xz.Normalized;
            var northAngle = 3 * Math.PI / 4; // Initially, the north direction in Archicad's UI: -z axis.
            // The angle is measured from the north offset of 3π/4, then converted to degrees.
            double azimuth = Calculator.RadianToDegree(-lookDir2D.Angle + northAngle);

            // Use the orientation to calculate the transform matrix.
            var rotation = ArchicadCoordinateSystem.WorldRotation.Transposed.ToQuaternion * camera.Orientation;
            var mat4 = rotation.ToMat4;
            var invMat4 = mat4.Inverse;

            return new AxonometricParams
            {
                azimuth = azimuth,
                projMod = 15, // Using matrix to specify the orientation.
                tranmat = new API_Tranmat { tmx = mat4.Take(12).ToArray() },
                invtranmat = new API_Tranmat { tmx = invMat4.Take(12).ToArray() },
            };
        }

        private static PerspectiveParams GetPerspectiveParameters(PerspectiveCamera camera)
        {
            // The target is placed this fixed distance along the look direction. Archicad derives
            // the view direction only from the position and the target.
            var distance = 20.0f;

            // We cannot simply use the rotation to a column vector to get the lookAt direction,
            // because of the design issue in Archicad's UI, (altitude: +-90 & azimuth: 0~360).
            var lookAt = PreventArchicadGimbalLock(camera.Orientation) * EltadorLookAt;
            var target = camera.Position + lookAt * distance; // Place the target prior to the camera.

            // Archicad camera uses its reverse direction of the transform rotation matrix.
            var pos = (ArchicadCoordinateSystem.WorldRotation.Transposed * camera.Position);
            var tar = (ArchicadCoordinateSystem.WorldRotation.Transposed * target);

            return new PerspectiveParams
            {
                azimuth = 0,
                viewCone = Calculator.RadianToDegree(camera.FieldOfView.Angle),
                rollAngle = 0,
                isTwoPointPersp = false,
                distance = distance,
                pos = new API_Coord { x = pos.x, y = pos.y },
                cameraZ = pos.z,
                target = new API_Coord { x = tar.x, y = tar.y },
                targetZ = tar.z,
            };
        }

        // This method is used to avoid one strange gimbal lock issue of Archicad:
        // When the pitch angle get close or equals to 90, Archicad forces azimuth to be 0 and ignores
        // any change of it.
        // To repeat this issue, check Eltador's command 'Lock North Facing', perform rotation(s) twice
        // can get it near to 90 degrees. Then draw n/s line(s) that align with the pitch direction, the
        // yellow line(s) will not respond to any rotation in the azimuth direction anymore.
        //
        // For solving it, we have to prevent pitch angle to be 90 degrees. Once it's getting close to it
        // with a threshold(here is 0.01 radians), perform an rotation in the opposite direction in the east-
        // west axis(local x axis).
        private static dquat PreventArchicadGimbalLock(dquat cameraRotation)
        {
            // This is the distance of the absolute pitch from 90°. For example, a pitch of 1.565
            // rad gives about 0.0058, which is below the threshold.
            var pitch = Math.Abs(Math.PI / 2 - Math.Abs(cameraRotation.Pitch));

            var threshold = 0.01f;
            if (pitch < threshold)
            {
                var normal = cameraRotation * EltadorRightDir;
                // The rotation pushes the pitch back to exactly the threshold away from ±90°, away
                // from the side the sign of the pitch indicates.
                var angle = -Math.Sign(cameraRotation.Pitch) * (threshold - pitch);
                return cameraRotation.Rotated(angle, normal);
            }

            return cameraRotation;
        }

        #endregion
    }
}
