using Eltador.BasicTypes;


namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Data transfer object for Eltadors settings
	/// </summary>
	public partial class SettingsData
	{
		#region Rendering settings

		/// <summary>
		///     Show on screen help.
		/// </summary>
		public bool ShowOnScreenHelp = true;

		/// <summary>
		///     The material selection.
		/// </summary>
		public MaterialSelection MaterialSelection;

		/// <summary>
		///     The current stereo mode.
		/// </summary>
		public StereoMode StereoMode;

		/// <summary>
		///     The currently used rendering style.
		/// </summary>
		public RenderingStyle RenderingStyle;

		/// <summary>
		///     Showing two point prespective.
		/// </summary>
		public bool TwoPointPrespectiveEnabled;

		/// <summary>
		///     The depth of field strength.
		/// </summary>
		public float DofStrength;

		/// <summary>
		///     The focal point.
		/// </summary>
		public float DofFocalPoint = 2.0f;

		/// <summary>
		///     The fov.
		/// </summary>
		public float FieldOfView = 90.0f;

		/// <summary>
		///     Has grass rendering enabled?.
		/// </summary>
		public bool GrassRendering = true;

		/// <summary>
		///     A value indicating whether RPC content is replaced.
		/// </summary>
		public bool ReplaceRpc = true;

		/// <summary>
		///     The cloud density.
		/// </summary>
		public float CloudDensity = 50.0f;

		/// <summary>
		///     The sun power.
		/// </summary>
		public float SunPower = 100.0f;

		/// <summary>
		///     A value indicating whether drof autoffocus is used.
		/// </summary>
		public bool DofAutofocus = true;

		/// <summary>
		///     The skybox file name.
		/// </summary>
		public string SkyboxFile = string.Empty;

		/// <summary>
		///     The skybox file content.
		/// </summary>
		public byte[] SkyboxFileContent;

		/// <summary>
		///     Skybox from file?.
		/// </summary>
		public bool SkyboxFromFile;

		/// <summary>
		///     Are we using the sun spot?.
		/// </summary>
		public bool SkyboxUseSunSpot;

		/// <summary>
		///     Normalize skybox?.
		/// </summary>
		public bool SkyboxNormalize = true;

		/// <summary>
		///     Normalize skybox brightness?.
		/// </summary>
		public float SkyboxNormalizeBrightness = 2000.0f;

		/// <summary>
		///     Render sound sources.
		/// </summary>
		public bool RenderSoundSources = true;

		/// <summary>
		///     The x screenshot resolution.
		/// </summary>
		public uint ScreenshotResolutionX = 1920;

		/// <summary>
		///     The y screenshot resolution.
		/// </summary>
		public uint ScreenshotResolutionY = 1080;

		/// <summary>
		///     The default screenshot extension.
		/// </summary>
		public string ScreenshotDefaultExtension = @"png";

		/// <summary>
		///     A value indicating whether the viewport aspect ratio is used when doing screenshots.
		/// </summary>
		public bool ScreenshotViewportAspectRatio;

		/// <summary>
		///     A value indicating whether automatic file naming is enabled
		/// </summary>
		public bool ScreenshotAutoFileNameEnabled;

		/// <summary>
		///     The screenshot resolution.
		/// </summary>
		public ScreenshotResolution ScreenshotResolution;

		/// <summary>
		///     The screenshot raw depth range.
		/// </summary>
		public float ScreenshotDepthRange = 20.0f;

		/// <summary>
		///     The directory in which the automatically named screenshots are saved in
		/// </summary>
		public string ScreenshotAutoFolder = string.Empty;

		/// <summary>
		///     The screenshot hotkey modifier keys.
		/// </summary>
		public int ScreenshotHotKey_ModifierKeys = 0x4;

		/// <summary>
		///     The screenshot hotkey key.
		/// </summary>
		public int ScreenshotHotKey_PureKey = 0x7A;

		/// <summary>
		///     The bitrate mode when recording.
		/// </summary>
		public BitrateMode RecordBitrateMode = BitrateMode.MAXIMUM;

		/// <summary>
		///     The frames per second when recording.
		/// </summary>
		public FramesPerSecond FramesPerSecond = FramesPerSecond._30;

		/// <summary>
		///     The export background mask.
		/// </summary>
		public bool ExportBackgroundMask;

		/// <summary>
		///     The outline thickness.
		/// </summary>
		public float OutlineThickness;

		/// <summary>
		///     Resolution of the panorama.
		/// </summary>
		public PanoramaResolution PanoramaResolution = PanoramaResolution._2048;

		/// <summary>
		///     The skybox rotation.
		/// </summary>
		public float SkyboxRotation;

		/// <summary>
		///     The contrast.
		/// </summary>
		public float Contrast = 100.0f;

		/// <summary>
		///     The color temperature.
		/// </summary>
		public float ColorTemperature = 6600.0f;

		/// <summary>
		///     The auto contrast.
		/// </summary>
		public bool AutoContrast;

		/// <summary>
		///     The camera movement smoothing.
		/// </summary>
		public float CameraMovementSmoothing;

		/// <summary>
		///     The mouse smoothing.
		/// </summary>
		public float MouseSmoothing = 1.5f;

		/// <summary>
		///     The bloom intensity.
		/// </summary>
		public float BloomIntensity = 15.0f;

		/// <summary>
		///     The ambient amount.
		/// </summary>
		public float AmbientAmount = 50.0f;

		/// <summary>
		///     The lensflare intensity.
		/// </summary>
		public float LensflareIntensity = 50.0f;

		/// <summary>
		///     The vignette intensity.
		/// </summary>
		public float VignetteIntensity = 30.0f;

		/// <summary>
		///     The godrays density.
		/// </summary>
		public float GodraysDensity = 20.0f;

		/// <summary>
		///     The polystyrol transmission.
		/// </summary>
		public float PolystyrolTransmission = 50.0f;

		/// <summary>
		///     The motion blur.
		/// </summary>
		public float MotionBlur = 50.0f;

		/// <summary>
		///     The saturation.
		/// </summary>
		public float Saturation = 100.0f;

		/// <summary>
		///     The mouse invert x.
		/// </summary>
		public bool MouseInvertX;

		/// <summary>
		///     The mouse invert y.
		/// </summary>
		public bool MouseInvertY;

		/// <summary>
		///     The gamepad invert y.
		/// </summary>
		public bool GamepadInvertY;

		/// <summary>
		///     The mouse speed multiplier.
		/// </summary>
		public float MouseSpeedMultiplier = 1.0f;

		/// <summary>
		///     The chromatic aberration.
		/// </summary>
		public float ChromaticAberration = 0.25f;

		/// <summary>
		///     The move speed multiplier.
		/// </summary>
		public float MoveSpeedMultiplier = 1.0f;

		/// <summary>
		///     The space mouse invert.
		/// </summary>
		public bool SpaceMouseInvert = true;

		/// <summary>
		///     The light view auto.
		/// </summary>
		public bool LightViewAuto = true;

		/// <summary>
		///     The light view minimum.
		/// </summary>
		public float LightViewMinimum = 500.0f;

		/// <summary>
		///     The light view maximum.
		/// </summary>
		public float LightViewMaximum = 90000.0f;

		/// <summary>
		///     The auto exposure.
		/// </summary>
		public bool AutoExposure = true;

		/// <summary>
		///     The exposure brightness.
		/// </summary>
		public float ExposureBrightness = 50.0f;

		/// <summary>
		///     The cloud cirrus amount.
		/// </summary>
		public float CloudCirrusAmount = 50.0f;

		/// <summary>
		///     The cloud variety.
		/// </summary>
		public float CloudVariety = 100.0f;

		/// <summary>
		///     The cloud x.
		/// </summary>
		public float CloudX = 5000.0f;

		/// <summary>
		///     The cloud y.
		/// </summary>
		public float CloudY = 5000.0f;

		/// <summary>
		///     The cloud contrails.
		/// </summary>
		public int CloudContrails = 2;

		/// <summary>
		///     The stars moon power.
		/// </summary>
		public float StarsMoonPower = 100.0f;

		/// <summary>
		///     The moon size.
		/// </summary>
		public float MoonSize = 100.0f;

		/// <summary>
		///     The spectator height.
		/// </summary>
		public float SpectatorHeight = 1.68f;

		/// <summary>
		///     The light brightness.
		/// </summary>
		public float LightBrightness = 100.0f;
		
		/// <summary>
		///     The horizon plate.
		/// </summary>
		public string HorizonPlate = "-1";

		/// <summary>
		///     The horizon plate rotation.
		/// </summary>
		public float HorizonPlateRotation;

		/// <summary>
		///     The render quality.
		/// </summary>
		public RenderQuality RenderQuality = RenderQuality.HIGH;

		/// <summary>
		///     The auto resolution.
		/// </summary>
		public bool AutoResolution = true;

		/// <summary>
		///     A value indicate whether the custom loading screen is being used
		/// </summary>
		public bool CustomLoadingScreenEnabled;

		/// <summary>
		///     The file name of the custom loading screen
		/// </summary>
		public string CustomLoadingScreenFile = string.Empty;

		/// <summary>
		///     Contains the picture of the custom loading screen
		/// </summary>
		public byte[] CustomLoadingScreenFileContent;

		/// <summary>
		///     A value indicating that a custom overlay is used
		/// </summary>
		public bool CustomUiOverlayEnabled;

		/// <summary>
		///     Denotes the image for the ui overlay
		/// </summary>
		public string CustomUiOverlayFile = string.Empty;

		/// <summary>
		///     Denotes the anchors (x, y) for the custom ui overlay
		/// </summary>
		public int CustomUiOverlayAnchor = 7;

		/// <summary>
		///     Denotes the content of the image for the ui overlay
		/// </summary>
		public byte[] CustomUiOverlayFileContent;

		/// <summary>
		///     A value indicating that a custom window caption is used
		/// </summary>
		public bool CustomWindowCaptionEnabled;

		/// <summary>
		///     Denotes the custom window caption
		/// </summary>
		public string CustomWindowCaption = string.Empty;

		/// <summary>
		///     A value indicating that a custom icon is used
		/// </summary>
		public bool CustomIconEnabled;

		/// <summary>
		///     Denotes the file for the icon
		/// </summary>
		public string CustomIconFile = string.Empty;

		/// <summary>
		///     Denotes the content of the file of the custom icon
		/// </summary>
		public byte[] CustomIconFileContent;

		/// <summary>
		///     A value indicating that a white background should be used
		/// </summary>
		public bool WhiteBackground;

		#endregion


		#region Convenience properties

		/// <summary>
		///     Gets the default settings
		/// </summary>
		public static SettingsData DefaultSettings { get; } = new SettingsData();

		#endregion
	}
}
