// Stand-in for the Revit API (Autodesk.Revit.DB views), the host program's own library: views as plain state (hidden
// elements and categories, graphic overrides, 3D orientation, section and crop boxes, camera), only the members the
// Eltador Revit plug-in calls, so the plug-in can run without Revit.
namespace Autodesk.Revit.DB
{
    public class View : Element
    {
        private readonly HashSet<ElementId> _hiddenElements = new HashSet<ElementId>();
        private readonly HashSet<ElementId> _hiddenCategories = new HashSet<ElementId>();
        private readonly Dictionary<ElementId, OverrideGraphicSettings> _elementOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        private readonly Dictionary<ElementId, OverrideGraphicSettings> _categoryOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        private readonly Dictionary<ElementId, OverrideGraphicSettings> _filterOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();

        public ViewType ViewType { get; set; } = ViewType.ThreeD;
        public bool IsTemplate { get; set; }
        public bool CanBePrinted { get; set; } = true;
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Fine;
        public int Scale { get; set; } = 100;
        public SketchPlane SketchPlane { get; set; }
        /// <summary>The level a plan view is associated with (none for 3D views).</summary>
        public Level GenLevel { get; set; }
        public bool IsWorkPlaneShown { get; private set; }
        public BoundingBoxXYZ CropBox { get; set; } = new BoundingBoxXYZ();
        public bool CropBoxActive { get; set; }
        public bool CropBoxVisible { get; set; }
        public BoundingBoxUV Outline { get; set; } = new BoundingBoxUV(-1, -1, 1, 1);

        public void ShowActiveWorkPlane() => IsWorkPlaneShown = true;

        public void HideElements(ICollection<ElementId> ids) { foreach (var id in ids) _hiddenElements.Add(id); }
        public void UnhideElements(ICollection<ElementId> ids) { foreach (var id in ids) _hiddenElements.Remove(id); }
        internal bool IsElementHidden(Element element) =>
            _hiddenElements.Contains(element.Id) || element.Category != null && _hiddenCategories.Contains(element.Category.Id);

        public bool GetCategoryHidden(ElementId categoryId) => _hiddenCategories.Contains(categoryId);
        public void SetCategoryHidden(ElementId categoryId, bool hide) { if (hide) _hiddenCategories.Add(categoryId); else _hiddenCategories.Remove(categoryId); }

        public OverrideGraphicSettings GetElementOverrides(ElementId id) => _elementOverrides.TryGetValue(id, out var o) ? o : new OverrideGraphicSettings();
        public void SetElementOverrides(ElementId id, OverrideGraphicSettings settings) => _elementOverrides[id] = settings;
        public OverrideGraphicSettings GetCategoryOverrides(ElementId id) => _categoryOverrides.TryGetValue(id, out var o) ? o : new OverrideGraphicSettings();
        public void SetCategoryOverrides(ElementId id, OverrideGraphicSettings settings) => _categoryOverrides[id] = settings;
        public OverrideGraphicSettings GetFilterOverrides(ElementId id) => _filterOverrides.TryGetValue(id, out var o) ? o : new OverrideGraphicSettings();
        public void SetFilterOverrides(ElementId id, OverrideGraphicSettings settings) => _filterOverrides[id] = settings;
        public ICollection<ElementId> GetFilters() => _filterOverrides.Keys.ToList();
        /// <summary>
        /// A filter counts as enabled exactly when it has overrides, and every filter is reported
        /// visible, unlike Revit, which keeps both as separate per-view settings.
        /// </summary>
        public bool GetIsFilterEnabled(ElementId id) => _filterOverrides.ContainsKey(id);
        public bool GetFilterVisibility(ElementId id) => true;
        public IList<ElementId> GetOrderedFilters() => _filterOverrides.Keys.ToList();
    }

    public class View3D : View
    {
        private ViewOrientation3D _orientation = new ViewOrientation3D(new XYZ(10, -10, 10), new XYZ(0, 0, 1), new XYZ(-1, 1, -1).Normalize());
        private BoundingBoxXYZ _sectionBox = new BoundingBoxXYZ();

        public bool IsPerspective { get; set; }
        public bool IsLocked { get; set; }
        public bool IsSectionBoxActive { get; set; }
        public SunAndShadowSettings SunAndShadowSettings { get; set; }
        /// <summary>Saved orientation (SaveOrientation); the camera the view's export reports.</summary>
        public bool IsOrientationSaved { get; private set; }
        public CameraInfo CameraInfo => new CameraInfo { IsPerspective = IsPerspective };

