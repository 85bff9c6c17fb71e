using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Eltador.BasicTypes;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.Gui.Settings;
using Eltador.Gui.Settings.General;
using Eltador.Gui.Settings.RendererWindow;
using Eltador.Gui.Settings.Visual;
using Eltador.Hmd;
using Eltador.IO;
using Eltador.Renderer;
using Eltador.ViewManagement;
using Unity;
using Unity.Resolution;
using Xunit;

namespace Eltador.Common.Gui.Desktop.Tests;
using Eltador.Common.Gui.Tests;

/// <summary>
/// The legacy settings import: the files an older version left are listed newest first, and importing one merges
/// what it holds, its horizon found among the renderer's horizon textures, into the current settings without resetting
/// the rest. Selecting an entry lets WPF enable Import. The renderer window's settings are locked while a capture or a
/// view export runs, and stay locked until both have ended. In video projection, depth of field is locked while the
/// video editor is closed, also when the host sync sets that projection. Dragging a slider raises its begin and end of
/// change to handlers of the events' declared type.
/// </summary>
public class SettingsTests(GuiHost host) : IDisposable
{
    private static readonly ILogger Logger = new EmptyLogger();
    private readonly string _directory = Directory.CreateTempSubdirectory("eltador-gui-settings-").FullName;
    private readonly NativeFileSystemProvider _fileSystem = new(Logger);

    public void Dispose() => Directory.Delete(_directory, true);

    [Fact]
    public void ALegacyFileIsMergedIntoTheCurrentSettings()
    {
        var legacy = Path.Combine(_directory, "legacy");
        Directory.CreateDirectory(legacy);
        File.WriteAllText(Path.Combine(legacy, "old.xml"), "<SettingsData Version=\"11\"><FieldOfView>60</FieldOfView></SettingsData>");
        File.SetLastWriteTime(Path.Combine(legacy, "old.xml"), DateTime.Now.AddDays(-1));
        File.WriteAllText(Path.Combine(legacy, "newer.xml"), "<SettingsData />");
        File.WriteAllText(Path.Combine(legacy, "notes.txt"), "not settings");
        var manager = new LegacySettingsManager(_fileSystem, Fake.Of<ICompanyDirectoryProvider>((m, a) => legacy));
        var current = new SettingsDataProvider(new SettingsSerializer(Logger), _fileSystem, Logger, _directory);
        current.InitializeSettings();
        current.CurrentSettingsData.SetValue<Setting.WindIntensity, float>(0.25f);
        var viewModel = new LegacyImportWindowViewModel(manager, host.Resolve<ILegacySettingsImporter>(), current);
        var closed = false;
        viewModel.WindowClose = () => closed = true;
        var requeried = false;
        EventHandler onRequery = (_, _) => requeried = true;

        Assert.Equal(["newer", "old"], viewModel.LegacySettingItems.Select(e => e.Name));
        Assert.False(viewModel.ImportCommand.CanExecute(null));
        host.Ui.Invoke(() =>
        {
            viewModel.ImportCommand.CanExecuteChanged += onRequery;
            viewModel.SelectedLegacySetting = viewModel.LegacySettingItems[1];
            CommandManager.InvalidateRequerySuggested();
        });
        host.Ui.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
        Assert.True(requeried && viewModel.ImportCommand.CanExecute(null));
        viewModel.ImportCommand.Execute(null);

        Assert.Equal(60f, current.CurrentSettingsData.GetValue<Setting.FieldOfView, float>());
        Assert.Equal("whiteGround", current.CurrentSettingsData.GetValue<Setting.HorizonSource, string>());
        Assert.Equal(0.25f, current.CurrentSettingsData.GetValue<Setting.WindIntensity, float>());
        Assert.True(closed);
        GC.KeepAlive(onRequery);
    }

    [Fact]
    public void TheRendererWindowSettingsStayLockedWhileACaptureOrAnExportRuns()
    {
        var capture = new CaptureState();
        var exports = new ViewExports();
        var window = host.Ui.Invoke(() => host.Container.Resolve<EltadorWindowSettings>(
            new ParameterOverride("apiCaptureState", capture), new ParameterOverride("viewExportManager", exports)));
        bool Enabled()
        {
            host.Ui.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
            return host.Ui.Invoke(() => window.IsEnabled);
        }

        Assert.True(Enabled());
        exports.Set(true);
        Assert.False(Enabled());
        // A screenshot taken and done while the export runs.
        capture.Set(CaptureStates.CaptureScreenshot);
        capture.Set(CaptureStates.NotCapturing);
        Assert.False(Enabled());
        exports.Set(false);
        Assert.True(Enabled());

        // A view exported and done while a video is captured.
        capture.Set(CaptureStates.CaptureVideo);
        exports.Set(true);
        exports.Set(false);
        Assert.False(Enabled());
        capture.Set(CaptureStates.NotCapturing);
        Assert.True(Enabled());
        host.Ui.Invoke(window.Close);
    }

