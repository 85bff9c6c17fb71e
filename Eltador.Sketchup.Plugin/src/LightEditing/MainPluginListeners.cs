/*
 * Keeps the renderer's sun, location and camera in step with the host application, and gives
 * light-editing view models shared access to an editor and a dialog logger. The location handler
 * turns site data into a solar context and sends it through a sun/location session. The camera
 * synchronizer subscribes to change notifications from two sources in its constructor. Each
 * notification recomputes the field-of-view override from the active view. A full sync also sends
 * the current camera parameters to the renderer when host-to-renderer sync is on.
 */
using System.ComponentModel;

namespace LightEditing
{
    public abstract class EditorServiceBase : ViewModelBase
    {
        private readonly ILightEditor editedLightProvider;
        private readonly Logger2 dialogService;

        protected EditorServiceBase(ILightEditor editedLightProvider, Logger2 dialogService)
        {
            this.editedLightProvider = editedLightProvider;
            this.dialogService = dialogService;
        }

        /// <summary>
        /// Derived classes reach both dependencies only through these read-only properties, so they
        /// cannot be replaced after construction.
        /// </summary>
        protected ILightEditor EditedLightProvider { get { return editedLightProvider; } }
        protected Logger2 DialogService { get { return dialogService; } }
    }

    public class LocationSyncHandler : IRenderPresenter
    {
        private readonly RenderService renderService;
        private readonly LocationBuilder locationBuilder;
        private readonly ILogger logger;

        public LocationSyncHandler(RenderService renderService, LocationBuilder locationBuilder, ILogger logger)
        {
            this.renderService = renderService;
            this.locationBuilder = locationBuilder;
            this.logger = logger;
        }

        public void RequestSunLocation(SiteData siteData, SyncMode syncMode)
        {
            Log.LogInfo(logger, string.Format("LightListener::OnLightUpdate({0}), value: {1}.", siteData, syncMode));

            // Only these three modes lead to an update; any other mode just logs the call.
            if (syncMode == SyncMode.All || syncMode == SyncMode.Location || syncMode == SyncMode.Sun)
            {
                // The solar context is built before a session is requested, so it is computed even
                // when no session is granted.
                SolarContext solarContext = locationBuilder.BuildSolarContext(siteData);
                using (ISunLocationSession session = renderService.RequestSunAndLocationApiAccess())
                {
                    // When no session is available the update is dropped without error; the using
                    // block still ends here, and C# skips disposal for a null reference.
                    if (session == null)
                    {
                        return;
                    }

                    ResultCode result = session.SetSunLocation(solarContext);
                }
            }
        }
    }

    public class CameraFovSync : CameraSyncBase
    {
        private readonly IPerspectiveSettings perspectiveSettings;
        private readonly ISyncSettings pluginState;
        private readonly RenderService renderService;
        private readonly ToolHost toolHost;
        private readonly CameraMath cameraMath;
        private readonly IAspectSource aspectSource;

        public CameraFovSync(RenderService renderService, ISyncSettings pluginState, IPerspectiveSettings perspectiveSettings, ToolHost toolHost, CameraMath cameraMath, IAspectSource aspectSource)
        {
            this.renderService = renderService;
            this.pluginState = pluginState;
            this.perspectiveSettings = perspectiveSettings;
            this.toolHost = toolHost;
            this.cameraMath = cameraMath;
            this.aspectSource = aspectSource;

            // Both handlers are attached here, so the instance reacts to changes as soon as it is
            // constructed; each handler reads the tool host's active view, not a passed canvas.
            pluginState.PropertyChanged += OnLiveSyncToHostAppChanged;
            aspectSource.PropertyChanged += OnLiveSyncToEltadorChanged;
        }

        public void SyncCamera(Canvas canvas)
        {
            // The override is refreshed before the parameters are pushed, so both steps see the
            // same sync flag for this canvas.
            OnCameraChanged(canvas);
            UpdateCameraProperties(canvas);
        }

        private void OnCameraChanged(Canvas canvas)
        {
            // With sync on, the override follows the canvas's vertical field of view; with sync
            // off it is cleared to null so the perspective settings no longer carry a forced
            // value.
            if (pluginState.SyncHostAppToEltador)
            {
                double fov = cameraMath.GetCameraVerticalFov(canvas);
                perspectiveSettings.OverwrittenFieldOfView = fov;
            }
            else
            {
                perspectiveSettings.OverwrittenFieldOfView = null;
            }
        }

        private void UpdateCameraProperties(Canvas canvas)
        {
            using (CameraApiAccess handle = renderService.RequestCameraApiAccess())
            {
                if (handle != null)
                {
                    // Parameters are computed whenever a handle exists, but they are sent only
                    // while host-to-renderer sync is enabled.
                    EltadorNativeApi.CameraParams cameraParams = cameraMath.GetCameraParameter(canvas);
                    if (pluginState.SyncHostAppToEltador)
                    {
                        handle.UpdateCameraParameters(cameraParams, CameraUpdateMode.PERSPECTIVE);
                    }
                }
            }
        }

        /// <summary>
        /// Any property change on the sync settings refreshes the override. Camera parameters are
        /// pushed only when the changed property is the sync flag itself and it is now true, so
        /// turning sync on sends the current camera at once. Turning it off only clears the
        /// override.
        /// </summary>
        private void OnLiveSyncToHostAppChanged(object sender, PropertyChangedEventArgs args)
        {
            OnCameraChanged(toolHost.ApiInstance.ActiveView);

            if (args.PropertyName == nameof(pluginState.SyncHostAppToEltador))
            {
                if (pluginState.SyncHostAppToEltador)
                {
                    UpdateCameraProperties(toolHost.ApiInstance.ActiveView);
                }
            }
        }

        /// <summary>
        /// Aspect changes only refresh the field-of-view override; no camera parameters are sent
        /// from here.
        /// </summary>
        private void OnLiveSyncToEltadorChanged(object sender, PropertyChangedEventArgs args)
        {
            OnCameraChanged(toolHost.ApiInstance.ActiveView);
        }
    }
}
