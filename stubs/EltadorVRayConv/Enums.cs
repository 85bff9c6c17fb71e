// Stands in for the enumerations of the EltadorVRayConv scene conversion library that VrsceneExporter and
// ViewVraySceneExporter name. MaterialType keeps the renderer's material type order (the exporter casts by number).
namespace EltadorVRayConv
{
    public enum QualityLevel
    {
        /// <summary>Sampling follows the scene's own settings.</summary>
        QualityLevel_MatchSettings = 0,
        /// <summary>Sampling for a final image.</summary>
        Final,
    }

    public enum MaterialType
    {
        Default = 0,
        Grass = 1,
        Water = 2,
        Foliage = 3,
        Clearcoat = 4,
    }

    public enum MaterialTextures
    {
        Texture_Diffuse = 0,
        Texture_Bump,
        Texture_Mask,
        Texture_Roughness,
        /// <summary>Number of texture slots of a material.</summary>
        Texture_Count,
    }

    public enum CameraProjectionMode
    {
        Perspective = 0,
        Orthographic,
    }

    public enum SceneCoordSys
    {
        /// <summary>Right-handed, Y up (the exporter flips its Z-up transforms into this frame).</summary>
        SceneCoordSysOpenGL = 0,
    }

    public enum HorizonSource
    {
        Horizon_None = 0,
        Horizon_File,
        Horizon_Skybox,
    }

    public enum SkyboxType
    {
        SkyBox_Cubemap = 0,
        SkyBox_Dome,
        SkyBox_Spherical,
    }
}
