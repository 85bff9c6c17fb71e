/*
 * Holds the video export settings as local editable copies and runs an export with them. Each
 * setting is built from the value in the current settings data. ExportVideoAsync pushes the local
 * values to the renderer, runs the exporter, and always restores the renderer from the stored
 * settings data. After a successful export it reads the file's shell metadata and reports it to
 * ExportObserver. Changing the resolution preset locks or unlocks the custom X/Y settings and
 * fills them with the resolution the preset converts to.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Eltador.BasicTypes;
using Eltador.ClickTracking;
using Eltador.EltadorSettings;
using Converter = Eltador.EltadorSettings.Converter;
using Setting = Eltador.EltadorSettings.Setting;
using Eltador.Gui.Bootstrapping;
using Eltador.License;
using Eltador.Renderer;
using Eltador.VideoRecording;

namespace Eltador.Gui.VideoRecording
{
    /// <summary>
    /// Passed as the owner to every StandardSetting it builds.
    /// </summary>
    public class VideoExportViewModel : ObservableObject, ISettingsOwner
    {
        private SettingsDataProvider _settingsDataProvider;
        private RendererSettingsSetter _rendererSettingsSetter;
        private VideoExporter _videoExporter;

        public const uint ResolutionWarningSize = 4096;
        public const uint ResolutionLimitSize = 8192;

        public ICurrentSingleSetting<BasicTypes.ScreenshotResolution> ScreenshotResolution { get; }
        public ICurrentSingleSetting<uint> ScreenshotResolutionX { get; }
        public ICurrentSingleSetting<uint> ScreenshotResolutionY { get; }
        public ICurrentSingleSetting<BitrateMode> RecordBitrateMode { get; }
        public ICurrentSingleSetting<BasicTypes.FramesPerSecond> FramesPerSecond { get; }

        public double AspectRatio
        {
            // Double division, so 1920 by 1080 gives about 1.78, while a Y of 0 gives Infinity, or
            // NaN if X is also 0.
            get => ScreenshotResolutionX.ActiveValue / (double)ScreenshotResolutionY.ActiveValue;
        }

        public string LastSaveFolder
        {
            get => _videoExporter.LastSaveFolder;
        }

        /// <summary>
        /// Called from the constructor by DependencyInjector, before any setting is built.
        /// </summary>
        [InjectionMethod]
        public void SetupDependencies(SettingsDataProvider settingsDataProvider,
            RendererSettingsSetter rendererSettingsSetter, VideoExporter videoExporter)
        {
            _settingsDataProvider = settingsDataProvider;
            _rendererSettingsSetter = rendererSettingsSetter;
            _videoExporter = videoExporter;
        }

        public void QueueTriggers(System.Action action)
        {
            // Runs the action at once on the caller's thread rather than deferring it.
            action();
        }

        public VideoExportViewModel()
        {
            // Must come first, because BuildStandardSetting reads _settingsDataProvider.
            DependencyInjector.InjectDependencies(this);
            ScreenshotResolution = BuildStandardSetting<Setting.ScreenshotResolution, BasicTypes.ScreenshotResolution>();
            ScreenshotResolutionX = BuildStandardSetting<Setting.ScreenshotResolutionX, uint>();
            ScreenshotResolutionY = BuildStandardSetting<Setting.ScreenshotResolutionY, uint>();
            RecordBitrateMode = BuildStandardSetting<Setting.RecordBitrateMode, BitrateMode>();
            FramesPerSecond = BuildStandardSetting<Setting.FramesPerSecond, BasicTypes.FramesPerSecond>();

            // The preset handler updates the X/Y lock state, and the X/Y handlers notify bindings
            // that AspectRatio changed.
            ScreenshotResolution.PropertyChanged += (a, b) => OnScreenshotResolutionChanged();

            ScreenshotResolutionX.PropertyChanged += (a, b) => RaisePropertyChanged(nameof(AspectRatio));
            ScreenshotResolutionY.PropertyChanged += (a, b) => RaisePropertyChanged(nameof(AspectRatio));

            // Run once here so the initial lock state matches the initial preset.
            OnScreenshotResolutionChanged();
        }

        private ICurrentSingleSetting<TValue> BuildStandardSetting<TSetting, TValue>()
            where TSetting : ISingleValueObject<TValue>
        {
            // The initial value is read from CurrentSettingsData when the setting is built.
            var result = new StandardSetting<TValue>(this, _settingsDataProvider.CurrentSettingsData.GetValue<TSetting, TValue>());
            result.SetToDefault();
            return result;
        }

        public async Task ExportVideoAsync(string fileName, IProgressInfo progressInfo,
            CancellationToken token = new CancellationToken())
        {
            // The finally block restores the renderer from the stored settings whether the export
            // succeeds, throws or is cancelled.
            PushSettingsToRenderer();

            try
            {
                await _videoExporter.ExportVideoAsync(fileName, progressInfo, token);
            }
            finally
            {
                ResetRenderer();
            }

            // These zero values are what gets reported if reading the shell properties fails.
            long fileSize = 0L;
            Size size = new Size();
            int frameRate = 0;

            try
            {
                var shellObject = Microsoft.WindowsAPICodePack.Shell.ShellObject.FromParsingName(fileName);
                // GetValueOrDefault turns a missing shell property into 0.
                fileSize = (long)shellObject.Properties.System.Size.Value.GetValueOrDefault();
                size = new Size(
                    (int)shellObject.Properties.System.Video.FrameWidth.Value.GetValueOrDefault(),
                    (int)shellObject.Properties.System.Video.FrameHeight.Value.GetValueOrDefault());
                // The cast applies before the division, which is integer division, so a raw value
                // of 29970 becomes 29 and 30000 becomes 30.
                frameRate = (int)shellObject.Properties.System.Video.FrameRate.Value.GetValueOrDefault() / 1000;
            }
            catch
            {
                // At least try to track exporting
            }

            // Reached only after a successful export, because an exception from the exporter
            // propagates past this point once the renderer is reset. Render quality comes from the
            // stored settings data, not from a local copy.
            ExportObserver.OnExportComplete(new VideoExportUserAction(
                fileSize,
                size,
                _settingsDataProvider.CurrentSettingsData.GetSetting<Setting.RenderQuality>().Value.Value,
                RecordBitrateMode.ActiveValue,
                frameRate));
        }

        private void OnScreenshotResolutionChanged()
        {
            // The aspect argument is null here, and a null result leaves both locked values at 0.
            var resolution = Converter.SettingsResolutionConverter.ConvertResolution(
                ScreenshotResolution.ActiveValue,
                ScreenshotResolutionX.SerializedValue,
                ScreenshotResolutionY.SerializedValue,
                null);

            // One flag covers both X and Y: they are locked for every preset except CUSTOM.
            var xIsLocked = ScreenshotResolution.SerializedValue != BasicTypes.ScreenshotResolution.CUSTOM;
            ScreenshotResolutionX.SetLockedState(xIsLocked, resolution?.Item1 ?? 0);
            ScreenshotResolutionY.SetLockedState(xIsLocked, resolution?.Item2 ?? 0);
        }

        public void PushSettingsToRenderer()
        {
            // Sends the local, possibly edited values, whereas ResetRenderer sends the values held
            // in the settings data.
            PushSettings(
                RecordBitrateMode.ActiveValue,
                FramesPerSecond.ActiveValue,
                ScreenshotResolution.ActiveValue,
                ScreenshotResolutionX.ActiveValue,
                ScreenshotResolutionY.ActiveValue);
        }

        public void ResetRenderer()
        {
            var settingsData = _settingsDataProvider.CurrentSettingsData;

            PushSettings(
                settingsData.GetValue<Setting.RecordBitrateMode, BitrateMode>(),
                settingsData.GetValue<Setting.FramesPerSecond, BasicTypes.FramesPerSecond>(),
                settingsData.GetValue<Setting.ScreenshotResolution, BasicTypes.ScreenshotResolution>(),
                settingsData.GetValue<Setting.ScreenshotResolutionX, uint>(),
                settingsData.GetValue<Setting.ScreenshotResolutionY, uint>());
        }

        private void PushSettings(
            BitrateMode bitrateMode, BasicTypes.FramesPerSecond fps,
            BasicTypes.ScreenshotResolution resolution, uint x, uint y)
        {
            _rendererSettingsSetter.Set("rec_bitrateMode", bitrateMode);
            _rendererSettingsSetter.Set("rec_fps", Converter.FramesPerSecondConverter.Convert(fps));
            // True only for the WINDOW preset.
            _rendererSettingsSetter.Set("r_captureOriginalRes", resolution == BasicTypes.ScreenshotResolution.WINDOW);

            // The aspect ratio x/y is passed as a double, so a y of 0 yields Infinity or NaN. A
            // result of (1920, 1080) is sent as "1920 1080". A null result leaves
            // r_captureResolution untouched.
            var size = Converter.SettingsResolutionConverter.ConvertResolution(resolution, x, y, x / (double) y);
            if (size != null)
            {
                _rendererSettingsSetter.Set("r_captureResolution", $"{size.Item1} {size.Item2}");
            }
        }
    }
}
