/*
 * Keeps the renderer's console variables and camera parameters in step with the stored user
 * settings and with several runtime states. A dictionary keyed by setting type maps each setting
 * to an action. Each action reads the current value from the observable settings data and sends it
 * either through the settings setter as a named variable or through the camera setter as camera
 * parameters. When the renderer instance starts, every mapped action runs once, and view sync, HMD
 * and auralization are pushed after them. Later, settings-change events and ApplySettings run only
 * the actions for the types involved. Property changes on panorama capture, viewport,
 * auralization, camera sync, sync state and HMD state recompute the values that depend on them,
 * because several actions combine a setting with one of those states.
 */
using Eltador.Auralization;
using Eltador.BasicTypes;
using Eltador.EltadorSettings.Converter;
using Eltador.EltadorSettings.Observable;
using Eltador.FileSystem;
using Eltador.Hmd;
using Eltador.IO;
using Eltador.License;
using Eltador.Renderer;
using Eltador.RendererApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FileFormat = Eltador.IO.FileFormat;
using StereoMode = Eltador.BasicTypes.StereoMode;
using Type = System.Type;

namespace Eltador.EltadorSettings
{
    public class RendererSettingsUpdater : IRendererSettingsUpdater
    {
        /// <summary>
        /// Keyed by setting type. Several keys share one action, such as the three light-view types
        /// or the four screenshot-resolution types, because that action reads all the related
        /// settings together. It is assigned in InitializeSettingsMappingActions rather than at
        /// declaration, so it cannot be readonly.
        /// </summary>
        private Dictionary<Type, Action> _rendererSettingsMappingActions;

        private readonly ObservableSettingsData _observableSettingsData;
        private readonly PanoramaCaptureState _panoramaCaptureState;
        private readonly IViewportInformationProvider _viewportInformationProvider;
        private readonly IHmdState _hmdState;
        private readonly IHorizonTexturesProvider _horizonTexturesProvider;
        private readonly IAuralizationLogic _auralizationLogic;
        private readonly IEltadorCameraSync _cameraSyncParams;
        private readonly ICameraSyncState _cameraSyncState;
        private readonly IEltadorCameraProjectionState _cameraProjectionState;
        private readonly CameraParamsBuilder _cameraParamsBuilder;
        private readonly FileToRendererCopier _fileToRendererCopier;
        private readonly RendererSettingsSetter _setter;
        private readonly IEltadorInstance _eltadorInstance;
        private readonly IEltadorLicense _license;
        private readonly IEltadorWindowCaptionManager _eltadorWindowCaptionManager;
        private readonly IApplicationState _applicationState;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IRendererCameraSetter _rendererCameraSetter;

        /// <summary>
        /// Read once from a fresh FieldOfView setting instance. GetActiveFieldOfView returns this
        /// default instead of the user's value while the HMD is enabled.
        /// </summary>
        private readonly float _defaultFieldOfView = new Setting.FieldOfView().DefaultValue;

        /// <summary>
        /// Passed to the FactorConverter for CameraMovementSmoothing. The converter, not this
        /// class, decides how it is applied.
        /// </summary>
        private const float CameraSmoothingUiFactor = 0.1f;

        /// <summary>
        /// Passed to the FactorConverter for MouseSmoothing.
        /// </summary>
        private const float MouseSmoothFactor = 0.0555f;

        /// <summary>
        /// Multiplied directly into bloom, stars/moon and DOF strength. For example, a
        /// BloomIntensity of 50 becomes 0.5.
        /// </summary>
        private const float PercentageFactor = .01f;

        /// <summary>
        /// Passed to the FactorConverter for WindIntensity.
        /// </summary>
        private const float WindStrengthFactor = 0.1f;

