using System.IO;
using System.Windows.Input;
using System.Windows.Threading;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.Gui.Settings.General;
using Eltador.IO;
using Xunit;

namespace Eltador.Common.Gui.Desktop.Tests;
using Eltador.Common.Gui.Tests;

/// <summary>
/// The legacy settings import: the files an older version left are listed newest first, and importing one merges
/// what it holds, its horizon found among the renderer's horizon textures, into the current settings without resetting
/// the rest. Selecting an entry lets WPF enable Import.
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
}
