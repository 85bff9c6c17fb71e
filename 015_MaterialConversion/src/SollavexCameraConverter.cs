/*
 * Converts plugin SollavexCamera data into scene-space camera placements, and converts view
 * matrices to and from placements. Positions pass through CoordinateSystem.ToSceneTransform and
 * orientations through CoordinateSystem.ToSceneAxes. Offset and Interpolate undo each other when
 * those are rigid transforms.
 */
using GlmSharp;
using System;
using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
    public sealed class SollavexCameraConverter : ICameraTransforms
    {
        #region Implementation

        /// <summary>
        /// Both branches share position and orientation. Only the orthographic state gets a window
        /// from GetHomogeneous, and only the perspective state gets a field of view.
        /// </summary>
        public CameraPlacement GetPosition(SollavexCamera camera)
        {
            if (CameraExtensions.IsOrthographic(camera))
            {
                return new OrthographicCameraState
                {
                    Position = TransformToAbsolutePostion(camera),
                    Orientation = GetCameraAbsoluteOrientation(camera),
                    OrthoWindow = GetHomogeneous(camera)
                };
            }
            else
            {
                return new PerspectiveCameraState()
                {
                    Position = TransformToAbsolutePostion(camera),
                    Orientation = GetCameraAbsoluteOrientation(camera),
                    FieldOfView = GetDirection(camera)
                };
                    
            }
        }

        /// <summary>
        /// A w of 1 makes the translation part of ToSceneTransform apply to the point.
        /// </summary>
        private static dvec3 TransformToAbsolutePostion(SollavexCamera camera)
        {
            return (CoordinateSystem.ToSceneTransform * new dvec4(camera.Position, 1)).xyz;
        }

        public ViewAngle GetDirection(SollavexCamera camera)
        {
            // The full angle comes from half the view-plane width over its distance. Width 2 at
            // distance 1 gives 2·atan(1) = π/2. Atan2 turns a distance of 0 into π instead of a
            // division error.
            double fov = 2 * Math.Atan2(camera.ViewPlane.x / 2, camera.ViewPlaneDistance);

            return new ViewAngle
            {
                Angle = MatrixMath.ToAngle(fov),
                Orientation = AngleOrientation.None
            };
        }

        public dvec4 GetHomogeneous(SollavexCamera camera)
        {
            // Half extents are scaled by 0.001 and ordered left, right, bottom, top, so a 4000 ×
            // 2000 view plane yields (-2, 2, -1, 1).
            double orthoWidh = camera.ViewPlane.x / 2 * 0.001;
            double orthoHeight = camera.ViewPlane.y / 2 * 0.001;
            return new dvec4(-orthoWidh, orthoWidh, -orthoHeight, orthoHeight);
        }

        private static dquat GetCameraAbsoluteOrientation(SollavexCamera camera)
        {
            return MatrixMath.Combine(MatrixMath.LookAt(camera.Forward, camera.Up),
                CoordinateSystem.ToSceneAxes);
        }

        public CameraPlacement Offset(dmat4x3 viewMatrix, double viewPlaneDistance)
        {
            dvec3 translation = viewMatrix.Column3;
            // The transpose inverts the rotation only when it is orthonormal. The point at
            // viewPlaneDistance on the view z axis is then mapped back to the camera position.
            dmat3 orientationInverse = new dmat3(viewMatrix).Transposed;
            dvec3 lookAtPoint = new dvec3(0.0, 0.0, viewPlaneDistance);
            dvec3 cameraPos = orientationInverse * (lookAtPoint - translation);
            dvec3 newCameraPos = (CoordinateSystem.ToSceneTransform * new dvec4(cameraPos, 1.0)).xyz;

            dmat3 camWorldOrientation = CoordinateSystem.ToSceneAxes * orientationInverse;

            return new PerspectiveCameraState
            {
                Position = newCameraPos,
                Orientation = dquat.FromMat3(camWorldOrientation)
            };
        }

        public dmat4x3 Interpolate(PerspectiveCameraState cameraState, double viewPlaneDistance)
        {

            dmat3 orientationInverse = (cameraState.Orientation.Conjugate * CoordinateSystem.ToSceneAxes.ToQuaternion).ToMat3;
            dvec3 currentCameraPos = cameraState.Position;
            dvec3 cameraPos = (CoordinateSystem.ToSceneTransform.Inverse * new dvec4(currentCameraPos, 1.0)).xyz;
            // Solves Offset's p = Rᵀ(L − t) for t = L − R·p. The columns are normalized so
            // rounding in the quaternion does not scale the rotation.
            dvec3 newLookAtPoint = new dvec3(0.0, 0.0, viewPlaneDistance) - orientationInverse * cameraPos;

            return new dmat4x3(orientationInverse.Column0.Normalized, orientationInverse.Column1.Normalized, orientationInverse.Column2.Normalized, newLookAtPoint);
        }

        #endregion Implementation
    }
}