        public RendererSettingsUpdater(SettingsDataProvider settingsProvider, PanoramaCaptureState panoramaCaptureState, IViewportInformationProvider viewportInformationProvider,
            IHmdState hmdState, IHorizonTexturesProvider horizonTexturesProvider, IAuralizationLogic auralizationLogic, IEltadorCameraSync cameraSyncParams, ICameraSyncState cameraSyncState,
            IEltadorCameraProjectionState cameraProjectionState, CameraParamsBuilder cameraParamsBuilder, FileToRendererCopier fileToRendererCopier, RendererSettingsSetter setter,
            IEltadorInstance eltadorInstance, IEltadorLicense license, IEltadorWindowCaptionManager eltadorWindowCaptionManager, IApplicationState applicationState, IFileSystemProvider fileSystemProvider,
            IRendererCameraSetter rendererCameraSetter)
        {
            // Built before any handler is subscribed below, because every settings and start
            // handler indexes into this dictionary.
            InitializeSettingsMappingActions();
            // Every action reads from this one observable settings instance, taken from the
            // provider at construction time.
            _observableSettingsData = settingsProvider.CurrentSettingsData;
            _panoramaCaptureState = panoramaCaptureState;
            _viewportInformationProvider = viewportInformationProvider;
            _hmdState = hmdState;
            _horizonTexturesProvider = horizonTexturesProvider;
            _auralizationLogic = auralizationLogic;
            _cameraSyncParams = cameraSyncParams;
            _cameraSyncState = cameraSyncState;
            _cameraProjectionState = cameraProjectionState;
            _cameraParamsBuilder = cameraParamsBuilder;
            _fileToRendererCopier = fileToRendererCopier;
            _setter = setter;
            _eltadorInstance = eltadorInstance;
            _license = license;
            _eltadorWindowCaptionManager = eltadorWindowCaptionManager;
            _applicationState = applicationState;
            // Only transitions into or out of the video editor trigger work. See
            // ApplicationState_GuiModeChanged.
            _applicationState.GuiModeChanged += ApplicationState_GuiModeChanged;
            _fileSystemProvider = fileSystemProvider;
            _rendererCameraSetter = rendererCameraSetter;

            // The full initial push waits for the renderer start event, not for construction.
            _eltadorInstance.EltadorStarted += EltadorInstance_OnEltadorStarted;
            settingsProvider.SettingsDataChanged += SettingsProvider_OnSettingsDataChanged;

            // Any property change on the capture state recomputes bloom, because bloom is forced
            // to 0 while a panorama capture runs.
            _panoramaCaptureState.PropertyChanged += (sender, e) => SetBloomIntensity();
            // Viewport changes only matter when the capture resolution follows the viewport's
            // aspect ratio. Otherwise the stored X/Y resolution stays as it is.
            _viewportInformationProvider.PropertyChanged += (sender, e) =>
            {
                if (_observableSettingsData.GetValue<Setting.ScreenshotViewportAspectRatio, bool>())
                {
                    SetCaptureResolution();
                }
            };
            // The auralization flag comes from the auralization logic, not from a setting, so only
            // this handler and the start handler push it.
            _auralizationLogic.PropertyChanged += (sender, e) => SetAuralization();
            // Camera sync can override both field of view and projection mode, so both are
            // recomputed from the override or the stored setting.
            _cameraSyncParams.PropertyChanged += (sender, args) =>
            {
                SetFieldOfView();
                SetProjectionMode();
            };
            // Sends the sp_viewSync command and then reapplies the projection mode, in that order.
            _cameraSyncState.PropertyChanged += (sender, args) =>
            {
                UpdateViewSyncState();
                SetProjectionMode();
            };
            // Pushes vr_hmd first. DOF strength is reapplied only when the HMD turns off, which
            // restores the user's scaled value. Field of view and projection follow because
            // GetActiveFieldOfView returns the default vertical FOV while the HMD is on.
            _hmdState.PropertyChanged += (sender, e) =>
            {
                SetHmdState();
                if (!_hmdState.IsEnabled)
                {
                    SetDofStrength();
                }
                SetFieldOfView();
                SetProjectionMode();
            };
        }

        /// <summary>
        /// Leaving the video editor reapplies projection, DOF focal distance, autofocus and field
        /// of view from the settings. Entering it reapplies only the projection mode. Any other
        /// mode change does nothing. The return keeps a change out of the editor from also being
        /// tested as a change into it.
        /// </summary>
        private void ApplicationState_GuiModeChanged(object sender, GuiModeChangedEventArgs args)
        {
            if (args.OldMode == GuiMode.VideoEditor)
            {
                SetProjectionMode();
                SetDofFocal();
                SetAutoFocus();
                SetFieldOfView();
                return;
            }

            if (args.NewMode == GuiMode.VideoEditor)
            {
                SetProjectionMode();
            }
        }

        /// <summary>
        /// Runs every mapped action once, in dictionary enumeration order. Actions shared by
        /// several keys, such as SetLightView or SetCaptureResolution, therefore run several times.
        /// The last three calls cover states that no setting type maps to.
        /// </summary>
        private void EltadorInstance_OnEltadorStarted(object sender, EventArgs e)
        {
            foreach (var settingsSetter in _rendererSettingsMappingActions)
            {
                settingsSetter.Value();
            }

            UpdateViewSyncState();
            SetHmdState();
            SetAuralization();
        }

        private void SettingsProvider_OnSettingsDataChanged(object sender, SettingsChangedEventArgs e)
        {
            // A changed type with no entry is ignored. Two changed types that share an action run
            // that action twice, which simply rewrites the same values.
            foreach (var settingType in e.ChangedSettings)
            {
                if (_rendererSettingsMappingActions.TryGetValue(settingType, out var action))
                {
                    action();
                }
            }
        }

