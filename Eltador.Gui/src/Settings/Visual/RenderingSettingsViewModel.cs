/*
 * Presents the rendering settings page as WPF-bindable settings and decides which of them are
 * locked, from the headset state, camera sync with a host application, the GUI mode and the values
 * of other settings. The constructor wraps each setting from the current settings data and
 * subscribes to changes in the external state objects and in selected settings. Every such change
 * ends in a handler that recomputes lock flags through SetLockedState. ReevaluateViewParams holds
 * most of the rules, and ReevaluateFoV runs inside it after the projection mode lock.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Eltador.BasicTypes;
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;
using Eltador.Hmd;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.Gui.Settings.Visual
{
    public class RenderingSettingsViewModel
        : SettingsPageViewModelBase
    {
        /// <summary>
        /// Read once from a fresh FieldOfView setting instance; ReevaluateFoV passes it while a
        /// headset is enabled.
        /// </summary>
        private readonly float _defaultFieldOfView = (new EltadorSettings.Setting.FieldOfView()).DefaultValue;
        /// <summary>
        /// Minimum gap kept between the light view minimum and maximum by the two clamping
        /// handlers.
        /// </summary>
        private const float MinimalLightViewMinMaxDistance = 10f;
        private readonly IHmdState _hmdState;
        private readonly IEltadorCameraSync _cameraSyncParams;
        private readonly ICameraSyncState _cameraSyncState;
        private readonly IApplicationState _applicationState;
        /// <summary>
        /// Backing field for FieldOfViewType, which only ReevaluateFoV assigns.
        /// </summary>
        private EltadorAPI.FovType _fovType;

        public ICurrentSingleSetting<bool> AutoExposure { get; }
        public ICurrentSingleSetting<float> OutlineThickness { get; }
        public ICurrentSingleSetting<BasicTypes.RenderingStyle> RenderingStyle { get; }
        public ICurrentSingleSetting<float> PolystyrolTransmission { get; }
        public ICurrentSingleSetting<bool> LightViewAuto { get; }
        public ICurrentSingleSetting<float> LightViewMinimum { get; }
        public ICurrentSingleSetting<float> LightViewMaximum { get; }
        public ICurrentSingleSetting<float> ExposureBrightness { get; }
        public ICurrentSingleSetting<float> DofStrength { get; }
        public ICurrentSingleSetting<bool> DofAutofocus { get; }
        public ICurrentSingleSetting<float> DofFocalPoint { get; }
        /// <summary>
        /// Goes through the base SetProperty with the property name so bindings see each FoV type
        /// change.
        /// </summary>
        public EltadorAPI.FovType FieldOfViewType { get => _fovType; private set => SetProperty(ref _fovType, value, nameof(FieldOfViewType)); }
        public ICurrentSingleSetting<float> FieldOfView { get; }
        public ICurrentSingleSetting<ProjectionModes> ProjectionMode { get; }
        public ICurrentSingleSetting<BasicTypes.RenderQuality> RenderQuality { get; }

        /// <summary>
        /// Raised again on each GUI mode change, which also re-evaluates the locks that read it.
        /// </summary>
        public bool IsVideoEditorOpen => _applicationState.GuiMode == GuiMode.VideoEditor;

        public RenderingSettingsViewModel(IHmdState hmdState, IEltadorCameraSync cameraSyncParams, ICameraSyncState cameraSyncState,
            SettingsDataProvider provider, IApplicationState applicationState)
        {
            _hmdState = hmdState;
            // An empty property name subscribes to every property change of the source. The weak
            // manager keeps the source from holding this view model alive.
            PropertyChangedEventManager.AddHandler(_hmdState, OnViewParamsRelatedPropertyChanged, string.Empty);
            
            _cameraSyncParams = cameraSyncParams;
            PropertyChangedEventManager.AddHandler(_cameraSyncParams, OnViewParamsRelatedPropertyChanged, string.Empty);

            _cameraSyncState = cameraSyncState;
            PropertyChangedEventManager.AddHandler(_cameraSyncState, OnViewParamsRelatedPropertyChanged, string.Empty);

            _applicationState = applicationState;
            // Subscribes by event name through the weak manager, so that the application state
            // does not hold this view model alive.
            WeakEventManager<IApplicationState, GuiModeChangedEventArgs>.AddHandler(_applicationState, nameof(IApplicationState.GuiModeChanged), OnGuiModeChanged);

            // All properties are created before any handler below is attached, because those
            // handlers read them.
            var currentSettings = provider.CurrentSettingsData;
            AutoExposure = currentSettings.CreateProperty<AutoExposure, bool>();
            OutlineThickness = currentSettings.CreateProperty<OutlineThickness, float>();
            RenderingStyle = currentSettings.CreateProperty<EltadorSettings.Setting.RenderingStyle, BasicTypes.RenderingStyle>();
            PolystyrolTransmission = currentSettings.CreateProperty<PolystyrolTransmission, float>();
            LightViewAuto = currentSettings.CreateProperty<LightViewAuto, bool>();
            LightViewMinimum = currentSettings.CreateProperty<LightViewMinimum, float>();
            LightViewMaximum = currentSettings.CreateProperty<LightViewMaximum, float>();
            ExposureBrightness = currentSettings.CreateProperty<ExposureBrightness, float>();
            DofStrength = currentSettings.CreateProperty<DofStrength, float>();
            DofAutofocus = currentSettings.CreateProperty<DofAutoFocus, bool>();
            DofFocalPoint = currentSettings.CreateProperty<DofFocalPoint, float>();
            FieldOfView = currentSettings.CreateProperty<EltadorSettings.Setting.FieldOfView, float>();
            RenderQuality = currentSettings.CreateProperty<EltadorSettings.Setting.RenderQuality, BasicTypes.RenderQuality>();
            ProjectionMode = currentSettings.CreateProperty<ProjectionMode, ProjectionModes>();

            // Style changes take the full re-evaluation, since the exposure locks depend on
            // LIGHT_VIEW.
            RenderingStyle.PropertyChanged += (sender, e) =>
            {
                ReevaluateViewParams();
            };
            LightViewAuto.PropertyChanged += (sender, e) =>
            {
                SetLightViewProperties();
            };
            // Min and max adjust each other. Example: with min 45, setting max to 50 gives min =
            // Math.Min(45, 40) = 40. The min handler then computes Math.Max(50, 50) = 50, so max
            // keeps its value.
            LightViewMinimum.PropertyChanged += LightViewMinimum_OnPropertyChanged;
            LightViewMaximum.PropertyChanged += LightViewMaximum_OnPropertyChanged;
            DofStrength.PropertyChanged += (sender, e) =>
            {
                DofStrength_OnProptertyChanged();
            };
            DofAutofocus.PropertyChanged += (sender, e) =>
            {
                DofAutofocus_OnPropertyChanged();
            };
            // The FoV and depth of field locks depend on the projection mode.
            ProjectionMode.PropertyChanged += OnViewParamsRelatedPropertyChanged;
            // Sets the initial lock states from the values loaded above.
            UpdateDependentProperties();
        }

        private void OnGuiModeChanged(object sender, GuiModeChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsVideoEditorOpen));
            ReevaluateViewParams();
        }

        private void OnViewParamsRelatedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ReevaluateViewParams();
        }

        private void UpdateDependentProperties()
        {
            SetLightViewProperties();
            DofAutofocus_OnPropertyChanged();
            DofStrength_OnProptertyChanged();
            // Runs last and sets the DofStrength, DofAutofocus and DofFocalPoint locks again, so
            // its result overrides the two calls before it.
            ReevaluateViewParams();
        }

        private void SetLightViewProperties()
        {
            // The bounds are locked whenever LightViewAuto is true.
            var lightViewMinMaxWritable = LightViewAuto.ActiveValue;
            LightViewMinimum.SetLockedState(lightViewMinMaxWritable, 0f);
            LightViewMaximum.SetLockedState(lightViewMinMaxWritable, 0f);
        }

        private void LightViewMaximum_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ActiveValue changes clamp. Other notifications from the setting are ignored.
            if (e.PropertyName == nameof(LightViewMaximum.ActiveValue))
            {
                var minimum = Math.Min(LightViewMinimum.ActiveValue, LightViewMaximum.ActiveValue - MinimalLightViewMinMaxDistance);
                LightViewMinimum.ActiveValue = minimum;
            }
        }

        private void LightViewMinimum_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LightViewMinimum.ActiveValue))
            {
                var maximum = Math.Max(LightViewMaximum.ActiveValue, LightViewMinimum.ActiveValue + MinimalLightViewMinMaxDistance);
                LightViewMaximum.ActiveValue = maximum;
            }
        }

        private void DofAutofocus_OnPropertyChanged()
        {
            // The focal point is locked whenever autofocus is on.
            var focalPointLocked = DofAutofocus.ActiveValue;
            DofFocalPoint.SetLockedState(focalPointLocked, 0f);
        }

        private void DofStrength_OnProptertyChanged()
        {
            // Exact comparison: a strength of 0.001 leaves autofocus unlocked. This handler looks
            // only at strength, while ReevaluateViewParams also locks for video mode.
            var autofocusLocked = DofStrength.ActiveValue.Equals(0f);
            DofAutofocus.SetLockedState(autofocusLocked, true);
        }

        private void ReevaluateViewParams()
        {
            var hmdEnabled = _hmdState.IsEnabled;
            var style = RenderingStyle.ActiveValue;

            // Auto exposure is locked with a headset or the light view style. Brightness is locked
            // only for light view.
            AutoExposure.SetLockedState(hmdEnabled || style == BasicTypes.RenderingStyle.LIGHT_VIEW, true);
            ExposureBrightness.SetLockedState(style == BasicTypes.RenderingStyle.LIGHT_VIEW, 50f);
            
            // If GetOverwrittenProjectionMode yields no ProjectionModes value, the pattern fails
            // and default(ProjectionModes) is passed.
            var projCamProjMode = default(ProjectionModes);
            if (_cameraSyncParams.GetOverwrittenProjectionMode() is ProjectionModes value)
            {
                projCamProjMode = value;
            }

            // The projection mode is locked while the host application syncs to Eltador, or while
            // a headset is enabled.
            var lockProjMode = _cameraSyncState.SyncHostAppToEltador;
            ProjectionMode.SetLockedState(hmdEnabled || lockProjMode, projCamProjMode);
            // Must follow the projection lock, because ReevaluateFoV reads
            // ProjectionMode.ActiveValue.
            ReevaluateFoV();
            // The projection mode is read after locking, because locking may replace the active
            // value with the host-synced mode. Video mode only disables depth of field while the
            // video editor is closed or the mode is locked.
            var projectionModeSetToVideoMode = ProjectionMode.ActiveValue == ProjectionModes.VIDEO;
            // Example: unlocked, VIDEO and editor open gives false, so depth of field stays
            // adjustable.
            if (!ProjectionMode.IsLocked && projectionModeSetToVideoMode && IsVideoEditorOpen)
                projectionModeSetToVideoMode = false;
            DofStrength.SetLockedState(hmdEnabled || projectionModeSetToVideoMode, 0f);

            // Reads DofStrength after it was locked just above, so the autofocus lock follows the
            // current strength.
            var lockDofAutofocusCheckbox = DofStrength.ActiveValue.Equals(0f) || projectionModeSetToVideoMode;
            DofAutofocus.SetLockedState(lockDofAutofocusCheckbox, true);

            // Uses the autofocus value after its lock was applied.
            var lockFocalPointControl = DofAutofocus.ActiveValue || projectionModeSetToVideoMode;
            DofFocalPoint.SetLockedState(lockFocalPointControl, 0f);
        }

        private void ReevaluateFoV()
        {
            // Rules are checked in order of priority: headset first, then video projection, then a
            // host-overridden FoV, else unlocked.
            if (_hmdState.IsEnabled)
            {
                FieldOfView.SetLockedState(true, _defaultFieldOfView);
                FieldOfViewType = EltadorAPI.FovType.HORIZONTAL;
            }
            else if (ProjectionMode.ActiveValue == ProjectionModes.VIDEO)
            {
                FieldOfView.SetLockedState(true, 0f);
                FieldOfViewType = EltadorAPI.FovType.HORIZONTAL;
            }
            else
            {
                var fov = _cameraSyncParams.OverwrittenFieldOfView;
                if (fov.HasValue)
                {
                    // The host override supplies both the angle, cast from Degrees to float, and
                    // the FoV type.
                    FieldOfView.SetLockedState(true, (float)fov.Value.Degrees);
                    FieldOfViewType = fov.Value.Type;
                }
                else
                {
                    // With no override, the field is unlocked and the type falls back to
                    // HORIZONTAL.
                    FieldOfView.SetLockedState(false, 0f);
                    FieldOfViewType = EltadorAPI.FovType.HORIZONTAL;
                }
            }
        }
    }
}
