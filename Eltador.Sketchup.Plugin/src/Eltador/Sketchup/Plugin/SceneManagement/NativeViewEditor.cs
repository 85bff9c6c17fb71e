/*
 * Builds and edits native scene pages from view descriptions: one method adds a page and fills in
 * its camera and sun; the other changes an existing page property by property. Both run the same
 * private setters for camera projection, camera orientation and sun time. CreateNativeView lets
 * their exceptions reach the caller. ModifyNativeView wraps each setter in ModifySafely, so a
 * failing property is logged, reported as Failed, and the remaining properties are still applied.
 * Positions and orientations are brought from world space into the model's local space through the
 * export parser's world transformation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Eltador.Cad.Views;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.SceneManagement;

public class NativeViewEditor
{
    private readonly ISketchupFactory _sketchupFactory;
    private readonly ILogger _logger;

    public NativeViewEditor(ISketchupFactory sketchupFactory, ILogger logger)
    {
        _sketchupFactory = sketchupFactory;
        _logger = logger;
    }

    /// <summary>
    /// Both camera and sunPosition are required here. A null or unsupported type reaches the
    /// default branch of a setter and throws ArgumentOutOfRangeException, after the page has
    /// already been added.
    /// </summary>
    public void CreateNativeView(IModel model, string name, Camera camera, SunPosition sunPosition)
    {
        if (camera is PerspectiveCamera perspectiveCamera)
        {
            // ModifyCameraProjection reads AspectRatio.Value, so a perspective camera without a
            // ratio is rejected before anything is changed in the model.
            if (perspectiveCamera.AspectRatio is null)
            {
                throw new ArgumentException(@"Camera needs defined aspect ratio", nameof(camera));
            }
        }

        // The active view gets a freshly created camera before the page is added, and only then is
        // the page given its own settings.
        model.ActiveView.Camera = _sketchupFactory.CreateCamera();
        var page = model.Pages.AddPage(name);

        // Selects the new page with page transitions switched off, so the switch happens without
        // the transition animation. The finally block restores the user's transition setting even
        // if the selection throws.
        void SelectPage()
        {
            var pageOptions = model.Options.PageOptions;
            var showTransitions = pageOptions.ShowTransition;
            pageOptions.ShowTransition = false;
            try
            {
                model.Pages.SelectedPage = page;
            }
            finally
            {
                pageOptions.ShowTransition = showTransitions;
            }
        }

        // View properties should be set right away since it is not possible to
        // change some of them after some time.
        ModifyCameraProjection(page, camera);
        // These setters run outside ModifySafely, so their exceptions propagate and their result
        // values are discarded.
        ModifyCameraOrientation(page, camera);
        ModifySunPosition(page, sunPosition);

        // Shadow display starts off on every new page, whatever sun time was set just above.
        page.ShadowInfo.DisplayShadows = false;

        SelectPage();
    }

    /// <summary>
    /// Returns one entry per property attempted, in the order Name, CameraProjection,
    /// CameraOrientation, SunPosition. A camera yields two entries. Null arguments are skipped, so
    /// all nulls give an empty array. A perspective camera with no aspect ratio throws inside the
    /// projection setter and is reported as Failed, while its orientation is still applied.
    /// </summary>
    public (ViewProperty, ViewPropertySetResult)[] ModifyNativeView(IPage page, string name, Camera camera, SunPosition sunPosition)
    {
        var result = new List<(ViewProperty, ViewPropertySetResult)>();

        if (name is not null)
        {
            var modifyResult = ModifySafely(() => ModifyName(page, name));
            result.Add((ViewProperty.Name, modifyResult));
        }

        if (camera is not null)
        {
            var modifyResult = ModifySafely(() => ModifyCameraProjection(page, camera));
            result.Add((ViewProperty.CameraProjection, modifyResult));

            modifyResult = ModifySafely(() => ModifyCameraOrientation(page, camera));
            result.Add((ViewProperty.CameraOrientation, modifyResult));
        }

        if (sunPosition is not null)
        {
            var modifyResult = ModifySafely(() => ModifySunPosition(page, sunPosition));
            result.Add((ViewProperty.SunPosition, modifyResult));
        }

        return result.ToArray();
    }

    /// <summary>
    /// Turns any exception from a setter into a logged Failed result, so one bad property does not
    /// stop the caller's remaining updates.
    /// </summary>
    private ViewPropertySetResult ModifySafely(Func<ViewPropertySetResult> modifyAction)
    {
        try
        {
            return modifyAction();
        }
        catch (Exception ex)
        {
            _logger.LogException(ex);
            return ViewPropertySetResult.Failed;
        }
    }

    private ViewPropertySetResult ModifyName(IPage page, string name)
    {
        // It is not allowed to call this function with a null value.
        Debug.Assert(name != null);

        // The page itself is excluded before comparing, so renaming a page to its current name
        // succeeds. Only a clash with another page fails. The comparison is an exact,
        // case-sensitive string match.
        var isAnyOtherHasSameName = page.Model.Pages.ToArray().Except(new[] {page}).Any(p => p.Name == name);
        if (isAnyOtherHasSameName)
        {
            _logger.LogError("The given new name is already used by another view.");
            return ViewPropertySetResult.Failed;
        }

        page.Name = name;
        return ViewPropertySetResult.Succeeded;
    }

    private ViewPropertySetResult ModifyCameraProjection(IPage page, Camera camera)
    {
        var pageCamera = page.Camera;

        // The page camera stores one angle, either vertical or horizontal according to
        // FovIsHeight. The incoming angle is converted through the aspect ratio only when its
        // orientation differs. For example, a vertical field of view on a FovIsHeight camera is
        // passed through unchanged, and the result goes through RadianToDegree before it is
        // stored.
        void ApplyFieldOfView(FieldOfView fov, double aspectRatio)
        {
            var angle = pageCamera.FovIsHeight
                ? fov.Orientation == FieldOfViewOrientation.Vertical
                    ? fov.Angle
                    : Calculator.FovHorizontalToVertical(fov.Angle, aspectRatio)
                : fov.Orientation == FieldOfViewOrientation.Horizontal
                    ? fov.Angle
                    : Calculator.FovVerticalToHorizontal(fov.Angle, aspectRatio);

            pageCamera.Fov = Calculator.RadianToDegree(angle);
        }

        switch (camera)
        {
            case PerspectiveCamera perspectiveCamera:
            {
                pageCamera.IsPerspective = true;
                ApplyFieldOfView(perspectiveCamera.FieldOfView, perspectiveCamera.AspectRatio.Value);
                break;
            }
            case OrthogonalCamera orthogonalCamera:
            {
                pageCamera.IsPerspective = false;
                var window = orthogonalCamera.OrthoWindow;
                // The height is the span between the window's w and z components, taken in meters
                // and converted to inches. For example, z = -2 and w = 3 give 5 meters before
                // conversion.
                pageCamera.OrthographicHeight = LengthUnitConverter.MeterToInch(window.w - window.z);
                break;
            }

            default:
                throw new ArgumentOutOfRangeException(nameof(camera), camera, null);
        }

        return ViewPropertySetResult.Succeeded;
    }

    private ViewPropertySetResult ModifyCameraOrientation(IPage page, Camera camera)
    {
        var pageCamera = page.Camera;

        void ApplyOrientation(dvec3 position, dquat orientation)
        {
            // A w of 1 makes the position a point, so the translation part of the inverse world
            // transformation is applied as well.
            var r = new dvec4(position, 1d);
            var localPosition = (Export.SketchupGeometryParser.WorldTransformationInverse * r).xyz;

            // The transpose of the world rotation is used as its inverse, which turns the
            // world-space orientation into the model's local frame.
            var localCameraOrientation = Calculator.RotateQuat(orientation, Export.SketchupGeometryParser.WorldRotation.Transposed);

            // The second and third columns of the local rotation matrix are passed to Set as the x
            // axis and the up vector.
            var rot = localCameraOrientation.ToMat3;
            var xAxis = rot.Column1;
            var upVector = rot.Column2;

            pageCamera.Set(localPosition, xAxis, upVector);
        }

        switch (camera)
        {
            case PerspectiveCamera perspectiveCamera:
            {
                ApplyOrientation(perspectiveCamera.Position, perspectiveCamera.Orientation);
                break;
            }
            case OrthogonalCamera orthogonalCamera:
            {
                ApplyOrientation(orthogonalCamera.Position, orthogonalCamera.Orientation);
                break;
            }

            default:
                throw new ArgumentOutOfRangeException(nameof(camera), camera, null);
        }

        return ViewPropertySetResult.Succeeded;
    }

    private static ViewPropertySetResult ModifySunPosition(IPage page, SunPosition sunPosition)
    {
        switch (sunPosition)
        {
            case PlaceAndTimeSunPosition placeAndTime:
            {
                // The DateTime part is the wall-clock time without its offset. The next step
                // shifts it by the difference between the page's time zone and the source offset.
                // For example, 12:00 at +02:00 on a page with TimeZoneOffset 1 gives a shift of -1
                // hour, so 11:00 is stored.
                var localTime = placeAndTime.LocalTime.DateTime;

                var timeOffset =
                    TimeSpan.FromHours(page.ShadowInfo.TimeZoneOffset) -
                    placeAndTime.LocalTime.Offset;

                // The ShadowTime argument requires local time expressed with respect to the given time
                // zone. Cf. http://help.sketchup.com/en/article/114341
                page.ShadowInfo.ShadowTime = localTime + timeOffset;

                return ViewPropertySetResult.Succeeded;
            }
            // Explicit sun positions leave the page untouched and report Ignored rather than
            // Failed.
            case ExplicitSunPosition _:
            {
                // SketchUp does not support this natively.
                return ViewPropertySetResult.Ignored;
            }

            default:
                throw new ArgumentOutOfRangeException(nameof(sunPosition), sunPosition, null);
        }
    }
}