        /// <summary>
        /// Each entry either calls a dedicated method or calls SetRendererSetting with a renderer
        /// variable name, optionally with a converter. Entries wrapped in LicenseDependentAction do
        /// nothing without the full feature set. UseRaytracedSunShadows is only written while
        /// RtxRaytracing is on.
        /// </summary>
        private void InitializeSettingsMappingActions()
        {
            // The indexer-style initializer overwrites a repeated key silently instead of
            // throwing. A setting type added twice would keep only the later action.
            _rendererSettingsMappingActions = new Dictionary<Type, Action>
            {
                [typeof(Setting.LightViewMinimum)] = SetLightView,
                [typeof(Setting.LightViewMaximum)] = SetLightView,
                [typeof(Setting.LightViewAuto)] = SetLightView,
                [typeof(Setting.ScreenshotDepthRange)] = () => SetRendererSetting<Setting.ScreenshotDepthRange>("r_screenshotLayeredDepthRange"),
                [typeof(Setting.AutoExposure)] = SetAutoExposure,
                [typeof(Setting.MouseSmoothing)] = () => SetRendererSetting<Setting.MouseSmoothing, float>("sp_mouseSmoothing", new FactorConverter<Setting.MouseSmoothing>(MouseSmoothFactor)),
                [typeof(Setting.MouseSpeedMultiplier)] = () => SetRendererSetting<Setting.MouseSpeedMultiplier>("sp_mouseSpeedMultiplier"),
                [typeof(Setting.MouseInvertX)] = () => SetRendererSetting<Setting.MouseInvertX>("i_mouseInvertX"),
                [typeof(Setting.MouseInvertY)] = () => SetRendererSetting<Setting.MouseInvertY>("i_MouseInvertY"),
                [typeof(Setting.GamepadInvertY)] = () => SetRendererSetting<Setting.GamepadInvertY>("i_gamepadInvertY"),
                [typeof(Setting.MoveSpeedMultiplier)] = () => SetRendererSetting<Setting.MoveSpeedMultiplier>("sp_moveSpeedMultiplier"),
                [typeof(Setting.UseSpaceMouse)] = () => SetRendererSetting<Setting.UseSpaceMouse>("i_spaceMouse"),
                [typeof(Setting.AutoContrast)] = () => SetRendererSetting<Setting.AutoContrast>("r_postAutoContrast"),
                [typeof(Setting.ColorTemperature)] = () => SetRendererSetting<Setting.ColorTemperature>("r_postColorTemperature"),
                [typeof(Setting.ExportBackgroundMask)] = () => SetRendererSetting<Setting.ExportBackgroundMask>("r_screenshotLayered"),
                [typeof(Setting.RenderSoundSources)] = () => SetRendererSetting<Setting.RenderSoundSources>("s_renderSoundSources"),
                [typeof(Setting.ShowOnScreenHelp)] = () => SetRendererSetting<Setting.ShowOnScreenHelp>("showIcons"),
                [typeof(Setting.AutoResolution)] = SetAutoResolution,
                [typeof(Setting.AutoUpscaleDuringCapturing)] = () => SetRendererSetting<Setting.AutoUpscaleDuringCapturing>("r_upscaleAllowCapturing"),
                [typeof(Setting.DofFocalPoint)] = SetDofFocal,
                [typeof(Setting.FieldOfView)] = SetFieldOfView,
                [typeof(Setting.GrassRendering)] = () => SetRendererSetting<Setting.GrassRendering>("r_grass"),
                [typeof(Setting.RestMode)] = SetRestMode,
                [typeof(Setting.WhiteBackground)] = () => SetRendererSetting<Setting.WhiteBackground>("r_whiteBackground"),
                [typeof(Setting.ProjectionMode)] = SetProjectionMode,
                [typeof(Setting.SpectatorHeight)] = () => SetRendererSetting<Setting.SpectatorHeight>("sp_height"),
                [typeof(Setting.SpectatorWidth)] = () => SetRendererSetting<Setting.SpectatorWidth>("sp_Diameter"),
                [typeof(Setting.ReplaceRpc)] = () => SetRendererSetting<Setting.ReplaceRpc>("em_replaceRpc"),
                [typeof(Setting.CloudX)] = () => SetRendererSetting<Setting.CloudX>("r_cloudOffsetX"),
                [typeof(Setting.CloudY)] = () => SetRendererSetting<Setting.CloudY>("r_cloudOffsetZ"),
                [typeof(Setting.CloudContrails)] = () => SetRendererSetting<Setting.CloudContrails>("r_cloudContrails"),
                [typeof(Setting.DofAutoFocus)] = SetAutoFocus,
                [typeof(Setting.FogHeight)] = () => SetRendererSetting<Setting.FogHeight>("r_fogHeight"),
                [typeof(Setting.ExposureBrightness)] = SetExposureBrightness,
                [typeof(Setting.PolystyrolTransmission)] = () => SetRendererSetting<Setting.PolystyrolTransmission, float>("r_polystyrolTransmission", new PercentageFactorConverter<Setting.PolystyrolTransmission>()),
                [typeof(Setting.ChromaticAberration)] = () => SetRendererSetting<Setting.ChromaticAberration, float>("r_chromaticAberration", new PercentageFactorConverter<Setting.ChromaticAberration>()),
                [typeof(Setting.MotionBlur)] = () => SetRendererSetting<Setting.MotionBlur, float>("r_motionBlur", new PercentageFactorConverter<Setting.MotionBlur>()),
                [typeof(Setting.OutlineThickness)] = () => SetRendererSetting<Setting.OutlineThickness, float>("r_outlines", new PercentageFactorConverter<Setting.OutlineThickness>()),
                [typeof(Setting.LensflareIntensity)] = () => SetRendererSetting<Setting.LensflareIntensity, float>("r_lensFlare", new PercentageFactorConverter<Setting.LensflareIntensity>()),
                [typeof(Setting.VignetteIntensity)] = () => SetRendererSetting<Setting.VignetteIntensity, float>("r_vignette", new PercentageFactorConverter<Setting.VignetteIntensity>()),
                [typeof(Setting.AmbientAmount)] = () => SetRendererSetting<Setting.AmbientAmount, float>("r_giAmbientAmount", new PercentageFactorConverter<Setting.AmbientAmount>()),
                [typeof(Setting.TonemapHighlights)] = () => SetRendererSetting<Setting.TonemapHighlights, float>("r_tonemapHighlights", new PercentageFactorConverter<Setting.TonemapHighlights>()),
                [typeof(Setting.TonemapShadows)] = () => SetRendererSetting<Setting.TonemapShadows, float>("r_tonemapShadows", new PercentageFactorConverter<Setting.TonemapShadows>()),
                [typeof(Setting.Saturation)] = () => SetRendererSetting<Setting.Saturation, float>("r_postSaturation", new PercentageFactorConverter<Setting.Saturation>()),
                [typeof(Setting.GodraysDensity)] = () => SetRendererSetting<Setting.GodraysDensity, float>("r_fog", new PercentageFactorConverter<Setting.GodraysDensity>()),
                [typeof(Setting.CloudDensity)] = () => SetRendererSetting<Setting.CloudDensity, float>("r_cloudDensity", new PercentageFactorConverter<Setting.CloudDensity>()),
                [typeof(Setting.CloudCirrusAmount)] = () => SetRendererSetting<Setting.CloudCirrusAmount, float>("r_cloudCirrusAmount", new PercentageFactorConverter<Setting.CloudCirrusAmount>()),
                [typeof(Setting.CloudVariety)] = () => SetRendererSetting<Setting.CloudVariety, float>("r_cloudVariety", new PercentageFactorConverter<Setting.CloudVariety>()),
                [typeof(Setting.ShadowSharpness)] = () => SetRendererSetting<Setting.ShadowSharpness, float>("r_sunShadowSharpness", new PercentageFactorConverter<Setting.ShadowSharpness>()),
                [typeof(Setting.MoonSize)] = () => SetRendererSetting<Setting.MoonSize, float>("r_moonSize", new PercentageFactorConverter<Setting.MoonSize>()),
                [typeof(Setting.SunPower)] = () => SetRendererSetting<Setting.SunPower, float>("g_SunPower", new PercentageFactorConverter<Setting.SunPower>()),
                [typeof(Setting.RenderingStyle)] = SetRenderingStyle,
                [typeof(Setting.BloomIntensity)] = SetBloomIntensity,
                [typeof(Setting.CustomLoadingScreenFile)] = () => LicenseDependentAction(() => SetCustomLoadingScreen()),
                [typeof(Setting.CustomUiOverlayFile)] = () => LicenseDependentAction(() => SetUiOverlay()),
                [typeof(Setting.CustomUiOverlayAnchor)] = () => LicenseDependentAction(() => SetRendererSetting<Setting.CustomUiOverlayAnchor>("g_customOverlayAnchor")),
                [typeof(Setting.CustomIconFile)] = () => LicenseDependentAction(() => SetCaptionIcon()),
                [typeof(Setting.CustomWindowCaption)] = () => LicenseDependentAction(() => _eltadorWindowCaptionManager.SetCaption()),
                [typeof(Setting.CustomWindowCaptionEnabled)] = () => LicenseDependentAction(() => _eltadorWindowCaptionManager.SetCaption()),
                [typeof(Setting.StereoMode)] = () => SetRendererSetting<Setting.StereoMode, StereoMode>("r_stereoMode", new StereoModeConverter<Setting.StereoMode>()),
                [typeof(Setting.PanoramaResolution)] = () => SetRendererSetting<Setting.PanoramaResolution, PanoramaResolution>("pa_resolution", new PanoramaResolutionConverter<Setting.PanoramaResolution>()),
                [typeof(Setting.FramesPerSecond)] = () => SetRendererSetting<Setting.FramesPerSecond, FramesPerSecond>("rec_fps", new FramesPerSecondConverter.SettingConverter<Setting.FramesPerSecond>()),
                [typeof(Setting.RecordBitrateMode)] = () => SetRendererSetting<Setting.RecordBitrateMode, BitrateMode>("rec_bitrateMode", new BitrateModeConverter<Setting.RecordBitrateMode>()),
                [typeof(Setting.ScreenshotAutoFolder)] = SetVrCapturePath,
                [typeof(Setting.ScreenshotDefaultExtension)] = SetVrCapturePath,
                [typeof(Setting.ApplyAlphaChannelDuringImageExport)] = () => SetRendererSetting<Setting.ApplyAlphaChannelDuringImageExport>("r_screenshotApplyAlphaMask"),
                [typeof(Setting.ScreenshotResolution)] = SetCaptureResolution,
                [typeof(Setting.ScreenshotResolutionX)] = SetCaptureResolution,
                [typeof(Setting.ScreenshotResolutionY)] = SetCaptureResolution,
                [typeof(Setting.ScreenshotViewportAspectRatio)] = SetCaptureResolution,
                [typeof(Setting.CameraMovementSmoothing)] = () => SetRendererSetting<Setting.CameraMovementSmoothing, float>("sp_flysmoothing", new FactorConverter<Setting.CameraMovementSmoothing>(CameraSmoothingUiFactor)),
                [typeof(Setting.SkyboxFile)] = () => TrySetSkybox(),
                [typeof(Setting.SkyboxUseSunSpot)] = () => SetRendererSetting<Setting.SkyboxUseSunSpot>("r_skyBoxUseSunSpot"),
                [typeof(Setting.SkyboxNormalize)] = SetSkyboxNormalizeBrightness,
                [typeof(Setting.SkyboxNormalizeBrightness)] = SetSkyboxNormalizeBrightness,
                [typeof(Setting.HorizonRotation)] = SetHorizonRotation,
                [typeof(Setting.HorizonSource)] = SetHorizonSourceAndTexture,
                [typeof(Setting.StarsMoonPower)] = SetStarBrightnessAndMoonPower,
                [typeof(Setting.LightBrightness)] = () => SetRendererSetting<Setting.LightBrightness, float>("r_lightBrightness", new LightBrightnessConverter<Setting.LightBrightness>()),
                [typeof(Setting.DofStrength)] = SetDofStrength,
                [typeof(Setting.RenderQuality)] = () =>
                    SetRendererSetting<Setting.RenderQuality, RenderQuality>("sys_spec", new RenderQualityConverter<Setting.RenderQuality>()),
                [typeof(Setting.WindIntensity)] = () => SetRendererSetting<Setting.WindIntensity, float>("g_windStrength", new FactorConverter<Setting.WindIntensity>(WindStrengthFactor)),
                [typeof(Setting.WindDirectionAngle)] = SetWindDirectionAngle,
                [typeof(Setting.UseDlss)] = () => SetRendererSetting<Setting.UseDlss>("r_dlss"),
                [typeof(Setting.UseNvidiaGlobalIlluminationDenoiser)] = () => SetRendererSetting<Setting.UseNvidiaGlobalIlluminationDenoiser>("r_giNvDenoising"),
                [typeof(Setting.UseNvidiaShadowDenoiser)] = () => SetRendererSetting<Setting.UseNvidiaShadowDenoiser>("r_rtxSunDenoise"),
                [typeof(Setting.UseRaytracedSunShadows)] = () => SetRtxRendererSetting<Setting.UseRaytracedSunShadows>("r_rtxSunLight")
            };
        }

