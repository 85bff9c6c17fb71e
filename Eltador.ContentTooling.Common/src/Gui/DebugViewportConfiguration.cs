/*
 * Supplies the setup for a debug viewport, mostly as lists of command strings, each built by
 * RendererSettingsCommandHelper.ParseAsCommand from a setting name and a value string. It also
 * supplies a camera value and the source and destination of a skybox image. Startup parameters
 * carry the commands that run before initialization. The post-startup command list and camera
 * parameters are separate, so a caller can apply them after startup. All members except
 * GetDisableNavigationCommands are virtual, so a subclass can replace single pieces of the
 * configuration.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Eltador.FileSystem;
using Eltador.RendererApi;

namespace Eltador.ContentTooling.Common.Gui
{
    public class DebugViewportConfiguration
    {
        public virtual StartupParameters GetStartupParameters()
        {
            // The UI culture name is read on each call, so the locale sent follows the current
            // thread's UI culture at the time startup parameters are requested.
            return new StartupParameters
            {
                PreInitCommands = new List<string>
                {
                    RendererSettingsCommandHelper.ParseAsCommand("i_onlyFlyingControls", "1"),
                    RendererSettingsCommandHelper.ParseAsCommand("g_locale", CultureInfo.CurrentUICulture.Name)
                }
            };
        }
        
        /// <summary>
        ///     Disables rotation and movement controls.
        /// </summary>
        public List<string> GetDisableNavigationCommands()
        {
            // Unlike the other members this one is not virtual; each call returns a new list, so
            // callers may change it freely.
            return new List<string>
            {
                RendererSettingsCommandHelper.ParseAsCommand("sp_lockedTranslationAxes", "1 1 1"),
                RendererSettingsCommandHelper.ParseAsCommand("sp_lockedRotationAxes", "1 1")
            };
        }

        public virtual List<string> GetPostStartupConfigurationCommands()
        {
            // Values are always passed as strings; values with several parts, such as the capture
            // resolution or sun vector, are space-separated inside one string.
            return new List<string>
            {
                RendererSettingsCommandHelper.ParseAsCommand("showIcons", "0"),
                RendererSettingsCommandHelper.ParseAsCommand("r_whiteBackground", "1"),
                RendererSettingsCommandHelper.ParseAsCommand("r_horizonPlate", "1"),
                RendererSettingsCommandHelper.ParseAsCommand("r_sunshadowResolution", "4096"),
                RendererSettingsCommandHelper.ParseAsCommand("g_sunvec", "-0.31 0.5 0.8"),
                RendererSettingsCommandHelper.ParseAsCommand("g_mouseSunSpeed", "0"),
                RendererSettingsCommandHelper.ParseAsCommand("sp_moveSpeedMultiplier", "0.5"),
                RendererSettingsCommandHelper.ParseAsCommand("r_captureOriginalRes", "0"),
                RendererSettingsCommandHelper.ParseAsCommand("r_captureResolution", "1024 1024"),
                RendererSettingsCommandHelper.ParseAsCommand("r_exposureAdaptionSpeed", "100"),
                RendererSettingsCommandHelper.ParseAsCommand("lic_status", "0"),
                RendererSettingsCommandHelper.ParseAsCommand("g_displayLoadingScreen", "0")
            };
        }

        public virtual EltadorAPI.CameraParams GetPostStartupCameraParams()
        {
            // Starts from the default value and sets only a 45-degree vertical field of view;
            // every other camera setting keeps its default.
            var cam = default(EltadorAPI.CameraParams);
            cam.SetFov(45f, EltadorAPI.FovType.VERTICAL);
            return cam;
        }

        public virtual (string resourceAssemblyName, string resourceName) GetSkyboxResourceLocation()
        {
            // The pair names the assembly that holds the image and the resource name within it;
            // the matching destination comes from GetSkyboxTargetFilePath.
            return (resourceAssemblyName: "Eltador.ContentTooling.Common", resourceName: "Eltador.ContentTooling.Common.Resources.AssetSkybox.jpg");
        }

        public virtual string GetSkyboxTargetFilePath()
        {
            // Places the file in a ContentTooling subfolder of the temp path, so every instance
            // using this default resolves to the same file.
            return Path.Combine(TempPath.GetTempPath(), "ContentTooling", "Skybox.jpg");
        }
    }
}
