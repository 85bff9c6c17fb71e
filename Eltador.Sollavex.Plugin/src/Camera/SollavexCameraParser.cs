/*
 * Converts cameras in both directions between the host's camera and view data and the CAD camera
 * models. Positions pass through SollavexSpace.WorldTransformation as points with w = 1, and
 * orientations pass through SollavexSpace.WorldRotation. The CreateViewData overloads apply the
 * inverse rotation and transform to build a host view matrix again. Orthogonal cameras carry their
 * extent as a window scaled by SollavexSpace.MetersPerUnit. Perspective cameras carry a field of
 * view, or a distance along the view axis.
 */
using System;
using Eltador.Cad.Views;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Geometry;
using GlmSharp;
using OrthogonalCamera = Eltador.Cad.Views.OrthogonalCamera;
using PerspectiveCamera = Eltador.Cad.Views.PerspectiveCamera;
using SollavexCamera = Eltador.Sollavex.Plugin.Models.SollavexCamera;
using ViewData = Eltador.Sollavex.Plugin.Models.ViewData;
using Projection = Eltador.Sollavex.Plugin.Models.Projection;

namespace Eltador.Sollavex.Plugin.Camera
{
    public sealed class SollavexCameraParser : ISollavexCameraParser
    {
        /// <summary>
        /// An orthographic projection does not change with distance along the view direction, so
        /// any fixed depth can be used to place the camera.
        /// </summary>
        const double ArbitraryOrthoDistance = 100000;

        public Cad.Views.Camera ParseCamera(SollavexCamera camera)
        {
            // Anything that is not orthogonal is treated as perspective.
            if (camera.IsOrthogonal())
                return new OrthogonalCamera
                {
                    Position = GetPosition(camera),
                    Orientation = GetRotation(camera),
                    OrthoWindow = ParseOrthoWindow(camera)
                };

            return new PerspectiveCamera
            {
                Position = GetPosition(camera),
                Orientation = GetRotation(camera),
                FieldOfView = ParseFieldOfView(camera)
            };
        }

        private static dvec3 GetPosition(SollavexCamera camera)
        {
            // A w of 1 makes the translation part of WorldTransformation apply, because the
            // position is treated as a point and not as a direction.
            return (SollavexSpace.WorldTransformation * new dvec4(camera.Position, 1.0)).xyz;
        }

        internal static FieldOfView ParseFieldOfView(SollavexCamera camera)
        {
            // This is the full horizontal angle in radians: twice atan(half width / distance).
            // Example: a width of 2000 at distance 1000 gives 2 × atan2(1000, 1000) = π/2, which
            // is 90°.
            double distanceToFieldOfView = 2.0 * Math.Atan2(camera.ViewPlane.x / 2.0, camera.ViewPlaneDistance);

            return new FieldOfView
            {
                Angle = distanceToFieldOfView,
                Orientation = FieldOfViewOrientation.Horizontal
            };
        }

        internal static dvec4 ParseOrthoWindow(SollavexCamera camera)
        {
            // Halved because the window is given as symmetric extents about the centre; MetersPerUnit (1E-3)
            // scales host units down by a thousand. Example: a width of 2000 gives a half width of
            // 1.0.
            var planeWidth = camera.ViewPlane.x / 2.0 * SollavexSpace.MetersPerUnit;
            var planeHeight = camera.ViewPlane.y / 2.0 * SollavexSpace.MetersPerUnit;

            return new dvec4(-planeWidth, planeWidth, -planeHeight, planeHeight);
        }

        private static dquat GetRotation(SollavexCamera camera)
        {
            // The rotation is built from the camera's forward and up vectors, then passed with
            // WorldRotation to RotateQuat. This expresses it in the same space as GetPosition's
            // result.
            var translationMat = Calculator.ForwardUpRotation(camera.Forward, camera.Up);

            return Calculator.RotateQuat(translationMat, SollavexSpace.WorldRotation);
        }

        public Cad.Views.Camera ParseViewData(ViewData viewData)
        {
            switch (viewData.Projection)
            {
                case Projection.Orthogonal:
                    return ParseOrthogonalView(viewData.ViewMatrix, viewData.ClipRect);
                case Projection.Perspective:
                    return ParsePerspectiveView(viewData.ViewMatrix, viewData.PerspectiveDistance);
                default:
                    // Projection values other than the two handled here throw, so no camera is
                    // returned for them.
                    throw new ArgumentOutOfRangeException("viewData", $"Unknown projection type {viewData.Projection}");
            }
        }

        private Cad.Views.Camera ParsePerspectiveView(dmat4x3 viewMatrix, double perspectiveDistance)
        {
            // The view matrix maps a point p to R·p + t. Column3 is t, and the upper 3×3 block is
            // R.
            var viewMatrixPosition = viewMatrix.Column3;
            var viewMatrix3X3 = new dmat3(viewMatrix);
            // Transposing inverts R only when R is a pure rotation (orthonormal). Any scale in the
            // host matrix would distort both the position and the orientation.
            var inverseViewMatrix3X3 = viewMatrix3X3.Transposed;
            var perspectiveDistanceVector = new dvec3(0.0, 0.0, perspectiveDistance);

            // This solves R·p + t = (0, 0, perspectiveDistance) for p, so the camera sits at the
            // world point that maps to that depth on the view axis.
            var cameraPosition = inverseViewMatrix3X3 * (perspectiveDistanceVector - viewMatrixPosition);
            var cameraPositionInSollavexSpace = (SollavexSpace.WorldTransformation * new dvec4(cameraPosition, 1.0)).xyz;

            dmat3 orientation = SollavexSpace.WorldRotation * inverseViewMatrix3X3;

            return new PerspectiveCamera
            {
                Position = cameraPositionInSollavexSpace,
                Orientation = dquat.FromMat3(orientation),
            };
        }

