/*
 * Holds every legacy setting as a public DataContract field, serialized under
 * SettingsManager.Namespace. Fields without initializers start at CLR defaults (false, 0, null,
 * the first enum value), while the DefaultFields region sets explicit starting values. The field
 * names double as the XML element names that SettingsConverter rewrites, such as RenderQuality,
 * StereoMode, RenderingStyle and OutlineThickness. Renaming a field therefore breaks those
 * migration steps.
 */
using Eltador.BasicTypes;
using System.Runtime.Serialization;

namespace Eltador.EltadorSettings.Legacy
{
  /// <summary>
  /// Data storage class for settings.
  /// </summary>
  [DataContract(Namespace = SettingsManager.Namespace)]
  public class SettingsData
  {
    #region Properties
    /// <summary>
    /// Default settings.
    /// </summary>
    public static SettingsData DefaultSettings { get; } = new SettingsData();
    #endregion

    #region Fields
    // General members.
    [DataMember] public MaterialSelection MaterialSelection;
    /// <summary>
    /// Migration step 5 writes enum names such as NONE or DUAL_RENDERING_FULL_WIDTH into this
    /// element.
    /// </summary>
    [DataMember] public StereoMode StereoMode;
    /// <summary>
    /// Migration step 9 writes LIGHT_VIEW, POLYSTYROL, WHITE or NONE here, derived from three older
    /// flag elements.
    /// </summary>
    [DataMember] public RenderingStyle RenderingStyle;
    [DataMember] public bool TwoPointPrespectiveEnabled;
    [DataMember] public float DofStrength;

    // Skybox members.
    [DataMember] public System.Byte[] SkyboxFileContent;
    /// <summary>
    /// Together with SkyboxFile and SkyboxFileContent this forms a flag, path and bytes triple.
    /// SettingsSanitizer clears the flag when no bytes can be obtained.
    /// </summary>
    [DataMember] public bool SkyboxFromFile;
    [DataMember] public bool SkyboxUseSunSpot;

    // Screenshot members.
    [DataMember] public bool ScreenshotViewportAspectRatio;
    [DataMember] public bool ScreenshotAutoFileNameEnabled;
    [DataMember] public bool ScreenshotShowSafeFrameIndicator;
    [DataMember] public bool ExportBackgroundMask;
    [DataMember] public float TonemapHighlights;
    [DataMember] public float TonemapShadows;

    /// <summary>
    /// Migration step 3 sets this to 0 when the older paper model mode was disabled.
    /// </summary>
    [DataMember] public float OutlineThickness;
    [DataMember] public float SkyboxRotation;
    [DataMember] public bool AutoContrast;
    [DataMember] public float CameraMovementSmoothing;

    [DataMember] public bool MouseInvertX;
    [DataMember] public bool MouseInvertY;
    [DataMember] public bool GamepadInvertY;

    /// <summary>
    /// Values from before migration step 8 were multiplied by 3.6 on upgrade.
    /// </summary>
    [DataMember] public float HorizonPlateRotation;
    /// <summary>
    /// Each Custom* setting is a flag, a file path and cached file bytes, checked together by
    /// SettingsSanitizer.
    /// </summary>
    [DataMember] public bool CustomLoadingScreenEnabled;
    [DataMember] public System.Byte[] CustomLoadingScreenFileContent;
    [DataMember] public bool CustomUiOverlayEnabled;
    [DataMember] public System.Byte[] CustomUiOverlayFileContent;
    [DataMember] public bool CustomWindowCaptionEnabled;
    [DataMember] public bool CustomIconEnabled;
    [DataMember] public System.Byte[] CustomIconFileContent;
    [DataMember] public bool WhiteBackground;
    [DataMember] public bool DisplayHiddenUi;
    #endregion
    #region DefaultFields
    // General members.
    [DataMember] public bool ShowOnScreenHelp = true;
    [DataMember] public float DofFocalPoint = 2f;
    [DataMember] public float FieldOfView = 90f;
    [DataMember] public bool GrassRendering = true;
    [DataMember] public bool ReplaceRpc = true;
    [DataMember] public float CloudDensity = 50f;
    [DataMember] public float SunPower = 80f;
    [DataMember] public bool DofAutofocus = true;

