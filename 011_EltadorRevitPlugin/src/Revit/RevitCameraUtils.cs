using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin.ExtensionMethods;
using GlmSharp;
using System;

namespace Eltador.Revit.Plugin.Revit
{
   /// <summary>
   /// Converts Revit views and camera elements into renderer camera descriptions in world space,
   /// using RevitGeometryParser transforms.
   /// </summary>
   internal static class RevitCameraUtils
   {
      private class ReorientedScope : Disposable
      {
         private readonly ViewOrientation3D _originalOrientation;
         private readonly View3D _reorientedView;

         public ReorientedScope(View3D toBeReoriented)
         {
            _reorientedView = toBeReoriented;
            _originalOrientation = toBeReoriented.GetOrientation();
            var forwardDirection = _originalOrientation.ForwardDirection;
            
            toBeReoriented.OrientTo(forwardDirection);
            
            // When OrientTo is called above, it shifts the camera's eye position along the forward vector.
            // The shift is not always a scalar multiple of the prior forward vector, as rounding errors
            // can cause the direction of the shift to vary slightly. When the eye position is used to create
            // the Eltador camera object, the camera can end up in a slightly different position than in Revit,
            // which can become apparent if Revit is using a side view such as a Front View or Schematic View.
            
            // Setting the orientation back to the original after calling OrientTo produces some really strange
            // rendering results with a top down view.  I assume this is due to the plotter being used with the camera
            // orientation, while Revit uses the UpDirection to orientation the rendering in its 2D views.
            // So, we replace the view back to the original planned orientation but keeping the shifted
            // eye position.
            
            var orientedByRevit = toBeReoriented.GetOrientation();
            var originalEyePosition = _originalOrientation.EyePosition;
            var revitEyePosition = orientedByRevit.EyePosition;
            // Keeps only the part of Revit's eye shift that lies along the forward axis. For
            // example, forward (0,0,-1) and a shift of (0.001,0,-5) give 5, so the new eye sits
            // exactly 5 units down the original line of sight.
            var shiftAmount = forwardDirection.DotProduct(revitEyePosition - originalEyePosition);
            var newEyePosition = originalEyePosition + shiftAmount * forwardDirection;
            toBeReoriented.SetOrientation(new ViewOrientation3D(newEyePosition, _originalOrientation.UpDirection, forwardDirection));
         }

         protected override void Dispose(bool disposing)
         {
            _reorientedView.SetOrientation(_originalOrientation);
         }
      }

      /// <summary>
      /// π radians, the 180 degrees between the pivot family's facing and the camera's forward
      /// axis.
      /// </summary>
      private const double OffsetBetweenYawAndRotation = 3.141592653589793;
      /// <summary>
      /// A freshly constructed box gives the reference values used to detect a crop box that was
      /// never set.
      /// </summary>
      private static readonly BoundingBoxXYZ DefaultCropBox = new BoundingBoxXYZ();

      /// <summary>
      /// Takes the orientation of the <see cref="View3D"/> from the <paramref name="viewData"/> object and outputs
      /// an object abstracting this orientation.
      /// </summary>
      /// <param name="viewData"> The view which should be converted into an <see cref="Camera"/> object </param>
      /// <returns> An <see cref="Camera"/> object abstracting the <paramref name="viewData"/>'s orientation. </returns>
      public static Cad.Views.Camera CalculateCamera(ViewData viewData)
      {
         return viewData.View3D.IsPerspective
                   ? CalculatePerspectiveCamera(viewData)
                   : CalculateOrthogonalCamera(viewData);
      }

      private static Cad.Views.PerspectiveCamera CalculatePerspectiveCamera(ViewData viewData)
      {
         var orientation = viewData.View3D.GetOrientation();
         var eyePosition = RevitGeometryParser.WorldTransformation * new dvec4(orientation.EyePosition.ToGlm(), 1);
         var camOrientation = CalculateOrientation(orientation);

         Cad.Views.FieldOfView fieldOfView = null;
         if (viewData is ExportedViewData exportedViewPersp)
         {
            var cameraInfo = exportedViewPersp.CameraInfo;
            fieldOfView = new Cad.Views.FieldOfView
            {
               Angle = 2 * Math.Atan2(cameraInfo.HorizontalExtent / 2, cameraInfo.TargetDistance),
               Orientation = Cad.Views.FieldOfViewOrientation.Horizontal
            };
         }

         return new Cad.Views.PerspectiveCamera
                   {
                      Position = eyePosition.xyz, 
                      Orientation = camOrientation,
                      FieldOfView = fieldOfView
                   };
      }

