/*
 * Converts Revit 3D views and camera family elements into Eltador camera models, and compares such
 * models within a tolerance. CalculateCamera picks the perspective or the orthogonal path for the
 * view. Both paths take the eye position through RevitGeometryParser.WorldTransformation and build
 * the rotation with CalculateOrientation, so positions and orientations land in the same world
 * space. Orthogonal views are read inside a ReorientedScope, which rewrites an unlocked view's
 * orientation for a while and restores it on dispose, so every read must happen inside that using
 * block. RevitLiveCamera relies on ApproximatelyEquals to decide whether an existing camera
 * element can be kept.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.Materials.Textures;
using Eltador.Revit.Plugin.RenderingSync.Geometry;
using GlmSharp;

namespace Eltador.Revit.Plugin.Views
{
    /// <summary>
    /// Generic utils class for extracting cameras from Revit and 
    /// comparing Eltador cameras.
    /// </summary>
    static class RevitCameraUtils
    {
        /// <summary>
        /// IsDefaultCropBox compares against this instance: a view crop box whose X and Y bounds
        /// exactly match a freshly constructed BoundingBoxXYZ counts as not set, and the view
        /// outline is used instead.
        /// </summary>
        private static readonly BoundingBoxXYZ DefaultCropBox = new BoundingBoxXYZ();
        /// <summary>
        /// ConvertToCamera adds this to the Revit location rotation to get a yaw, and
        /// RevitLiveCamera subtracts the same value when it writes a yaw back, so the two
        /// conversions undo each other.
        /// </summary>
        private const double OffsetBetweenYawAndRotation = 3.141592653589793;

        public static Camera CalculateCamera(ViewData viewData)
        {
            // Only perspective views can carry a field of view; orthogonal views give a position,
            // an orientation and an ortho window instead.
            return viewData.View3D.IsPerspective
                       ? CalculatePerspectiveCamera(viewData)
                       : CalculateOrthogonalCamera(viewData);
        }

        private static PerspectiveCamera CalculatePerspectiveCamera(ViewData viewData)
        {
            var viewOrientation = viewData.View3D.GetOrientation();
            var position = RevitGeometryParser.WorldTransformation * new dvec4(viewOrientation.EyePosition.ToGlm(), 1);

            var quaternion = CalculateOrientation(viewOrientation);

            FieldOfView fieldOfView = null;
            // Check for type in favor of instead recalculating roll angle
            if (viewData is ExportedViewData exportedViewData)
            {
                var cameraInfo = exportedViewData.CameraInfo;
                // The horizontal angle comes from half the extent over the target distance. An
                // extent of 2 at distance 1 gives 2 * atan2(1, 1) = pi/2, a 90 degree view. For
                // any other ViewData the field of view stays null, and ApproximatelyEquals treats
                // null as equal only to another null.
                fieldOfView = new FieldOfView
                {
                    Angle = 2 * Math.Atan2(cameraInfo.HorizontalExtent / 2, cameraInfo.TargetDistance),
                    Orientation = FieldOfViewOrientation.Horizontal
                };
            }

            return new PerspectiveCamera
            {
                Position = position.xyz,
                Orientation = quaternion,
                FieldOfView = fieldOfView,
            };
        }

        private static OrthogonalCamera CalculateOrthogonalCamera(ViewData viewData)
        {
            // StartReorientedScope returns null for perspective or locked views, and a using block
            // over null simply skips disposal, so those views are read as they are.
            using (StartReorientedScope(viewData.View3D))
            {
                // This read has to happen inside the scope so that the eye position reflects the
                // temporary reorientation and not the saved one.
                var viewOrientation = viewData.View3D.GetOrientation();
                return viewData is UIViewData uiViewData
                    // NOTE: The GetZoomCorners method on the UIView has built-in support for working with
                    // orthogonal views and locked orientations properly
                           ? CalculateOrthogonalCameraFromUiView(uiViewData.UIView, viewOrientation)
                           : CalculateOrthogonalCameraFromView3D(viewData.View3D, viewOrientation);
            }
        }

        private static OrthogonalCamera CalculateOrthogonalCameraFromView3D(
            View3D view3D,
            ViewOrientation3D viewOrientation)
        {
            var quaternion = CalculateOrientation(viewOrientation);

            var cropBox = view3D.CropBox;
            dvec2 min, max;

            // A crop box that was really set gives the window in view coordinates; the cast keeps
            // only X and Y.
            if (!cropBox.IsDefaultCropBox())
            {
                min = (dvec2) cropBox.Min.ToGlm();
                max = (dvec2) cropBox.Max.ToGlm();
            }
            else
            {
                // Without a crop box, the view outline times the view scale gives the model-sized
                // window.
                var outline = view3D.Outline;
                // NOTE: We need to scale the default ortho window based on the scale of the 3D view
                min = outline.Min.ToGlm() * view3D.Scale;
                max = outline.Max.ToGlm() * view3D.Scale;
            }

            var minInMeters = min * RevitConstants.FeetToMeter;
            var maxInMeters = max * RevitConstants.FeetToMeter;
            // For example, if the converted bounds are (-3,-1) and (5,3), the size is (8,4), the
            // half extents are 4 and 2, the center is (1,1), the window becomes (-4,4,-2,2), and
            // the eye is shifted by (1,1,0) rotated by the camera orientation.
            var size = maxInMeters - minInMeters;
            var halfWidth = size.x / 2;
            var halfHeight = size.y / 2;
            var orthoWindowCenter = (maxInMeters + minInMeters) / 2;
            var orthoStruct = new dvec4(-halfWidth, halfWidth, -halfHeight, halfHeight);
            // A w of 1 makes the translation part of the world transformation apply to the eye
            // point.
            var position = (RevitGeometryParser.WorldTransformation *
                            new dvec4(viewOrientation.EyePosition.ToGlm(), 1)).xyz;
            // NOTE: The ortho window position doesn't necessarily coincide with
            // the camera's eye position, we need to take this into account
            position += quaternion * new dvec3(orthoWindowCenter, 0);
            return new OrthogonalCamera
            {
                Position = position,
                Orientation = quaternion,
                OrthoWindow = orthoStruct,
            };
        }

        private static OrthogonalCamera CalculateOrthogonalCameraFromUiView(
            UIView uiView,
            ViewOrientation3D viewOrientation)
        {
            // Returns two opposite corners of the visible window, at indices 0 and 1.
            var pairOfPositions = uiView.GetZoomCorners();
            // NOTE: Eltador doesn't seem to support camera transformations so we need to bake it in.
            dvec3 corner0 = (RevitGeometryParser.WorldTransformation * new dvec4(pairOfPositions[0].ToGlm(), 1)).xyz;
            dvec3 corner1 = (RevitGeometryParser.WorldTransformation * new dvec4(pairOfPositions[1].ToGlm(), 1)).xyz;
            // NOTE: The GetZoomCorners function returns the corners of the ortho window,
            // not the actual camera eye position so we need to extract it ourselves.
            dvec3 eyePosition = (corner0 + corner1) / 2;
            var rotation = CalculateOrientation(viewOrientation);
            // NOTE: We need to transform the corners of the ortho window into the coordinate system
            // space of the camera instead of using them in world space
            dvec3 diff = corner1 - corner0;
            // The inverse rotation expresses the world-space diagonal along the camera's own axes.
            // For example, corners (0,0,0) and (4,2,0) under an identity orientation give an eye
            // at (2,1,0) and a window of (-2,2,-1,1).
            dvec3 localSpaceDiff = rotation.Inverse * diff;
            var halfX = localSpaceDiff.x / 2;
            var halfY = localSpaceDiff.y / 2;
            var orthoStructure = new dvec4(-halfX, halfX, -halfY, halfY);

            return new OrthogonalCamera
            {
                Position = eyePosition,
                Orientation = rotation,
                OrthoWindow = orthoStructure,
            };
        }

        private static dquat CalculateOrientation(ViewOrientation3D viewOrientation)
        {
            var forwardDirection = viewOrientation.ForwardDirection.ToGlm();
            var upDirection = viewOrientation.UpDirection.ToGlm();
            // The right axis is forward cross up. Right, forward and up become the matrix passed
            // to FromMat3, and the resulting quaternion is then combined with WorldRotation
            // through Calculator.RotateQuat, so it matches the world-transformed positions.
            var rightDirection = dvec3.Cross(forwardDirection, upDirection);
            var quaternion = dquat.FromMat3(new dmat3(rightDirection, forwardDirection, upDirection));
            return Calculator.RotateQuat(quaternion, RevitGeometryParser.WorldRotation);
        }

        private static IDisposable StartReorientedScope(View3D toBeReoriented)
        {
            // Perspective and locked views are left untouched; only unlocked orthogonal views get
            // the temporary reorientation.
            if (toBeReoriented.IsPerspective || toBeReoriented.IsLocked)
            {
                return null;
            }

            return new ReorientedScope(toBeReoriented);
        }

        /// <summary>
        /// Converts a camera family entity to an Eltador's camera representation.
        /// </summary>
        /// <param name="cameraElement">The camera family element.</param>
        /// <returns>An Eltador's camera.</returns>
        public static Camera ConvertToCamera(Element cameraElement)
        {
            // The cast requires a point-based location; any other Location type throws
            // InvalidCastException.
            var location = (LocationPoint) cameraElement.Location;
            var cameraPosition = RevitGeometryParser.WorldTransformation *
                                 new dvec4(location.Point.ToGlm(), 1);

            // Pitch is read from the family's Pitch parameter, and yaw is the location rotation
            // plus the offset. Roll is always 0, and no field of view is set.
            var pitch = cameraElement.LookupParameter("Pitch").AsDouble();
            var rotationQuat = Calculator.FromEulerAngles(
                                                          location.Rotation +
                                                          OffsetBetweenYawAndRotation, pitch, 0);
            return new PerspectiveCamera
            {
                Position = cameraPosition.xyz,
                Orientation = rotationQuat,
            };
        }

        public static bool ApproximatelyEquals(this Camera abstractCam1, Camera abstractCam2, double tolerance)
        {
            // Two cameras match only when they are the same kind. The orientation check uses the
            // absolute quaternion dot product because q and -q describe the same rotation, so with
            // a tolerance of 0.01 the dot product must exceed 0.99.
            if (abstractCam1 is PerspectiveCamera perspectiveCam1 && abstractCam2 is PerspectiveCamera perspectiveCam2)
            {
                return dvec3.ApproxEqual(perspectiveCam1.Position, perspectiveCam2.Position, tolerance) &&
                       Math.Abs(dquat.Dot(perspectiveCam1.Orientation, perspectiveCam2.Orientation)) >
                       1 - tolerance &&
                       ApproximatelyEquals(perspectiveCam1.FieldOfView, perspectiveCam2.FieldOfView, tolerance);
            }

            // Orthogonal cameras must also have ortho windows that match within the tolerance.
            if (abstractCam1 is OrthogonalCamera orthogonalCam1 && abstractCam2 is OrthogonalCamera orthogonalCam2)
            {
                dvec4 window1 = orthogonalCam1.OrthoWindow;
                dvec4 window2 = orthogonalCam2.OrthoWindow;
                return
                    dvec3.ApproxEqual(orthogonalCam1.Position, orthogonalCam2.Position, tolerance) &&
                    Math.Abs(dquat.Dot(orthogonalCam1.Orientation, orthogonalCam2.Orientation)) > 1 - tolerance &&
                    dvec4.ApproxEqual(window1, window2, tolerance);
            }

            // Mixed kinds, null cameras and any other camera types never match.
            return false;
        }

        private static bool ApproximatelyEquals(this FieldOfView fieldOfView1, FieldOfView fieldOfView2,
                                                double tolerance)
        {
            // Two null fields of view count as equal, while a null against a value does not.
            // Otherwise only the angles are compared, so the orientation of the field of view is
            // ignored.
            if (fieldOfView1 == null || fieldOfView2 == null)
            {
                return fieldOfView1 == fieldOfView2;
            }
            return Math.Abs(fieldOfView1.Angle - fieldOfView2.Angle) <= tolerance;
        }

        private static bool IsDefaultCropBox(this BoundingBoxXYZ cropBox)
        {
            // This is an exact comparison of X and Y only; the Z bounds of the crop box are
            // ignored.
            return cropBox.Min.X == DefaultCropBox.Min.X && cropBox.Min.Y == DefaultCropBox.Min.Y &&
                   cropBox.Max.X == DefaultCropBox.Max.X && cropBox.Max.Y == DefaultCropBox.Max.Y;
        }

        private class ReorientedScope : Disposable
        {
            private readonly ViewOrientation3D _originalOrientation;
            private readonly View3D _reorientedView;

            public ReorientedScope(View3D toBeReoriented)
            {
                _reorientedView = toBeReoriented;
                // The orientation is saved before OrientTo changes the view, because Dispose
                // restores this exact value.
                _originalOrientation = toBeReoriented.GetOrientation();
                var originalDirection = _originalOrientation.ForwardDirection;
                toBeReoriented.OrientTo(originalDirection);
                var currentOrientation = toBeReoriented.GetOrientation();
                var originalEyePosition = _originalOrientation.EyePosition;
                var currentEyePosition = currentOrientation.EyePosition;
                // OrientTo lets Revit choose a new eye, and only that eye's depth along the
                // forward direction is kept. For example, an original eye at (0,0,0) with forward
                // (0,1,0) and a new eye at (3,5,0) gives an offset of 5 and a final eye at
                // (0,5,0), with the original up direction.
                var perpendicularOffset = originalDirection.DotProduct(currentEyePosition - originalEyePosition);
                var newEyePosition = originalEyePosition + perpendicularOffset * originalDirection;
                toBeReoriented.SetOrientation(new ViewOrientation3D(newEyePosition,
                                                                    _originalOrientation.UpDirection,
                                                                    originalDirection));
            }

            protected override void Dispose(bool disposing)
            {
                // The saved orientation is restored whatever the disposing flag is.
                _reorientedView.SetOrientation(_originalOrientation);
            }
        }
    }
}
