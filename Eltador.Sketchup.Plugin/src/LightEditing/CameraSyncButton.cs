/*
 * Toolbar command that copies the renderer's current camera and date into a new SketchUp scene
 * page. The button listens to the render service's start and stop events and is enabled only while
 * the renderer runs; the nested command checks this again and shows a message if it is not
 * running. Execution reads the camera parameters and then the date parameters through two separate
 * access scopes, each disposed right after use. If either access or read fails, it returns before
 * the model is touched.
 */
using System;

namespace LightEditing
{
    public class CameraSyncButton : CommandBase<CameraSyncButton.SyncCameraCommand>
    {
        private readonly RenderService renderService;

        public CameraSyncButton(Microsoft.Practices.Unity.IUnityContainer container, RenderService renderService)
            : base(container)
        {
            this.renderService = renderService;

            base.Title = StringTable.GetString2(10198);
            base.HelpText = StringTable.GetString2(10221);
            base.IconName = StringTable.GetString2(10417);

            this.renderService.EltadorStarted += this.OnRunningStateChanged;
            this.renderService.EltadorStopped += this.OnRunningStateChanged;
            // Called once directly so the enabled state matches the current running state before
            // either event fires.
            OnRunningStateChanged(this, EventArgs.Empty);
        }

        private void OnRunningStateChanged(object sender, EventArgs e)
        {
            base.IsEnabled = this.renderService.IsRunning;
        }

        public class SyncCameraCommand : Command
        {
            private readonly RenderService renderService;
            private readonly Logger2 logger;
            private readonly ToolHost toolHost;
            private readonly CameraSettings cameraSettings;
            private readonly CameraMath cameraMath;

            public SyncCameraCommand(RenderService renderService, Logger2 logger, ToolHost toolHost, CameraSettings cameraSettings, CameraMath cameraMath)
            {
                this.renderService = renderService;
                this.logger = logger;
                this.toolHost = toolHost;
                this.cameraSettings = cameraSettings;
                this.cameraMath = cameraMath;
            }

            public override bool CanExecute()
            {
                if (!this.renderService.IsRunning)
                {
                    // The message appears on every failed check, not just the first.
                    this.logger.ShowMessage(StringTable.GetString2(11327), StringTable.GetString2(11366));
                }
                return this.renderService.IsRunning;
            }

            public override void Execute()
            {
                EltadorNativeApi.CameraParams cameraParams = default(EltadorNativeApi.CameraParams);
                // The access is released when the using block ends, so the values are first copied
                // into the local struct and used after release.
                using (var cameraAccess = this.renderService.RequestCameraApiAccess())
                {
                    if (cameraAccess == null)
                    {
                        return;
                    }

                    if (cameraAccess.GetCameraParams(ref cameraParams) != ResultCode.Success)
                    {
                        return;
                    }
                }

                EltadorNativeApi.DateParams dateParams = default(EltadorNativeApi.DateParams);
                using (var apiAccess = this.renderService.RequestApiAccess())
                {
                    if (apiAccess == null)
                    {
                        return;
                    }

                    if (apiAccess.Api.Eltador_GetDate(apiAccess.Instance, ref dateParams) != ResultCode.Success)
                    {
                        return;
                    }
                }

                // The page is added only after both reads have succeeded, so a failed read leaves
                // the model without an extra page.
                SketchupModel model = this.toolHost.ActiveModel;
                Scene scene = model.Pages.AddPage(StringTable.GetString2(11833));

                // Renderer coordinates are mapped back into model space with the inverse of the
                // export world transform; w = 1 makes the translation part apply to the point.
                GlmSharp.mat4 inverseWorld = SceneExporter.WorldTransformation.Inverse;
                GlmSharp.vec4 rendererPosition = new GlmSharp.vec4(cameraParams.x, cameraParams.y, cameraParams.z, 1f);
                GlmSharp.vec4 position = inverseWorld * rendererPosition;

                // The direction starts as +Y, is pitched about X and then yawed about Z, and w = 0
                // keeps it free of translation; with yaw and pitch both 0 it stays (0,1,0). Z is
                // used as the up vector.
                GlmSharp.vec4 direction = GlmSharp.mat4.RotateZ(cameraParams.yaw) * GlmSharp.mat4.RotateX(cameraParams.pitch) * new GlmSharp.vec4(0, 1, 0, 0);
                scene.Camera.SetOrientation(position.xyz, direction.xyz, GlmSharp.vec3.UnitZ);

                float fieldOfView = this.cameraSettings.FieldOfView.ActiveValue;
                // The configured field of view is passed with the active view to
                // ComputeFieldOfView, and the result is set on the scene camera.
                scene.Camera.FieldOfView = this.cameraMath.ComputeFieldOfView(model.ActiveView, fieldOfView);

                scene.ShadowInfo.UtcOffset = dateParams.diffHoursToGMT;
                // Only the year, month, day and hour are used; for example, hour 14 adds 14 hours
                // to midnight of that date. The time is stored with a zero offset, while the UTC
                // offset is set separately above.
                DateTime localTime = new DateTime(dateParams.year, dateParams.month, dateParams.day) + TimeSpan.FromHours(dateParams.hour);
                scene.ShadowInfo.Time = new DateTimeOffset(localTime, TimeSpan.Zero);
                scene.ShadowInfo.IsActive = true;
            }
        }
    }
}
