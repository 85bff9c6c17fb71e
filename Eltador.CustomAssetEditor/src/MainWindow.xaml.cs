/*
 * Keeps one browser panel and switches PanelHost between it and editor panels. The browser's
 * EditorRequested event puts in an editor, and browse-back puts the same browser back and
 * refreshes it. On load it runs these steps in order: start the renderer, refresh the projects,
 * run the batch imports, then either create a new asset or open one by id. Any exception stops the
 * steps that remain and is shown as an error.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Eltador.ContentTooling.Common.Gui;
using Eltador.CustomAssetEditor.Editor;
using Unity;

namespace Eltador.CustomAssetEditor
{
	/// <summary>
	/// Shows the project browser, or the editor of one project until the editor goes back. On load it starts the
	/// preview renderer and follows the command line: open an asset by id, start a new one, or import asset projects.
	/// </summary>
	public partial class MainWindow : Window
	{
		private readonly ICommandLineOptions _commandLineOptions;
		private readonly DebugViewportController _debugViewportController;
		private readonly BrowserPanel _browserPanel;

		public MainWindow(ICommandLineOptions commandLineOptions, DebugViewportController debugViewportController)
		{
			_commandLineOptions = commandLineOptions;
			_debugViewportController = debugViewportController;
			InitializeComponent();
			Title = Eltador.ContentTooling.Localization.CustomAssetEditor.Title_Text;

			_browserPanel = new BrowserPanel();
			// The browser instance stays in _browserPanel, so later steps can put it back without
			// rebuilding it.
			_browserPanel.EditorRequested += (sender, editorViewModel) => PanelHost.Content = new EditorPanel { DataContext = editorViewModel };
			PanelHost.Content = _browserPanel;
		}

		private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// A renderer that fails to start only causes a warning, and loading goes on.
				if (!_debugViewportController.Start())
				{
					MessageBox.Show(this, "The preview renderer could not be started.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				}

				await _browserPanel.RefreshAsync(true);

				// Only a CommandLineOptions with BatchImport set supplies files. Any other
				// ICommandLineOptions imports nothing.
				foreach (var projectFile in _commandLineOptions is CommandLineOptions { BatchImport: true } options ? options.Files : Array.Empty<string>())
				{
					await _browserPanel.ImportAsync(projectFile);
					// An import may leave an editor in PanelHost. It is saved and disposed only
					// when it reports CanBeSaved, and the browser is put back either way.
					if (PanelHost.Content is EditorPanel { ViewModel: { } editor } && editor.CanBeSaved)
					{
						await editor.SaveProjectAndCategoriesAsync();
						editor.Dispose();
					}
					PanelHost.Content = _browserPanel;
				}

				if (_commandLineOptions.CreateNew)
				{
					_browserPanel.OpenNew();
				}
				else if (_commandLineOptions.AssetId is Guid assetId && _browserPanel.ViewModel.Projects?.FirstOrDefault(p => p.Id == assetId) is { } entry)
				{
					await _browserPanel.OpenAsync(entry);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private async void BrowseBack_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The browser is shown at once and then refreshes while it is visible.
			PanelHost.Content = _browserPanel;
			await _browserPanel.RefreshAsync(true);
		}
	}
}
