/*
 * Creates and edits Revit 3D views from CAD camera and sun descriptions, each time in one
 * transaction while DocumentChangeIgnorer is ignoring document changes. CreateView builds a
 * perspective or isometric view and copies crop, visibility, detail, template, section box and
 * hidden-element settings from the active view. ModifyView changes only the properties whose
 * arguments are non-null and reports per property whether the change worked. GetLockedProperties
 * reports which of projection and orientation the view won't let change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.Revit;
using Eltador.Revit.Plugin.UpdateLogic;
using CadCamera = Eltador.Cad.Views.Camera;
using RevitCamera = Autodesk.Revit.DB.Camera;

namespace Eltador.Revit.Plugin
{
    public class ViewEditor
    {
        private readonly DocumentChangeIgnorer _documentChangeIgnorer;
        private readonly ILogger _logger;

        public ViewEditor(DocumentChangeIgnorer documentChangeIgnorer, ILogger logger)
        {
            _documentChangeIgnorer = documentChangeIgnorer;
            _logger = logger;
        }

        /// <summary>
        /// Throws a generic localized error when either object is invalid or the active view
        /// belongs to another document, because settings are later copied from that view. The
        /// template is cleared before the orientation is set and is only restored from the active
        /// view near the end. An exception in any step leaves the using blocks before Commit.
        /// </summary>
        public void CreateView(Document document, View3D activeView, string name, CadCamera camera, SunPosition sunPosition)
        {
            if (!document.IsValidObject || !activeView.IsValidObject || !activeView.Document.Equals(document))
            {
                throw new Exception(Localization.Revit.CreateView_GenericError_Title);
            }

            using (this._documentChangeIgnorer.StartIgnoring())
            using (var transaction = new SafeTransaction(document, Localization.Revit.CreateView_Title))
            {
                var view3D = CreateView(document, camera);
                view3D.Name = name;

                // ViewTemplate needs to be disabled for viewport orientations to be settable
                view3D.ViewTemplateId = ElementId.InvalidElementId;

                ModifyCameraOrientation(view3D, camera);

                // Only orthogonal cameras get a crop box, built from their ortho window, which is
                // made active but not drawn.
                switch (camera)
                {
                    case OrthogonalCamera orthogonalCamera:
                        ModifyCropBox(view3D, orthogonalCamera);
                        view3D.CropBoxActive = true;
                        view3D.CropBoxVisible = false;
                        break;
                }

                var sunAndShadowSettings = view3D.SunAndShadowSettings;
                // Missing settings on the new view are only logged, and the view is still created.
                if (sunAndShadowSettings != null)
                {
                    InitializeSunAndShadowSettings(sunPosition, sunAndShadowSettings, activeView);
                }
                else
                {
                    this._logger.LogInformation($"SunAndShadowSettings are null for newly created view with name '{name}'");
                }

                // Each parameter is copied only where both views have it and the new view's copy
                // is writable.
                CopyParameter(activeView, view3D, BuiltInParameter.VIEWER_CROP_REGION);
                CopyParameter(activeView, view3D, BuiltInParameter.VIEWER_CROP_REGION_VISIBLE);

                // Only top-level categories are passed here; CopyCategory descends into
                // subcategories itself.
                foreach (Category category in document.Settings.Categories)
                {
                    CopyCategory(activeView, view3D, category);
                }

                view3D.DetailLevel = activeView.DetailLevel;
                view3D.ViewTemplateId = activeView.ViewTemplateId;

                if (activeView.IsSectionBoxActive)
                {
                    view3D.IsSectionBoxActive = true;
                    view3D.SetSectionBox(activeView.GetSectionBox());
                }

                CopyHiddenElementSettings(activeView, view3D);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Each non-null argument adds result entries: camera adds two, Projection then
        /// Transformation. Each change runs through ModifySafely, so a failure is logged and marked
        /// Failed while later changes still run, and the transaction is then committed. For
        /// example, a name and a sun on a view without SunAndShadowSettings give Name Done and Sun
        /// Failed, because ModifySunPosition throws on the null settings.
        /// </summary>
        public (ViewProperty property, ViewPropertySetResult result)[] ModifyView(View3D view3D, string name, CadCamera camera, SunPosition sunPosition)
        {
            var result = new List<(ViewProperty, ViewPropertySetResult)>();
            using (this._documentChangeIgnorer.StartIgnoring())
            using (var transaction = new SafeTransaction(view3D.Document, Localization.Revit.View_SaveView_UndoStep_Name))
            {
                if (name != null)
                {
                    var nameChangeResult = ModifySafely(() => view3D.Name = name);
                    result.Add((ViewProperty.Name, nameChangeResult));
                }

                if (camera != null)
                {
                    var cameraTypeChangeResult = ModifySafely(() => ModifyCameraProjection(view3D, camera));
                    result.Add((ViewProperty.Projection, cameraTypeChangeResult));
                    var cameraTransformationChangeResult = ModifySafely(() => ModifyCameraOrientation(view3D, camera));
                    result.Add((ViewProperty.Transformation, cameraTransformationChangeResult));
                }

                if (sunPosition != null)
                {
                    var sunChangeResult = ModifySafely(() => ModifySunPosition(view3D.SunAndShadowSettings, sunPosition));
                    result.Add((ViewProperty.Sun, sunChangeResult));
                }

                transaction.Commit();
            }

            return result.ToArray();
        }

        /// <summary>
        /// Catches every exception type, so nothing thrown by the action reaches the caller.
        /// </summary>
        private ViewPropertySetResult ModifySafely(Action modifyAction)
        {
            try
            {
                modifyAction.Invoke();
                return ViewPropertySetResult.Done;
            }
            catch (Exception exception)
            {
                this._logger.LogException(exception);
                return ViewPropertySetResult.Failed;
            }
        }

        /// <summary>
        /// Perspective cameras produce a perspective view and orthogonal ones an isometric view,
        /// both of the type from ViewUtils.GetViewFamilyType. Any other camera, null included,
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static View3D CreateView(Document doc, CadCamera camera)
        {
            var viewFamilyType = ViewUtils.GetViewFamilyType(doc);
            var view3D = camera switch
            {
                PerspectiveCamera _ => View3D.CreatePerspective(doc, viewFamilyType.Id),
                OrthogonalCamera _ => View3D.CreateIsometric(doc, viewFamilyType.Id),
                _ => throw new ArgumentOutOfRangeException(nameof(camera))
            };

            return view3D;
        }

        /// <summary>
        /// Toggles only when the current projection differs. An orthogonal camera also rewrites the
        /// crop box every time, toggled or not.
        /// </summary>
        private static void ModifyCameraProjection(View3D view3D, CadCamera camera)
        {
            switch (camera)
            {
                case PerspectiveCamera _:
                    if (!view3D.IsPerspective)
                    {
                        view3D.ToggleToPerspective();
                    }

                    break;
                case OrthogonalCamera orthogonalCamera:
                    if (view3D.IsPerspective)
                    {
                        view3D.ToggleToIsometric();
                    }

                    ModifyCropBox(view3D, orthogonalCamera);

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(camera));
            }
        }

        /// <summary>
        /// OrthoWindow's x and z form Min and its y and w form Max, with Z 0, and each coordinate
        /// is divided by 0.3048; for example, x 3.048 and w 6.096 become 10 and 20.
        /// </summary>
        private static void ModifyCropBox(View3D view3D, OrthogonalCamera orthogonalCamera)
        {
            var orthoWindow = orthogonalCamera.OrthoWindow;
            var boundingBoxXYZ = new BoundingBoxXYZ();
            boundingBoxXYZ.Min = new XYZ(orthoWindow.x, orthoWindow.z, 0) / 0.3048;
            boundingBoxXYZ.Max = new XYZ(orthoWindow.y, orthoWindow.w, 0) / 0.3048;
            view3D.CropBox = boundingBoxXYZ;
        }

        /// <summary>
        /// Both camera kinds go through ViewUtils.ConvertCamera. SaveOrientation runs after either
        /// branch, but not after the throw for an unknown camera.
        /// </summary>
        private static void ModifyCameraOrientation(View3D view3D, CadCamera camera)
        {
            switch (camera)
            {
                case PerspectiveCamera perspectiveCamera:
                    view3D.SetOrientation(ViewUtils.ConvertCamera(perspectiveCamera.Position, perspectiveCamera.Orientation));
                    break;

                case OrthogonalCamera orthographicCamera:
                    view3D.SetOrientation(ViewUtils.ConvertCamera(orthographicCamera.Position, orthographicCamera.Orientation));
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(camera), @"Invalid camera type");
            }

            view3D.SaveOrientation();
        }

        /// <summary>
        /// Ground plane off and SharesSettings false are set first. The copy step may then
        /// overwrite SharesSettings with the active view's value, so false remains only when the
        /// active view has no settings.
        /// </summary>
        private static void InitializeSunAndShadowSettings(SunPosition sunPosition, SunAndShadowSettings sunAndShadowSettings, View3D activeView)
        {
            sunAndShadowSettings.UsesGroundPlane = false;
            sunAndShadowSettings.SharesSettings = false;
            ModifySunPosition(sunAndShadowSettings, sunPosition);
            CopyValuesFromActiveSunAndShadowSettings(sunAndShadowSettings, activeView);
        }

        private static void ModifySunPosition(SunAndShadowSettings sunAndShadowSettings, SunPosition sunPosition)
        {
            switch (sunPosition)
            {
                // The ticks of LocalTime's DateTime are reused with Kind Local, keeping the clock
                // time, and frame 1 is selected for the still image.
                case PlaceAndTimeSunPosition t:
                    sunAndShadowSettings.SunAndShadowType = SunAndShadowType.StillImage;
                    sunAndShadowSettings.StartDateAndTime = new DateTime(t.LocalTime.DateTime.Ticks, DateTimeKind.Local);
                    sunAndShadowSettings.ActiveFrame = 1;
                    break;
                // Altitude and azimuth are taken as given and are not relative to the view.
                case ExplicitSunPosition e:
                    sunAndShadowSettings.SunAndShadowType = SunAndShadowType.Lighting;
                    sunAndShadowSettings.Altitude = e.Altitude;
                    sunAndShadowSettings.Azimuth = e.Azimuth;
                    sunAndShadowSettings.RelativeToView = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sunPosition), "Invalid sun type");
            }
        }

        /// <summary>
        /// Without source settings, the sun is hidden explicitly instead of keeping its default
        /// visibility.
        /// </summary>
        private static void CopyValuesFromActiveSunAndShadowSettings(SunAndShadowSettings sunAndShadowSettings, View3D activeView)
        {
            var sourceSettings = activeView.SunAndShadowSettings;
            if (sourceSettings != null)
            {
                sunAndShadowSettings.Visible = sourceSettings.Visible;
                sunAndShadowSettings.SharesSettings = sourceSettings.SharesSettings;
            }
            else
            {
                sunAndShadowSettings.Visible = false;
            }
        }

        /// <summary>
        /// Does nothing if either element lacks the parameter or the target's is read-only. Values
        /// go through the accessor matching the source's StorageType, and any other storage type,
        /// such as None, copies nothing.
        /// </summary>
        private static void CopyParameter(Element source, Element target, BuiltInParameter parameter)
        {
            var sourceParam = source.get_Parameter(parameter);
            var targetParam = target.get_Parameter(parameter);
            if (sourceParam is null || targetParam is null)
            {
                return;
            }

            if (targetParam.IsReadOnly)
            {
                return;
            }

            switch (sourceParam.StorageType)
            {
                case StorageType.Double:
                    targetParam.Set(sourceParam.AsDouble());
                    break;
                case StorageType.ElementId:
                    targetParam.Set(sourceParam.AsElementId());
                    break;
                case StorageType.Integer:
                    targetParam.Set(sourceParam.AsInteger());
                    break;
                case StorageType.String:
                    targetParam.Set(sourceParam.AsString());
                    break;
            }
        }

        /// <summary>
        /// Analytical and invalid categories are skipped. So is any category whose visibility the
        /// target can't control, together with all its subcategories, since the return comes before
        /// the recursion.
        /// </summary>
        private static void CopyCategory(View source, View target, Category category)
        {
            if (category.CategoryType == CategoryType.AnalyticalModel || category.CategoryType == CategoryType.Invalid)
            {
                return;
            }

            if (!category.get_AllowsVisibilityControl(target))
            {
                return;
            }

            bool isCategoryHidden = RevitMultiVersion.GetCategoryHidden(source, category);
            RevitMultiVersion.SetCategoryHidden(target, category, isCategoryHidden);

            foreach (Category subCategory in category.SubCategories)
            {
                CopyCategory(source, target, subCategory);
            }
        }

        /// <summary>
        /// Keeps the elements the collector returns for the target view that are hidden in the
        /// source and can be hidden in the target, and hides them in one call. HideElements is not
        /// called when none are found.
        /// </summary>
        private static void CopyHiddenElementSettings(View source, View target)
        {
            var hiddenElementIds = new FilteredElementCollector(source.Document, target.Id)
                .Where(e => e.IsHidden(source) && e.CanBeHidden(target))
                .Select(e => e.Id)
                .ToList();

            if (hiddenElementIds.Count == 0)
            {
                return;
            }

            target.HideElements(hiddenElementIds);
        }

        /// <summary>
        /// A locked view reports both Projection and Transformation. Otherwise each is added only
        /// when the view can't toggle projection or can't save orientation. Name and Sun are never
        /// reported.
        /// </summary>
        public ViewProperty[] GetLockedProperties(View3D view)
        {
            var list = new List<ViewProperty>();
            if (view.IsLocked || !view.CanToggleBetweenPerspectiveAndIsometric())
            {
                list.Add(ViewProperty.Projection);
            }

            if (view.IsLocked || !view.CanSaveOrientation())
            {
                list.Add(ViewProperty.Transformation);
            }

            return list.ToArray();
        }
    }
}