      private static Cad.Views.OrthogonalCamera CalculateOrthogonalCamera(ViewData viewData)
      {
         // The scope may be null for locked views; using on null is allowed, and the orientation
         // is then read unchanged.
         using (StartReorientedScope(viewData.View3D))
         {
            var orientation = viewData.View3D.GetOrientation();
            switch (viewData)
            {
               case UIViewData uiViewData:
                  return CalculateOrthogonalCameraFromUiView(uiViewData.UIView, orientation);
               // Covers every ViewData that is not a UIViewData; the default branch is reached
               // only for null.
               case ViewData _:
                  return CalculateOrthogonalCameraFromView3D(viewData.View3D, orientation);
               default:
                  throw new ArgumentOutOfRangeException(nameof(viewData));
            }
         }
      }

      private static Cad.Views.OrthogonalCamera CalculateOrthogonalCameraFromView3D(View3D view3D, ViewOrientation3D viewOrientation)
      {
         var camOrientation = CalculateOrientation(viewOrientation);
         
         dvec2 min, max;
         var cropBox = view3D.CropBox;
         if (!IsDefaultCropBox(cropBox))
         {
            min = (dvec2)cropBox.Min.ToGlm();
            max = (dvec2)cropBox.Max.ToGlm();
         }
         else
         {
            var outline = view3D.Outline;
            // The outline is in paper units, so it is multiplied by the view scale to get model
            // units before the foot conversion below.
            min = (outline.Min.ToGlm()) * view3D.Scale;
            max = (outline.Max.ToGlm()) * view3D.Scale;
         }

         // Converts Revit's internal feet to meters; 10 ft becomes 3.048 m.
         const double footFactor = 0.3048;
         var min2D = min * footFactor;
         var max2D = max * footFactor;

         var size = max2D - min2D;
         var halfWidth = size.x / 2;
         var halfHeight = size.y / 2;
         var cropCenter = (max2D + min2D) / 2;
         var orthoWindow = new dvec4(-halfWidth, halfWidth, -halfHeight, halfHeight);
         var camPosition = (RevitGeometryParser.WorldTransformation * new dvec4(viewOrientation.EyePosition.ToGlm(), 1)).xyz;
         var centerCenterPos = new dvec3(cropCenter, 0);
         // Moves the eye from the view origin to the centre of the crop region, expressed in
         // camera space and rotated into world space.
         var camWorldPosition = camPosition + camOrientation * centerCenterPos;

         return new Cad.Views.OrthogonalCamera
                   {
                      Position = camWorldPosition,
                      Orientation = camOrientation,
                      OrthoWindow = orthoWindow
                   };
      }

      private static Cad.Views.OrthogonalCamera CalculateOrthogonalCameraFromUiView(UIView uiView, ViewOrientation3D viewOrientation)
      {
         var corners = uiView.GetZoomCorners();
         var min = (RevitGeometryParser.WorldTransformation * new dvec4(corners[0].ToGlm(), 1)).xyz;
         var max = (RevitGeometryParser.WorldTransformation * new dvec4(corners[1].ToGlm(), 1)).xyz;
         // The zoom corners lie on opposite corners of the visible rectangle, so their midpoint is
         // the view centre.
         var camPosition = (min + max) / 2;
         var camOrientation = CalculateOrientation(viewOrientation);
         var diff = max - min;
         // The corner difference is taken into camera space so that x and y become the window
         // width and height.
         var localDiff = camOrientation.Inverse * diff;
         var halfWidth = localDiff.x / 2;
         var halfHeight = localDiff.y / 2;
         var orthoWindow = new dvec4(-halfWidth, halfWidth, -halfHeight, halfHeight);

         return new Cad.Views.OrthogonalCamera
                   {
                      Position = camPosition,
                      Orientation = camOrientation,
                      OrthoWindow = orthoWindow
                   };
      }

      private static dquat CalculateOrientation(ViewOrientation3D viewOrientation)
      {
         // glm has the right handed coordinate system and uses y-up by default,
         // so we have to map the forward and up vectors accordingly.
         var front = viewOrientation.ForwardDirection.ToGlm();
         var up = viewOrientation.UpDirection.ToGlm();
         // Columns are (right, front, up) for the mapping described above; front × up gives right
         // only when both are unit length and perpendicular.
         var right = dvec3.Cross(front, up);
         var orientation = dquat.FromMat3(new dmat3(right, front, up));
         return Calculator.RotateQuat(orientation, RevitGeometryParser.WorldRotation);
      }

