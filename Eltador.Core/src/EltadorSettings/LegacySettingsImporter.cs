/*
 * Builds a fresh SettingsData from a legacy settings file: the settings provider parses the file,
 * and each legacy value is wrapped in its typed Setting and added with one Set call. Most values
 * are copied one to one. A few are derived: the projection mode from a boolean, the horizon source
 * and rotation from a plate name matched against the available textures and from the skybox flag,
 * and the branding values, which depend on the licence check. Where one type is set twice, the
 * order of the calls decides the result. Besides its three injected services the importer holds no
 * state, so each Import call is independent of any earlier one.
 */
using System.Linq;
using Eltador.BasicTypes;
using Eltador.EltadorSettings.Legacy;
using Eltador.License;

namespace Eltador.EltadorSettings
{
    /// <summary>
    /// Maps the values read from a legacy settings file onto a new SettingsData, one Set call per
    /// setting type.
    /// </summary>
    public class LegacySettingsImporter : ILegacySettingsImporter
    {
        /// <summary>
        /// Import does not compare filePath with this extension; the path is passed to the settings
        /// provider as given.
        /// </summary>
        public const string LegacySettingsFileExtension = ".xml";
        
        /// <summary>
        /// Supplies the textures that the legacy horizon plate name is matched against by file
        /// name.
        /// </summary>
        private readonly IHorizonTexturesProvider _horizonTexturesProvider;
        /// <summary>
        /// Import consults this once per call to decide whether branding values come from the
        /// legacy file or keep their defaults.
        /// </summary>
        private readonly IEltadorLicense _license;
        /// <summary>
        /// Parses the legacy file; every value Import copies comes from the object this returns.
        /// </summary>
        private readonly ISettingsProvider _settingsProvider;

        /// <summary>
        /// The services are stored as given, with no checks, and are used only inside Import.
        /// </summary>
        public LegacySettingsImporter(IHorizonTexturesProvider horizonTexturesProvider, IEltadorLicense license, ISettingsProvider settingsProvider)
        {
            _horizonTexturesProvider = horizonTexturesProvider;
            _license = license;
            _settingsProvider = settingsProvider;
        }

