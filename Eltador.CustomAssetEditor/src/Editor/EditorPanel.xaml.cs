/*
 * Code-behind for an editor panel that turns routed commands into calls on its EditorViewModel:
 * saving and exporting the asset, discarding changes, navigating back, importing render and
 * collision models, thumbnails and material packages. Saving runs SaveProjectAsync first and
 * exports only if the save succeeded, waiting on both tasks with
 * RunCurrentDispatcherUntilTaskCompletes while a ModalOperationWrapper shows an indeterminate
 * progress overlay. An export without a save sets _unsavedExport, and both ways of leaving (back
 * navigation and discard) regenerate the asset from the last saved state when that flag is set.
 * The thumbnail flags and IsDebugViewportUnresponsive feed the CanExecute handlers, so commands
 * are disabled while a model loads or a thumbnail is being made.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eltador.CustomAssetEditor.Categories;
using Eltador.CustomAssetEditor.ConflictResolution;
using Eltador.Gui;
using Eltador.Gui.Bootstrapping;
using Eltador.Gui.WindowManagement;
using Eltador.Threading;
using Microsoft.Win32;
using Unity;

namespace Eltador.CustomAssetEditor.Editor
{
    /// <summary>
    ///     Interaction logic for EditorPanel.xaml
    /// </summary>
    public partial class EditorPanel : UserControl
    {
        /// <summary>
        /// One open-dialog filter entry, "description|*.gltf;*.obj;*.fbx", so all three model
        /// formats show up under a single choice.
        /// </summary>
        public static readonly string SourceModelFileFilter = Eltador.ContentTooling.Localization.Common.Import_ModelFiles_Name + "|*.gltf;*.obj;*.fbx";
        private static readonly string MaterialPackageFileFilter = string.Format(Eltador.Localization.MaterialEditor.ContextMenu_FileType, "matpkg", "matpkg");

        public static RoutedCommand ImportModelCommand { get; } = new RoutedCommand("ImportModel", typeof(EditorPanel));
        public static RoutedCommand UnlinkCollisionModelCommand { get; } = new RoutedCommand("UnlinkCollisionModel", typeof(EditorPanel));
        public static RoutedCommand CreateThumbnailCommand { get; } = new RoutedCommand("CreateThumbnail", typeof(EditorPanel));
        public static RoutedCommand GoToThumbnailPositionCommand { get; } = new RoutedCommand("GoToThumbnailPosition", typeof(EditorPanel));
        public static RoutedCommand ShowThumbnailCommand { get; } = new RoutedCommand("ShowThumbnail", typeof(EditorPanel));
        public static RoutedCommand ExportCommand { get; } = new RoutedCommand("Export", typeof(EditorPanel));

        /// <summary>
        /// True when there is no view model, a model is loading, or a thumbnail is being created;
        /// viewport and export commands are disabled while it holds.
        /// </summary>
        private bool IsDebugViewportUnresponsive => ViewModel == null || ViewModel.IsModelLoading || _thumbnailCreationIsRunning;

        /// <summary>
        /// With a null view model the ?? falls back to false, so nothing can be exported before a
        /// DataContext is set.
        /// </summary>
        private bool IsReadyForExport => !IsDebugViewportUnresponsive && !_thumbnailCreationIsRunning && (ViewModel?.CanGenerateAsset ?? false);

        /// <summary>
        /// Set after an export-only run, cleared by a successful save or by UndoUnsavedExport;
        /// while set, leaving the panel regenerates the asset from the last saved state.
        /// </summary>
        private bool _unsavedExport;

        /// <summary>
        /// Set for the duration of CreateThumbnailCommand_OnExecuted; it makes
        /// IsDebugViewportUnresponsive true, which disables export and the other viewport commands.
        /// </summary>
        private bool _thumbnailCreationIsRunning;
        /// <summary>
        /// Blocks a repeat of ShowThumbnail for at least the 500 ms delay in its handler.
        /// </summary>
        private bool _thumbnailShowIsRunning;

        private AddCategoryDialogFactory _addCategoryDialogFactory;
        private ProjectDirectoryLockFactory _projectDirectoryLockFactory;

        /// <summary>
        /// A straight cast of DataContext: null while no DataContext is set, and an
        /// InvalidCastException if it holds some other type.
        /// </summary>
        public EditorViewModel ViewModel => (EditorViewModel)DataContext;

        /// <summary>
        /// Marked as a Unity injection method; the constructor calls
        /// DependencyInjector.InjectDependencies, and until then both factory fields are null.
        /// </summary>
        [InjectionMethod]
        public void SetUpDependencies(AddCategoryDialogFactory addCategoryDialogFactory, ProjectDirectoryLockFactory projectDirectoryLockFactory)
        {
            _addCategoryDialogFactory = addCategoryDialogFactory;
            _projectDirectoryLockFactory = projectDirectoryLockFactory;
        }

        public EditorPanel()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the XAML tree already exists when dependencies
            // are injected.
            DependencyInjector.InjectDependencies(this);
        }

        /// <summary>
        /// Returns true when the caller may go on and leave. No unsaved changes means true at once;
        /// changes that cannot be saved can only be discarded or kept. Otherwise the user picks:
        /// Yes saves and exports and returns the save's result, No discards and returns true,
        /// Cancel returns false, and any other dialog result throws.
        /// </summary>
        private bool PromptToSaveChangesAndContinue() {
            if (!ViewModel.HasUnsavedChanges) {
                return true;
            }

            if (!ViewModel.CanBeSaved) {
                if (!PromptToDiscardChangesAndContinue()) {
                    return false;
                }

                ViewModel.DiscardChanges();
                return true;
            }

            Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult result = SharedDialogs.ShowDialog(Window.GetWindow(this), Eltador.ContentTooling.Localization.Common.UnsavedChanges_Title,
                Eltador.ContentTooling.Localization.Common.UnsavedChanges_Body,
                w => SharedDialogs.GetSaveDiscardCancelButtons(w, Eltador.ContentTooling.Localization.Common.SaveChangesAndExport_Button, Eltador.ContentTooling.Localization.Common.DiscardChanges_Button));
            switch (result) {
                case Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult.Yes: {
                    using (new ModalOperationWrapper(this, Eltador.ContentTooling.Localization.Common.SaveChangesAndExport_Body)) {
                        return SaveAssetAndExport();
                    }
                }
                case Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult.No: {
                    ViewModel.DiscardChanges();
                    return true;
                }
                case Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult.Cancel:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(result));
            }
        }

        /// <summary>
        /// True only when the user confirms with the discard (OK) button; closing or cancelling the
        /// dialog gives false.
        /// </summary>
        private bool PromptToDiscardChangesAndContinue() {
            return SharedDialogs.ShowDialog(Window.GetWindow(this), Eltador.ContentTooling.Localization.Common.UnsavedChanges_Title,
                    Eltador.ContentTooling.Localization.Common.DiscardChanges_Info_Text, w => SharedDialogs.GetOkCancelButtons(w, Eltador.ContentTooling.Localization.Common.DiscardChanges_Button)) ==
                Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult.Ok;
        }

        /// <summary>
        /// Returns true only when the project and categories were saved. The project directory lock
        /// is taken only when categories changed; otherwise the using gets null, which C# allows
        /// and simply skips disposing. If category conflicts are found, the conflicts dialog is
        /// shown and false is returned without saving. Any exception is shown in a message box and
        /// yields false.
        /// </summary>
        private async Task<bool> SaveProjectAsync() {
            try {
                using (ViewModel.HasUnsavedCategoryChanges ? await _projectDirectoryLockFactory.LockProjectDirectoryAsync() : null) {
                    IEnumerable<CategoryConflict> conflicts = await ViewModel.DetectConflictsInActiveProjectSourceAsync();

                    if (conflicts.Any()) {
                        Window dialog = new ConflictsDialog(conflicts) {
                            Owner = Window.GetWindow(this),
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };

                        // Clears the modal operation on the window (such as the one a
                        // ModalOperationWrapper set) before the conflicts dialog opens over it.
                        ModalOperation.ClearModalOperation(Window.GetWindow(this));

                        dialog.ShowDialog();
                        return false;
                    }

                    await ViewModel.SaveProjectAndCategoriesAsync();
                    return true;
                }
            } catch (Exception e) {
                MessageBox.Show(Window.GetWindow(this), e.Message, Eltador.ContentTooling.Localization.Common.SaveChangesAndExport_Button, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            } finally {
                // In the finally block, so the category selector re-reads its value after a save,
                // a conflict or an error alike.
                CategorySelector.ReevaluateSelectedValue();
            }
        }

        /// <summary>
        /// Exports categories first when asked, then generates the asset, each on the thread pool.
        /// Success starts the fade-out on SuccessText and returns true; an exception is shown in a
        /// message box and returns false. The wait cursor is reset in finally for both outcomes.
        /// </summary>
        private async Task<bool> ExportAssetAsync(bool exportCategories = false) {
            Cursor = Cursors.Wait;

            try {
                if (exportCategories) {
                    await Task.Run(ViewModel.ExportCategories);
                }

                await Task.Run(ViewModel.GenerateAsset);

                SuccessText.RaiseEvent(new RoutedEventArgs(BrowserPanel.FadeOutEvent));
                return true;
            } catch (Exception ex) {
                MessageBox.Show(Window.GetWindow(this), ex.Message, Eltador.ContentTooling.Localization.CustomAssetEditor.GenerateAsset_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            } finally {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Saving requires everything that export requires, plus a view model that reports it can
        /// be saved.
        /// </summary>
        private void Save_OnCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = IsReadyForExport && ViewModel.CanBeSaved;
            e.Handled = true;
        }

        private void Save_OnExecuted(object sender, ExecutedRoutedEventArgs e) {
            using (new ModalOperationWrapper(this, Eltador.ContentTooling.Localization.Common.SaveChangesAndExport_Body)) {
                SaveAssetAndExport();

                e.Handled = true;
            }
        }

        /// <summary>
        /// Read before the save runs, so the export afterwards also exports categories exactly when
        /// category changes were pending at the start. Example: categories edited and the save
        /// succeeds, so ExportAssetAsync(true) exports categories and then generates the asset. The
        /// result is the save's outcome only; a failed export after a good save still returns true.
        /// </summary>
        private bool SaveAssetAndExport() {
            bool unsavedCategoryChanges = ViewModel.HasUnsavedCategoryChanges;

            Task<bool> saveProjectTask = SaveProjectAsync();
            saveProjectTask.RunCurrentDispatcherUntilTaskCompletes();
            if (saveProjectTask.Result) {
                ExportAssetAsync(unsavedCategoryChanges).RunCurrentDispatcherUntilTaskCompletes();
            }

            // A full save makes the last export match the saved state, so there is nothing to roll
            // back when leaving. After a failed save an export-only run is still rolled back.
            if (saveProjectTask.Result) {
                _unsavedExport = false;
            }

            // The save task has already completed, so GetResult returns the same value as Result
            // without waiting.
            return saveProjectTask.GetAwaiter().GetResult();
        }

        private void Export_OnCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Export without saving is offered only for projects that are neither new nor
            // imported.
            e.CanExecute = IsReadyForExport && !ViewModel.IsNewProject && !ViewModel.IsImportedProject;
            e.Handled = true;
        }

        private void Export_OnExecuted(object sender, ExecutedRoutedEventArgs e) {
            using (new ModalOperationWrapper(this, Eltador.ContentTooling.Localization.Common.SaveChangesAndExport_Body)) {
                ExportAssetAsync().RunCurrentDispatcherUntilTaskCompletes();
                // Set without looking at the export's result, so leaving later regenerates from
                // the last saved state even if this export failed.
                _unsavedExport = true;

                e.Handled = true;
            }
        }

        private void SaveSplitButton_Click(object sender, RoutedEventArgs e) {
            // Opened by code, the menu has no placement target unless given one, and its commands
            // would find no command bindings (the items stay disabled).
            var button = (Button)sender;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.IsOpen = true;
        }

        private void DiscardChanges_OnCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Also enabled for a new project with no edits, so a fresh project can still be
            // abandoned; disabled while there is no view model.
            e.CanExecute = ViewModel != null && (ViewModel.HasUnsavedChanges || ViewModel.IsNewProject);
            e.Handled = true;
        }

        private void DiscardChanges_OnExecuted(object sender, ExecutedRoutedEventArgs e) {
            if (SharedDialogs.ShowDialog(Window.GetWindow(this), Eltador.ContentTooling.Localization.Common.DiscardChanges_Button, Eltador.ContentTooling.Localization.CustomAssetEditor.CannotSave_Body,
                    w => SharedDialogs.GetOkCancelButtons(w, Eltador.ContentTooling.Localization.Common.DiscardChanges_Button)) == Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult.Ok) {
                // Rolls back any export-only run before navigating away; the navigation goes to
                // the visual parent because BrowseBack is handled above this panel.
                UndoUnsavedExport();
                NavigationCommands.BrowseBack.Execute(null, (IInputElement)VisualParent);
            }
        }

        private void BrowseBack_Executed(object sender, ExecutedRoutedEventArgs e) {
            // Navigates back only when the prompt allows it; on Cancel, or a save that fails or
            // hits conflicts, the panel stays open.
            if (PromptToSaveChangesAndContinue()) {
                UndoUnsavedExport();
                NavigationCommands.BrowseBack.Execute(null, (IInputElement)VisualParent);
            }
        }

        /// <summary>
        /// Regenerates the asset on the thread pool under a modal progress overlay and waits for
        /// it; the flag is cleared only after that finishes.
        /// </summary>
        private void UndoUnsavedExport() {
            if (_unsavedExport) {
                using (new ModalOperationWrapper(this, Eltador.ContentTooling.Localization.Common.DiscardChanges_Button)) {
                    Task.Run(ViewModel.GenerateAssetFromLastSavedState).RunCurrentDispatcherUntilTaskCompletes();
                    _unsavedExport = false;
                }
            }
        }

        /// <summary>
        /// Cancelling the file dialog returns with nothing imported; the conflict prompt is handed
        /// to the view model as a callback it can use while importing.
        /// </summary>
        private void ImportModelCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e) {
            Cursor = Cursors.Wait;
            e.Handled = true;

            try {
                if (!TryPromptForSourceModelFile(out string filename)) {
                    return;
                }

                ViewModel.ImportModel(filename, ModelImportConflictResolutionPrompt);
            } catch (Exception ex) {
                MessageBox.Show(Window.GetWindow(this), string.Format(Eltador.ContentTooling.Localization.Common.ImportModel_Error_Body, ex.Message),
                    Eltador.ContentTooling.Localization.Common.ImportModel_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            } finally {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Callback for model import: with no conflicting material names it returns true at once;
        /// otherwise it returns the dialog's ReplaceMatchingMaterials, which may be null.
        /// </summary>
        private bool? ModelImportConflictResolutionPrompt(ICollection<string> conflicts) {
            if (!conflicts.Any()) {
                return true;
            }

            ContentTooling.Common.Gui.Materials.MaterialOverwriteConfirmationDialog overwriteConfirmationDialog = new ContentTooling.Common.Gui.Materials.MaterialOverwriteConfirmationDialog {
                DataContext = conflicts, Owner = Window.GetWindow(this)
            };
            // The dialog is shown through Dispatcher.Invoke, so it opens on the panel's dispatcher
            // thread.
            return Dispatcher.Invoke(() => {
                overwriteConfirmationDialog.ShowDialog();
                return overwriteConfirmationDialog.ReplaceMatchingMaterials;
            });
        }

        private void UnlinkCollisionModelCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e) {
            ViewModel.ClearCollisionModel();
        }

        /// <summary>
        /// Same flow as ImportModelCommand_OnExecuted, but it imports the collision model and
        /// passes no conflict prompt.
        /// </summary>
        private void ImportModelCommand_OnExecuted_Collision(object sender, ExecutedRoutedEventArgs e) {
            Cursor = Cursors.Wait;
            e.Handled = true;

            try {
                if (!TryPromptForSourceModelFile(out string filename)) {
                    return;
                }

                ViewModel.ImportCollisionModel(filename);
            } catch (Exception ex) {
                MessageBox.Show(Window.GetWindow(this), string.Format(Eltador.ContentTooling.Localization.Common.ImportModel_Error_Body, ex.Message),
                    Eltador.ContentTooling.Localization.Common.ImportModel_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            } finally {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Returns false with a null filename when the dialog is cancelled; CheckFileExists rejects
        /// paths that do not exist.
        /// </summary>
        private bool TryPromptForSourceModelFile(out string filename) {
            OpenFileDialog openDialog = new OpenFileDialog { Filter = SourceModelFileFilter, CheckFileExists = true };
            if (openDialog.ShowDialog() == true) {
                filename = openDialog.FileName;
                return true;
            }

            filename = null;
            return false;
        }

        private void CreateThumbnailCommand_OnCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.Handled = true;

            // Disabled while the collision model is displayed; a null ShowCollisionModel counts as
            // not displayed.
            e.CanExecute = !IsDebugViewportUnresponsive && ViewModel?.ShowCollisionModel != true;
        }

        /// <summary>
        /// async void handler: the flag is set before the await, so export and viewport commands
        /// stay disabled until the thumbnail is finished or fails. InvalidateRequerySuggested in
        /// finally makes WPF re-query CanExecute right away instead of waiting for the next input
        /// event.
        /// </summary>
        private async void CreateThumbnailCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e) {
            Cursor = Cursors.Wait;
            e.Handled = true;

            try {
                _thumbnailCreationIsRunning = true;

                await ViewModel.CreateThumbnailAsync();
            } catch (Exception ex) {
                MessageBox.Show(Window.GetWindow(this), string.Format(Eltador.ContentTooling.Localization.Common.Thumbnail_CreateError_Body, ex.Message),
                    Eltador.ContentTooling.Localization.Common.Thumbnail_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            } finally {
                Cursor = Cursors.Arrow;

                _thumbnailCreationIsRunning = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void GoToThumbnailPositionCommand_OnCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.Handled = true;

            // Moving the camera to the thumbnail position needs an existing thumbnail and a
            // responsive viewport.
            e.CanExecute = !IsDebugViewportUnresponsive && ViewModel?.HasThumbnail == true;
        }

        private void GoToThumbnailPositionCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e) {
            try {
                ViewModel.ApplyThumbnailCameraConfiguration();
            } catch (Exception ex) {
                MessageBox.Show(Window.GetWindow(this), string.Format(Eltador.ContentTooling.Localization.Common.Thumbnail_CreateError_Body, ex.Message),
                    Eltador.ContentTooling.Localization.Common.Thumbnail_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ShowThumbnailCommand_OnCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.Handled = true;

            e.CanExecute = ViewModel != null && ViewModel.HasThumbnail && !_thumbnailShowIsRunning;
        }

        /// <summary>
        /// The flag stays set during ShowThumbnailImage and a fixed 500 ms afterwards, so repeated
        /// clicks within that window are ignored; the requery in finally enables the command again.
        /// </summary>
        private async void ShowThumbnailCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e) {
            try {
                _thumbnailShowIsRunning = true;
                ViewModel.ShowThumbnailImage();
                await Task.Delay(500);
            } catch (Exception ex) {
                MessageBox.Show(Window.GetWindow(this), string.Format(Eltador.ContentTooling.Localization.Common.Thumbnail_CreateError_Body, ex.Message),
                    Eltador.ContentTooling.Localization.Common.Thumbnail_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            } finally {
                _thumbnailShowIsRunning = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// The command parameter is the material's current file name, used both to seed the dialog
        /// and to pick the material to export. There is no catch block: an export exception
        /// propagates after finally enables the panel again and resets the cursor.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        private void ExportMaterialCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e) {
            try {
                string initialFilename = (string)e.Parameter;

                SaveFileDialog saveDialog = new SaveFileDialog {
                    Title = Eltador.Localization.MaterialEditor.ContextMenu_ExportButton_Text, FileName = initialFilename, Filter = MaterialPackageFileFilter, AddExtension = true
                };
                if (saveDialog.ShowDialog() != true) {
                    return;
                }

                // Disables the panel and forces a wait cursor only after the dialog closed with a
                // chosen file; finally resets both on every path, including cancel.
                IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                ViewModel.ExportMaterialPackage(initialFilename, saveDialog.FileName);
            } finally {
                IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Only InvalidDataException from the package gets a message box; any other exception
        /// propagates once finally has restored the panel and cursor.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        private void ImportMaterialCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e) {
            try {
                string initialFilename = (string)e.Parameter;

                OpenFileDialog openDialog = new OpenFileDialog {
                    Title = Eltador.Localization.MaterialEditor.ContextMenu_ImportButton_Text, FileName = initialFilename, Filter = MaterialPackageFileFilter, CheckFileExists = true
                };

                if (openDialog.ShowDialog() != true) {
                    return;
                }

                IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                ViewModel.ImportMaterialPackage(initialFilename, openDialog.FileName);
            } catch (InvalidDataException) {
                MessageBox.Show(Window.GetWindow(this), Eltador.ContentTooling.Localization.Common.ImportMaterial_Error_CorrupData_Body,
                    Eltador.ContentTooling.Localization.Common.ImportMaterial_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            } finally {
                IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void MultiLineTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e) {
            TextBox textBox = (TextBox)sender;

            // Shift+Enter appends a line break at the end of the text, not at the caret, and moves
            // the caret to the end; the key is marked handled so the box ignores it. Other keys
            // keep their default behaviour.
            if (e.Key == Key.Return && (e.KeyboardDevice.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) {
                textBox.Text += Environment.NewLine;
                textBox.CaretIndex = textBox.Text.Length;

                e.Handled = true;
            }
        }

        private void ScaleBox_OnKeyDown(object sender, KeyEventArgs e) {
            switch (e.Key) {
                // Enter commits the typed text to the bound property; Escape reloads the text from
                // it, dropping the edit.
                case Key.Return:
                    ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    break;
                case Key.Escape:
                    ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                    break;
                default:
                    // Other keys return before e.Handled, so they keep their default processing.
                    return;
            }

            e.Handled = true;
        }

        private void EditorPanel_OnUnloaded(object sender, RoutedEventArgs e) {
            // The view model is disposed whenever the panel unloads; with no DataContext nothing
            // happens.
            ViewModel?.Dispose();
        }

        private void AddCategoryButton_Click(object sender, RoutedEventArgs e) {
            // The names of the existing categories are passed to the dialog. On success the new
            // category is added to the list and selected as the asset's category by its Id.
            if (_addCategoryDialogFactory.TryAddCategoryDialog(Window.GetWindow(this), ViewModel.AllCategories.Select(c => c.Name), out Category newCategory)) {
                ViewModel.AllCategories.Add(newCategory);
                ViewModel.AssetCategory = newCategory.Id;
            }
        }

        /// <summary>
        /// The safe frame is shown and hidden with the checkbox; before a view model exists both
        /// calls are skipped.
        /// </summary>
        private void SafeFrameCheckBox_Checked(object sender, RoutedEventArgs e) {
            ViewModel?.ShowSafeFrame();
        }

        private void SafeFrameCheckBox_Unchecked(object sender, RoutedEventArgs e) {
            ViewModel?.HideSafeFrame();
        }

        /// <summary>
        /// Sets an indeterminate progress operation on the panel's window when constructed and
        /// clears that same operation when disposed; use it in a using block around a blocking
        /// step.
        /// </summary>
        private sealed class ModalOperationWrapper : IDisposable
        {
            private readonly Window _window;
            private readonly ModalOperation _operation;

            public ModalOperationWrapper(EditorPanel panel, string title) {
                _window = Window.GetWindow(panel);
                _operation = new ModalOperation(title, new ProgressBar { IsIndeterminate = true });
                ModalOperation.SetModalOperation(_window, _operation);
            }

            public void Dispose() {
                ModalOperation.ClearModalOperation(_window, _operation);
            }
        }
    }
}
