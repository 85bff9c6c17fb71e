/*
 * Declares the configuration data passed to the renderer API: a catalog of renderer setting names,
 * a project's geographic location and the startup parameters.
 * RendererSettingsCommandHelper.ParseAsCommand joins a setting name and a value into a "name
 * value" command string. StartupParameters keeps such strings in PreInitCommands. It works out
 * StartWithRtxEnabled and StartWithDlssEnabled on every read by searching that list for the exact
 * command that sets the matching setting to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Renderer settings from Eltador, add more if needed
    /// </summary>
    public class RendererSettings
    {
        /// <summary>
        /// Each constant's string is the setting name written into a command, so editing a string
        /// changes which setting is addressed, while renaming a constant does not. These are const
        /// fields, so their values are compiled into calling assemblies, and a changed string only
        /// reaches those callers once they are rebuilt.
        /// </summary>
        public const string CaptionString = "w_captionString";
        public const string LoadingScreenCustom = "g_loadingScreenCustom";

        public const string LightViewScaleMin = "r_lightViewScaleMin";
        public const string LightViewScaleMax = "r_lightViewScaleMax";

        public const string SkyboxRotation = "r_skyboxRotation";
        public const string SkyboxUseSunSpot = "r_skyBoxUseSunSpot";

        public const string MouseSpeedMultiplier = "sp_mouseSpeedMultiplier";

        public const string MouseInvertX = "i_mouseInvertX";
        /// <summary>
        /// Capitals differ between neighbouring names, as in i_mouseInvertX and i_MouseInvertY.
        /// ParseAsCommand copies the text verbatim, so the exact spelling is what goes into a
        /// command.
        /// </summary>
        public const string MouseInvertY = "i_MouseInvertY";
        public const string GamePadInvertY = "i_gamepadInvertY";

        public const string MoveSpeedMultiplier = "sp_moveSpeedMultiplier";

        public const string PostAutoContrast = "r_postAutoContrast";
        public const string PostColorTemperature = "r_postColorTemperature";

        public const string ScreenshotLayered = "r_screenshotLayered";
        public const string ScreenshotLayeredDepthRange = "r_screenshotLayeredDepthRange";
        public const string ScreenshotApplyAlphaMask = "r_screenshotApplyAlphaMask";

        public const string RenderSoundSources = "s_renderSoundSources";

        public const string CustomOverlayAnchor = "g_customOverlayAnchor";
        public const string CustomOverlay = "g_customOverlay";
        /// <summary>
        /// ShowIcons is the only name here without a prefix before an underscore.
        /// </summary>
        public const string ShowIcons = "showIcons";

        public const string SubsampleAutomatic = "r_subsampleAutomatic";

        public const string UpscaleAutomatic = "r_upscaleAutomatic";
        public const string UpscaleAutomaticDuringCapturing = "r_upscaleAllowCapturing";

        public const string Grass = "r_grass";

        /// <summary>
        /// StartupParameters.StartWithRtxEnabled looks for this name joined with the value 1 in
        /// PreInitCommands.
        /// </summary>
        public const string RTXRaytracing = "r_rtx";

        public const string WhiteBackground = "r_whiteBackground";

        public const string SpectatorHeight = "sp_height";
        public const string SpectatorDiameter = "sp_Diameter";

        public const string ReplaceRpc = "em_replaceRpc";

        public const string CloudOffsetX = "r_cloudOffsetX";
        public const string CloudOffsetZ = "r_cloudOffsetZ";
        public const string CloudContrails = "r_cloudContrails";

        public const string SkyboxFromFile = "r_skyBoxFromFile";

        public const string CaptionIcon = "w_captionIcon";
        public const string CaptionMode = "w_captionMode";

        public const string FogHeight = "r_fogHeight";
        public const string PolystyrolTransmission = "r_polystyrolTransmission";

        public const string ChromaticAberration = "r_chromaticAberration";
        public const string MotionBlur = "r_motionBlur";
        public const string Outlines = "r_outlines";
        public const string LensFlare = "r_lensFlare";
        public const string Vignette = "r_vignette";

        public const string AmbientAmount = "r_giAmbientAmount";

        public const string TonemapHighlights = "r_tonemapHighlights";
        public const string TonemapShadows = "r_tonemapShadows";

        public const string PostSaturation = "r_postSaturation";

        public const string Fog = "r_fog";

        public const string CloudDensity = "r_cloudDensity";
        public const string CloudCirrusAmount = "r_cloudCirrusAmount";
        public const string CloudVariety = "r_cloudVariety";

        public const string SunShadowSharpness = "r_sunShadowSharpness";
        public const string MoonSize = "r_moonSize";
        /// <summary>
        /// The g_ prefix here is followed by a capital letter, unlike most names. The string is
        /// used exactly as written.
        /// </summary>
        public const string SunPower = "g_SunPower";

        public const string CaptionIconFile = "w_captionIconFile";
        public const string CustomOverlayTexture = "g_customOverlayTexture";

        public const string StereoMode = "r_stereoMode";

        public const string PanoramaResolution = "pa_resolution";

        public const string RecordFps = "rec_fps";
        public const string RecordBitrateMode = "rec_bitrateMode";

        public const string VrCapturePath = "vr_capturePath";

        public const string CaptureOriginalResolution = "r_captureOriginalRes";
        public const string CaptureResolution = "r_captureResolution";

        public const string SpectatorFlySmoothing = "sp_flysmoothing";
        public const string SpectatorMouseSmoothing = "sp_mouseSmoothing";

        public const string SkyboxFile = "r_skyboxFile";

        public const string VrHmd = "vr_hmd";

        public const string HorizonPlateRotation = "r_horizonPlateRotation";
        public const string HorizonPlate = "r_horizonPlate";
        public const string HorizonPlateTexture = "r_horizonPlateTexture";

        public const string Auralization = "s_auralization";

        public const string StarBrightness = "r_starBrightness";
        public const string MoonPower = "g_moonPower";

        public const string LightBrightness = "r_lightBrightness";

        public const string SysSpec = "sys_spec";

        public const string SkyboxBrightnessCorrection = "r_skyboxBrightnessCorrection";

        public const string BloomIntensity = "r_bloomIntensity";

        public const string LightView = "r_lightview";

        public const string PolystyrolMode = "r_polystyrolMode";
        public const string PaperModelMode = "r_paperModelMode";

        public const string SectionPlane = "r_sectionPlane";

        public const string ForceLod = "r_forceLOD";

        public const string WindowResolution = "r_windowResolution";
        public const string RenderingResolution = "r_renderingResolution";
        public const string FixedRenderingResolution = "r_fixedRenderingResolution";

        public const string LockedRotationAxes = "sp_lockedRotationAxes";
        public const string LockedTranslationAxes = "sp_lockedTranslationAxes";

        public const string Sunshadowresolution = "r_sunshadowResolution";

        public const string SunVector = "g_sunvec";

        public const string ViewSync = "sp_viewSync";
        public const string ShowVideoEditorUi = "rec_showEditorUi";

        public const string FreezeAnimationTime = "g_freezeAnimationTime";
        public const string WindStrength = "g_windStrength";

        public const string WindDirection = "g_windDirection";
        public const string RestMode = "r_restmode";
        public const string FlyMode = "sp_fly";

        public const string MiniMap = "r_miniMap";
        /// <summary>
        /// StartupParameters.StartWithDlssEnabled looks for this name joined with the value 1 in
        /// PreInitCommands.
        /// </summary>
        public const string Dlss = "r_dlss";
        public const string NvidiaGlobalIlluminationDenoising = "r_giNvDenoising";
        public const string RayTracedSunShadows = "r_rtxSunLight";

        public const string DisableTeleport = "sp_disableTeleport";
        public const string DisableLookaround = "sp_disableLookaround";

        public const string UseSpaceMouse = "i_spaceMouse";

        public const string Locale = "g_locale";

        public const string DoubleClickTimeout = "i_doubleclickTimeout";

        public const string NvidiaShadowDenoiser = "r_rtxSunDenoise";
    }

    /// <summary>
    /// Plain holder of a project's geographic placement. The setters do no range checks, so the
    /// ranges given in the comments are not enforced here.
    /// </summary>
    public class ProjectLocation
    {
        /// <summary>
        /// Latitude of the project location in degrees
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Longitude of the project location in degrees
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// The clockwise angle in degrees of the projects North axis w.r.t. the world -Z axis
        /// </summary>
        public double NorthAngle { get; set; }

        /// <summary>
        /// Time zone in [-12, 12] offset UTC in hours (e.g. UTC+10 = 10, UTC-9.5 = -9.5)
        /// </summary>
        public double TimeZone { get; set; }
    }

    /// <summary>
    /// Class holding all parameters needed to control the RendererApi
    /// </summary>
    public class StartupParameters : IStartupParameters
    {
        /// <summary>
        /// Whether or not the Eltador Rpc Api should be used. Requires an assetlibrary to be set up.
        /// </summary>
        public bool EnableRpc { get; set; }

        /// <summary>
        /// Whether or not the Eltador renderer should be set to standalone mode
        /// </summary>
        public bool Standalone { get; set; }

        /// <summary>
        /// True only if PreInitCommands contains a string equal to ParseAsCommand(RTXRaytracing,
        /// "1"), that is "r_rtx 1". The comparison is exact and case-sensitive, so "r_rtx true",
        /// "r_rtx  1" with two spaces or "R_RTX 1" all give false.
        /// </summary>
        public bool StartWithRtxEnabled
        {
            get
            {
                var list = PreInitCommands;
                // PreInitCommands has a public setter and can be set to null. A null list counts
                // as not requested rather than throwing.
                if (list is not null)
                {
                    // The expected command string is rebuilt for each element compared. It is the
                    // same string every time.
                    return list.Any(c => c == RendererSettingsCommandHelper.ParseAsCommand(RendererSettings.RTXRaytracing, "1"));
                }
                return false;
            }
        }

        /// <summary>
        /// Same test as StartWithRtxEnabled, for the command "r_dlss 1".
        /// </summary>
        public bool StartWithDlssEnabled
        {
            get
            {
                var list = PreInitCommands;
                if (list is not null)
                {
                    return list.Any(c => c == RendererSettingsCommandHelper.ParseAsCommand(RendererSettings.Dlss, "1"));
                }
                return false;
            }
        }

        /// <summary>
        /// Starts as an empty list. Both flags above are computed from it on each read, so adding
        /// "r_rtx 1" after construction changes StartWithRtxEnabled.
        /// </summary>
        public List<string> PreInitCommands { get; set; } = new();

        /// <summary>
        /// Whether or not the CWD of the Renderer process should be set to the DLL directory
        /// </summary>
        public bool SetWorkingDirectory { get; set; } = true;
    }
}
