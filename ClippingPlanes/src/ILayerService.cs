/*
 * Keeps a viewport's camera in step with the render host while the sync setting is on, checking on
 * each Rhino idle pass. Each pass picks a perspective viewport from the active document and acts
 * only when that viewport's change counter has moved. It then writes the viewport's field of view
 * and two-point flag into the viewport override settings and, if the host is running, sends camera
 * parameters through a camera API access. The synced viewport and the last sent counter are shared
 * state. The host-stopped and settings handlers clear them so that the next idle pass selects and
 * sends again.
 */
using System.ComponentModel;
using Rhino;
using Rhino.Display;

namespace ClippingPlanes {
    public class ILayerService {
        private readonly CameraParamsExtractor cameraParamsExtractor;
        private readonly Settings settings;
        private RhinoViewport lastActiveViewport;
        private RhinoViewport syncedViewport;
        private readonly IViewportSettings viewportSettings;

        private readonly RenderHost renderHost;
        /// <summary>
        /// uint.MaxValue marks "nothing sent yet", so resetting to it makes the next idle pass
        /// treat any counter as a change.
        /// </summary>
        private uint lastChangeCounter = uint.MaxValue;

        public ILayerService(RenderHost host,
                CameraParamsExtractor extractor, Settings syncSettings,
                IViewportSettings overrideSettings) {
            renderHost = host;
            cameraParamsExtractor = extractor;
            settings = syncSettings;
            viewportSettings = overrideSettings;

            RhinoApp.Idle += OnIdle;
            renderHost.EltadorStopped += OnEltadorStopped;
            settings.PropertyChanged += OnSettingsPropertyChanged;
        }

        /// <summary>
        /// Order of choice: an active perspective view wins, then a still-perspective synced
        /// viewport, then the synced one if the active view is unchanged, else the extractor's
        /// pick. Example: switching from Perspective to Top keeps Perspective synced.
        /// </summary>
        private RhinoViewport GetViewportToSync(RhinoDoc doc) {
            RhinoViewport activeViewport = doc.Views.ActiveView.MainViewport;

            if (activeViewport.IsPerspectiveProjection) {
                lastActiveViewport = activeViewport;
                return activeViewport;
            }

            if (syncedViewport is object) {
                if (syncedViewport.IsPerspectiveProjection) {
                    lastActiveViewport = activeViewport;
                    return syncedViewport;
                }
            }

            // Reached only when the synced viewport is missing or no longer perspective.
            if (Equals(lastActiveViewport, activeViewport) && syncedViewport is object) return syncedViewport;

            RhinoViewport perspectiveViewport = cameraParamsExtractor.GetPerspectiveViewport(doc);
            lastActiveViewport = activeViewport;
            return perspectiveViewport;
        }

        private void OnIdle(object sender, System.EventArgs e) {
            if (!settings.SyncHostAppToEltador) return;

            RhinoDoc doc = RhinoDoc.ActiveDoc;
            if (doc is null) return;

            RhinoViewport viewport = GetViewportToSync(doc);
            // A newly chosen viewport always gets sent, even if its counter equals the previous
            // viewport's.
            if (syncedViewport is null || syncedViewport.Id != viewport.Id) {
                syncedViewport = viewport;
                lastChangeCounter = uint.MaxValue;
            }

            var changeCounter = viewport.ChangeCounter;
            if (changeCounter == lastChangeCounter) return;
            lastChangeCounter = changeCounter;

            // Overrides are written even when the host is not running; only the camera send needs
            // it running.
            viewportSettings.OverwrittenFieldOfView = cameraParamsExtractor.GetCameraAngleDegrees(syncedViewport);
            viewportSettings.OverwrittenTwoPointPerspective = syncedViewport.IsTwoPointPerspectiveProjection;

            if (!renderHost.IsRunning) return;
            Viewports.CameraParams cameraParams = cameraParamsExtractor.BuildCameraParams(doc, syncedViewport);
            SendCamera(cameraParams);
        }

        private void SendCamera(Viewports.CameraParams cameraParams) {
            using (CameraApiAccess access = renderHost.RequestCameraApiAccess()) {
                // With no access the camera is not sent, and the counter is already stored, so
                // this change is not sent again.
                if (access is null) {
                    return;
                }

                access.SetCamera(cameraParams, CameraMode.Sync);
            }
        }

        private void OnEltadorStopped(object sender, System.EventArgs e) {
            syncedViewport = null;
            lastChangeCounter = uint.MaxValue;
        }

        /// <summary>
        /// Any property change while sync is off clears the overrides to null.
        /// </summary>
        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (!settings.SyncHostAppToEltador) {
                syncedViewport = null;
                lastChangeCounter = uint.MaxValue;
                viewportSettings.OverwrittenFieldOfView = null;
                viewportSettings.OverwrittenTwoPointPerspective = null;
            }
        }
    }
}
