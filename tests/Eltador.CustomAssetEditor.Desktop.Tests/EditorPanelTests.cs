/*
 * Builds the custom asset editor the way the application does, opens a new project in it and
 * drives its panel's routed commands, then checks the thumbnail, the renderer camera and the
 * project and asset definition files written to disk. OpenNewProjectAsync gives each test its own
 * container, editor and panel, with the directory interfaces replaced by the two nested classes.
 * WhileAsync polls the editor's loading and thumbnail flags between steps instead of awaiting
 * them. CloseWindow runs on a pool thread beside a command, because the error or file dialogs it
 * waits for are modal and hold the UI thread until they close.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Eltador.Assets;
using Eltador.ContentTooling.Common;
using Eltador.ContentTooling.Common.Gui;
using Eltador.Core.Desktop.Tests;
using Eltador.CustomAssetEditor.Bootstrapping;
using Eltador.CustomAssetEditor.Categories;
using Eltador.CustomAssetEditor.Editor;
using Eltador.CustomAssetEditor.Settings;
using Eltador.IO;
using GlmSharp;
using Unity;
using Xunit;

namespace Eltador.CustomAssetEditor.Desktop.Tests;

/// <summary>
/// The editor panel's commands on the editor as App joins it through the Bootstrapper, with the preview renderer (the
/// Windows build of the renderer stand-in in Renderer/Bin64) started as the main window starts it, and the converter
/// stand-in beside it; the project and output directories are a temporary folder's.
/// </summary>
public class EditorPanelTests
{
    /// <summary>The installed layout's renderer folder, beside the tests.</summary>
    private sealed class TestLayout : IApplicationDirectories
    {
        public string RootPath => AppContext.BaseDirectory;
        public string PathToRendererBinaries => Path.Combine(AppContext.BaseDirectory, "Renderer", "Bin64");
        public string PathToRendererTextures => Path.Combine(AppContext.BaseDirectory, "Renderer", "SystemData", "Textures");
        public string LocalizationBaseDir => AppContext.BaseDirectory;
        public string EltadorStandaloneHostLauncherDir => AppContext.BaseDirectory;
        /// <summary>
        /// This layout names a converter executable inside the renderer binaries folder, so imports
        /// and exports can run their conversion step.
        /// </summary>
        public string AssetConverterGltfExe => Path.Combine(PathToRendererBinaries, "AssetConverterglTF.exe");
    }

    private sealed class TemporaryCompanyDirectory : ICompanyDirectoryProvider
    {
        /// <summary>
        /// Each instance makes a fresh folder under the system temp directory once, at
        /// construction; all three methods return that same folder whatever parent path they are
        /// given.
        /// </summary>
        private readonly string _directory = Directory.CreateTempSubdirectory("EditorPanelTests").FullName;
        public string GetLegacyCompanyDirectory(string parentPath) => _directory;
        public string GetCompanyDirectory(string parentPath) => _directory;
        public string GetWritableDirectory() => _directory;
    }

    /// <summary>
    /// Returns the container too, so tests can resolve the same viewport controller, settings and
    /// asset utilities that the editor uses.
    /// </summary>
    private static async Task<(IUnityContainer Container, EditorViewModel Editor, EditorPanel Panel)> OpenNewProjectAsync()
    {
        var container = new UnityContainer();
        container.RegisterInstance<ICommandLineOptions>(CommandLineOptions.Parse(["--createNew"]));
        // The test instances are registered after RegisterTypes so that, under Unity's
        // last-registration-wins rule, they replace any registration of the same interfaces made
        // there.
        Bootstrapper.RegisterTypes(container);
        container.RegisterInstance<IApplicationDirectories>(new TestLayout());
        container.RegisterInstance<ICompanyDirectoryProvider>(new TemporaryCompanyDirectory());
        Bootstrapper.Initialize(container);
        // The preview renderer must be running before a project opens; a false result fails the
        // test here rather than in a later wait.
        Assert.True(container.Resolve<DebugViewportController>().Start());
        await container.Resolve<CategoryProvider>().EnsureCategoriesLoadedAsync(); // as the main window's browser loads them
        var editor = container.Resolve<EditorViewModel>();
        // Opening starts an asynchronous model load; the returned tuple is only usable once
        // IsModelLoading clears.
        editor.OpenNewProject();
        await WhileAsync(() => editor.IsModelLoading);
        // The panel's commands find the editor through this DataContext.
        return (container, editor, new EditorPanel { DataContext = editor });
    }

    private static async Task WhileAsync(Func<bool> condition)
    {
        // Polls at most 100 times with 50 ms between checks, so it gives up after about 5 s
        // without throwing; it returns at once if the condition is already false, and the asserts
        // that follow report any timeout.
        for (var i = 0; i < 100 && condition(); i++) await Task.Delay(50);
    }

    [Fact]
    public void Create_StoresTheRenderersCaptureWithItsCameraPose_ShowDecodesIt_GoToReturnsThere() => UiThread.Run(async () =>
    {
        var (container, editor, panel) = await OpenNewProjectAsync();
        var viewport = container.Resolve<DebugViewportController>();
        // A non-default pose, so the later reset and GoTo can show that the pose stored with the
        // capture comes back.
        viewport.SetCamera(new vec3(1, 2, 3), quat.FromAxisAngle(0.5f, vec3.UnitZ));

        EditorPanel.CreateThumbnailCommand.Execute(null, panel);
        await WhileAsync(() => !editor.HasThumbnail);
        // Moves the camera away so that GoToThumbnailPosition has something to restore.
        viewport.SetCamera(vec3.Zero, quat.Identity);
        EditorPanel.GoToThumbnailPositionCommand.Execute(null, panel);
        EditorPanel.ShowThumbnailCommand.Execute(null, panel);

        var pixel = new byte[1];
        editor.ThumbnailImage.CopyPixels(new System.Windows.Int32Rect(5, 5, 1, 1), pixel, 1, 0);
        Assert.Equal((1920, 1080, (byte)192), (editor.ThumbnailImage.PixelWidth, editor.ThumbnailImage.PixelHeight, pixel[0]));
        Assert.Equal(new vec3(1, 2, 3), viewport.GetCamera().Position);
    });

    [Fact]
    public void Save_ANewAssetInANewCategory_WritesTheProjectAndTheDefinitionWithItsOutline_WhichAShorterExportReplaces() => UiThread.Run(async () =>
    {
        var (container, editor, panel) = await OpenNewProjectAsync();
        var window = new Window { Content = panel };
        window.Show(); // the category picker takes its template from the theme dictionary
        editor.Title = "Chair";
        editor.Description = "Four oak legs";
        var category = new Category { Id = Guid.NewGuid(), Name = "Seating" };
        editor.AllCategories.Add(category);
        editor.AssetCategory = category.Id;
        // The model is written one level above the project directory, outside the project folder,
        // and must be imported from there.
        var model = Path.Combine(container.Resolve<ISettingsManager>().Load().ProjectDirectory, "..", "chair.obj");
        // Four vertices and two triangles with two materials, Wood and Metal.
        File.WriteAllText(model, "v 0 0 0\nv 1 0 0\nv 1 2 0\nv 0 2 3\nusemtl Wood\nf 1 2 3\nusemtl Metal\nf 1 3 4\n");
        editor.ImportModel(model, _ => true);
        await WhileAsync(() => editor.IsModelLoading);
        EditorPanel.CreateThumbnailCommand.Execute(null, panel);
        await WhileAsync(() => !editor.HasThumbnail);

        using var saved = new CancellationTokenSource();
        // The error dialog would block Save; CloseWindow closes it if it shows, and cancelling
        // right after Save returns makes it report false when no dialog appeared.
        var exportFailed = Task.Run(() => CloseWindow(Eltador.ContentTooling.Localization.CustomAssetEditor.GenerateAsset_Error_Title, saved.Token));
        ApplicationCommands.Save.Execute(null, panel);
        saved.Cancel();

        Assert.False(await exportFailed, "The export's error message showed.");
        var definitionFile = container.Resolve<AssetUtilities>().GetAssetDefinitionPath(editor.ActiveProject, container.Resolve<ISettingsManager>().Load().OutputDirectory);
        var definition = new AssetDefinitionParser(null).ParseDefinition(File.ReadAllText(definitionFile));
        // The category is stored as its Guid string in the definition.
        Assert.Equal((category.Id.ToString(), 8), (definition.Category, definition.Outline.Points.Length));
        Assert.Equal(editor.ActiveProject.MetaData.AssetOutline.TriangleIndices, definition.Outline.TriangleIndices);
        Assert.True(File.Exists(editor.ProjectFilePath) && !editor.IsNewProject);
        var selector = (CategorySelector)panel.FindName("CategorySelector");
        Assert.Equal(category.Id, ((ComboBox)selector.Template.FindName(CategorySelector.ComboBoxPartName, selector)).SelectedValue);

        editor.Description = "Oak";
        var menuButton = (Button)((StackPanel)((DockPanel)panel.Content).Children[0]).Children[2]; // the Save button's drop-down part
        Keyboard.Focus(menuButton); // the click's focus and its requery of the commands
        menuButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        CommandManager.InvalidateRequerySuggested();
        var exportItem = (MenuItem)menuButton.ContextMenu.Items[1];
        // Command requery is asynchronous, so Export may become enabled only after a few polls.
        await WhileAsync(() => !exportItem.IsEnabled);
        Assert.True(menuButton.ContextMenu.IsOpen && exportItem.IsEnabled, "The menu's Export did not reach the editor.");
        menuButton.ContextMenu.IsOpen = false;
        EditorPanel.ExportCommand.Execute(null, panel);
        // Export writes the unsaved description into the definition without saving the project.
        Assert.Equal("Oak", new AssetDefinitionParser(null).ParseDefinition(File.ReadAllText(definitionFile)).Description);
        editor.GenerateAssetFromLastSavedState(); // as Back -> Discard changes rolls back the export of unsaved changes
        Assert.Equal("Four oak legs", new AssetDefinitionParser(null).ParseDefinition(File.ReadAllText(definitionFile)).Description);
        window.Close();
    });

    [Fact]
    public void Back_AfterAnExportAndAFailedSave_RebuildsTheAssetFromTheSavedProject() => UiThread.Run(async () =>
    {
        var (container, editor, panel) = await OpenNewProjectAsync();
        var window = new Window { Content = panel };
        window.Show();
        editor.Title = "Chair";
        editor.Description = "Four oak legs";
        var model = Path.Combine(container.Resolve<ISettingsManager>().Load().ProjectDirectory, "..", "chair.obj");
        File.WriteAllText(model, "v 0 0 0\nv 1 0 0\nv 1 2 0\nf 1 2 3\n");
        editor.ImportModel(model, _ => true);
        await WhileAsync(() => editor.IsModelLoading);
        EditorPanel.CreateThumbnailCommand.Execute(null, panel);
        await WhileAsync(() => !editor.HasThumbnail);
        ApplicationCommands.Save.Execute(null, panel);
        var definitionFile = container.Resolve<AssetUtilities>().GetAssetDefinitionPath(editor.ActiveProject, container.Resolve<ISettingsManager>().Load().OutputDirectory);

        editor.Description = "Oak";
        EditorPanel.ExportCommand.Execute(null, panel);
        // The saved project is moved aside and a directory is put at its path, so the next save
        // fails.
        File.Move(editor.ProjectFilePath, editor.ProjectFilePath + ".saved");
        Directory.CreateDirectory(editor.ProjectFilePath); // the save cannot write the project file
        // Waits up to 10 s for the window titled with the save-and-export text and reports whether
        // it showed.
        var saveFailed = Task.Run(() => CloseWindow(Eltador.ContentTooling.Localization.Common.SaveChangesAndExport_Button, new CancellationTokenSource(10_000).Token));
        ApplicationCommands.Save.Execute(null, panel);
        Assert.True(await saveFailed, "The save's error message did not show.");
        Directory.Delete(editor.ProjectFilePath);
        // The saved project is put back so that Back can rebuild the asset from it.
        File.Move(editor.ProjectFilePath + ".saved", editor.ProjectFilePath);
        editor.DiscardChanges(); // as the prompt's Discard does before Back goes on
        NavigationCommands.BrowseBack.Execute(null, panel);

        // The rebuild from the saved project replaces the exported Oak description.
        Assert.Equal("Four oak legs", new AssetDefinitionParser(null).ParseDefinition(File.ReadAllText(definitionFile)).Description);
        window.Close();
    });

    [Fact]
    public void ExportMaterial_AsksForTheFileOfAMaterialPackage() => UiThread.Run(async () =>
    {
        var (_, _, panel) = await OpenNewProjectAsync();
        var dialogClosed = Task.Run(() => CloseWindow(Eltador.Localization.MaterialEditor.ContextMenu_ExportButton_Text, new CancellationTokenSource(10_000).Token));

        // The parameter names the material whose package is exported; closing the file dialog
        // abandons the export.
        ApplicationCommands.SaveAs.Execute("Wood", panel);

        Assert.True(await dialogClosed, "The save dialog did not show.");
    });

    /// <summary>
    /// With a null class name, FindWindowW matches a top-level window by title alone.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindowW(string className, string windowName);

    /// <summary>
    /// PostMessageW queues the message and returns without waiting for the dialog to handle it, so
    /// this thread never blocks on the UI thread.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool PostMessageW(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

    /// <summary>Closes the window of the given title as its close button would, once it shows before the end.</summary>
    private static bool CloseWindow(string title, CancellationToken end)
    {
        // Checks every 100 ms until the token is cancelled.
        for (; !end.IsCancellationRequested; Thread.Sleep(100))
        {
            var window = FindWindowW(null, title);
            // The return value is whether the close message could be posted, not whether the
            // window actually closed.
            if (window != IntPtr.Zero) return PostMessageW(window, 0x0010 /* WM_CLOSE */, IntPtr.Zero, IntPtr.Zero);
        }

        // The token ended before any window with that title appeared.
        return false;
    }
}