        public ViewOrientation3D GetOrientation() => _orientation;
        public void SetOrientation(ViewOrientation3D orientation) => _orientation = orientation;
        public void OrientTo(XYZ forwardDirection)
        {
            var forward = forwardDirection.Normalize();
            var right = forward.CrossProduct(XYZ.BasisZ);
            var up = right.GetLength() < 1e-9 ? XYZ.BasisY : right.CrossProduct(forward).Normalize();
            _orientation = new ViewOrientation3D(_orientation.EyePosition, up, forward);
        }
        public bool CanSaveOrientation() => !IsLocked;
        public void SaveOrientation() => IsOrientationSaved = true;
        public bool CanToggleBetweenPerspectiveAndIsometric() => !IsLocked;
        public void ToggleToPerspective() => IsPerspective = true;
        public void ToggleToIsometric() => IsPerspective = false;
        public BoundingBoxXYZ GetSectionBox() => _sectionBox;
        public void SetSectionBox(BoundingBoxXYZ box) => _sectionBox = box;

        /// <summary>
        /// The view family type id is ignored, so the new view has no type, unlike Revit, which
        /// creates the view with the given type.
        /// </summary>
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId) => document.AddElement(new View3D { Name = "{3D}" });
        public static View3D CreatePerspective(Document document, ElementId viewFamilyTypeId) => document.AddElement(new View3D { Name = "{3D}", IsPerspective = true });
    }

    public class ImageView : View
    {
        public string ImageFileName { get; set; }

        public static ImageView Create(Document document, ImageTypeOptions options) =>
            document.AddElement(new ImageView { ViewType = ViewType.Rendering, Name = System.IO.Path.GetFileName(options.Path), ImageFileName = options.Path });
    }

    public class ViewSchedule : View
    {
    }

    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            EyePosition = eyePosition; UpDirection = upDirection; ForwardDirection = forwardDirection;
        }

        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    public class BoundingBoxUV
    {
        public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }
        public UV Min { get; set; }
        public UV Max { get; set; }
    }

    public class OverrideGraphicSettings
    {
        public int Transparency { get; private set; }
        public bool IsSurfaceForegroundPatternVisible { get; private set; } = true;
        public ElementId SurfaceForegroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public Color SurfaceForegroundPatternColor { get; private set; } = Color.InvalidColorValue;
        public bool IsSurfaceBackgroundPatternVisible { get; private set; } = true;
        public ElementId SurfaceBackgroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public Color SurfaceBackgroundPatternColor { get; private set; } = Color.InvalidColorValue;

        public OverrideGraphicSettings SetSurfaceTransparency(int transparency) { Transparency = transparency; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternVisible(bool visible) { IsSurfaceForegroundPatternVisible = visible; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) { SurfaceForegroundPatternId = id; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) { SurfaceForegroundPatternColor = color; return this; }
        public OverrideGraphicSettings SetSurfaceBackgroundPatternVisible(bool visible) { IsSurfaceBackgroundPatternVisible = visible; return this; }
        public OverrideGraphicSettings SetSurfaceBackgroundPatternId(ElementId id) { SurfaceBackgroundPatternId = id; return this; }
        public OverrideGraphicSettings SetSurfaceBackgroundPatternColor(Color color) { SurfaceBackgroundPatternColor = color; return this; }
    }

    public enum ViewType
    {
        Undefined,
        ThreeD,
        FloorPlan,
        Rendering
    }

    public enum ViewFamily
    {
        ThreeDimensional
    }

    public class ImageTypeOptions
    {
        public ImageTypeOptions(string path, bool useRelativePath, ImageTypeSource source) { Path = path; UseRelativePath = useRelativePath; Source = source; }
        public string Path { get; }
        public bool UseRelativePath { get; }
        public ImageTypeSource Source { get; }
    }

    public enum ImageTypeSource
    {
        Import,
        Link
    }

    /// <summary>The camera of the exported view (what a view node reports).</summary>
    public class CameraInfo
    {
        public double UpOffset { get; set; }
        public double RightOffset { get; set; }
        public double TargetDistance { get; set; } = 10;
        public double NearDistance { get; set; } = 0.1;
        public double FarDistance { get; set; } = 1000;
        public double HorizontalExtent { get; set; } = 1;
        public double VerticalExtent { get; set; } = 1;
        public bool IsPerspective { get; set; }
    }
}
