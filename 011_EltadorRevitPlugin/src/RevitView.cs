/*
 * Wraps one Revit 3D view for the CAD-neutral view interface. Each call that reads or edits the
 * view goes through the API dispatcher with DispatchSource.External. Inside that call,
 * VerifyAccess checks document access and that the view still exists, and only then hands work to
 * the sun parser, camera utilities, geometry parser or view editor. Name is copied from the view
 * when the object is built and changes only when RefreshProperties runs, so it can lag behind a
 * rename until the owner refreshes. IsValid is the one check that reads the view without
 * dispatching.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin.Revit;
using ExportResult = Eltador.Revit.Plugin.Export.ExportResult;

namespace Eltador.Revit.Plugin
{
    public class RevitView : ICadView
    {
        private readonly SunAndLocationParser _sunAndLocationParser;
        private readonly IRevitApiDispatcher _apiDispatcher;
        private readonly RevitGeometryParser _geometryParser;
        private readonly ViewEditor _viewEditor;

        public View3D View3D { get; }

        public ICadDocument Document { get; }
        /// <summary>
        /// Cached snapshot of the view name; RevitViews compares it before and after
        /// RefreshProperties to detect renames.
        /// </summary>
        public string Name { get; private set; }

        public RevitView(
            ICadDocument document,
            View3D view3D,
            SunAndLocationParser sunAndLocationParser,
            IRevitApiDispatcher apiDispatcher,
            RevitGeometryParser geometryParser,
            ViewEditor viewEditor)
        {
            _sunAndLocationParser = sunAndLocationParser;
            _apiDispatcher = apiDispatcher;
            _geometryParser = geometryParser;
            _viewEditor = viewEditor;

            Document = document;
            View3D = view3D;
            Name = View3D.Name;
        }

        public async Task<SunPosition> GetSunPositionAsync()
        {
            return await _apiDispatcher.InvokeAsync(() =>
            {
                VerifyAccess();
                
                return _sunAndLocationParser.Parse(View3D.SunAndShadowSettings);
            }, DispatchSource.External);
        }
        
        public async Task<Camera> GetCameraAsync()
        {
            return await _apiDispatcher.InvokeAsync(() =>
            {
                VerifyAccess();

                return RevitCameraUtils.CalculateCamera(new ViewData {View3D = View3D});
            }, DispatchSource.External);
        }

        public Task<SectionPlane> GetSectionPlaneAsync()
        {
            // We don't really need this for a view, since it's quite useless to export and manually load it.
            // We only use it for exporting snapshots.
            return Task.FromResult(default(SectionPlane));
        }

        public async Task<ExportedWorld> ExportWorldAsync(IExportProgress exportProgress)
        {
            return await _apiDispatcher.InvokeAsync(() =>
            {
                VerifyAccess();

                // Each export builds a new cache with its own decal cache, so nothing from an
                // earlier export carries into the result.
                var exportCache = new ExportCache
                {
                    Decals = new DecalCache()
                };
                // The export cannot be cancelled from here; only progress is reported, through
                // exportProgress.
                _geometryParser.Export(View3D, exportCache, exportProgress, CancellationToken.None);
                
                return exportCache.ToExportedWorld();
            }, DispatchSource.External);
        }

        public void RefreshProperties()
        {
            // Reads the name directly, with no dispatcher and no VerifyAccess. RevitViews removes
            // invalid views before it calls this.
            Name = View3D.Name;
        }

        public Task<ViewProperty[]> GetLockedPropertiesAsync()
        {
            return _apiDispatcher.InvokeAsync(() =>
            {
                VerifyAccess();

                return _viewEditor.GetLockedProperties(View3D);
            }, DispatchSource.External);
        }

        public async Task<(ViewProperty Property, ViewPropertySetResult Result)[]> SetAsync(ViewProperties viewProperties)
        {
            return await _apiDispatcher.InvokeAsync(() =>
            {
                VerifyAccess();

                // Only the name, camera and sun position from viewProperties are applied; the
                // editor returns one result per property it touched.
                return _viewEditor.ModifyView(View3D, viewProperties.Name, viewProperties.Camera, viewProperties.SunPosition);
            }, DispatchSource.External);
        }

        public bool IsValid()
        {
            return View3D.IsValidObject;
        }

        /// <summary>
        /// Document must be a RevitDocument or the cast throws. Document access is checked first,
        /// then the view's validity, and an ObjectInvalidException carrying this wrapper is thrown
        /// for a deleted view.
        /// </summary>
        public void VerifyAccess()
        {
            ((RevitDocument) Document).VerifyAccess();

            if (!View3D.IsValidObject)
            {
                throw new ObjectInvalidException(this);
            }
        }
    }
}