        /// <summary>
        /// The flag is sent as the integer 2 when true and 1 when false, not as a bool.
        /// </summary>
        private void SetRestMode()
        {
            bool restModeActive = _observableSettingsData.GetValue<Setting.RestMode, bool>();
            _setter.Set("r_restmode", restModeActive ? 2 : 1);
        }

        /// <summary>
        /// With automatic light view on, both scale bounds are sent as 0 and the stored min and max
        /// are ignored. With it off, the stored values go through unchanged; for example, min 0.2
        /// and max 5 are sent as 0.2 and 5.
        /// </summary>
        private void SetLightView()
        {
            float lightViewMin = _observableSettingsData.GetValue<Setting.LightViewMinimum, float>();
            float lightViewMax = _observableSettingsData.GetValue<Setting.LightViewMaximum, float>();
            bool autoAdjustLightView = _observableSettingsData.GetValue<Setting.LightViewAuto, bool>();
            _setter.Set("r_lightViewScaleMin", autoAdjustLightView ? 0 : lightViewMin);
            _setter.Set("r_lightViewScaleMax", autoAdjustLightView ? 0 : lightViewMax);
        }

        private void SetAuralization()
        {
            _setter.Set("s_auralization", _auralizationLogic.IsAuralizationEnabled);
        }

