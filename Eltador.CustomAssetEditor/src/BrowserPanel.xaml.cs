/*
 * Code-behind for the project browser. It reads the directories from the settings manager, loads
 * projects through BrowserViewModel, and shows errors in a message box owned by the window. Every
 * way of opening a project makes a fresh EditorViewModel from the factory and hands it to
 * EditorRequested subscribers. Saving checks for conflicts before it writes anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Eltador.CustomAssetEditor.Editor;
using Eltador.CustomAssetEditor.Settings;
using Eltador.Gui.Bootstrapping;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Unity;

namespace Eltador.CustomAssetEditor
{
	/// <summary>
	/// The asset projects of the project directory: create, edit, import, delete and recategorise them, save or
	/// discard those changes, and export all assets. Opening a project hands an <see cref="EditorViewModel"/> on
	/// through <see cref="EditorRequested"/>.
	/// </summary>
	public partial class BrowserPanel : UserControl
	{
		/// <summary>
		/// Raised on a success text to let it fade out.
		/// </summary>
		public static readonly RoutedEvent FadeOutEvent = EventManager.RegisterRoutedEvent("FadeOut", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BrowserPanel));

		private ISettingsManager _settingsManager;
		private ProjectDirectoryLockFactory _projectDirectoryLockFactory;
		/// <summary>
		/// A factory rather than a single instance, so each opened project gets its own editor.
		/// </summary>
		private Func<EditorViewModel> _editorViewModelFactory;

		public event EventHandler<EditorViewModel> EditorRequested;

		public BrowserViewModel ViewModel { get; private set; }

		[InjectionMethod]
		public void SetUpDependencies(BrowserViewModel viewModel, ISettingsManager settingsManager, ProjectDirectoryLockFactory projectDirectoryLockFactory, Func<EditorViewModel> editorViewModelFactory)
		{
			ViewModel = viewModel;
			_settingsManager = settingsManager;
			_projectDirectoryLockFactory = projectDirectoryLockFactory;
			_editorViewModelFactory = editorViewModelFactory;
		}

		public BrowserPanel()
		{
			InitializeComponent();
			// DataContext reads ViewModel, which only SetUpDependencies assigns, so injection has
			// to happen first.
			DependencyInjector.InjectDependencies(this);
			DataContext = ViewModel;
		}

		/// <summary>
		/// Shows the directories and reloads the projects when the directory changed since the last load.
		/// </summary>
		public async Task RefreshAsync(bool force = false)
		{
			var settings = _settingsManager.Load();
			ProjectDirectoryText.Text = "Projects: " + settings.ProjectDirectory;
			OutputDirectoryText.Text = "Output: " + settings.OutputDirectory;
			// The directory labels are updated even when the settings fail validation. In that
			// case nothing is loaded.
			if (!_settingsManager.Validate())
			{
				return;
			}

			try
			{
				// The first load (Projects still null) and forced calls always reload. Otherwise
				// the view model reloads only if the directory changed.
				if (force || ViewModel.Projects == null)
				{
					await ViewModel.RefreshAsync();
				}
				else
				{
					await ViewModel.RefreshIfProjectDirectoryContainsChangesAsync();
				}
				// Bound after the refresh, so the list shows whatever collection the refresh left
				// in Projects.
				ProjectList.ItemsSource = ViewModel.Projects;
				CategoryBox.ItemsSource = ViewModel.CategoryProvider.Categories;
			}
			catch (Exception e)
			{
				ShowError(e.Message);
			}
		}

		public void OpenNew()
		{
			var editor = _editorViewModelFactory();
			editor.OpenNewProject();
			EditorRequested?.Invoke(this, editor);
		}

		/// <summary>
		/// Opens a project for editing; a project that another session edits is refused.
		/// </summary>
		public async Task OpenAsync(AssetProjectListEntry entry)
		{
			IDisposable projectLock;
			try
			{
				// The lock is taken before any editor exists, so a refused project never gets an
				// editor.
				projectLock = await _projectDirectoryLockFactory.LockProjectAsync(entry.FilePath);
			}
			catch (ProjectLockException e)
			{
				ShowError(e.Message);
				return;
			}

			var editor = _editorViewModelFactory();
			// The panel keeps no reference to the lock, so releasing it is up to the editor.
			editor.OpenProject(entry.FilePath, projectLock);
			EditorRequested?.Invoke(this, editor);
		}

		/// <summary>
		/// Imports an asset project from outside the project directory into an editor; it is saved there on save.
		/// </summary>
		public async Task ImportAsync(string projectFile)
		{
			// The duplicate callback does nothing. Import errors reach the caller; Import_Click
			// catches them.
			var assetImport = await ViewModel.ImportAssetProjectAsync(projectFile, duplicate => { });
			var editor = _editorViewModelFactory();
			editor.OpenImportedProject(assetImport);
			EditorRequested?.Invoke(this, editor);
		}

		/// <summary>
		/// Copied with ToList, and an empty list when no projects are loaded, so callers always get
		/// a collection.
		/// </summary>
		private IEnumerable<AssetProjectListEntry> SelectedProjects => ViewModel.Projects?.Where(p => p.IsSelected).ToList() ?? new List<AssetProjectListEntry>();

		private void New_Click(object sender, RoutedEventArgs e) => OpenNew();

		private async void Edit_Click(object sender, RoutedEventArgs e)
		{
			// Editing uses the list's current item, not the IsSelected checkmarks that the bulk
			// actions read.
			if (ProjectList.SelectedItem is AssetProjectListEntry entry)
			{
				await OpenAsync(entry);
			}
		}

		private async void Import_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog { Filter = "Asset projects|*.assetpkg", CheckFileExists = true };
			if (dialog.ShowDialog(Window.GetWindow(this)) != true)
			{
				return;
			}

			try
			{
				await ImportAsync(dialog.FileName);
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
			}
		}

		private async void Delete_Click(object sender, RoutedEventArgs e)
		{
			var failed = await ViewModel.DeleteProjectsAsync(SelectedProjects);
			if (failed.Any())
			{
				// The failed entries are listed, separated by commas.
				ShowError("Could not delete: " + string.Join(", ", failed));
			}
		}

		private void Recategorise_Click(object sender, RoutedEventArgs e)
		{
			// Without a category chosen in the box, nothing happens.
			if (CategoryBox.SelectedValue is Guid category)
			{
				ViewModel.RecategoriseProjects(SelectedProjects, category);
			}
		}

		private async void Save_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var conflicts = (await ViewModel.DetectConflictsAsync()).ToList();
				if (conflicts.Any())
				{
					// Any conflict stops the save completely. Only the dialog is shown, and
					// nothing is written.
					new ConflictResolution.ConflictsDialog(conflicts) { Owner = Window.GetWindow(this) }.ShowDialog();
					return;
				}

				var failures = await ViewModel.SaveChangesAsync(new Progress<double>());
				if (failures.Any())
				{
					// Each failure is shown on its own line with its key and message. The success
					// text fades only when there were none.
					ShowError(string.Join(Environment.NewLine, failures.Select(f => $"{f.Key}: {f.Value.Message}")));
					return;
				}

				SuccessText.RaiseEvent(new RoutedEventArgs(FadeOutEvent));
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
			}
		}

		private void Discard_Click(object sender, RoutedEventArgs e) => ViewModel.DiscardChanges();

		private async void ExportAll_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new ExportDialog { Owner = Window.GetWindow(this), ExportDirectory = _settingsManager.Load().OutputDirectory };
			if (dialog.ShowDialog() != true)
			{
				return;
			}

			try
			{
				// Read on the UI thread before Task.Run, so the background export never touches
				// the dialog.
				var exportDirectory = dialog.ExportDirectory;
				// Exporting runs on the thread pool to keep the panel responsive. Its exceptions
				// surface at the await and are shown.
				await Task.Run(() => ViewModel.ExportAll(exportDirectory, new Progress<double>()));
				SuccessText.RaiseEvent(new RoutedEventArgs(FadeOutEvent));
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
			}
		}

		private async void ProjectDirectory_Click(object sender, RoutedEventArgs e)
		{
			if (TryPickDirectory(_settingsManager.Load().ProjectDirectory, out var directory))
			{
				var settings = _settingsManager.Load();
				settings.ProjectDirectory = directory;
				_settingsManager.Save(settings);
				// Forced, because a new directory needs a full reload even if the view model
				// already has projects.
				await RefreshAsync(true);
			}
		}

		private async void OutputDirectory_Click(object sender, RoutedEventArgs e)
		{
			if (TryPickDirectory(_settingsManager.Load().OutputDirectory, out var directory))
			{
				var settings = _settingsManager.Load();
				settings.OutputDirectory = directory;
				_settingsManager.Save(settings);
				await RefreshAsync(true);
			}
		}

		private bool TryPickDirectory(string initialDirectory, out string directory)
		{
			using (var dialog = new CommonOpenFileDialog { IsFolderPicker = true, EnsurePathExists = true, InitialDirectory = initialDirectory })
			{
				// The dialog is disposed when the using block ends, whether or not a folder was
				// chosen.
				if (dialog.ShowDialog(Window.GetWindow(this)) == CommonFileDialogResult.Ok)
				{
					directory = dialog.FileName;
					return true;
				}
			}

			// On cancel, directory is null and the result is false.
			directory = null;
			return false;
		}

		private void ShowError(string message)
		{
			MessageBox.Show(Window.GetWindow(this), message, Eltador.ContentTooling.Localization.CustomAssetEditor.Title_Text, MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}
}
