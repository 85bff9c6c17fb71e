/*
 * Routes scene selection changes to the renderer's current view while it runs, or to the view
 * tracker while it is stopped. When the target's current view changes, queued work pushes that
 * view's sun settings and camera to the renderer, updates the sync controller and writes a
 * caption. The scene navigator and project name are updated at once. When the renderer stops, the
 * target falls back to the tracked view.
 */
using Autodesk.Revit.DB;
using System;
using System.ComponentModel;

namespace App
{
    /// <summary>
    /// Keeps the current view, sun and camera of the renderer in step with the selected scene.
    /// </summary>
    public class SceneSyncCoordinator
    {
        public SceneSyncCoordinator(
            ActiveViewTracker source,
            LiveSyncController messenger,
            IProjectSelection projectSelection,
            IViewTarget target,
            ISceneNavigator sceneHandler,
            IApiProvider runner,
            ISunSettingsProvider sunSettings,
            SettingsWriter captionWriter,
            ApplicationHost dispatcher)
        {
            projectSelection.SelectedSceneChanged += OnSelectedSceneChanged;
            runner.EltadorStopped += OnEltadorStopped;
            target.PropertyChanged += OnTargetPropertyChanged;

            void OnSelectedSceneChanged(object sender, SceneChangedEventArgs args)
            {
                View3DPreset preset = args.SelectedScene as View3DPreset;
                View3D view3D = preset?.View;
                // Scenes that are not View3DPreset instances, or whose view is missing or invalid,
                // are ignored before PrepareScene is called.
                if ((view3D == null) || !view3D.IsValidObject)
                {
                    return;
                }

                sceneHandler.PrepareScene(preset);

                if (runner.IsRunning)
                {
                    // Reselecting the view that is already current only queues a reapply of sun
                    // and camera, while a different view is assigned to the target and goes
                    // through the target's own change handling.
                    if (view3D.Equals(target.CurrentView))
                    {
                        dispatcher.QueueInternalTask(() => ApplySunAndCamera(view3D));
                    }
                    else
                    {
                        target.CurrentView = view3D;
                    }
                }
                else
                {
                    source.View = view3D;
                }
            }

            void OnEltadorStopped(object sender, EventArgs args)
            {
                target.CurrentView = source.View;
            }

            void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                if (args.PropertyName == EmbeddedStrings.GetString(11801))
                {
                    View3D view = target.CurrentView;
                    if (view != null)
                    {
                        dispatcher.QueueInternalTask(() =>
                        {
                            ApplySunAndCamera(view);
                            messenger.UpdateActiveView(view);
                            captionWriter.SetPrimaryValue(EmbeddedStrings.GetString(33921) + view.Name + EmbeddedStrings.GetString(4373));
                        });
                        sceneHandler.SetCurrentView(view);
                    }

                    // Runs even when the view is null, so the null-conditional chain clears the
                    // project name.
                    projectSelection.CurrentProjectName = view?.Document?.Title;
                }
            }

            void ApplySunAndCamera(View3D view)
            {
                // Either access object may come back null, which skips that step, and each is
                // disposed right after use.
                using (ISunAndLocationAccess sunAndLocationAccess = runner.RequestSunAndLocationApiAccess())
                {
                    sunAndLocationAccess?.SetSunAndLocation(
                        sunSettings.ToSunData(view.SunAndShadowSettings));
                }

                using (ICameraAccess cameraDataAccess = runner.RequestCameraApiAccess())
                {
                    cameraDataAccess?.SetCamera(
                        CameraTransforms.ToRendererCamera(CameraTransforms.ToCameraData(view, true)),
                        CameraMode.PositionAndDirection
                    );
                }
            }
        }
    }
}