        /// <summary>
        /// The percentage is scaled and then squared, and the same result feeds both variables. For
        /// example, 80 becomes 0.8, and 0.64 is sent to r_starBrightness and g_moonPower.
        /// </summary>
        private void SetStarBrightnessAndMoonPower()
        {
            float userStarsMoonPower = _observableSettingsData.GetValue<Setting.StarsMoonPower, float>() * PercentageFactor;
            _setter.Set("r_starBrightness", userStarsMoonPower * userStarsMoonPower);
            _setter.Set("g_moonPower", userStarsMoonPower * userStarsMoonPower);
        }

        /// <summary>
        /// One rotation setting feeds two variables. The horizon plate value goes through a
        /// FactorConverter built with 1/360, while the skybox value is sent without a converter.
        /// </summary>
        private void SetHorizonRotation()
        {
            SetRendererSetting<Setting.HorizonRotation, float>("r_horizonPlateRotation", new FactorConverter<Setting.HorizonRotation>(1 / 360f));
            SetRendererSetting<Setting.HorizonRotation>("r_skyboxRotation");
        }

        /// <summary>
        /// A skybox loaded from file takes priority and turns the horizon plate off. Otherwise the
        /// HorizonSource id is looked up among the available textures. A missing id or the
        /// "[Clear]" entry turns the plate off; any other match turns it on and sends that
        /// texture's file name.
        /// </summary>
        private void SetHorizonSourceAndTexture()
        {
            if (TrySetSkybox())
            {
                _setter.Set("r_horizonPlate", false);
                return;
            }

            // SingleOrDefault throws if two available textures share the selected id. It returns
            // null when none match, which the next check handles.
            var horizonTexture = _horizonTexturesProvider.GetAvailableTextures().SingleOrDefault(x => x.Id == _observableSettingsData.GetValue<Setting.HorizonSource, string>());
            if (horizonTexture == null || horizonTexture.Id == "[Clear]")
            {
                _setter.Set("r_horizonPlate", false);
                return;
            }
            _setter.Set("r_horizonPlate", true);
            _setter.Set("r_horizonPlateTexture", horizonTexture.FileName);
        }

