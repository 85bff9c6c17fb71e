/*
 * Fills renderer camera parameters from a settings collection. ApplySettingsToCamera reads the
 * projection mode, falling back to perspective, and hands off to
 * BuildCameraParamsForProjectionMode. That method sets the projection type and two-point flag,
 * then fills depth of field and field of view. Orthographic cameras get default depth of field and
 * field of view plus any overridden ortho window. Other modes read these values from the settings,
 * subject to HMD, panorama-capture and camera-sync overrides. The settings are kept in a field by
 * each build call, and the private getters read that field, so they only give meaningful results
 * after a build call has stored settings.
 */
using Eltador.BasicTypes;
using Eltador.Hmd;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.EltadorSettings
{
    public class CameraParamsBuilder
    {
        /// <summary>
        /// Turns a percentage setting into a fraction, e.g. a strength of 50 becomes 0.5.
        /// </summary>
        private const float PercentageFactor = 0.01f;

        private readonly PanoramaCaptureState _panoramaCaptureState;
        private readonly IHmdState _hmdState;
        private readonly IEltadorCameraSync _cameraSyncParams;
        /// <summary>
        /// Defaults come from freshly constructed setting objects and are used whenever a setting
        /// is missing or a mode overrides it.
        /// </summary>
        private readonly float _defaultFieldOfView = new Setting.FieldOfView().DefaultValue;
        private readonly float _defaultDofStrength = new Setting.DofStrength().DefaultValue;
        private readonly float _defaultDofFocalPoint = new Setting.DofFocalPoint().DefaultValue;
        private readonly bool _defaultDofAutoFocus = new Setting.DofAutoFocus().DefaultValue;
        /// <summary>
        /// Replaced on every build call and read by the getters below, so it holds the settings of
        /// the most recent call.
        /// </summary>
        private SettingsData _settingsData;

        public CameraParamsBuilder(PanoramaCaptureState panoramaCaptureState, IHmdState hmdState, IEltadorCameraSync cameraSyncParams)
        {
            _panoramaCaptureState = panoramaCaptureState;
            _hmdState = hmdState;
            _cameraSyncParams = cameraSyncParams;
        }

        public EltadorAPI.CameraParams ApplySettingsToCamera(EltadorAPI.CameraParams cameraParams, SettingsData settingsData)
        {
            var projection = ProjectionModes.PERSPECTIVE;
            if (settingsData.TryGetValue(out Setting.ProjectionMode projectionModeSetting))
            {
                projection = projectionModeSetting.Value;
            }

            return BuildCameraParamsForProjectionMode(projection, settingsData, cameraParams);
        }

        /// <summary>
        /// A projection mode not handled by the switch leaves ProjectionType and TwoPoint as they
        /// were in the incoming camera; depth of field and field of view are still set.
        /// </summary>
        public EltadorAPI.CameraParams BuildCameraParamsForProjectionMode(ProjectionModes projectionMode, SettingsData settingsData, EltadorAPI.CameraParams camera = default)
        {
            _settingsData = settingsData;

            switch (projectionMode)
            {
                case ProjectionModes.PERSPECTIVE:
                    camera.ProjectionType = EltadorAPI.ProjectionType.PERSPECTIVE;
                    camera.TwoPoint = false;
                    break;
                // Two-point is a perspective projection with the TwoPoint flag set, not a separate
                // projection type.
                case ProjectionModes.TWO_POINT:
                    camera.ProjectionType = EltadorAPI.ProjectionType.PERSPECTIVE;
                    camera.TwoPoint = true;
                    break;
                case ProjectionModes.ORTHOGRAPHIC:
                    camera.ProjectionType = EltadorAPI.ProjectionType.ORTHO;
                    camera.TwoPoint = false;
                    break;
            }

            SetupCameraForProjectionModeChange(ref camera);
            return camera;
        }

        private void SetupCameraForProjectionModeChange(ref EltadorAPI.CameraParams camera)
        {
            // Orthographic cameras ignore the depth-of-field and field-of-view settings and get
            // the defaults instead.
            if (camera.ProjectionType == EltadorAPI.ProjectionType.ORTHO)
            {
                camera.DofAmount = _defaultDofStrength;
                camera.DofDistance = _defaultDofFocalPoint;
                camera.DofAutoFocus = _defaultDofAutoFocus;
                var fieldOfView = new FieldOfView(_defaultFieldOfView, EltadorAPI.FovType.VERTICAL);
                camera.SetFov((float)fieldOfView.Radians, fieldOfView.Type);
                // The ortho window is replaced only when camera sync supplies one; otherwise the
                // incoming value stays.
                if (_cameraSyncParams.OverwrittenOrthographicWindow != null)
                {
                    camera.OrthoWindow = _cameraSyncParams.OverwrittenOrthographicWindow.Value;
                }
            }
            else
            {
                camera.DofAmount = GetActiveDofStrength();
                camera.DofDistance = GetActiveDofFocalPoint();
                camera.DofAutoFocus = GetActiveDofAutoFocus();
                FieldOfView fieldOfView = GetActiveFieldOfView();
                camera.SetFov((float)fieldOfView.Radians, fieldOfView.Type);
            }
        }

        /// <summary>
        /// Settings store strength as a percentage, e.g. 40 gives 0.4. While the HMD is enabled or
        /// a panorama capture runs, the default is returned even if a strength is set.
        /// </summary>
        private float GetActiveDofStrength()
        {
            if (_settingsData.TryGetValue(out Setting.DofStrength dofStrengthSetting))
            {
                var strength = dofStrengthSetting.Value;
                if (!_panoramaCaptureState.IsRunning && !_hmdState.IsEnabled) // Convert only in non VR mode or capture state
                {
                    return strength * PercentageFactor;
                }

                return _defaultDofStrength;
            }

            return _defaultDofStrength;
        }

        private float GetActiveDofFocalPoint()
        {
            if (_settingsData.TryGetValue(out Setting.DofFocalPoint dofFocalPoint))
            {
                return dofFocalPoint.Value;
            }

            return _defaultDofFocalPoint;
        }

        private bool GetActiveDofAutoFocus()
        {
            if (_settingsData.TryGetValue(out Setting.DofAutoFocus dofAutoFocus))
            {
                return dofAutoFocus.Value;
            }

            return _defaultDofAutoFocus;
        }

        /// <summary>
        /// Priority, first match wins: HMD enabled gives the default vertical angle, then a
        /// camera-sync override with its own FOV type, then the setting read as vertical, then the
        /// default.
        /// </summary>
        private FieldOfView GetActiveFieldOfView()
        {
            if (_hmdState.IsEnabled)
            {
                return new FieldOfView(_defaultFieldOfView, EltadorAPI.FovType.VERTICAL);
            }

            if (_cameraSyncParams.OverwrittenFieldOfView != null)
            {
                return _cameraSyncParams.OverwrittenFieldOfView.Value;
            }

            if (_settingsData.TryGetValue(out Setting.FieldOfView fov))
            {
                return new FieldOfView(fov.Value, EltadorAPI.FovType.VERTICAL);
            }

            return new FieldOfView(_defaultFieldOfView, EltadorAPI.FovType.VERTICAL);
        }
    }
}