        private Cad.Views.Camera ParseOrthogonalView(dmat4x3 viewMatrix, dvec4 clipRect)
        {
            var viewMatrixDouble = new dmat4(viewMatrix);
            var swapMatrix = new dmat3(viewMatrix).Transposed;
            // The orientation is the inverse view rotation taken into Sollavex space.
            // CreateViewData undoes it with WorldRotation's inverse.
            var orientation = SollavexSpace.WorldRotation * swapMatrix;

            // The clip rect is ordered (left, right, bottom, top). Example: (-1000, 3000, -500,
            // 500) has centre (1000, 0), half extents 2000 and 500, and a window of (-2, 2, -0.5,
            // 0.5).
            var planeCenter = new dvec2((clipRect.x + clipRect.y) / 2.0, (clipRect.z + clipRect.w) / 2.0);
            // The full 4×4 inverse carries the view-space centre, at the fixed depth, back to host
            // world space. This puts the camera on the window's centre line, so the window itself
            // can be symmetric.
            var viewSpaceCenterPosition4D = viewMatrixDouble.Inverse * new dvec4(planeCenter.x, planeCenter.y, ArbitraryOrthoDistance, 1.0);
            var position = (SollavexSpace.WorldTransformation * viewSpaceCenterPosition4D).xyz;

            const double worldUnitFactor = SollavexSpace.MetersPerUnit;
            double halfX = (clipRect.y - clipRect.x) / 2;
            double halfY = (clipRect.w - clipRect.z) / 2;
            double halfWidth = halfX * worldUnitFactor;
            double halfHeight = halfY * worldUnitFactor;
            var window = new dvec4(-halfWidth, halfWidth, -halfHeight, halfHeight);

            return new OrthogonalCamera()
            {
                Orientation = orientation.ToQuaternion,
                Position = position,
                OrthoWindow = window,
            };
        }

        /// <summary>
        /// perspectiveDistance is stored in the ViewData for both projections.
        /// </summary>
        public ViewData CreateViewData(Cad.Views.Camera camera, double perspectiveDistance)
        {
            switch (camera)
            {
                case OrthogonalCamera orthogonal:
                    return CreateViewData(orthogonal, perspectiveDistance);
                case PerspectiveCamera perspective:
                    return CreateViewData(perspective, perspectiveDistance);
                default:
                    throw new ArgumentOutOfRangeException(nameof(camera));
            }
        }

        private ViewData CreateViewData(OrthogonalCamera camera, double perspectiveDistance)
        {
            // Inverts the orientation built in ParseOrthogonalView: O = W·Rᵀ, so R = (W⁻¹·O)ᵀ.
            var viewMatrix3X3 = (SollavexSpace.WorldRotation.Inverse * camera.Orientation.ToMat3).Transposed;

            // This scales by 1000, the inverse of MetersPerUnit. Example: a window of (-2, 2,
            // -0.5, 0.5) becomes a clip rect of (-2000, 2000, -500, 500), centred on the camera.
            var clipRect = camera.OrthoWindow * 1000.0;
            var viewMatrixTranslated = viewMatrix3X3.Transposed.Inverse * (SollavexSpace.WorldTransformationInverse * new dvec4(-camera.Position, 1.0)).xyz;
            // Normalizing the columns keeps the basis unit length. ParsePerspectiveView relies on
            // the transpose being the inverse.
            var viewMatrix = new dmat4x3(
                viewMatrix3X3.Column0.Normalized,
                viewMatrix3X3.Column1.Normalized,
                viewMatrix3X3.Column2.Normalized,
                viewMatrixTranslated
            );

            return new ViewData(viewMatrix, Projection.Orthogonal, perspectiveDistance, clipRect);
        }

        private ViewData CreateViewData(PerspectiveCamera camera, double perspectiveDistance)
        {
            // For a unit quaternion the conjugate is its inverse. So this gives R = O⁻¹·W, undoing
            // O = W·Rᵀ from ParsePerspectiveView.
            var viewMatrix3X3 = (camera.Orientation.Conjugate * SollavexSpace.WorldRotation.ToQuaternion).ToMat3;
            var cameraPosition = camera.Position;
            var viewMatrixPosition = (SollavexSpace.WorldTransformation.Inverse * new dvec4(cameraPosition, 1.0)).xyz;

            // This is the inverse of the position step in ParsePerspectiveView. Example: with R =
            // identity, p = 0 and distance 5000, t = (0, 0, 5000), and parsing gives p = (0, 0,
            // 5000) − t = 0 back.
            var translatedViewMatrix = new dvec3(0.0, 0.0, perspectiveDistance) - viewMatrix3X3 * viewMatrixPosition;

            var viewMatrix = new dmat4x3(
                viewMatrix3X3.Column0.Normalized,
                viewMatrix3X3.Column1.Normalized,
                viewMatrix3X3.Column2.Normalized,
                translatedViewMatrix
            );

            // ParseViewData ignores ClipRect on the perspective path, so an empty vector is
            // passed.
            return new ViewData(viewMatrix, Projection.Perspective, perspectiveDistance, new dvec4());
        }
    }
}
