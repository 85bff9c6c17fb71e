/*
 * Builds a standalone package of the current scene in a temporary folder that belongs to this
 * instance. ExportScene asks the renderer's capture API to write the scene into TargetTempDir and
 * blocks until the completion callback reports a result. CompileScene then copies in the loader
 * and error-handler assemblies and writes a settings.json of the hosted settings, with file paths
 * rewritten and the caption forced on, before compiling the output. Cleanup deletes the folder.
 * Because the folder is fixed when the exporter is constructed, all three calls must be made on
 * the same instance, with Cleanup coming last.
 */
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.Localization;
using Eltador.Renderer;
using Eltador.RendererApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Eltador.StandaloneExport
{
    using Commands = Eltador.Localization.Commands;

    public class StandaloneExporter : IStandaloneExporter
    {
        /// <summary>
        /// Only these settings are projected into the standalone's settings.json; all other
        /// settings are left out of the package.
        /// </summary>
        private static readonly HashSet<Type> HostedStandaloneSettings = new HashSet<Type>
        {
            typeof(Setting.CustomLoadingScreenFile),
            typeof(Setting.CustomUiOverlayFile),
            typeof(Setting.CustomUiOverlayAnchor),
            typeof(Setting.CustomIconFile),
            typeof(Setting.CustomWindowCaptionEnabled),
            typeof(Setting.CustomWindowCaption)
        };

        private readonly IEltadorInstance _instance;

        private readonly IFileSystemProvider _fileSystemProvider;

        private readonly IEltadorWindowCaptionManager _windowCaptionManager;

        private readonly SettingsSerializer _settingsSerializer;

        private readonly ObservableSettingsData _settingsData;

        public string TargetTempDir { get; }

        public StandaloneExporter(IEltadorInstance instance, IFileSystemProvider fileSystemProvider, IEltadorWindowCaptionManager windowCaptionManager, SettingsDataProvider settingsProvider, SettingsSerializer settingsSerializer)
        {
            // A random name for each exporter keeps separate exports from sharing a folder; the
            // directory itself is not created here.
            TargetTempDir = Path.Combine(TempPath.GetTempPath(), "EnscExp-" + Path.GetRandomFileName());
            _instance = instance;
            _fileSystemProvider = fileSystemProvider;
            _windowCaptionManager = windowCaptionManager;
            _settingsSerializer = settingsSerializer;
            _settingsData = settingsProvider.CurrentSettingsData;
        }

        public virtual void ExportScene(string standaloneName, StandaloneMode mode)
        {
            EltadorResult exportResult = EltadorResult.GENERIC_ERROR;
            // Stays INVALID_STATE when no capture API is available, and that value becomes the
            // error thrown below.
            EltadorResult startResult = EltadorResult.INVALID_STATE;
            string resultMessage = "";
            // The completion callback sets this, so the method can wait for the export to finish
            // after the API scope has been disposed.
            AutoResetEvent waitHandle = new AutoResetEvent(false);
            using (IEltadorApiScope eltadorApiScope = _instance.BeginApiScope())
            {
                if (eltadorApiScope.TryGetCaptureApi(out var captureApi))
                {
                    startResult = captureApi.StartCreateStandalone(TargetTempDir, standaloneName, mode, delegate(int code, string message)
                    {
                        exportResult = (EltadorResult)code;
                        resultMessage = message;
                        waitHandle.Set();
                    });
                }
            }
            // Throwing here, before WaitOne, keeps the method from waiting on a callback for an
            // export that never started.
            if (startResult != EltadorResult.SUCCESS)
            {
                throw new EltadorRendererException(startResult, Commands.StandaloneExport_Error_Title);
            }
            // There is no timeout, so the thread blocks until the callback runs.
            waitHandle.WaitOne();
            if (exportResult != EltadorResult.SUCCESS)
            {
                throw new EltadorRendererException(exportResult, resultMessage);
            }
        }

        public void CompileScene(StandaloneLoaderCompiler compiler, string outputFileName, bool useCustomCaptionIcon = false)
        {
            compiler.CopyErrorHandlerAssemblies(TargetTempDir);
            compiler.CopyHostAssemblies(TargetTempDir);
            // The edits below are made to this projection, and the projection is what gets
            // serialized.
            var standaloneSettings = _settingsData.GetSettingsProjection(HostedStandaloneSettings);
            // Each custom file that exists gets a fixed relative path under Data/Textures that
            // keeps its extension. For example, a loading screen at a path ending in bg.png
            // becomes Data\Textures\CustomLoadingScreenBackground.png on Windows. The files
            // themselves are not copied here.
            AdjustPath<Setting.CustomLoadingScreenFile>("CustomLoadingScreenBackground");
            AdjustPath<Setting.CustomUiOverlayFile>("CustomUIOverlay");
            AdjustPath<Setting.CustomIconFile>("CustomIcon");
            // This reads the full settings, before the projection's caption values are
            // overwritten.
            bool useCustomCaption = _settingsData.GetValue<Setting.CustomWindowCaptionEnabled, bool>();
            standaloneSettings.OwnedValues.Add(typeof(Setting.CustomWindowCaptionEnabled));
            // The standalone always has the caption enabled. When the user had no custom caption
            // turned on, the branded caption is stored as its value instead.
            standaloneSettings.SettingsData.Set(new Setting.CustomWindowCaptionEnabled
            {
                Value = true
            });
            standaloneSettings.OwnedValues.Add(typeof(Setting.CustomWindowCaption));
            if (!useCustomCaption)
            {
                standaloneSettings.SettingsData.Set(new Setting.CustomWindowCaption
                {
                    Value = _windowCaptionManager.BrandedCaption
                });
            }
            // The settings file is written into the folder before the folder is handed to Compile.
            _fileSystemProvider.WriteAllText(Path.Combine(TargetTempDir, "settings.json"), _settingsSerializer.Serialize(standaloneSettings));
            compiler.Compile(TargetTempDir, outputFileName, useCustomCaptionIcon);
            void AdjustPath<T>(string newNameWithoutExtension) where T : ISingleValueObject<string>, new()
            {
                if (standaloneSettings.SettingsData.TryGetValue<T>(out var setting))
                {
                    string path = setting.Value;
                    // A path that is blank or points to a missing file keeps its original value,
                    // so it is written unchanged.
                    if (!string.IsNullOrWhiteSpace(path) && _fileSystemProvider.Exists(path))
                    {
                        SettingsData settingsData = standaloneSettings.SettingsData;
                        T adjustedSetting = new T();
                        adjustedSetting.Value = Path.Combine("Data", "Textures", newNameWithoutExtension + Path.GetExtension(path));
                        settingsData.Set(adjustedSetting);
                    }
                }
            }
        }

        public void Cleanup()
        {
            // Any exception during deletion is swallowed, so Cleanup never throws.
            try
            {
                if (_fileSystemProvider.DirectoryExists(TargetTempDir))
                {
                    _fileSystemProvider.DeleteDirectory(TargetTempDir, true);
                }
            }
            catch
            {
            }
        }
    }
}
