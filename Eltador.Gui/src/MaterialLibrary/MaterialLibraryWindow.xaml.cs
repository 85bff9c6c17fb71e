/*
 * Shows a browsable material library and imports or replaces materials from it into the active CAD
 * document. Each material tile loads its metadata lazily when the tile is loaded and releases or
 * cancels that work when it unloads. The category tree sets the view model's selected category.
 * The import command either imports the selected materials one at a time or replaces a single
 * target material. Whether an import is running is held in `_importCancellationTokenSource`: when
 * it is non-null, a second import is blocked and the Close command cancels the import instead of
 * closing the window. Errors from the view model's background work are logged and shown to the
 * user through `GetExceptionMessage`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eltador.Cad.Documents;
using Eltador.Core.Gui.ClickTracking;
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;
using Eltador.Gui.Materials;
using Eltador.Localization;
using Eltador.Materials;
using Eltador.Materials.Library;
using Eltador.Materials.Listing;
using Eltador.WebServices.Errors;

namespace Eltador.Gui.MaterialLibrary
{
    [Gui.Licensing.LicenseRequired]
    public partial class MaterialLibraryWindow
    {
        // see note on https://learn.microsoft.com/en-us/dotnet/desktop/wpf/properties/dependency-property-overview
        static readonly DependencyPropertyKey NoActiveDocumentPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(NoActiveDocument), typeof(bool), typeof(MaterialLibraryWindow),
                new PropertyMetadata(false));

        /// <summary>
        /// Public read-only property identifier for bindings. Only code that holds the private key
        /// can write the value, which is why the `NoActiveDocument` setter goes through the key.
        /// </summary>
        public static readonly DependencyProperty NoActiveDocumentProperty = NoActiveDocumentPropertyKey.DependencyProperty;

        public static RoutedCommand ImportMaterialsCommand { get; } = new RoutedCommand("ImportMaterials", typeof(MaterialLibraryWindow));
        public static RoutedCommand DeselectAllMaterialsCommand { get; } = new RoutedCommand("DeselectAllMaterials", typeof(MaterialLibraryWindow));

        /// <summary>
        /// Direct routing means only handlers on the element the event is raised on respond. Both
        /// events are raised on `SuccessFeedback` to start and to stop its fade.
        /// </summary>
        public static readonly RoutedEvent BeginFadeOutEvent = EventManager.RegisterRoutedEvent("BeginFadeOut", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(MaterialLibraryWindow));
        public static readonly RoutedEvent StopFadeOutEvent = EventManager.RegisterRoutedEvent("StopFadeOut", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(MaterialLibraryWindow));
        
        /// <summary>
        /// Maps each tile container to the view model whose load it started, so the Unloaded
        /// handler can cancel or release exactly that work. Weak keys mean a discarded container is
        /// not kept alive by this table.
        /// </summary>
        private readonly ConditionalWeakTable<FrameworkElement, MaterialDefinitionViewModel> _loadedMaterialsByTile = new ConditionalWeakTable<FrameworkElement, MaterialDefinitionViewModel>();
        /// <summary>
        /// Shared by every queued metadata load. It is cancelled once, when the window closes, and
        /// is never replaced.
        /// </summary>
        private readonly CancellationTokenSource _queryCancellationTokenSource = new CancellationTokenSource();

        private readonly MaterialLoadingOperationManager _loadingOperationManager;
        private readonly MaterialFavoritesManager _favoritesManager;
        private readonly MaterialTextureOverwriteConfirmationDialogFactory _materialTextureOverwriteConfirmationDialogFactory;
        private readonly ILogger _logger;

        private readonly TexturePathWindowFactory _texturePathWindowFactory;
        private readonly SettingsDataProvider _settingsDataProvider;
        private readonly RecentlyImportedMaterialCache _recentlyImportedMaterialCache;
        private readonly ICadDocuments _documents;
        /// <summary>
        /// Null while idle. It is created for each import in `Import_Executed` and cleared by that
        /// import's continuation, and `CanExecute` and the close handlers read it to see whether an
        /// import is running.
        /// </summary>
        private CancellationTokenSource _importCancellationTokenSource;

        public MaterialLibraryViewModel ViewModel { get; }

        /// <summary>
        /// True while the host has no active document. `Import_CanExecute` reads it to disable
        /// importing.
        /// </summary>
        public bool NoActiveDocument
        {
            get => (bool) GetValue(NoActiveDocumentProperty);
            private set => SetValue(NoActiveDocumentPropertyKey, value);
        }

        public MaterialLibraryWindow(
            MaterialLibraryViewModel materialLibraryViewModel,
            MaterialLoadingOperationManager loadingOperationManager,
            MaterialFavoritesManager favoritesManager,
            MaterialTextureOverwriteConfirmationDialogFactory materialTextureOverwriteConfirmationDialogFactory,
            TexturePathWindowFactory texturePathWindowFactory,
            SettingsDataProvider settingsDataProvider,
            RecentlyImportedMaterialCache recentlyImportedMaterialCache,
            ICadDocuments documents,
            ILogger logger)
        {
            // Set before `InitializeComponent` so that XAML bindings resolve against the view
            // model from the start.
            DataContext = ViewModel = materialLibraryViewModel;
            _loadingOperationManager = loadingOperationManager;
            _favoritesManager = favoritesManager;
            _materialTextureOverwriteConfirmationDialogFactory = materialTextureOverwriteConfirmationDialogFactory;
            _texturePathWindowFactory = texturePathWindowFactory;
            _settingsDataProvider = settingsDataProvider;
            _recentlyImportedMaterialCache = recentlyImportedMaterialCache;
            _documents = documents;
            _logger = logger;

            // A weak subscription, so the document service does not keep this window alive. The
            // direct call that follows sets the initial flag, because the event only fires on
            // later changes.
            WeakEventManager<ICadDocuments, ActiveDocumentChangedEventArgs>.AddHandler(_documents, nameof(_documents.ActiveDocumentChanged), OnActiveDocumentChanged);
            OnActiveDocumentChanged(_documents, EventArgs.Empty);
            WeakEventManager<MaterialLibraryViewModel, UnobservedTaskExceptionEventArgs>.AddHandler(ViewModel, nameof(ViewModel.QueryError), ViewModel_OnQueryError);
            WeakEventManager<MaterialLibraryViewModel, UnobservedTaskExceptionEventArgs>.AddHandler(ViewModel, nameof(ViewModel.PreviewError), ViewModel_OnPreviewError);
            // Started before the UI is built. Failures from this load are reported through
            // `QueryError`, not through an awaited task.
            ViewModel.BeginLoadMaterials(default);
            InitializeComponent();
        }

        private void OnActiveDocumentChanged(object sender, EventArgs e)
        {
            // The host's event arrives on the remote-call thread; the window changes on its own thread.
            if (!Dispatcher.CheckAccess())
            {
                // `Invoke` blocks the calling thread until the UI update has run. The return then
                // stops the rest of the method from running a second time off the UI thread.
                Dispatcher.Invoke(() => OnActiveDocumentChanged(sender, e));
                return;
            }

            NoActiveDocument = _documents.ActiveDocument == null;
            // Makes WPF re-evaluate `CanExecute` handlers such as `Import_CanExecute`, which
            // depends on `NoActiveDocument`.
            CommandManager.InvalidateRequerySuggested();
        }

        private void ViewModel_OnQueryError(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // only handling ViewModel.BeginLoadMaterials exceptions; all others handled by methods awaiting load operation
            _logger.LogException(e.Exception.InnerException, "Material Library could not be opened.");
            // After the window has closed, the error is only logged, because the message box needs
            // this window as its owner.
            if (IsClosed) return;

            // `Invoke` runs the message box on the window's thread, whatever thread raised the
            // event.
            Dispatcher.Invoke(() => MessageBox.Show(this, 
                GetExceptionMessage(e.Exception, Localization.MaterialLibrary.Library_LocalAccessError_Body),
                Localization.MaterialLibrary.Library_AccessError_Title, MessageBoxButton.OK, MessageBoxImage.Hand));
        }

        private void ViewModel_OnPreviewError(object sender, UnobservedTaskExceptionEventArgs e)
        {
            _logger.LogException(e.Exception.InnerException);
            if (IsClosed) return;

            // A canceled preview maps to null in `GetExceptionMessage`, which clears the failure
            // text instead of showing a message.
            Dispatcher.Invoke(() =>
                PreviewFailedTextBlock.Text =
                    GetExceptionMessage(e.Exception.InnerException, Localization.MaterialLibrary.Replace_ReplaceFailed_Body));
        }

        #region Material List

        /// <summary>
        /// Only tiles whose material is not yet loaded are registered. `Remove` comes before `Add`
        /// because `ConditionalWeakTable.Add` throws if the container already has an entry, for
        /// example when the same container is loaded again.
        /// </summary>
        private void MaterialLibraryTile_Loaded(object sender, RoutedEventArgs e)
        {
            var item = (ListBoxItem) sender;
            if (!(item.Content is MaterialDefinitionViewModel materialDefinition))
                return;

            if (materialDefinition.LoadingState != LoadingState.Loaded)
            {
                _loadedMaterialsByTile.Remove(item);
                _loadedMaterialsByTile.Add(item, materialDefinition);
                // Not awaited. `LoadViewModelAsync` catches its own exceptions and reports them
                // through `LoadingState` and the log.
                LoadViewModelAsync(materialDefinition);
            }
        }

        private async Task LoadViewModelAsync(MaterialDefinitionViewModel materialDefinitionViewModel)
        {
            try
            {
                // Uses the queued schedule and the window-wide query token, so closing the window
                // cancels every pending tile load.
                var material = await _loadingOperationManager.LoadMaterialMetaDataAsync(
                    materialDefinitionViewModel.Id,
                    materialDefinitionViewModel.Revision,
                    OperationSchedule.Queued,
                    _queryCancellationTokenSource.Token);

                var isFavorite = _favoritesManager.IsFavorite(material.Guid);

                materialDefinitionViewModel.LoadMetaData(material, isFavorite);
            }
            catch (OperationCanceledException)
            {
                // A canceled load goes back to Loading rather than LoadingFailed. The import loop
                // therefore does not treat it as a failure, and `GetMaterialDefinitionNameAsync`
                // or a later tile load will fetch it again.
                materialDefinitionViewModel.LoadingState = LoadingState.Loading;
            }
            catch (Exception e)
            {
                // LoadingFailed is the state that makes `ImportMaterialsAsync` stop and report an
                // import failure.
                materialDefinitionViewModel.LoadingState = LoadingState.LoadingFailed;
                _logger.LogException(e);
            }
        }

        private void MaterialLibraryTile_Unloaded(object sender, RoutedEventArgs e)
        {
            var item = (ListBoxItem) sender;
            if (_loadedMaterialsByTile.TryGetValue(item, out var materialDefinition))
            {
                UnloadMaterial(materialDefinition);
                _loadedMaterialsByTile.Remove(item);
            }
        }

        /// <summary>
        /// A pending load is cancelled, and loaded data is released. Any other state needs no
        /// cleanup.
        /// </summary>
        private void UnloadMaterial(MaterialDefinitionViewModel materialDefinition)
        {
            switch (materialDefinition.LoadingState)
            {
                case LoadingState.Loading:
                    _loadingOperationManager.CancelLoadMaterialDefiniton(materialDefinition);
                    break;

                case LoadingState.Loaded:
                    materialDefinition.UnloadDefinitionData();
                    break;
            }
        }

        /// <summary>
        /// Gives the tile a stable tracking id taken from the material id, so the id does not
        /// depend on which container displays the material.
        /// </summary>
        private void MaterialLibraryTile_OnGenerateId(object sender, GenerateIdEventArgs e)
        {
            if (((ListBoxItem) sender).Content is MaterialDefinitionViewModel materialDefinition)
            {
                e.Id = materialDefinition.Id.ToString();
            }
        }

        /// <summary>
        /// Cancels the metadata loads still queued and saves the favorites that changed during the
        /// session.
        /// </summary>
        private void MaterialLibraryWindow_Closed(object sender, EventArgs e)
        {
            _queryCancellationTokenSource.Cancel();
            _favoritesManager.StoreFavorites();
        }

        #endregion

        #region Categories

        private void CategoryAll_Selected(object sender, RoutedEventArgs e)
        {
            // AllCategory becomes selected though multiple bindings
            // Trigger the reload only if is not in a loading state to not reload twice
            if (!ViewModel.IsLoading)
            {
                // Null is the value for "all categories".
                ViewModel.SelectedCategory = null;
            }

            e.Handled = true;
        }

        private void Category_Selected(object sender, RoutedEventArgs e)
        {
            var category = (CategoryViewModel) ((TreeViewItem) sender).DataContext;
            ViewModel.SelectedCategory = category.Id;
            // `Selected` bubbles up through the parent tree items. Marking it handled stops an
            // ancestor's handler from overwriting the category just chosen.
            e.Handled = true;
        }

        private void Category_Loaded(object sender, RoutedEventArgs e)
        {
            var treeItem = (TreeViewItem) sender;
            var category = (CategoryViewModel) treeItem.DataContext;
            // Restores the visual selection when tree items are created or re-created, so the tree
            // matches `SelectedCategory`.
            treeItem.IsSelected = category.Id == ViewModel.SelectedCategory;
        }

        private void FavoriteCategory_LeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            var preSelectedCategory = ViewModel.SelectedCategory;
            ((TreeViewItem) sender).IsSelected = true;
            // When favorites was already the selected category, an explicit load is started as
            // well as the assignment below.
            if (preSelectedCategory == MaterialLibraryViewModel.FavoriteCategoryId)
            {
                ViewModel.BeginLoadMaterials(default);
            }
            ViewModel.SelectedCategory = MaterialLibraryViewModel.FavoriteCategoryId;
            e.Handled = true;
        }

        private void NewCategory_Selected(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectedCategory = MaterialLibraryViewModel.NewCategoryId;
            e.Handled = true;
        }

        #endregion

        #region Menu Commands

        private void Refresh_Executed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Enabled only when no import or replacement is running, at least one material is
        /// selected, a document is active, and the replacement preview has not failed.
        /// </summary>
        private void Import_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // only one import operation at a time
            e.CanExecute = _importCancellationTokenSource == null
                           && MaterialList.SelectedItems.Count > 0
                           && !NoActiveDocument
                           && ViewModel.ReplacingMaterialState != ReplacingMaterialStates.PreviewFailed;
        }

        private void Import_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Textures need a storage folder. If none is configured, the user is prompted, and
            // dismissing the prompt cancels the import.
            if (string.IsNullOrEmpty(_settingsDataProvider.CurrentSettingsData.GetValue<ImportedTexturesPath, string>()))
            {
                if (!_texturePathWindowFactory.PromptForInitialTexturePath(this))
                    return;
            }

            // The local copy lets the continuation dispose this exact source and clear the field
            // only if the field still refers to it.
            var cts = _importCancellationTokenSource = new CancellationTokenSource();

            (ViewModel.TargetMaterialName == null
                ? ImportMaterialsAsync()
                : ReplaceTargetMaterialAsync())
                .ContinueWith(_ =>
                {
                    // Sets the field to null only if it still holds `cts`, so a newer import's
                    // source is never cleared by an older continuation.
                    Interlocked.CompareExchange(ref _importCancellationTokenSource, null, cts);
                    cts.Dispose();
                    // The continuation runs on the UI thread through the captured synchronization
                    // context. Requerying re-enables Import and restores Close once the field is
                    // null.
                    CommandManager.InvalidateRequerySuggested();
                }, TaskScheduler.FromCurrentSynchronizationContext());

            e.Handled = true;
        }

        private async Task ReplaceTargetMaterialAsync()
        {
            // Closing and browsing are disabled for the whole replacement.
            SetCloseButtonEnabled(false);
            SecondaryCloseButton.IsEnabled = false;
            BrowsingArea.IsEnabled = false;

            try
            {
                await ViewModel.ReplaceTargetMaterialAsync(ShowTextureOverwriteConfirmationDialog, _importCancellationTokenSource.Token);
                // On success the window closes, and the return skips re-enabling the controls.
                Close();
                return;
            }
            catch (OperationCanceledException) { }
            catch (Eltador.License.InactiveLicenseException e)
            {
                MessageBox.Show(this, GetExceptionMessage(e), Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception e)
            {
                _logger.LogException(e);
                MessageBox.Show(this, GetExceptionMessage(e, Localization.MaterialLibrary.Replace_ReplaceFailed_Body), 
                    Localization.MaterialLibrary.Import_ImportFailed_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            SetCloseButtonEnabled(true);
            SecondaryCloseButton.IsEnabled = true;
            BrowsingArea.IsEnabled = true;
        }

        private async Task ImportMaterialsAsync()
        {
            // The selection is copied first because `BeginMaterialImport` clears the list's
            // selection.
            var selectedMaterials = MaterialList.SelectedItems.Cast<MaterialDefinitionViewModel>().ToArray();
            var remainingMaterials = selectedMaterials.ToList();
            var importedMaterialIds = new List<MaterialEntryId>();

            BeginMaterialImport(selectedMaterials.Count());

            try
            {
                foreach (var materialDefinition in selectedMaterials)
                {
                    // One failed metadata load stops the whole import. The unimported materials,
                    // including this one, are selected again so the user can retry them.
                    if (materialDefinition.LoadingState == LoadingState.LoadingFailed)
                    {
                        foreach (var materialViewModel in remainingMaterials) //reselect remaining materials
                            MaterialList.SelectedItems.Add(materialViewModel);
                        MessageBox.Show(this, Localization.MaterialLibrary.Import_ImportFailed_Body,
                            Localization.MaterialLibrary.Import_ImportFailed_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    var materialName = await GetMaterialDefinitionNameAsync(materialDefinition);

                    var result = await ViewModel.TryImportMaterialAsync(materialDefinition.Id, materialName, ShowTextureOverwriteConfirmationDialog, _importCancellationTokenSource.Token);
                    // An unsuccessful result ends the import silently. The finally block still
                    // records what was imported and hides the progress panel.
                    if (!result.Succeeded)
                        return;

                    IncrementImportProgress();
                    importedMaterialIds.Add(result.MaterialEntryId);

                    // Keeps `remainingMaterials` to what is still unimported, so reselection after
                    // a failure covers exactly those. For example, if three are selected and the
                    // second fails, the second and third are reselected.
                    remainingMaterials.Remove(materialDefinition);
                }
                // Reached only when every selected material was imported. A value above zero rules
                // out showing success for an empty run.
                if (ImportProgressBar.Value > 0)
                    SuccessFeedback.RaiseEvent(new RoutedEventArgs(BeginFadeOutEvent));

            }
            catch (OperationCanceledException) { }
            catch (Eltador.License.InactiveLicenseException e)
            {
                foreach (var materialViewModel in remainingMaterials) //reselect remaining materials
                    MaterialList.SelectedItems.Add(materialViewModel);
                MessageBox.Show(this, GetExceptionMessage(e), Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception e)
            {
                _logger.LogException(e);
                foreach (MaterialDefinitionViewModel materialViewModel in remainingMaterials) //reselect remaining materials
                    MaterialList.SelectedItems.Add(materialViewModel);
                MessageBox.Show(this, Localization.MaterialLibrary.Import_ImportFailed_Body, 
                    Localization.MaterialLibrary.Import_ImportFailed_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Runs on every exit path, so partial imports are cached too. For example, two ids
                // are cached if the third of five fails.
                _recentlyImportedMaterialCache.AddToCache(importedMaterialIds);
                EndMaterialImport();
            }
        }

        private async Task<string> GetMaterialDefinitionNameAsync(MaterialDefinitionViewModel materialDefinitionViewModel)
        {
            // Reuses the name already on the tile. Otherwise the metadata is fetched at once with
            // no token, so the import's cancel button does not interrupt this fetch.
            if (materialDefinitionViewModel.LoadingState == LoadingState.Loaded)
                return materialDefinitionViewModel.Name;

            var materialDefinition = await _loadingOperationManager.LoadMaterialMetaDataAsync(
                materialDefinitionViewModel.Id,
                materialDefinitionViewModel.Revision,
                OperationSchedule.Immediately,
                default);

            return materialDefinition.Name;
        }

        private void BeginMaterialImport(int totalMaterials)
        {
            ResetMaterialSelection();
            SetCloseButtonEnabled(false);
            SecondaryCloseButton.IsEnabled = false;
            // Stops any success fade still running from an earlier import before the new progress
            // appears.
            SuccessFeedback.RaiseEvent(new RoutedEventArgs(StopFadeOutEvent));
            ImportProgressBar.Maximum = totalMaterials;
            ImportProgressBar.Value = 0;
            // The text starts at 0 of the total, for example 0 and 4 for four selected materials.
            ImportProgressText.Text = string.Format(Localization.MaterialLibrary.Import_ImportProgress_Text, 0, totalMaterials);
            ImportProgessPanel.Visibility = Visibility.Visible;
        }

        private void IncrementImportProgress()
        {
            var importProgress = ImportProgressBar.Value + 1;
            ImportProgressBar.Value = importProgress;
            // Value and text move together. With a maximum of 4, the second success shows 2 of 4.
            ImportProgressText.Text = string.Format(Localization.MaterialLibrary.Import_ImportProgress_Text, importProgress, ImportProgressBar.Maximum);
        }

        private void EndMaterialImport()
        {
            ImportProgessPanel.Visibility = Visibility.Collapsed;
            SetCloseButtonEnabled(true);
            SecondaryCloseButton.IsEnabled = true;
        }

        private void ResetMaterialSelection()
        {
            MaterialList.SelectedItem = null;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // While an import runs, Close only requests cancellation. The window closes on a later
            // Close once the field has been cleared.
            if (_importCancellationTokenSource == null)
            {
                Close();
            }
            else
            {
                _importCancellationTokenSource?.Cancel();
            }
        }

        private void ProgressbarCancelButton_Click(object sender, RoutedEventArgs e)
        {
            _importCancellationTokenSource?.Cancel();
        }
        
        private void SelectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Select-all needs a multi-select mode and at least one item.
            e.CanExecute = MaterialList.SelectionMode != SelectionMode.Single && MaterialList.Items.Count > 0;
        }

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MaterialList.SelectAll();
        }

        private void DeselectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MaterialList.SelectedItems.Count > 0;
        }

        private void DeselectAllMaterials_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ResetMaterialSelection();
        }

        #endregion

        private void ConfigureTextureStoragePath_Click(object sender, RoutedEventArgs e)
        {
            _texturePathWindowFactory.ShowDialog(this);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Ignored during an import. Unlike the Close command, this button does not cancel the
            // running import.
            if (_importCancellationTokenSource == null)
            {
                Close();
            }
        }

        private void MaterialList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the preview event at list level stops the list and its items from seeing
            // right-button presses, so a right-click does not change the selection.
            e.Handled = true;
        }

        private void MaterialCategoryTreeViewItem_OnGenerateId(object sender, GenerateIdEventArgs e)
        {
            CategoryViewModel category = (CategoryViewModel) ((TreeViewItem)sender).DataContext;
            // Category tree items are tracked by their category name.
            e.Id = category.Name;
        }

        private void ProgressbarCloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            // One button serves both operations: it cancels a running import or replacement, and
            // otherwise it cancels the preview.
            if (_importCancellationTokenSource != null)
            {
                _importCancellationTokenSource.Cancel();
            }
            else
            {
                ViewModel.CancelPreview();
            }
        }

        /// <summary>
        /// Passed to the view model as the callback for each texture file that would be
        /// overwritten. It returns the dialog's result for that path.
        /// </summary>
        private bool ShowTextureOverwriteConfirmationDialog(string filepath)
        {
            return _materialTextureOverwriteConfirmationDialogFactory.ShowDialog(filepath, this);
        }

        /// <summary>
        /// Maps an exception's type to a localized message, and the first matching case wins. A
        /// canceled operation, including the `TaskCanceledException` subtype, yields null, meaning
        /// nothing to show. Types that match no case fall back to `defaultErrorMessage`, which may
        /// itself be null.
        /// </summary>
        public string GetExceptionMessage(Exception ex, string defaultErrorMessage = null)
        {
            switch (ex)
            {
                case Eltador.License.InactiveLicenseException _:
                    return Localization.Licensing.WindowLicense_StatusPending_Body;

                case HttpRequestException _:
                    return Localization.MaterialLibrary.Library_HttpRequestError_Body;

                case ApiClientException _:
                    return Localization.Miscellaneous.WebServices_ServerError_Body;

                case OperationCanceledException _:
                    return null;

                default:
                    return defaultErrorMessage;
            }
        }
    }
}
