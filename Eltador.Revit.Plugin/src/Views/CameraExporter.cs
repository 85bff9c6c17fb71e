using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;

namespace Eltador.Revit.Plugin.Views
{
    public class CameraExporter : ICameraExporter
    {
        public ExportedViewData ExportView(View3D view)
        {
            var cameraExportContext = new CameraExportContext();
            // Geometry is not requested, because only the view node's camera is read.
            var exporter = new CustomExporter(view.Document, cameraExportContext)
            {
                IncludeGeometricObjects = false,
            };

            exporter.Export(view);

            // CameraInfo is null if the export never called OnViewBegin.
            return new ExportedViewData
            {
                View3D = view,
                CameraInfo = cameraExportContext.CameraInfo,
            };
        }
    }

    /// <summary>
    /// A collection of camera properties exported from Revit.
    /// </summary>
    public class ExportedCameraInfo
    {
        /// <summary>
        /// Gets the Revit View element ID.
        /// </summary>
        public ElementId ViewId { get; init; }

        /// <summary>
        /// Gets the up offset from the target.
        /// </summary>
        public double UpOffset { get; init; }

        /// <summary>
        /// Gets the right offset from the target.
        /// </summary>
        public double RightOffset { get; init; }

        /// <summary>
        /// Gets the distance from the camera to the target.
        /// </summary>
        public double TargetDistance { get; init; }

        /// <summary>
        /// Gets the the distance from the camera to the near plane.
        /// </summary>
        public double NearDistance { get; init; }

        /// <summary>
        /// Gets the distance from the camera to the far plane.
        /// </summary>
        public double FarDistance { get; init; }

        /// <summary>
        /// Gets the horizontal extent of the camera's view.
        /// </summary>
        public double HorizontalExtent { get; init; }

        /// <summary>
        /// Gets the vertical extent of the camera's view.
        /// </summary>
        public double VerticalExtent { get; init; }

        /// <summary>
        /// Gets a boolean indicating whether or not this is a perspective view.
        /// </summary>
        public bool IsPerspective { get; init; }
    }

    /// <summary>
    /// View data taken from a custom export of a perspective view, carrying the camera read during
    /// that export.
    /// </summary>
    public class ExportedViewData : ViewData
    {
        public ExportedCameraInfo CameraInfo { get; init; }
    }
}
