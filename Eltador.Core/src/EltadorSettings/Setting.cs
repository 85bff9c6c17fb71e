/*
 * Declares the application's settings as nested classes of Setting, one class per setting. Each
 * class derives from SingleValueObject<T>, where T is the value's type, and passes its default
 * value to the base constructor. Most defaults are literals. Language is different: it reads its
 * default through reflection from the executing assembly's NeutralResourcesLanguageAttribute.
 * HorizonSource takes its default from HorizonTexturesProvider.DefaultHorizonSource. Several
 * settings carry UserData or Obsolete attributes in addition to their default.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using Eltador.Assets;
using Eltador.BasicTypes;
using Eltador.BimTrack.Integration;
using Eltador.Collaboration;

using Eltador.EltadorSettings;

namespace Eltador.EltadorSettings
{
    /// <summary>
    /// Only a container for the nested setting types; it declares no fields, properties or methods
    /// of its own besides the empty constructor.
    /// </summary>
    public class Setting
    {
        public Setting() { }

        /// <summary>
        /// Every nested class below has the same shape: the generic argument fixes the stored
        /// value's type and the argument to base is its default, so changing a default means
        /// editing only that one argument.
        /// </summary>
        public class AutoContrast : SingleValueObject<bool>
        {
            public AutoContrast() : base(false) { }
        }

        /// <summary>
        /// The two tonemap settings both start at 0.0, while most other float intensities in this
        /// file start at 50.0.
        /// </summary>
        public class TonemapHighlights : SingleValueObject<float>
        {
            public TonemapHighlights() : base(0.0f) { }
        }

        public class TonemapShadows : SingleValueObject<float>
        {
            public TonemapShadows() : base(0.0f) { }
        }

        public class Saturation : SingleValueObject<float>
        {
            public Saturation() : base(100.0f) { }
        }

        public class ColorTemperature : SingleValueObject<float>
        {
            public ColorTemperature() : base(6600.0f) { }
        }

        public class AmbientAmount : SingleValueObject<float>
        {
            public AmbientAmount() : base(50.0f) { }
        }

        public class MotionBlur : SingleValueObject<float>
        {
            public MotionBlur() : base(50.0f) { }
        }

        public class LensflareIntensity : SingleValueObject<float>
        {
            public LensflareIntensity() : base(50.0f) { }
        }

        public class BloomIntensity : SingleValueObject<float>
        {
            public BloomIntensity() : base(15.0f) { }
        }

        public class VignetteIntensity : SingleValueObject<float>
        {
            public VignetteIntensity() : base(30.0f) { }
        }

        public class ChromaticAberration : SingleValueObject<float>
        {
            public ChromaticAberration() : base(25.0f) { }
        }

        /// <summary>
        /// AutoExposure defaults to true, whereas AutoContrast above defaults to false.
        /// </summary>
        public class AutoExposure : SingleValueObject<bool>
        {
            public AutoExposure() : base(true) { }
        }

        public class OutlineThickness : SingleValueObject<float>
        {
            /// <summary>
            /// The int literal 0 converts implicitly to the float type argument, so the default is
            /// 0.0f.
            /// </summary>
            public OutlineThickness() : base(0) { }
        }

        /// <summary>
        /// The type argument is qualified as BasicTypes.RenderingStyle because inside Setting the
        /// simple name RenderingStyle resolves to this nested class itself. Without the qualifier
        /// the setting would be declared as holding its own type. The same applies to the other
        /// settings that share a name with their value type.
        /// </summary>
        public class RenderingStyle : SingleValueObject<BasicTypes.RenderingStyle>
        {
            public RenderingStyle() : base(BasicTypes.RenderingStyle.NONE) { }
        }

        public class PolystyrolTransmission : SingleValueObject<float>
        {
            public PolystyrolTransmission() : base(50.0f) { }
        }

        public class LightViewAuto : SingleValueObject<bool>
        {
            public LightViewAuto() : base(true) { }
        }

        /// <summary>
        /// LightViewMinimum (500) and LightViewMaximum (90000) start with the minimum below the
        /// maximum; changing one default without the other can break that ordering.
        /// </summary>
        public class LightViewMinimum : SingleValueObject<float>
        {
            public LightViewMinimum() : base(500.0f) { }
        }

        public class LightViewMaximum : SingleValueObject<float>
        {
            public LightViewMaximum() : base(90000.0f) { }
        }

        public class ExposureBrightness : SingleValueObject<float>
        {
            public ExposureBrightness() : base(50.0f) { }
        }

        public class DofStrength : SingleValueObject<float>
        {
            /// <summary>
            /// As with OutlineThickness, the int literal 0 becomes 0.0f.
            /// </summary>
            public DofStrength() : base(0) { }
        }

        public class DofAutoFocus : SingleValueObject<bool>
        {
            public DofAutoFocus() : base(true) { }
        }

        public class DofFocalPoint : SingleValueObject<float>
        {
            /// <summary>
            /// A focal point default of 2.0 is given even though DofAutoFocus starts as true.
            /// </summary>
            public DofFocalPoint() : base(2.0f) { }
        }

        public class FieldOfView : SingleValueObject<float>
        {
            public FieldOfView() : base(90.0f) { }
        }

        /// <summary>
        /// ObsoleteAttribute is given only a message here, so code that still references this class
        /// compiles with a warning rather than an error.
        /// </summary>
        [Obsolete("Two-Point perspective is contained in the ProjectionMode setting.")]
        public class TwoPointPerspectiveEnabled : SingleValueObject<bool>
        {
            public TwoPointPerspectiveEnabled() : base(false) { }
        }
        /// <summary>
        /// ProjectionModes is a distinct name from this class, so no namespace qualifier is needed
        /// here, unlike RenderQuality below.
        /// </summary>
        public class ProjectionMode: SingleValueObject<ProjectionModes>
        {
            public ProjectionMode() : base(ProjectionModes.PERSPECTIVE) { }
        }

        public class RenderQuality : SingleValueObject<BasicTypes.RenderQuality>
        {
            public RenderQuality() : base(BasicTypes.RenderQuality.HIGH) { }
        }

        public class AutoResolution : SingleValueObject<bool>
        {
            public AutoResolution() : base(true) { }
        }

        public class AutoUpscaleDuringCapturing : SingleValueObject<bool>
        {
            public AutoUpscaleDuringCapturing() : base(true) { }
        }

        public class GrassRendering : SingleValueObject<bool>
        {
            public GrassRendering() : base(true) { }
        }

        public class RtxRaytracing : SingleValueObject<bool>
        {
            public RtxRaytracing() : base(true) { }
        }

        public class RestMode : SingleValueObject<bool>
        {
            public RestMode() : base(true) { }
        }

        /// <summary>
        /// Marked with UserData without IsFilePath, unlike the custom file settings further down
        /// that set IsFilePath = true.
        /// </summary>
        [UserData]
        public class SkyboxFile : SingleValueObject<string>
        {
            public SkyboxFile() : base(string.Empty) { }
        }

        public class SkyboxUseSunSpot : SingleValueObject<bool>
        {
            public SkyboxUseSunSpot() : base(false) { }
        }

        public class SkyboxNormalize : SingleValueObject<bool>
        {
            public SkyboxNormalize() : base(true) { }
        }

        public class SkyboxNormalizeBrightness : SingleValueObject<float>
        {
            public SkyboxNormalizeBrightness() : base(2000.0f) { }
        }

        public class HorizonSource : SingleValueObject<string>
        {
            /// <summary>
            /// The default comes from HorizonTexturesProvider.DefaultHorizonSource instead of a
            /// literal, so it follows whatever that member holds when an instance is constructed.
            /// </summary>
            public HorizonSource() : base(HorizonTexturesProvider.DefaultHorizonSource) { }
        }

        public class HorizonRotation : SingleValueObject<float>
        {
            public HorizonRotation() : base(0.0f) { }
        }

        public class WhiteBackground : SingleValueObject<bool>
        {
            public WhiteBackground() : base(false) { }
        }

        public class GodraysDensity : SingleValueObject<float>
        {
            public GodraysDensity() : base(10.0f) { }
        }

        public class FogHeight : SingleValueObject<float>
        {
            public FogHeight() : base(70.0f) { }
        }

        public class CloudDensity : SingleValueObject<float>
        {
            public CloudDensity() : base(50.0f) { }
        }

        public class CloudVariety : SingleValueObject<float>
        {
            public CloudVariety() : base(50.0f) { }
        }

        public class CloudCirrusAmount : SingleValueObject<float>
        {
            public CloudCirrusAmount() : base(50.0f) { }
        }

        /// <summary>
        /// Unlike the neighbouring cloud settings, this one is an int, so its value has no
        /// fractional part.
        /// </summary>
        public class CloudContrails : SingleValueObject<int>
        {
            public CloudContrails() : base(2) { }
        }

        /// <summary>
        /// CloudX and CloudY share the same default of 5000.0.
        /// </summary>
        public class CloudX : SingleValueObject<float>
        {
            public CloudX() : base(5000.0f) { }
        }

        public class CloudY : SingleValueObject<float>
        {
            public CloudY() : base(5000.0f) { }
        }

        public class SunPower : SingleValueObject<float>
        {
            public SunPower() : base(80.0f) { }
        }

        public class StarsMoonPower : SingleValueObject<float>
        {
            public StarsMoonPower() : base(100.0f) { }
        }

        public class ShadowSharpness : SingleValueObject<float>
        {
            public ShadowSharpness() : base(50.0f) { }
        }

        public class MoonSize : SingleValueObject<float>
        {
            public MoonSize() : base(100.0f) { }
        }

        public class LightBrightness : SingleValueObject<float>
        {
            public LightBrightness() : base(100.0f) { }
        }

        public class ScreenshotResolution : SingleValueObject<BasicTypes.ScreenshotResolution>
        {
            public ScreenshotResolution() : base(BasicTypes.ScreenshotResolution.FULL_HD) { }
        }

        /// <summary>
        /// The int constants 1920 and 1080 convert implicitly to uint because they are compile-time
        /// constants within uint's range; a negative literal would not compile.
        /// </summary>
        public class ScreenshotResolutionX : SingleValueObject<uint>
        {
            public ScreenshotResolutionX() : base(1920) { }
        }

        public class ScreenshotResolutionY : SingleValueObject<uint>
        {
            public ScreenshotResolutionY() : base(1080) { }
        }

        public class ScreenshotViewportAspectRatio : SingleValueObject<bool>
        {
            public ScreenshotViewportAspectRatio() : base(false) { }
        }

        /// <summary>
        /// Kept with only a message on Obsolete, so existing references still compile with a
        /// warning.
        /// </summary>
        [Obsolete("The safe frame indicator is now toggled with a button in the Renderer toolbar.")]
        public class ScreenshotShowSafeFrameIndicator : SingleValueObject<bool>
        {
            public ScreenshotShowSafeFrameIndicator() : base(false) { }
        }

        public class ExportBackgroundMask : SingleValueObject<bool>
        {
            public ExportBackgroundMask() : base(false) { }
        }

        public class ScreenshotDepthRange : SingleValueObject<float>
        {
            public ScreenshotDepthRange() : base(20.0f) { }
        }

        public class ScreenshotAutoFileNameEnabled : SingleValueObject<bool>
        {
            public ScreenshotAutoFileNameEnabled() : base(false) { }
        }

        [UserData]
        public class ScreenshotAutoFolder : SingleValueObject<string>
        {
            public ScreenshotAutoFolder() : base(string.Empty) { }
        }

        /// <summary>
        /// The default extension is stored without a leading dot, as "png".
        /// </summary>
        public class ScreenshotDefaultExtension : SingleValueObject<string>
        {
            public ScreenshotDefaultExtension() : base("png") { }
        }

        public class ApplyAlphaChannelDuringImageExport : SingleValueObject<bool>
        {
            public ApplyAlphaChannelDuringImageExport() : base(false) { }
        }

        public class RecordBitrateMode : SingleValueObject<BitrateMode>
        {
            public RecordBitrateMode() : base(BitrateMode.MAXIMUM) { }
        }

        public class FramesPerSecond : SingleValueObject<BasicTypes.FramesPerSecond>
        {
            public FramesPerSecond() : base(BasicTypes.FramesPerSecond._30) { }
        }

        public class PanoramaResolution : SingleValueObject<BasicTypes.PanoramaResolution>
        {
            public PanoramaResolution() : base(BasicTypes.PanoramaResolution._4096) { }
        }

        /// <summary>
        /// IsFilePath is set through a named argument of the UserData attribute, and the default is
        /// an empty string.
        /// </summary>
        [UserData(IsFilePath = true)]
        public class CustomLoadingScreenFile : SingleValueObject<string>
        {
            public CustomLoadingScreenFile() : base(string.Empty) { }
        }
        [UserData(IsFilePath = true)]
        public class CustomUiOverlayFile : SingleValueObject<string>
        {
            public CustomUiOverlayFile() : base(string.Empty) { }
        }

        /// <summary>
        /// An int, not an enum, is used for the anchor, so any int value can be stored here.
        /// </summary>
        public class CustomUiOverlayAnchor : SingleValueObject<int>
        {
            public CustomUiOverlayAnchor() : base(7) { }
        }

        public class CustomWindowCaptionEnabled : SingleValueObject<bool>
        {
            public CustomWindowCaptionEnabled() : base(false) { }
        }

        /// <summary>
        /// The caption text is a separate setting from CustomWindowCaptionEnabled, which starts as
        /// false.
        /// </summary>
        [UserData]
        public class CustomWindowCaption : SingleValueObject<string>
        {
            public CustomWindowCaption() : base(string.Empty) { }
        }

        [UserData(IsFilePath = true)]
        public class CustomIconFile : SingleValueObject<string>
        {
            public CustomIconFile() : base(string.Empty) { }
        }

        // Mouse and keyboard Controls
        public class MouseSpeedMultiplier : SingleValueObject<float>
        {
            public MouseSpeedMultiplier() : base(1.0f) { }
        }

        public class MouseSmoothing : SingleValueObject<float>
        {
            public MouseSmoothing() : base(1.5f) { }
        }

        public class MoveSpeedMultiplier : SingleValueObject<float>
        {
            public MoveSpeedMultiplier() : base(1.0f) { }
        }

        public class CameraMovementSmoothing : SingleValueObject<float>
        {
            public CameraMovementSmoothing() : base(0.0f) { }
        }

        public class MouseInvertX : SingleValueObject<bool>
        {
            public MouseInvertX() : base(false) { }
        }

        public class MouseInvertY : SingleValueObject<bool>
        {
            public MouseInvertY() : base(false) { }
        }

        public class GamepadInvertY : SingleValueObject<bool>
        {
            public GamepadInvertY() : base(false) { }
        }

        public class UseSpaceMouse : SingleValueObject<bool>
        {
            public UseSpaceMouse() : base(true) { }
        }

        /// <summary>
        /// SpectatorHeight (1.68) and SpectatorWidth (0.5) are plain floats with no unit given in
        /// this code.
        /// </summary>
        public class SpectatorHeight : SingleValueObject<float>
        {
            public SpectatorHeight() : base(1.68f) { }
        }

        public class SpectatorWidth : SingleValueObject<float>
        {
            public SpectatorWidth() : base(0.5f) { }
        }

        /// <summary>
        /// The screenshot hotkey is split into two int settings, a modifier value and a key value,
        /// both written as hexadecimal literals.
        /// </summary>
        public class ScreenshotHotKeyModifierKeys : SingleValueObject<int>
        {
            public ScreenshotHotKeyModifierKeys() : base(0x0004) { }
        }

        public class ScreenshotHotKeyPureKey : SingleValueObject<int>
        {
            public ScreenshotHotKeyPureKey() : base(0x7A) { }
        }

        /// <summary>
        /// Qualified as BasicTypes.StereoMode for the same name-clash reason as RenderingStyle.
        /// </summary>
        public class StereoMode : SingleValueObject<BasicTypes.StereoMode>
        {
            public StereoMode() : base(BasicTypes.StereoMode.NONE) { }
        }

        public class RenderSoundSources: SingleValueObject<bool>
        {
            public RenderSoundSources() : base(true) { }
        }

        public class ShowOnScreenHelp : SingleValueObject<bool>
        {
            public ShowOnScreenHelp() : base(true) { }
        }

        public class MaterialSelection : SingleValueObject<BasicTypes.MaterialSelection>
        {
            public MaterialSelection() : base(BasicTypes.MaterialSelection.APPEARANCE) { }
        }

        public class ReplaceRpc : SingleValueObject<bool>
        {
            public ReplaceRpc() : base(true) { }
        }

        /// <summary>
        /// This is the only setting whose default is computed by a method rather than given as a
        /// literal or a member reference.
        /// </summary>
        public class Language : SingleValueObject<string>
        {
            /// <summary>
            /// The static helper runs inside the constructor call, so every new Language instance
            /// repeats the reflection lookup.
            /// </summary>
            public Language() : base(GetDefaultFromNeutralResourcesLanguageAttribute()) { }

            /// <summary>
            /// Looks up the NeutralResourcesLanguageAttribute on the assembly containing this code
            /// and returns that attribute's culture name as the default language.
            /// </summary>
            private static string GetDefaultFromNeutralResourcesLanguageAttribute()
            {
                var assembly = Assembly.GetExecutingAssembly();
                // GetCustomAttributes is filtered by the attribute type, so the cast cannot fail.
                // If the assembly has no such attribute, First() throws InvalidOperationException
                // and the Language constructor fails.
                var info = (NeutralResourcesLanguageAttribute)assembly.GetCustomAttributes(typeof(NeutralResourcesLanguageAttribute), true).First();
                // CultureName is the string given to the attribute, so the default language
                // matches the assembly's neutral resources culture.
                return info.CultureName;
            }

        }

        /// <summary>
        /// The default is string.Empty, and this setting has no UserData attribute, unlike the
        /// directory settings further down.
        /// </summary>
        public class ImportedTexturesPath : SingleValueObject<string>
        {
            public ImportedTexturesPath() : base(string.Empty) { }
        }

        public class ExportViewGeometryWithinSameProject : SingleValueObject<bool>
        {
            public ExportViewGeometryWithinSameProject() : base(true) { }
        }

        /// <summary>
        /// Unlike the other UserData string settings, this one defaults to a non-empty literal.
        /// </summary>
        [UserData]
        public class CollaborationUsername : SingleValueObject<string>
        {
            public CollaborationUsername() : base("user@eltador") { }
        }

        /// <summary>
        /// Qualified with Collaboration. because the nested class has the same name as its value
        /// type.
        /// </summary>
        public class CollaborationIssuesSource : SingleValueObject<Collaboration.CollaborationIssuesSource>
        {
            public CollaborationIssuesSource() : base(Collaboration.CollaborationIssuesSource.Embedded) { }
        }

        [UserData]
        public class CollaborationLocalSettingsGuid : SingleValueObject<Guid>
        {
            public CollaborationLocalSettingsGuid() : base(Guid.Empty) { }
        }

        /// <summary>
        /// default(...) yields the type's default value; the namespace qualifier avoids the clash
        /// with this nested class's own name.
        /// </summary>
        [UserData]
        public class BimTrackProjectId : SingleValueObject<BimTrack.Integration.BimTrackProjectId>
        {
            public BimTrackProjectId() : base(default(BimTrack.Integration.BimTrackProjectId)) { }
        }

        public class WindIntensity : SingleValueObject<float>
        {
            public WindIntensity() : base(25.0f) { }
        }

        public class WindDirectionAngle : SingleValueObject<float>
        {
            public WindDirectionAngle() : base(0.0f) { }
        }

        /// <summary>
        /// LastUsedAssetSource defaults to REMOTE, and UseOfflineAssets below starts as false.
        /// </summary>
        public class LastUsedAssetSource : SingleValueObject<AssetSourceType>
        {
            public LastUsedAssetSource() : base(AssetSourceType.REMOTE) { }
        }

        /// <summary>
        /// default(string) is null, not string.Empty, so code reading this setting or
        /// OfflineAssetsDirectory must handle a null value.
        /// </summary>
        [UserData]
        public class LocalAssetsDirectory : SingleValueObject<string>
        {
            public LocalAssetsDirectory() : base(default(string)) { }
        }

        [UserData]
        public class OfflineAssetsDirectory : SingleValueObject<string>
        {
            public OfflineAssetsDirectory() : base(default(string)) { }
        }

        public class UseOfflineAssets : SingleValueObject<bool>
        {
            public UseOfflineAssets() : base(false) { }
        }

        public class UseDlss : SingleValueObject<bool>
        {
            public UseDlss() : base(true) { }
        }

        /// <summary>
        /// The global illumination denoiser defaults to true, but the shadow denoiser below
        /// defaults to false.
        /// </summary>
        public class UseNvidiaGlobalIlluminationDenoiser : SingleValueObject<bool>
        {
            public UseNvidiaGlobalIlluminationDenoiser() : base(true) { }
        }

        public class UseNvidiaShadowDenoiser : SingleValueObject<bool>
        {
            public UseNvidiaShadowDenoiser() : base(false) { }
        }

        public class UseRaytracedSunShadows : SingleValueObject<bool>
        {
            public UseRaytracedSunShadows() : base(true) { }
        }

        /// <summary>
        /// Defaults to true, so this is on unless changed.
        /// </summary>
        public class SendPersonalizedUsageData : SingleValueObject<bool>
        {
            public SendPersonalizedUsageData() : base(true) { }
        }

        public class KeepEltadorWindowTopmost : SingleValueObject<bool>
        {
            public KeepEltadorWindowTopmost() : base(false) { }
        }

        public class PromptToMigrateUploads : SingleValueObject<bool>
        {
            public PromptToMigrateUploads() : base(true) { }
        }

        public class ShowLoginRequiredForUpload : SingleValueObject<bool>
        {
            public ShowLoginRequiredForUpload() : base(true) { }
        }

        /// <summary>
        /// Like the other Prompt and Show settings above, this one starts as true.
        /// </summary>
        public class PromptToVraySceneExport : SingleValueObject<bool>
        {
            public PromptToVraySceneExport() : base(true) { }
        }
    }
}
