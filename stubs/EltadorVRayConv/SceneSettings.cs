// Stands in for the scene-wide inputs of the EltadorVRayConv scene conversion library: the render settings,
// the environment files and the exporter's identity that VrsceneExporter hands to the Importer.
using System;

namespace EltadorVRayConv
{
    public class SceneSettings
    {
        // Output and sampling
        public int OutputWidth { get; set; }
        public int OutputHeight { get; set; }
        public QualityLevel QualitySettings { get; set; }
        public bool Progressive { get; set; }
        /// <summary>Textures go into the scene as they are on disk.</summary>
        public bool ForceRawTextures { get; set; }
        public bool ExportRenderElements { get; set; }
        public float DepthRangeOutput { get; set; }

        // Camera
        public CameraProjectionMode CameraProjection { get; set; }
        public ApiTransform CameraTransform { get; set; } = ApiTransform.Identity;
        /// <summary>Radians.</summary>
        public float FieldOfView { get; set; }
        public float OrthographicWidth { get; set; }
        public float VerticalOffset { get; set; }
        public float DofStrength { get; set; }

        // Exposure and look
        public bool NoExposure { get; set; }
        public bool AutoExposureON { get; set; }
        public float ExposureBrightness { get; set; }
        public float LightBrightness { get; set; }
        public float VignetteIntensity { get; set; }
        public float ColorTemperature { get; set; }
        public float Saturation { get; set; }
        public float TonemapHighlights { get; set; }
        /// <summary>The host's rendering style, taken as is.</summary>
        public Enum RenderingStyle { get; set; }
        public float PolystyrolTransmission { get; set; }
        public float OutlineThinckness { get; set; }

        // Sun and sky
        public ApiTransform SunTransform { get; set; } = ApiTransform.Identity;
        public float SunPower { get; set; }
        public float ShadowSharpness { get; set; }
        public float CloudDensity { get; set; }
        public float CloudVariety { get; set; }
        public float CloudCirrusAmount { get; set; }
        public float CloudX { get; set; }
        public float CloudY { get; set; }

        // Horizon
        public HorizonSource HorizonSource { get; set; }
        public SkyboxType SkyboxType { get; set; }
        /// <summary>Degrees around the scene's up axis.</summary>
        public float HorizonRotation { get; set; }
        public float BrightnessNormalization { get; set; } = 1f;
        public bool HorizonWhiteBackground { get; set; }

        // Fog
        public bool UseEnironmentFog { get; set; }
        public float FogDensity { get; set; }
        public float FogHeight { get; set; }

        // Units
        public float MetersScale { get; set; } = 1f;
        public float PhotometricScale { get; set; }
        public SceneCoordSys CoordinateSystem { get; set; }
        public ApiVector SceneUpDir { get; set; } = new ApiVector(0f, 0f, 1f);
    }

    public class SceneFiles
    {
        /// <summary>The horizon image or skybox file, when the horizon uses one.</summary>
        public string HorizonFile { get; set; }
    }

    public class EngineExportInfo
    {
        public string EngineType { get; set; }
        public string ExporterVersion { get; set; }
        public string HostAppName { get; set; }
        public string HostAppVersion { get; set; }
    }

    public class ExportResult
    {
        public string VRaySceneString { get; set; }
    }
}