        /// <summary>
        /// A skybox counts as loaded from file only when HorizonSource is "[Skybox]" and the
        /// SkyboxFile path exists. The file name variable gets the copied file's name only when the
        /// copy succeeds and is empty otherwise. The return value drives
        /// SetHorizonSourceAndTexture, and the SkyboxFile entry discards it.
        /// </summary>
        private bool TrySetSkybox()
        {
            bool skyBoxActive = _observableSettingsData.GetValue<Setting.HorizonSource, string>() == "[Skybox]";
            string skyBoxFile = _observableSettingsData.GetValue<Setting.SkyboxFile, string>();
            bool skyBoxFromFile = skyBoxActive && _fileSystemProvider.Exists(skyBoxFile);
            string updatedFilePath = string.Empty;
            if (skyBoxFromFile && _fileToRendererCopier.TryCopyFile(skyBoxFile, SettingsFileType.Skybox, out var updatedSkyBoxFile))
            {
                // Only the file name of the copied path is sent, not its directory.
                updatedFilePath = Path.GetFileName(updatedSkyBoxFile);
            }
            _setter.Set("r_skyboxFile", updatedFilePath);
            _setter.Set("r_skyBoxFromFile", skyBoxFromFile);
            return skyBoxFromFile;
        }
        /// <summary>
        /// The correction is 0 whenever normalization is off, whatever brightness value is stored.
        /// </summary>
        private void SetSkyboxNormalizeBrightness()
        {
            float userSkyboxNormalizeBrightness = _observableSettingsData.GetValue<Setting.SkyboxNormalize, bool>()
                ? _observableSettingsData.GetValue<Setting.SkyboxNormalizeBrightness, float>()
                : 0f;
            _setter.Set("r_skyboxBrightnessCorrection", userSkyboxNormalizeBrightness);
        }

        /// <summary>
        /// The aspect ratio is null unless the capture resolution should follow the viewport.
        /// r_captureOriginalRes is true only for WINDOW. r_captureResolution is written as "X Y",
        /// for example "1920 1080", and only when the converter returns a pair. When it returns
        /// null, that variable is left as it was.
        /// </summary>
        private void SetCaptureResolution()
        {
            double? aspectRatio = _observableSettingsData.GetValue<Setting.ScreenshotViewportAspectRatio, bool>()
                ? _viewportInformationProvider.AspectRatio
                : null;

            ScreenshotResolution resolutionSetting = _observableSettingsData.GetValue<Setting.ScreenshotResolution, ScreenshotResolution>();
            uint resolutionX = _observableSettingsData.GetValue<Setting.ScreenshotResolutionX, uint>();
            uint resolutionY = _observableSettingsData.GetValue<Setting.ScreenshotResolutionY, uint>();

            var correctedCaptureResolution = SettingsResolutionConverter.ConvertResolution(resolutionSetting, resolutionX, resolutionY, aspectRatio);
            _setter.Set("r_captureOriginalRes", resolutionSetting == ScreenshotResolution.WINDOW);
            if (correctedCaptureResolution != null)
            {
                _setter.Set("r_captureResolution", $"{correctedCaptureResolution.Item1} {correctedCaptureResolution.Item2}");
            }
        }

        private void SetVrCapturePath()
        {
            // An empty folder falls back to the user's Pictures folder and an empty extension
            // falls back to PNG. The result is a wildcard pattern, for example
            // "...\EltadorVR_*.png".
            string Compose()
            {
                string directory = _observableSettingsData.GetValue<Setting.ScreenshotAutoFolder, string>();
                if (string.IsNullOrEmpty(directory))
                {
                    directory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                }

                var fileExtension = _observableSettingsData.GetValue<Setting.ScreenshotDefaultExtension, string>();
                if (string.IsNullOrEmpty(fileExtension))
                {
                    fileExtension = FileFormat.Png.Extension;
                }

                return Path.Combine(directory, "EltadorVR_*" + @"." + fileExtension);
            }

            // Compose is a local function used only here. The folder and extension fallbacks are
            // applied on every call, so clearing a setting restores its default.
            string captureName = Compose();
            _setter.Set("vr_capturePath", captureName);
        }

        /// <summary>
        /// Without the full feature set, the action is skipped entirely. The stored setting keeps
        /// its value, and no renderer variable is touched.
        /// </summary>
        private void LicenseDependentAction(Action action)
        {
            if (_license.IsFullFeatureSet())
            {
                action();
            }
        }

        /// <summary>
        /// Follows the same copy pattern as the skybox, but sends only the file name and no
        /// separate enable flag. An empty name results when the file is missing or the copy fails.
        /// </summary>
        private void SetCustomLoadingScreen()
        {
            string customLoadingScreen = _observableSettingsData.GetValue<Setting.CustomLoadingScreenFile, string>();
            bool customLoadingScreenFromFile = _fileSystemProvider.Exists(customLoadingScreen);
            string updatedFilePath = string.Empty;
            if (customLoadingScreenFromFile && _fileToRendererCopier.TryCopyFile(customLoadingScreen, SettingsFileType.LoadingScreenBackground, out var updatedCustomLoadingScreen))
            {
                updatedFilePath = Path.GetFileName(updatedCustomLoadingScreen);
            }
            _setter.Set("g_loadingScreenCustom", updatedFilePath);
        }

