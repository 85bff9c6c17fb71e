/*
 * Builds the list of renderer commands sent before initialisation. These cover the window caption,
 * custom loading screen and icon, ray tracing, DLSS and locale. When the project gives pre-config
 * files priority, any setting named in the system or user pre-config file is left out, and a log
 * line records it, so the file's value wins.
 */
using Eltador.ComputerStats;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using static Eltador.EltadorSettings.Setting;
using Eltador.RendererApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Renderer
{
    public class PreInitCommandsCollector : IPreInitCommandsCollector
    {
        #region Fields
        /// <summary>
        /// Both files are parsed, system first and then user. A setting named in either one is
        /// enough to suppress the generated command.
        /// </summary>
        private static readonly IEnumerable<RendererConfigurationFile> PreConfigFiles = new[]
        {
            RendererConfigurationFile.SystemPre,
            RendererConfigurationFile.UserPre
        };

        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly IProjectSettings _projectSettings;
        private readonly RendererConfigurationParser _rendererConfigParser;
        private readonly IEltadorWindowCaptionManager _captionManager;
        private readonly ComputerStatsInquirer _computerStatsInquirer;
        private readonly ILanguagesProvider _languagesProvider;
        private readonly ILogger _logger;
        #endregion
        #region Constructors
        public PreInitCommandsCollector
        (
            ISettingsDataProvider settingsDataProvider,
            IProjectSettings projectSettings,
            RendererConfigurationParser rendererConfigParser,
            IEltadorWindowCaptionManager captionManager,
            ComputerStatsInquirer computerStatsInquirer,
            ILanguagesProvider languagesProvider,
            ILogger logger
        )
        {
            _settingsDataProvider = settingsDataProvider;
            _projectSettings = projectSettings;
            _rendererConfigParser = rendererConfigParser;
            _captionManager = captionManager;
            _computerStatsInquirer = computerStatsInquirer;
            _languagesProvider = languagesProvider;
            _logger = logger;
        }
        #endregion
        #region Methods
        public List<string> CollectPreInitCommands()
        {
            var gpuFeatures = _computerStatsInquirer.GetGpuFeatures();
            var settingsData = _settingsDataProvider.CurrentSettingsData;

            // The comparison ignores case, so "R_RTX" in a config file also suppresses "r_rtx".
            var ignoredSettings = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            if (_projectSettings.PrioritizePreConfigDuringStartup)
            {
                foreach (var file in PreConfigFiles)
                {
                    // A parse failure is logged and skipped, so the other file is still read.
                    // Settings already added from the failing file before the exception stay
                    // ignored.
                    try
                    {
                        foreach (var configCommand in _rendererConfigParser.ParseConfigurationCommands(file))
                            ignoredSettings.Add(configCommand.Setting);
                    }
                    catch (Exception e)
                    {
                        _logger.LogException(e, $"Failed to parse pre-init commands from {file}.", LogLevel.Error);
                    }
                }
            }

            var preInitCommands = new List<string>();
            // The local function captures ignoredSettings and preInitCommands, so the commands
            // come out in the order of the calls below.
            void AddPreInitCommand(string setting, object value)
            {
                // Booleans become "1" or "0", for example true becomes "1". Other values use
                // ToString, and null is passed on as null.
                if (value is bool boolValue)
                    value = boolValue ? "1" : "0";

                // The command text is built before the ignore check so that the log message can
                // show exactly what was suppressed.
                var rendererCommand = RendererSettingsCommandHelper.ParseAsCommand(setting, value?.ToString());
                if (ignoredSettings.Contains(setting))
                {
                    _logger.LogInformation($"Ignoring '{rendererCommand}' on startup due to .cfg override.");
                    return;
                }
                
                preInitCommands.Add(rendererCommand);
            }

            AddPreInitCommand("w_captionMode", _captionManager.GetCaptionModeString());
            AddPreInitCommand("w_captionString", _captionManager.Caption);
            AddPreInitCommand("g_loadingScreenCustom", settingsData.GetValue<CustomLoadingScreenFile, string>());
            AddPreInitCommand("w_captionIcon", settingsData.GetValue<CustomIconFile, string>());
            // Ray tracing is requested only when the user setting and the GPU support are both
            // true. If the setting is on but the hardware lacks support, "0" is still sent unless
            // a config file overrides it.
            AddPreInitCommand("r_rtx", settingsData.GetValue<RtxRaytracing, bool>() && gpuFeatures.IsHardwareRaytracingSupported);
            AddPreInitCommand("r_dlss", settingsData.GetValue<UseDlss, bool>() && gpuFeatures.IsDlssSpported);
            AddPreInitCommand("g_locale", _languagesProvider.ActiveLanguage.Name);

            return preInitCommands;
        }
        #endregion
    }
}