      /// <summary>
      /// Rotates the view, if it is an orthogonal view and UI is unlocked, so that the view matches
      /// an ideal orthographic view. While rotating, the camera position is adapted so that it looks
      /// directly at the objects the user was looking at when the rendering started. During the
      /// rotation, the zoom level is kept stable and stays the same as at rendering start time.
      /// When the <see cref="ReorientedScope"/> is finished, the camera orientation is reset, but
      /// the eye point remains.
      /// </summary>
      /// <param name="toBeReoriented"> The <see cref="View3D"/> which should be adapted </param>
      private static IDisposable StartReorientedScope(View3D toBeReoriented)
      {
         // Perspective views need no adjustment, and locked views must not be reoriented.
         if (toBeReoriented.IsPerspective || toBeReoriented.IsLocked)
            return null;
         
         return new ReorientedScope(toBeReoriented);
      }

      public static Cad.Views.Camera ConvertToCamera(Element cameraElement)
      {
         // https://knowledge.autodesk.com/support/revit-products/learn-explore/caas/CloudHelp/cloudhelp/2018/ENU/Revit-Model/files/GUID-BEDE0E6D-C8DC-4C5F-B978-995A0F2F9635-htm.html
         // https://forums.autodesk.com/t5/revit-api-forum/how-to-generate-rendering-and-save-to-image/td-p/7505574
         var pivotFamilyInstance = (LocationPoint)cameraElement.Location;

         // The default facing of a revit pivot family is -Y, but our camera and glm work with +Z
         // so we have to offset it by 180 degrees
         var wPosition = RevitGeometryParser.WorldTransformation * new dvec4(pivotFamilyInstance.Point.ToGlm(), 1);

         // The pitch is read from a Household instance and its angle defined within, which
         // commonly also only allows for degrees and not radians.
         var pitch = cameraElement.LookupParameter("Pitch").AsDouble();
         // Yaw is the pivot rotation plus π; roll is always zero.
         var orientation = Calculator.FromEulerAngles(pivotFamilyInstance.Rotation + OffsetBetweenYawAndRotation, pitch, 0);

         return new Cad.Views.PerspectiveCamera
                   {
                      Orientation = orientation,
                      Position = wPosition.xyz
                   };
      }

      public static bool ApproximatelyEquals(this Cad.Views.Camera abstractCam1, Cad.Views.Camera abstractCam2, double tolerance)
      {
         if (abstractCam1 is Cad.Views.PerspectiveCamera persp1 && abstractCam2 is Cad.Views.PerspectiveCamera persp2)
            return dvec3.ApproxEqual(persp1.Position, persp2.Position, tolerance) &&
                   Math.Abs(dquat.Dot(persp1.Orientation, persp2.Orientation)) > 1.0 - tolerance &&
                   persp1.FieldOfView.ApproximatelyEquals(persp2.FieldOfView, tolerance);

         if (abstractCam1 is Cad.Views.OrthogonalCamera ortho1 && abstractCam2 is Cad.Views.OrthogonalCamera ortho2)
            return dvec3.ApproxEqual(ortho1.Position, ortho2.Position, tolerance)
                   && Math.Abs(dquat.Dot(ortho1.Orientation, ortho2.Orientation)) > 1.0 - tolerance
                   && dvec4.ApproxEqual(ortho1.OrthoWindow, ortho2.OrthoWindow, tolerance);

         // Cameras of different kinds, or null cameras, never compare equal.
         return false;
      }

      private static bool ApproximatelyEquals(this Cad.Views.FieldOfView fieldOfView1, Cad.Views.FieldOfView fieldOfView2, double tolerance)
      {
         // Two nulls count as equal; only one null counts as different.
         if (fieldOfView1 == null || fieldOfView2 == null)
            return fieldOfView1 == fieldOfView2;

         return Math.Abs(fieldOfView1.Angle - fieldOfView2.Angle) <= tolerance;
      }

      private static bool IsDefaultCropBox(this BoundingBoxXYZ cropBox)
      {
         // Only the X and Y extents are compared; Z is ignored.
         return cropBox.Min.X == DefaultCropBox.Min.X &&
                cropBox.Min.Y == DefaultCropBox.Min.Y &&
                cropBox.Max.X == DefaultCropBox.Max.X &&
                cropBox.Max.Y == DefaultCropBox.Max.Y;
      }
   }
}