        /// <summary>
        /// The enable flag follows whether the source file exists, not whether the copy succeeded.
        /// The texture name is empty whenever the copy did not produce a file.
        /// </summary>
        private void SetUiOverlay()
        {
            string uiOverlayFileMySettings = _observableSettingsData.GetValue<Setting.CustomUiOverlayFile, string>();
            bool uiOverlayFromFile = _fileSystemProvider.Exists(uiOverlayFileMySettings);
            string updatedFilePath = string.Empty;
            if (uiOverlayFromFile && _fileToRendererCopier.TryCopyFile(uiOverlayFileMySettings, SettingsFileType.UiOverlay, out var updatedUiOverlayFile))
            {
                updatedFilePath = Path.GetFileName(updatedUiOverlayFile);
            }
            _setter.Set("g_customOverlayTexture", updatedFilePath);
            _setter.Set("g_customOverlay", uiOverlayFromFile);
        }
        /// <summary>
        /// Uses the same pattern as the UI overlay. w_captionIcon reflects the existence of the
        /// source file, and w_captionIconFile holds the copied file name or is empty.
        /// </summary>
        private void SetCaptionIcon()
        {
            string captionIconFileMySettings = _observableSettingsData.GetValue<Setting.CustomIconFile, string>();
            bool captionIconFileFromFile = _fileSystemProvider.Exists(captionIconFileMySettings);
            string updatedFilePath = string.Empty;
            if (captionIconFileFromFile && _fileToRendererCopier.TryCopyFile(captionIconFileMySettings, SettingsFileType.CustomIcon, out var updatedIconFile))
            {
                updatedFilePath = Path.GetFileName(updatedIconFile);
            }
            _setter.Set("w_captionIconFile", updatedFilePath);
            _setter.Set("w_captionIcon", captionIconFileFromFile);
        }

        /// <summary>
        /// Forced to 0 during a panorama capture. Otherwise the percentage is scaled; for example,
        /// 40 becomes 0.4. The capture-state handler calls this, so bloom returns to the stored
        /// value when capture stops.
        /// </summary>
        private void SetBloomIntensity()
        {
            float targetBloomIntensity = _panoramaCaptureState.IsRunning
                ? 0
                : _observableSettingsData.GetValue<Setting.BloomIntensity, float>() * PercentageFactor;
            _setter.Set("r_bloomIntensity", targetBloomIntensity);
        }

        /// <summary>
        /// At most one of the three flags is true. A style other than the three listed sets all of
        /// them false.
        /// </summary>
        private void SetRenderingStyle()
        {
            RenderingStyle rendererRenderingStyle = _observableSettingsData.GetValue<Setting.RenderingStyle, RenderingStyle>();
            _setter.Set("r_lightview", rendererRenderingStyle == RenderingStyle.LIGHT_VIEW);
            _setter.Set("r_polystyrolMode", rendererRenderingStyle == RenderingStyle.POLYSTYROL);
            _setter.Set("r_paperModelMode", rendererRenderingStyle == RenderingStyle.WHITE);
        }

        private void SetHmdState()
        {
            _setter.Set("vr_hmd", _hmdState.IsEnabled);
        }

        /// <summary>
        /// A projection mode override from camera sync wins over the stored ProjectionMode. Camera
        /// parameters for that mode are built from the settings projection and a fresh CameraParams
        /// and applied without a transition. Only then is the projection state updated to that
        /// mode.
        /// </summary>
        private void SetProjectionMode()
        {
            var projectionMode = _cameraSyncParams.GetOverwrittenProjectionMode()
                ?? _observableSettingsData.GetValue<Setting.ProjectionMode, ProjectionModes>();
            var settings = _observableSettingsData.GetSettingsProjection(
                    null)
                .SettingsData;

            var cameraParams = _cameraParamsBuilder.BuildCameraParamsForProjectionMode(projectionMode, settings,
                new EltadorAPI.CameraParams());

            _rendererCameraSetter.Set(cameraParams, CameraTransitionFlags.NONE);

            _cameraProjectionState.SetToProjectionMode(projectionMode);
        }

        /// <summary>
        /// The raw setting value is handed to SetFromSetting without a converter. This overload
        /// serves the bool, numeric and enum-like settings in the map.
        /// </summary>
        private void SetRendererSetting<TSetting>(string cVar) where TSetting : ISingleValueObject
        {
            var setting = _observableSettingsData.GetSetting<TSetting>();
            _setter.SetFromSetting(cVar, setting.Value);
        }

        /// <summary>
        /// Writes only while RtxRaytracing is true; otherwise nothing is sent. RtxRaytracing has no
        /// entry of its own in the map, so changing it alone does not rerun this.
        /// </summary>
        private void SetRtxRendererSetting<TSetting>(string cVar) where TSetting : ISingleValueObject
        {
            if (_observableSettingsData.GetValue<Setting.RtxRaytracing, bool>())
            {
                SetRendererSetting<TSetting>(cVar);
            }
        }

        /// <summary>
        /// Reads the typed value and sends whatever the converter returns.
        /// </summary>
        private void SetRendererSetting<TSetting, TValue>(string rendererSetting, ISingleValueObjectConverter<TSetting, TValue> converter) where TSetting : ISingleValueObject<TValue>
        {
            var settingValue = _observableSettingsData.GetValue<TSetting, TValue>();
            _setter.Set(rendererSetting, converter.Convert(settingValue));
        }

        /// <summary>
        /// Builds a fresh CameraParams with only AutoExposure assigned and sends it without a
        /// transition. The other camera setters below follow the same shape with their own field.
        /// </summary>
        private void SetAutoExposure()
        {
            var autoExposure = _observableSettingsData.GetValue<Setting.AutoExposure, bool>();
            var cameraParams = new EltadorAPI.CameraParams
            {
                AutoExposure = autoExposure
            };
            _rendererCameraSetter.Set(cameraParams, CameraTransitionFlags.NONE);
        }