    [Fact]
    public void TheDepthOfFieldLockOfTheVideoProjectionFollowsTheVideoEditor()
    {
        var settings = new SettingsDataProvider(new SettingsSerializer(Logger), _fileSystem, Logger, _directory);
        settings.InitializeSettings();
        settings.CurrentSettingsData.SetValue<Setting.ProjectionMode, ProjectionModes>(ProjectionModes.VIDEO);
        var mode = GuiMode.Default;
        EventHandler<GuiModeChangedEventArgs> modeChanged = null;
        var state = Fake.Of<IApplicationState>((method, args) =>
        {
            if (method.Name == "add_GuiModeChanged") modeChanged += (EventHandler<GuiModeChangedEventArgs>)args[0];
            return method.Name == "get_GuiMode" ? mode : null;
        });
        // The GUI mode, switched as the video editor is opened and closed.
        void Set(GuiMode next) => modeChanged(state, new GuiModeChangedEventArgs(mode, mode = next));
        var viewModel = host.Ui.Invoke(() => new RenderingSettingsViewModel(Fake.Of<IHmdState>(),
            Fake.Of<IEltadorCameraSync>(), Fake.Of<ICameraSyncState>(), settings, state));

        Assert.True(viewModel.DofStrength.IsLocked);
        host.Ui.Invoke(() => Set(GuiMode.VideoEditor));
        Assert.False(viewModel.DofStrength.IsLocked);
        host.Ui.Invoke(() => Set(GuiMode.Default));
        Assert.True(viewModel.DofStrength.IsLocked);
    }

    [Fact]
    public void TheDepthOfFieldIsLockedWhenTheHostSyncLocksTheVideoProjection()
    {
        var settings = new SettingsDataProvider(new SettingsSerializer(Logger), _fileSystem, Logger, _directory);
        settings.InitializeSettings();
        // The host syncs its camera in video projection while the page's own mode is perspective.
        var cameraSync = Fake.Of<IEltadorCameraSync>((method, args) => method.Name == "GetOverwrittenProjectionMode" ? ProjectionModes.VIDEO : null);
        var syncState = Fake.Of<ICameraSyncState>((method, args) => method.Name == "get_SyncHostAppToEltador" ? true : null);
        var viewModel = host.Ui.Invoke(() => new RenderingSettingsViewModel(Fake.Of<IHmdState>(), cameraSync, syncState,
            settings, Fake.Of<IApplicationState>()));

        Assert.Equal(ProjectionModes.VIDEO, viewModel.ProjectionMode.ActiveValue);
        Assert.True(viewModel.DofStrength.IsLocked);
    }

    [Fact]
    public void ADragOfTheSliderReachesHandlersOfTheDeclaredHandlerType() => host.Ui.Invoke(() =>
    {
        var slider = new SliderSetting();
        var raised = new List<string>();
        slider.AddHandler(SliderSetting.BeginChangeValueEvent, new SliderSetting.ResetEventHandler((_, _) => raised.Add("begin")));
        slider.AddHandler(SliderSetting.EndChangeValueEvent, new SliderSetting.ResetEventHandler((_, _) => raised.Add("end")));
        var thumbHost = (UIElement)slider.FindName("NativeSlider");

        thumbHost.RaiseEvent(new DragStartedEventArgs(0, 0));
        thumbHost.RaiseEvent(new DragCompletedEventArgs(0, 0, false));
        Assert.Equal(["begin", "end"], raised);
    });

    /// <summary>The renderer's capture state, changed from another thread as the renderer changes it.</summary>
    private sealed class CaptureState : IApiCaptureState
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsAvailable => true;
        public CaptureStates State { get; set; }
        public string StateName => State.ToString();

        public void Set(CaptureStates state)
        {
            State = state;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State)));
        }

        public void Occupy(CaptureStates state) => Set(state);
        public void Release(CaptureStates state) => Set(CaptureStates.NotCapturing);
    }

    /// <summary>The view export manager's progress flag, as an export started from the view list sets it.</summary>
    private sealed class ViewExports : IViewExportManager
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsExportInProgress { get; private set; }
        public bool IsCameraUpdateInProgress => false;

        public void Set(bool inProgress)
        {
            IsExportInProgress = inProgress;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExportInProgress)));
        }

        public Task ExportViewAsync(ICadView view) => throw new NotSupportedException();
        public Task<SetCameraResult> ExportViewAsyncAndAwaitCameraTransitionAsync(ICadView view) => throw new NotSupportedException();
    }
}
