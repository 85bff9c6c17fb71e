namespace Eltador.EltadorSettings
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A class with static properties to easily access defined setting collections.
    /// </summary>
    public static class SettingsGroups
    {
        /// <summary>
        /// Visual <see cref="Type"/> collection.
        /// </summary>
        public static readonly ISet<Type> Visual = new HashSet<Type>
        {
            typeof(Setting.OutlineThickness),
            typeof(Setting.RenderingStyle),
            typeof(Setting.PolystyrolTransmission),
            typeof(Setting.LightViewAuto),
            typeof(Setting.LightViewMinimum),
            typeof(Setting.LightViewMaximum),
            typeof(Setting.AutoExposure),
            typeof(Setting.ExposureBrightness),
            typeof(Setting.DofStrength),
            typeof(Setting.DofAutoFocus),
            typeof(Setting.DofFocalPoint),
            typeof(Setting.FieldOfView),
            typeof(Setting.ProjectionMode),   
            typeof(Setting.RenderQuality),
            typeof(Setting.AutoContrast),
            typeof(Setting.TonemapHighlights),
            typeof(Setting.TonemapShadows),
            typeof(Setting.Saturation),
            typeof(Setting.ColorTemperature),
            typeof(Setting.AmbientAmount),
            typeof(Setting.MotionBlur),
            typeof(Setting.LensflareIntensity),
            typeof(Setting.BloomIntensity),
            typeof(Setting.VignetteIntensity),
            typeof(Setting.ChromaticAberration),
            typeof(Setting.WhiteBackground),
            typeof(Setting.GodraysDensity),
            typeof(Setting.FogHeight),
            typeof(Setting.SunPower),
            typeof(Setting.StarsMoonPower),
            typeof(Setting.ShadowSharpness),
            typeof(Setting.MoonSize),
            typeof(Setting.LightBrightness),
            typeof(Setting.HorizonSource),
            typeof(Setting.HorizonRotation),
            typeof(Setting.SkyboxFile),
            typeof(Setting.SkyboxUseSunSpot),
            typeof(Setting.SkyboxNormalize),
            typeof(Setting.SkyboxNormalizeBrightness),
            typeof(Setting.CloudDensity),
            typeof(Setting.CloudVariety),
            typeof(Setting.CloudCirrusAmount),
            typeof(Setting.CloudContrails),
            typeof(Setting.CloudX),
            typeof(Setting.CloudY),
            typeof(Setting.ScreenshotResolution),
            typeof(Setting.ScreenshotResolutionX),
            typeof(Setting.ScreenshotResolutionY),
            typeof(Setting.ScreenshotViewportAspectRatio),
            typeof(Setting.ExportBackgroundMask),
            typeof(Setting.ScreenshotDepthRange),
            typeof(Setting.ScreenshotAutoFileNameEnabled),
            typeof(Setting.ScreenshotAutoFolder),
            typeof(Setting.ScreenshotDefaultExtension),
            typeof(Setting.ApplyAlphaChannelDuringImageExport),
            typeof(Setting.RecordBitrateMode),
            typeof(Setting.FramesPerSecond),
            typeof(Setting.PanoramaResolution),
            typeof(Setting.WindIntensity),
            typeof(Setting.WindDirectionAngle),
        };

        /// <summary>
        /// Visual Camera <see cref="Type"/> collection.
        /// </summary>
        public static readonly ISet<Type> Visual_Camera = new HashSet<Type>
        {
            typeof(Setting.AutoExposure),
            typeof(Setting.ExposureBrightness),
            typeof(Setting.DofStrength),
            typeof(Setting.DofAutoFocus),
            typeof(Setting.DofFocalPoint),
            typeof(Setting.FieldOfView),
            typeof(Setting.ProjectionMode),
        };

        /// <summary>
        /// General <see cref="Type"/> collection.
        /// </summary>
        public static readonly ISet<Type> General = new HashSet<Type>
        {
            typeof(Setting.CustomLoadingScreenFile),
            typeof(Setting.CustomUiOverlayFile),
            typeof(Setting.CustomUiOverlayAnchor),
            typeof(Setting.CustomIconFile),
            typeof(Setting.CustomWindowCaptionEnabled),
            typeof(Setting.CustomWindowCaption),
            typeof(Setting.KeepEltadorWindowTopmost),
            typeof(Setting.MouseSpeedMultiplier),
            typeof(Setting.MouseSmoothing),
            typeof(Setting.MoveSpeedMultiplier),
            typeof(Setting.CameraMovementSmoothing),
            typeof(Setting.SpectatorHeight),
            typeof(Setting.SpectatorWidth),
            typeof(Setting.MouseInvertX),
            typeof(Setting.MouseInvertY),
            typeof(Setting.GamepadInvertY),
            typeof(Setting.UseSpaceMouse),
            typeof(Setting.ScreenshotHotKeyModifierKeys),
            typeof(Setting.ScreenshotHotKeyPureKey),
            typeof(Setting.StereoMode),
            typeof(Setting.AutoResolution),
            typeof(Setting.AutoUpscaleDuringCapturing),
            typeof(Setting.GrassRendering),
            typeof(Setting.RtxRaytracing),
            typeof(Setting.UseDlss),
            typeof(Setting.UseNvidiaGlobalIlluminationDenoiser),
            typeof(Setting.UseNvidiaShadowDenoiser),
            typeof(Setting.UseRaytracedSunShadows),
            typeof(Setting.RestMode),
            typeof(Setting.RenderSoundSources),
            typeof(Setting.LastUsedAssetSource),
            typeof(Setting.LocalAssetsDirectory),
            typeof(Setting.OfflineAssetsDirectory),
            typeof(Setting.UseOfflineAssets),
            typeof(Setting.ShowOnScreenHelp),
            typeof(Setting.MaterialSelection),
            typeof(Setting.ReplaceRpc),
            typeof(Setting.Language),
            typeof(Setting.SendPersonalizedUsageData),
            typeof(Setting.ImportedTexturesPath),
            typeof(Setting.ExportViewGeometryWithinSameProject),
            typeof(Setting.PromptToMigrateUploads),
            typeof(Setting.ShowLoginRequiredForUpload),
            typeof(Setting.PromptToVraySceneExport),
        };

        /// <summary>
        /// Collaboration <see cref="Type"/> collection.
        /// </summary>
        public static readonly ISet<Type> Collaboration = new HashSet<Type>
        {
            typeof(Setting.CollaborationUsername),
            typeof(Setting.CollaborationIssuesSource),
            typeof(Setting.CollaborationLocalSettingsGuid),
            typeof(Setting.BimTrackProjectId),
        };

        /// <summary>
        /// Obsolete <see cref="Type"/> collection, only needed for file compatibility.
        /// </summary>
        public static readonly ISet<Type> Obsolete = new HashSet<Type>
        {
            typeof(Setting.TwoPointPerspectiveEnabled),
            typeof(Setting.ScreenshotShowSafeFrameIndicator),
        };
    }
}