        /// <summary>
        /// DofFocalPoint is sent as DofDistance without scaling. It is also reapplied when leaving
        /// the video editor.
        /// </summary>
        private void SetDofFocal()
        {
            float dofFocal = _observableSettingsData.GetValue<Setting.DofFocalPoint, float>();
            var cameraParams = new EltadorAPI.CameraParams
            {
                DofDistance = dofFocal
            };
            _rendererCameraSetter.Set(cameraParams, CameraTransitionFlags.NONE);
        }

        /// <summary>
        /// One bool drives both the subsample and upscale automatic variables.
        /// </summary>
        private void SetAutoResolution()
        {
            SetRendererSetting<Setting.AutoResolution>("r_subsampleAutomatic");
            SetRendererSetting<Setting.AutoResolution>("r_upscaleAutomatic");
        }

        /// <summary>
        /// Uses the strength resolved by GetActiveDofStrenght, so HMD and panorama capture override
        /// the user's value.
        /// </summary>
        private void SetDofStrength()
        {
            var cameraParams = new EltadorAPI.CameraParams
            {
                DofAmount = GetActiveDofStrenght()
            };
            _rendererCameraSetter.Set(cameraParams, CameraTransitionFlags.NONE);
        }

        /// <summary>
        /// The user's strength is scaled only when no panorama capture runs and the HMD is off; for
        /// example, 30 becomes 0.3. In every other case the setting's default value is returned
        /// without scaling.
        /// </summary>
        private float GetActiveDofStrenght()
        {
            var dofStrength = _observableSettingsData.GetSetting<Setting.DofStrength>().Value;
            if (!_panoramaCaptureState.IsRunning && !_hmdState.IsEnabled)
            {
                return dofStrength.Value * PercentageFactor;
            }

            return dofStrength.DefaultValue;
        }

        /// <summary>
        /// The percentage converter's result is cast to float before it is stored as Exposure.
        /// </summary>
        private void SetExposureBrightness()
        {
            var converter = new PercentageFactorConverter<Setting.ExposureBrightness>();
            float exposureBrightness = _observableSettingsData.GetValue<Setting.ExposureBrightness, float>();
            var cameraParams = new EltadorAPI.CameraParams
            {
                Exposure = (float)converter.Convert(exposureBrightness)
            };
            _rendererCameraSetter.Set(cameraParams, CameraTransitionFlags.NONE);
        }

        private void SetAutoFocus()
        {
            var autoFocus = _observableSettingsData.GetValue<Setting.DofAutoFocus, bool>();
            var cameraParams = new EltadorAPI.CameraParams
            {
                DofAutoFocus = autoFocus
            };
            _rendererCameraSetter.Set(cameraParams, CameraTransitionFlags.NONE);
        }

        /// <summary>
        /// The resolved field of view is sent in radians together with its type, and no transition
        /// is applied.
        /// </summary>
        private void SetFieldOfView()
        {
            var fieldOfView = GetActiveFieldOfView();

            var cameraParams = new EltadorAPI.CameraParams();
            cameraParams.SetFov((float)fieldOfView.Radians, fieldOfView.Type);

            _rendererCameraSetter.Set(cameraParams, CameraTransitionFlags.NONE);
        }

        /// <summary>
        /// Priority order: the HMD default (vertical), then the camera sync override, then the
        /// stored FieldOfView setting treated as vertical.
        /// </summary>
        private FieldOfView GetActiveFieldOfView()
        {
            if (_hmdState.IsEnabled)
            {
                return new FieldOfView(_defaultFieldOfView, EltadorAPI.FovType.VERTICAL);
            }

            return _cameraSyncParams.OverwrittenFieldOfView ?? new FieldOfView(
                _observableSettingsData.GetValue<Setting.FieldOfView, float>(),
                EltadorAPI.FovType.VERTICAL);
        }

        /// <summary>
        /// The API scope is disposed by the using block. If no settings API can be obtained,
        /// nothing is sent. The command reads "sp_viewSync 1" when the host app syncs to the
        /// renderer and "sp_viewSync 0" otherwise.
        /// </summary>
        private void UpdateViewSyncState()
        {
            using (var scope = _eltadorInstance.BeginApiScope())
            {
                if (scope.TryGetSettingsApi(out var settingsApi))
                {
                    settingsApi.ExecuteConsoleCommand(
                        $"{"sp_viewSync"} { (_cameraSyncState.SyncHostAppToEltador ? 1 : 0) }",
                        false);
                }
            }
        }

        /// <summary>
        /// The angle becomes a unit direction in the horizontal plane with a zero middle component.
        /// For example, 0 degrees gives "1, 0, 0", and 90 degrees gives roughly "0, 0, 1", because
        /// the cosine is only near zero in float.
        /// </summary>
        private void SetWindDirectionAngle()
        {
            double windAngleRadians = Calculator.DegreeToRadian(_observableSettingsData.GetValue<Setting.WindDirectionAngle, float>());
            _setter.Set("g_windDirection", $"{(float)Math.Cos(windAngleRadians)}, 0, {(float)Math.Sin(windAngleRadians)}");
        }

        /// <summary>
        /// Runs the action for each given type. Types with no entry leave the action null, so the
        /// null-conditional invoke skips them without error.
        /// </summary>
        public void ApplySettings(ISet<Type> settingGroup)
        {
            foreach (var t in settingGroup)
            {
                _rendererSettingsMappingActions.TryGetValue(t, out var settingMapping);
                settingMapping?.Invoke();
            }
        }
    }
}