        /// <summary>
        /// Each call starts from an empty SettingsData and merges nothing from existing settings,
        /// so a type that this method never sets is simply absent from the result.
        /// </summary>
        public SettingsData Import(string filePath)
        {
            // Missing or malformed files are handled entirely by the provider; Import adds no
            // handling, so an exception thrown here leaves the caller with no result at all.
            var legacySettingsData = _settingsProvider.Read(filePath);

            // Target object; each Set call below adds one typed setting to it.
            var current = new SettingsData();

            // Straight copies: each wrapper takes the legacy field unchanged, with no conversion
            // or range check at this point.
            current.Set(new Setting.ShowOnScreenHelp{ Value = legacySettingsData.ShowOnScreenHelp });
            current.Set(new Setting.MaterialSelection { Value = legacySettingsData.MaterialSelection });
            current.Set(new Setting.DofFocalPoint { Value = legacySettingsData.DofFocalPoint });
            current.Set(new Setting.FieldOfView { Value = legacySettingsData.FieldOfView });
            current.Set(new Setting.StereoMode { Value = legacySettingsData.StereoMode });
            current.Set(new Setting.GrassRendering { Value = legacySettingsData.GrassRendering });
            current.Set(new Setting.RenderingStyle { Value = legacySettingsData.RenderingStyle });

            // ProjectionMode is only set when the legacy flag is on. Otherwise this import does
            // not set it at all.
            if (legacySettingsData.TwoPointPrespectiveEnabled)
            {
                // The mode is fixed to TWO_POINT, because the legacy data offers only this one
                // boolean for projection.
                current.Set(new Setting.ProjectionMode {Value = ProjectionModes.TWO_POINT});
            }

            current.Set(new Setting.ReplaceRpc {Value = legacySettingsData.ReplaceRpc});
            current.Set(new Setting.CloudDensity {Value = legacySettingsData.CloudDensity});
            current.Set(new Setting.SunPower {Value = legacySettingsData.SunPower});
            current.Set(new Setting.DofAutoFocus {Value = legacySettingsData.DofAutofocus});
            current.Set(new Setting.DofStrength {Value = legacySettingsData.DofStrength});
            // SkyboxFile is copied whatever SkyboxFromFile holds; only the horizon source and
            // rotation below depend on that flag.
            current.Set(new Setting.SkyboxFile {Value = legacySettingsData.SkyboxFile});
            current.Set(new Setting.SkyboxUseSunSpot {Value = legacySettingsData.SkyboxUseSunSpot});
            current.Set(new Setting.SkyboxNormalize { Value = legacySettingsData.SkyboxNormalize });
            current.Set(new Setting.SkyboxNormalizeBrightness { Value = legacySettingsData.SkyboxNormalizeBrightness });

            // If more than one texture file name ends with HorizonPlate, the shortest, the one named
            // exactly so, is used.
            var texture = _horizonTexturesProvider.GetAvailableTextures().Where(x => x.FileName.EndsWith(legacySettingsData.HorizonPlate)).OrderBy(x => x.FileName.Length).FirstOrDefault();

            // A plate with no matching texture and the literal "Clear" are both imported as
            // "[Clear]", and no HorizonRotation is set in that case.
            if (texture == null || legacySettingsData.HorizonPlate == "Clear")
            {
                // The literal "[Clear]" goes into the same setting that otherwise holds a texture
                // Id.
                current.Set(new Setting.HorizonSource { Value = "[Clear]" });
            }
            else
            {
                // The texture's Id, not its file name, is stored. Example: for plate "Dusk" with
                // files "Dusk" (4 characters) and "AutumnDusk" (10), ordering by length picks
                // "Dusk".
                current.Set(new Setting.HorizonSource { Value = texture.Id });
                // The plate rotation is carried over only together with a matched texture.
                current.Set(new Setting.HorizonRotation { Value = legacySettingsData.HorizonPlateRotation });
            }

            // This block runs after the plate block, so when SkyboxFromFile is true, "[Skybox]"
            // and SkyboxRotation are the last values set for HorizonSource and HorizonRotation.
            if (legacySettingsData.SkyboxFromFile)
            {
                // Example: with a matching plate and SkyboxFromFile true, HorizonSource is set
                // first to the texture Id and then to "[Skybox]", and HorizonRotation first to
                // HorizonPlateRotation and then to SkyboxRotation.
                current.Set(new Setting.HorizonSource {Value = "[Skybox]"});
                current.Set(new Setting.HorizonRotation {Value = legacySettingsData.SkyboxRotation});
            }

            current.Set(new Setting.RenderSoundSources { Value = legacySettingsData.RenderSoundSources });

            // Width, height and viewport aspect ratio are copied independently; this method does
            // not reconcile them with each other.
            current.Set(new Setting.ScreenshotResolutionX { Value = legacySettingsData.ScreenshotResolutionX });
            current.Set(new Setting.ScreenshotResolutionY { Value = legacySettingsData.ScreenshotResolutionY });
            current.Set(new Setting.ScreenshotViewportAspectRatio { Value = legacySettingsData.ScreenshotViewportAspectRatio });
            current.Set(new Setting.ScreenshotAutoFileNameEnabled { Value = legacySettingsData.ScreenshotAutoFileNameEnabled });
            current.Set(new Setting.ScreenshotDefaultExtension { Value = legacySettingsData.ScreenshotDefaultExtension });
            current.Set(new Setting.ScreenshotDepthRange { Value = legacySettingsData.ScreenshotDepthRange });
            current.Set(new Setting.ScreenshotResolution { Value = legacySettingsData.ScreenshotResolution });
            current.Set(new Setting.ScreenshotAutoFolder { Value = legacySettingsData.ScreenshotAutoFolder });
            // The legacy hot key is stored as two parts, the modifier keys and the plain key, and
            // each part maps to its own setting.
            current.Set(new Setting.ScreenshotHotKeyModifierKeys { Value = legacySettingsData.ScreenshotHotKey_ModifierKeys });
            current.Set(new Setting.ScreenshotHotKeyPureKey { Value = legacySettingsData.ScreenshotHotKey_PureKey });

            // Recording and export values, copied as read.
            current.Set(new Setting.ExportBackgroundMask { Value = legacySettingsData.ExportBackgroundMask });
            current.Set(new Setting.RecordBitrateMode { Value = legacySettingsData.RecordBitrateMode });
            current.Set(new Setting.FramesPerSecond { Value = legacySettingsData.FramesPerSecond });

            current.Set(new Setting.PanoramaResolution { Value = legacySettingsData.PanoramaResolution });

            // Image and post-processing values, copied as read with no clamping here.
            current.Set(new Setting.TonemapHighlights { Value = legacySettingsData.TonemapHighlights });
            current.Set(new Setting.TonemapShadows { Value = legacySettingsData.TonemapShadows });
            current.Set(new Setting.ColorTemperature { Value = legacySettingsData.ColorTemperature });
            current.Set(new Setting.MouseSmoothing { Value = legacySettingsData.MouseSmoothing });
            current.Set(new Setting.OutlineThickness { Value = legacySettingsData.OutlineThickness });
            current.Set(new Setting.BloomIntensity { Value = legacySettingsData.BloomIntensity });
            current.Set(new Setting.AmbientAmount { Value = legacySettingsData.AmbientAmount });
            current.Set(new Setting.LensflareIntensity { Value = legacySettingsData.LensflareIntensity });
            current.Set(new Setting.VignetteIntensity { Value = legacySettingsData.VignetteIntensity });
            current.Set(new Setting.GodraysDensity { Value = legacySettingsData.GodraysDensity });
            current.Set(new Setting.FogHeight { Value = legacySettingsData.FogHeight });
            current.Set(new Setting.AutoContrast { Value = legacySettingsData.AutoContrast });

            current.Set(new Setting.PolystyrolTransmission { Value = legacySettingsData.PolystyrolTransmission});
            current.Set(new Setting.MotionBlur { Value = legacySettingsData.MotionBlur });
            current.Set(new Setting.Saturation { Value = legacySettingsData.Saturation });
            // Input settings: speed multipliers and inversion flags are taken over unchanged.
            current.Set(new Setting.MouseSpeedMultiplier { Value = legacySettingsData.MouseSpeedMultiplier });
            current.Set(new Setting.CameraMovementSmoothing { Value = legacySettingsData.CameraMovementSmoothing });
            current.Set(new Setting.ChromaticAberration { Value = legacySettingsData.ChromaticAberration });
            current.Set(new Setting.MoveSpeedMultiplier { Value = legacySettingsData.MoveSpeedMultiplier });
            current.Set(new Setting.MouseInvertX { Value = legacySettingsData.MouseInvertX });
            current.Set(new Setting.MouseInvertY { Value = legacySettingsData.MouseInvertY });
            current.Set(new Setting.GamepadInvertY { Value = legacySettingsData.GamepadInvertY });
            current.Set(new Setting.LightViewAuto { Value = legacySettingsData.LightViewAuto });
            // The minimum and maximum are copied separately from LightViewAuto, so both are kept
            // whether or not automatic mode is on.
            current.Set(new Setting.LightViewMinimum { Value = legacySettingsData.LightViewMinimum });
            current.Set(new Setting.LightViewMaximum { Value = legacySettingsData.LightViewMaximum });
            current.Set(new Setting.AutoExposure { Value = legacySettingsData.AutoExposure });

            // Sky, cloud and spectator values follow the same one-to-one pattern as above.
            current.Set(new Setting.ExposureBrightness { Value = legacySettingsData.ExposureBrightness });
            current.Set(new Setting.CloudCirrusAmount { Value = legacySettingsData.CloudCirrusAmount });
            current.Set(new Setting.CloudVariety { Value = legacySettingsData.CloudVariety });
            current.Set(new Setting.CloudX { Value = legacySettingsData.CloudX });
            current.Set(new Setting.CloudY { Value = legacySettingsData.CloudY });
            current.Set(new Setting.CloudContrails { Value = legacySettingsData.CloudContrails });
            current.Set(new Setting.StarsMoonPower { Value = legacySettingsData.StarsMoonPower });
            current.Set(new Setting.ShadowSharpness { Value = legacySettingsData.ShadowSharpness });
            current.Set(new Setting.MoonSize { Value = legacySettingsData.MoonSize });
            current.Set(new Setting.SpectatorHeight { Value = legacySettingsData.SpectatorHeight });
            current.Set(new Setting.SpectatorWidth { Value = legacySettingsData.SpectatorWidth });
            current.Set(new Setting.LightBrightness { Value = legacySettingsData.LightBrightness });
            // These branding defaults are set before the licence check, so an import without a
            // full licence still writes each of these settings, with empty paths, caption off and
            // anchor 7.
            current.Set(new Setting.CustomLoadingScreenFile { Value = string.Empty });
            current.Set(new Setting.CustomUiOverlayFile { Value = string.Empty });
            current.Set(new Setting.CustomUiOverlayAnchor { Value = 7 });
            current.Set(new Setting.CustomIconFile { Value = string.Empty });
            current.Set(new Setting.CustomWindowCaptionEnabled { Value = false });
            current.Set(new Setting.CustomWindowCaption { Value = string.Empty });
            
            // Only with a full licence are branding values taken from the legacy file. Each file
            // path is copied only when its matching Enabled flag is true and otherwise stays
            // empty. The anchor and caption fields are copied regardless of their flags.
            if (_license.IsFullValid())
            {
                // Example: with a full licence but CustomLoadingScreenEnabled false, the file
                // stays the empty default set above, even if the legacy data names a path.
                if (legacySettingsData.CustomLoadingScreenEnabled)
                {
                    current.Set(new Setting.CustomLoadingScreenFile {Value = legacySettingsData.CustomLoadingScreenFile});
                }
                if(legacySettingsData.CustomUiOverlayEnabled)
                {
                    current.Set(new Setting.CustomUiOverlayFile {Value = legacySettingsData.CustomUiOverlayFile});
                }
                // Replaces the default anchor with the legacy value whenever the licence is full.
                current.Set(new Setting.CustomUiOverlayAnchor {Value = legacySettingsData.CustomUiOverlayAnchor});
                if(legacySettingsData.CustomIconEnabled)
                {
                    current.Set(new Setting.CustomIconFile {Value = legacySettingsData.CustomIconFile});
                }
                // Unlike the file Enabled flags, which only gate the copy and are not stored, this
                // flag becomes a setting of its own.
                current.Set(new Setting.CustomWindowCaptionEnabled { Value = legacySettingsData.CustomWindowCaptionEnabled});
                current.Set(new Setting.CustomWindowCaption { Value = legacySettingsData.CustomWindowCaption});
            }

            // These last three are set outside the licence block and are copied for every import.
            current.Set(new Setting.RenderQuality { Value = legacySettingsData.RenderQuality });
            current.Set(new Setting.AutoResolution { Value = legacySettingsData.AutoResolution });
            current.Set(new Setting.WhiteBackground { Value = legacySettingsData.WhiteBackground });

            // The importer keeps no reference to the returned object; the caller owns it.
            return current;
        }
    }
}
