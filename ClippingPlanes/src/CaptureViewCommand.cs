/*
 * Saves the camera currently reported by the Eltador service as a new Rhino named view. RunCommand
 * first checks that the service is running and reads the camera parameters under an access token.
 * It maps the camera position from scene space back into document coordinates and builds a view
 * direction from yaw and pitch. It turns the configured horizontal field of view into a 35mm lens
 * length using the active viewport's aspect ratio. The projection is applied to the active
 * viewport only while the named view is recorded, and the view's number comes from the nested
 * generator, which scans existing named views.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClippingPlanes
{
    /// <summary>
    /// Command for creating a new Named View from the current view camera position
    /// </summary>
    public class CaptureViewCommand : Rhino.Commands.Command
    {
        /// <summary>
        /// The base name for newly created Named Views. This name will be postfixed with an index
        /// </summary>
        private const string ViewNamePrefix = "Eltador View ";

        /// <summary>
        /// The private instance of ExportContext used by this command. All interactions with this field are done automatically via the constructor dependency injection pattern.
        /// </summary>
        private readonly ExportContext exportContext;
        private readonly EltadorService eltadorService;
        private readonly SceneTransform sceneTransform;
        private readonly ViewportProvider viewportProvider;
        private readonly CameraSettings cameraSettings;

        /// <summary>
        /// Plugin instance of CaptureViewCommand
        /// </summary>
        public CaptureViewCommand(
            EltadorService service,
            ExportContext context,
            SceneTransform transform,
            ViewportProvider viewports,
            CameraSettings settings
            )
        {
            eltadorService = service;
            exportContext = context;
            sceneTransform = transform;
            viewportProvider = viewports;
            cameraSettings = settings;
        }

        public override string EnglishName => Strings.Get(3223);

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // Without a running service there is no camera to read, so the command shows an error
            // and cancels before requesting camera access.
            if (!eltadorService.IsRunning)
            {
                exportContext.ShowError(
                    Strings.Get(56), 
                    Strings.Get(95)
                    );

                return Rhino.Commands.Result.Cancel;
            }

            if (!TryGetCameraParams(out var cameraParams))
            {
                return Rhino.Commands.Result.Cancel;
            }

            // The camera parameters are in scene space, and the inverse of the document's scene
            // transform maps them back to document coordinates; w = 1 lets the translation part
            // apply.
            var inverseTransform = sceneTransform.GetTransform(doc).Inverse;

            var cameraPosition = new GlmSharp.vec4(cameraParams.x, cameraParams.y, cameraParams.z, 1f);
            var worldPosition = inverseTransform * cameraPosition;

            // With w = 0 this is a pure direction: +Y tilted by pitch about X, then turned by yaw
            // about Z. Yaw 0 and pitch 0 give +Y, and the vector is not passed through the inverse
            // transform.
            var viewDirection = GlmSharp.mat4.RotateZ(cameraParams.yaw) * GlmSharp.mat4.RotateX(cameraParams.pitch) * new GlmSharp.vec4(0f, 1f, 0f, 0f);

            var viewport = viewportProvider.GetActiveViewport(doc);
            double horizontalFov = AngleConverter.ToRadians(cameraSettings.FieldOfView.ActiveValue);
            double verticalFov = HorizontalToVerticalFov(viewport, horizontalFov);

            // 12 is half the 24 mm height of a 35mm frame. A 90° vertical field of view gives 12 /
            // tan 45° = 12 mm.
            var lensLength = 12.0 / Math.Tan(verticalFov / 2.0);

            var viewportInfo = new Rhino.DocObjects.ViewportInfo
            {
                IsPerspectiveProjection = true,
                Camera35mmLensLength = lensLength
            };

            bool upSet = viewportInfo.SetCameraUp(Rhino.Geometry.Vector3d.ZAxis);
            bool locationSet = viewportInfo.SetCameraLocation(new Rhino.Geometry.Point3d(worldPosition.x, worldPosition.y, worldPosition.z));
            bool directionSet = viewportInfo.SetCameraDirection(new Rhino.Geometry.Vector3d(viewDirection.x, viewDirection.y, viewDirection.z));

            // Push saves the user's projection; the named view is taken from the viewport while it
            // shows the captured camera, and pop restores the user's view afterwards.
            bool pushed = viewport.PushViewProjection();
            viewport.SetViewProjection(viewportInfo, true);
            string viewName = GenerateViewName(doc);
            doc.NamedViews.Add(viewName, viewport.Id);
            bool popped = viewport.PopViewProjection();

            viewport.ParentView.Redraw();

            Rhino.RhinoApp.WriteLine(string.Format(
                Strings.Get(3272), 
                viewName
                ));

            return Rhino.Commands.Result.Success;
        }

        private double HorizontalToVerticalFov(Rhino.Display.RhinoViewport viewport, double horizontalFov) 
        { 
            // With a horizontal FOV of 90° and aspect 2, halfTan = tan 45° / 2 = 0.5, so the
            // vertical FOV is 2·atan 0.5 ≈ 53.13°.
            double aspect = viewport.FrustumAspect; // Aspect ratio is width divided by height 
            double halfTan = Math.Tan(horizontalFov / 2.0) / aspect;

            return 2.0 * Math.Atan(halfTan);
        }

        private bool TryGetCameraParams(out Viewports.CameraParams cameraParams)
        {
            cameraParams = default;

            using (ApiAccessToken accessToken = eltadorService.RequestCameraApiAccess())
            {
                // A null token makes the conditional call yield null, which is not Success, so
                // that case also returns false; the token is disposed when the using block ends.
                if (accessToken?.GetCameraParams(out cameraParams) != Viewports.ResultCode.Success)
                {
                    return false;
                }
            }

            return true;
        }

        private string GenerateViewName(Rhino.RhinoDoc document)
        {
            var generator = new ViewNameGenerator
            {
                document = document
            };

            // The numbers are materialized once so GetNextViewNumber works on a fixed list instead
            // of re-enumerating the document.
            generator.usedNumbers = generator.EnumerateViewNumbers().ToList();

            int viewNumber = generator.GetNextViewNumber();

            return string.Format(
                Strings.Get(3299), 
                Strings.Get(3312),
                viewNumber
                );
        }
        
        private class ViewNameGenerator
        {
            public Rhino.RhinoDoc document;
            public List<int> usedNumbers;

            internal IEnumerable<int> EnumerateViewNumbers()
            {
                foreach (var view in document.NamedViews)
                {
                    var viewInfo = view;

                    // Only names that start with the prefix and end in an integer count, so prefix
                    // + "7" yields 7, while prefix + "A" or unrelated names are skipped.
                    if (!viewInfo.Name.StartsWith(ViewNamePrefix))
                    {
                        continue;
                    }

                    if (!int.TryParse(viewInfo.Name.Substring(ViewNamePrefix.Length), out var number))
                    {
                        continue;
                    }

                    yield return number;
                }
            }

            internal int GetNextViewNumber()
            {
                // Max throws on an empty sequence, so a document with no numbered views starts at
                // 1.
                if (this.usedNumbers.Count == 0)
                {
                    return 1;
                }

                // The result is the highest number plus one, so used numbers {1, 3} give 4 and the
                // gap at 2 is not reused.
                return this.usedNumbers.Max(n => n + 1);
            }
        }
    }
}