    // Skybox members.
    [DataMember] public string SkyboxFile = string.Empty;
    [DataMember] public bool SkyboxNormalize = true;
    [DataMember] public float SkyboxNormalizeBrightness = 2000f;

    [DataMember] public bool RenderSoundSources = true;
    /// <summary>
    /// 1920×1080 matches the size SettingsResolutionConverter gives for the FULL_HD default below.
    /// Migration step 10 writes 3840×2160 here for old 4K settings.
    /// </summary>
    [DataMember] public uint ScreenshotResolutionX = 1920;
    [DataMember] public uint ScreenshotResolutionY = 1080;
    [DataMember] public string ScreenshotDefaultExtension = "png";
    [DataMember] public float ScreenshotDepthRange = 20.0f; // Maximum Distance to show physical sky or default orb
    [DataMember] public ScreenshotResolution ScreenshotResolution = ScreenshotResolution.FULL_HD;
    [DataMember] public string ScreenshotAutoFolder = string.Empty;
    [DataMember] public int ScreenshotHotKey_ModifierKeys = 0x4;
    [DataMember] public int ScreenshotHotKey_PureKey = 0x7a;     // VK_F11
    /// <summary>
    /// Enum settings such as this are passed to the converters as numeric text through
    /// ToString("D"), not as names.
    /// </summary>
    [DataMember] public BitrateMode RecordBitrateMode = BitrateMode.MAXIMUM;
    [DataMember] public FramesPerSecond FramesPerSecond = FramesPerSecond._30;
    /// <summary>
    /// PanoramaResolutionConverter turns _4096 into the text "4096".
    /// </summary>
    [DataMember] public PanoramaResolution PanoramaResolution = PanoramaResolution._4096;

    [DataMember] public float ColorTemperature = 6600.0f;
    [DataMember] public float MouseSmoothing = 1.5f;

    [DataMember] public float BloomIntensity = 15f;
    [DataMember] public float AmbientAmount = 50f;
    [DataMember] public float LensflareIntensity = 50f;
    [DataMember] public float VignetteIntensity = 30f;
    [DataMember] public float GodraysDensity = 10f;
    [DataMember] public float FogHeight = 70f;
    [DataMember] public float PolystyrolTransmission = 50f;
    /// <summary>
    /// On the same scale that migration step 7 uses, where the old checkbox "on" became 100.0.
    /// </summary>
    [DataMember] public float MotionBlur = 50f;

    [DataMember] public float Saturation = 100f;
    [DataMember] public float MouseSpeedMultiplier = 1f;
    [DataMember] public float ChromaticAberration = 0.25f;
    [DataMember] public float MoveSpeedMultiplier = 1f;
    [DataMember] public bool SpaceMouseInvert = true;
    [DataMember] public bool LightViewAuto = true;
    [DataMember] public float LightViewMinimum = 500.0f;
    [DataMember] public float LightViewMaximum = 90000.0f;
    [DataMember] public bool AutoExposure = true;
    [DataMember] public float ExposureBrightness = 50;
    [DataMember] public float CloudCirrusAmount = 50;
    [DataMember] public float CloudVariety = 100;
    [DataMember] public float CloudX = 5000;
    [DataMember] public float CloudY = 5000;
    [DataMember] public int CloudContrails = 2; // 0 .. NONE, 1 .. LIGHT, 2 .. NORMAL
    [DataMember] public float StarsMoonPower = 100.0f;
    [DataMember] public float ShadowSharpness = 50.0f;
    [DataMember] public float MoonSize = 100.0f;
    [DataMember] public float SpectatorHeight = 1.68f;
    [DataMember] public float SpectatorWidth = 0.50f;
    [DataMember] public float LightBrightness = 100f;

    [DataMember] public string HorizonPlate = "whiteGround.png";
    [DataMember] public string CustomLoadingScreenFile = string.Empty;
    [DataMember] public string CustomUiOverlayFile = string.Empty;
    [DataMember] public int CustomUiOverlayAnchor = 7; // NE|NW
    [DataMember] public string CustomWindowCaption = string.Empty;
    [DataMember] public string CustomIconFile = string.Empty;

    /// <summary>
    /// Files from before migration step 2 get a value derived from their convergence frame count
    /// instead of this default.
    /// </summary>
    [DataMember] public RenderQuality RenderQuality = RenderQuality.HIGH;
    [DataMember] public bool AutoResolution = true;
    #endregion
  }
}
