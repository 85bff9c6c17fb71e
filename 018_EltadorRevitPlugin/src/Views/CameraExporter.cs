/*
 * Runs a Revit CustomExporter over a 3D view with CameraExportContext to read its camera, then
 * packages the view and camera together. ExportedCameraInfo holds the copied camera values, and
 * ExportedViewData attaches them to the plugin's ViewData.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.RenderingSync;

// ReSharper disable SuggestBaseTypeForParameter

namespace Eltador.Revit.Plugin.Views
{
    public class CameraExporter : ICameraExporter
    {
        public ExportedViewData ExportView(View3D view)
        {
            var context = new CameraExportContext();
            // Geometric objects are excluded because only the camera is read. Export runs
            // synchronously, so context.CameraInfo is already filled when it returns.
            new CustomExporter(view.Document, context)
            {
                IncludeGeometricObjects = false
            }.Export(view);

            return new ExportedViewData()
            {
                View3D = view,
                CameraInfo = context.CameraInfo,
            };
        }
    }

    public class ExportedCameraInfo
    {
        /// <summary>
        /// Identifies the source view. RevitCameraSync compares it with the active view to decide
        /// whether to export again.
        /// </summary>
        public ElementId ViewId { get; init; }

        public double UpOffset { get; init; }

        public double RightOffset { get; init; }

        public double TargetDistance { get; init; }

        public double NearDistance { get; init; }

        public double FarDistance { get; init; }

        public double HorizontalExtent { get; init; }

        public double VerticalExtent { get; init; }

        public bool IsPerspective { get; init; }
    }

    public class ExportedViewData : ViewData
    {
        public ExportedCameraInfo CameraInfo { get; init; }
    }
}
