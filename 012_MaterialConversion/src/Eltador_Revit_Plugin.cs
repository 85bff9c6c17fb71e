/*
 * Connects a Revit add-in to host details and a view-rendering pipeline. HostInfo reads the host
 * window handle and version once, at construction, and serves them as fixed values.
 * ApplicationExtensions reaches the dependency container held by the one loaded
 * EltadorRevitPlugin. ViewRenderService.RenderViewAsync attaches the current view and request to a
 * shared ViewSyncController on the task scheduler. It then returns a ViewApplier that later
 * switches views through that same controller and scheduler. Two classes raise change events
 * through EventDispatcher.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Unity;

namespace MaterialConversion
{
    public class HostInfo: IEnvironment
    {
        private readonly string _hostVersion;
        private readonly nint _hostWindowHandle;
        
        public HostInfo(
            ProcessWindowInfo processWindowInfo,
            UIControlledApplication application)
        {
            // The property is looked up by a name read from resources. GetProperty returns null
            // when the runtime type has no such public property, and the fallback below covers
            // that case.
            var main = application.GetType().GetProperty(
                StringResources.ReadString(2114));
            if (main != null)
            {
                // The unboxing cast needs the property to hold a boxed nint, or it throws
                // InvalidCastException.
                _hostWindowHandle = (nint)main.GetValue(
                    application);
            }
            else
            {
                _hostWindowHandle = processWindowInfo.ProcessMainWindowHandle;
            }

            var app = application.ControlledApplication;
            // Joins the version name and the build number with a separator string read from
            // resources.
            _hostVersion = app.VersionName + StringResources.ReadString(2147) + app.VersionBuild;
        }
        
        public string HostName {
            get
            {
                return StringResources.ReadString(2103);
            }
        }

        public string HostVersion => _hostVersion;
        public nint HostWindowHandle => _hostWindowHandle;
    }
    
    public static class ApplicationExtensions
    {
        public static IUnityContainer GetContainer(this UIControlledApplication application)
        {
            // Single throws if no loaded application is a EltadorRevitPlugin or if more than one
            // is, so this must only be called once the plugin is loaded.
            return global::System.Linq.Enumerable.Single<global::Eltador.Revit.Plugin.EltadorRevitPlugin>(
                global::System.Linq.Enumerable.OfType<global::Eltador.Revit.Plugin.EltadorRevitPlugin>(
                    application.LoadedApplications)).Container;
        }

        /// <summary>
        /// Runs the same lookup as the overload above, with the same Single rules, for callers that
        /// hold a UIApplication.
        /// </summary>
        public static IUnityContainer GetContainer(this UIApplication application)
        {
            return global::System.Linq.Enumerable.Single<global::Eltador.Revit.Plugin.EltadorRevitPlugin>(
                global::System.Linq.Enumerable.OfType<global::Eltador.Revit.Plugin.EltadorRevitPlugin>(
                    application.LoadedApplications)).Container;
        }
    }

    public class ApplicationWatcher : FeedbackDialog
    {
        public event ChangedHandler StateChanged;

        public async global::System.Threading.Tasks.Task RaiseStateChangedAsync()
        {
            // The returned task completes only when EventDispatcher's task for the StateChanged
            // handlers completes.
            await EventDispatcher.RunAsync(
                StateChanged, this, global::System.EventArgs.Empty);
        }
    }

    public class ViewApplier : IViewTask
    {
        private readonly ViewSyncController _viewSyncController;
        private readonly ITaskScheduler _taskScheduler;

        public ViewApplier(
            ViewSyncController viewSyncController,
            ITaskScheduler taskScheduler)
        {
            _viewSyncController = viewSyncController;
            _taskScheduler = taskScheduler;
        }

        public async global::System.Threading.Tasks.Task ApplyViewAsync(
            IViewItem viewItem)
        {
            // The switch runs through the scheduler, not on the caller's thread, and the task
            // completes when the scheduled work ends.
            await _taskScheduler.RunAsync(
                () =>
                {
                    // Throws InvalidCastException for any item that is not a View3DItem.
                    var view3DItem = (View3DItem)viewItem;
                    _viewSyncController.SwitchView(
                        view3DItem.View3D);
                });
        }

    }

    public class ViewRenderService : IRenderService
    {
        private readonly ViewSyncController _viewSyncController;
        private readonly IViewContext _viewContext;
        private readonly ITaskScheduler _taskScheduler;

        public ViewRenderService(
            ViewSyncController viewSyncController,
            IViewContext viewContext,
            ITaskScheduler taskScheduler)
        {
            _viewSyncController = viewSyncController;
            _viewContext = viewContext;
            _taskScheduler = taskScheduler;
        }

        public async global::System.Threading.Tasks.Task<IViewTask> RenderViewAsync(
            IViewRequest request,
            global::System.Threading.CancellationToken token)
        {
            // The lambda's return value, the new ViewApplier, becomes the result of the awaited
            // task.
            return await _taskScheduler.RunAsync(
                () =>
                {
                    // The applier shares this service's controller and scheduler, so a later
                    // ApplyViewAsync acts on the controller that received the request.
                    var viewApplier = new ViewApplier(
                        _viewSyncController,
                        _taskScheduler);
                    // The view is read inside the scheduled work, so it reflects the context when
                    // the work runs, not when RenderViewAsync was called.
                    var view = _viewContext.View;
                    // The token goes to the controller here, and the scheduler call above is not
                    // given it.
                    _viewSyncController.Attach(view, request, token);
                    return viewApplier;
                });
        }

        public event ChangedHandler Refreshed;

        public async global::System.Threading.Tasks.Task RaiseRefreshedAsync()
        {
            await EventDispatcher.RunAsync(Refreshed, this, global::System.EventArgs.Empty);
        }
    }
}
