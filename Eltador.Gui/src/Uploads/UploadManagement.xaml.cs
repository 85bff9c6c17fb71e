/*
 * A WPF control that builds one project list from the panorama and web-standalone projects plus
 * the name of the active CAD document, and keeps a selection and a text filter on that list. When
 * the panorama view stops loading, it can offer to migrate existing uploads, and the migrate
 * command does the same. The migration itself runs under a modal progress operation that can be
 * cancelled. Login and license changes from the account provider refresh the bound status
 * properties and each project's migration flag. Dependencies are injected in the constructor
 * before any field is used. Handlers attached there are detached when the host window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Eltador.Panorama;
using Eltador.Renderer;
using Eltador.Comparers;
using Eltador.Core.Gui;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using static Eltador.EltadorSettings.Setting;
using Eltador.Gui.WindowManagement;
using Eltador.Gui.Bootstrapping;
using Eltador.Cad.Documents;
using Eltador.UploadsMigration;
using Eltador.WebStandalone.Dto;
using Unity;

namespace Eltador.Gui.Uploads;

/// <summary>
/// Interaction logic for UploadManagement.xaml
/// </summary>
public partial class UploadManagement : INotifyPropertyChanged
{
    /// <summary>
    /// Attached, inherited flag that defaults to false, so descendants in the visual tree can read
    /// the value set on an ancestor.
    /// </summary>
    public static readonly DependencyProperty IsUserLoggedInProperty = DependencyProperty.RegisterAttached("IsUserLoggedIn", typeof(bool), typeof(UploadManagement),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    public static bool GetIsUserLoggedIn(DependencyObject obj) => (bool)obj.GetValue(IsUserLoggedInProperty);

    public static void SetIsUserLoggedIn(DependencyObject obj, bool value) => obj.SetValue(IsUserLoggedInProperty, value);

    /// <summary>
    /// The ListBox source. It holds one view model per distinct project name, kept in step with the
    /// two child managers by OnProjectsChanged.
    /// </summary>
    private readonly ObservableCollection<UploadManagementProjectViewModel> _projects;

    private ILanguagesProvider _languagesProvider;
    private IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private ICadDocuments _documents;
    private UploadsMigrationState _migrationState;
    private UserAccountStateProvider _userAccountStateProvider;
    private IUploadsMigrationDataProvider _uploadsMigrationDataProvider;
    private UploadsMigrationController _uploadsMigrationController;
    private UploadMigrationDialogs _uploadMigrationDialogs;
    private ISettingsDataProvider _settingsDataProvider;
    private Func<IProgressInfo> _progressInfoFactory;
    private StandaloneExportState _standaloneExportState;
    private ILogger _logger;
    private readonly DataTemplate _migrationModalOperationTemplate;
    /// <summary>
    /// Token returned by PopupHelper when the control is loaded. It is disposed and cleared once
    /// the host window closes.
    /// </summary>
    private IDisposable? _popupPlacementToken;

    public event PropertyChangedEventHandler? PropertyChanged;

    static UploadManagement()
    {
        MigrateAllUploadsCommand = new RoutedCommand("MigrateAllUploads", typeof(UploadManagement));
    }

    public UploadManagement()
    {
        // Must come first: SetupDependencies fills the fields that the following lines use, such
        // as _languagesProvider for the sort comparer.
        DependencyInjector.InjectDependencies(this);
        InitializeComponent();

        // The custom sort on the default view orders names with the active language's alphanumeric
        // comparer, without reordering _projects itself.
        ProjectsList.ItemsSource = _projects = new ObservableCollection<UploadManagementProjectViewModel>();
        ((ListCollectionView)CollectionViewSource.GetDefaultView(_projects))
            .CustomSort = new ProjectViewModelComparer(new AlphaNumericalComparer(_languagesProvider.ActiveLanguage));

        // Either child manager replacing its Projects list rebuilds the combined list.
        PropertyChangedEventManager.AddHandler(WebStandalonesManager.ViewModel, OnProjectsChanged, nameof(WebStandaloneManagementViewModel.Projects));
        PropertyChangedEventManager.AddHandler(PanoramaManager.ViewModel, OnProjectsChanged, nameof(PanoramaManagementViewModel.Projects));

        _migrationModalOperationTemplate = (DataTemplate)FindResource("UploadsMigrationModalOperationTemplate");

        // Seeds ActiveProject and the selection before the window is shown, and raises the login
        // properties once so bindings start with current values.
        UpdateActiveProject();
        InvokeMigrationRelatedPropertyChanges();

        // This AddValueChanged registration is strong, which is why OnWindowClosed removes it
        // again.
        DependencyPropertyDescriptor.FromProperty(PanoramaManagement.IsLoadingProperty, typeof(PanoramaManagement))
            .AddValueChanged(PanoramaManager, PanoramaManager_IsLoadingChanged);
        PropertyChangedEventManager.AddHandler(_rendererActiveDocumentObserver, OnActiveDocumentChanged, nameof(IRendererActiveDocumentObserver.Source));
        WeakEventManager<ICadDocuments, ActiveDocumentChangedEventArgs>.AddHandler(_documents, nameof(_documents.ActiveDocumentChanged), OnActiveDocumentChanged);
        WeakEventManager<ICadDocuments, DocumentRenamedEventArgs>.AddHandler(_documents, nameof(_documents.DocumentRenamed), CadDocuments_OnDocumentRenamed);
        // An empty property name subscribes to every property change on the account provider.
        PropertyChangedEventManager.AddHandler(_userAccountStateProvider, UserAccountStateProvider_OnPropertyChanged, string.Empty);
        PropertyChangedEventManager.AddHandler(_standaloneExportState, StandaloneExportState_OnPropertyChanged, nameof(StandaloneExportState.IsRunning));

        WeakEventManager<IUploadsMigrationDataProvider,EventArgs>.AddHandler(
            _uploadsMigrationDataProvider,
            nameof(IUploadsMigrationDataProvider.MigrationDataChanged),
            UploadsMigrationDataProvider_OnMigrationDataChanged);
        // After the first load of migration data, CanExecute is re-queried so the migrate command
        // can become enabled. This only happens if the load succeeded, and it goes through
        // Dispatcher.Invoke because the continuation may run off the UI thread.
        _uploadsMigrationDataProvider.GetAllMigrationDataAsync()
            .ContinueWith(_ => Dispatcher.Invoke(CommandManager.InvalidateRequerySuggested), TaskContinuationOptions.OnlyOnRanToCompletion);
    }

    /// <summary>
    /// Name of the project picked in the list. It keeps the last picked name even when the filter
    /// hides that item.
    /// </summary>
    private static readonly DependencyPropertyKey SelectedProjectPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(SelectedProject), typeof(string), typeof(UploadManagement), new PropertyMetadata());

    public static readonly DependencyProperty SelectedProjectProperty = SelectedProjectPropertyKey.DependencyProperty;

    public string SelectedProject
    {
        get => (string)GetValue(SelectedProjectProperty);
        private set => SetValue(SelectedProjectPropertyKey, value);
    }

    /// <summary>
    /// Every change of the active project runs OnActiveProjectChanged.
    /// </summary>
    private static readonly DependencyPropertyKey ActiveProjectPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(ActiveProject), typeof(string), typeof(UploadManagement), new PropertyMetadata(null, OnActiveProjectChanged));

    public static readonly DependencyProperty ActiveProjectProperty = ActiveProjectPropertyKey.DependencyProperty;

    /// <summary>
    /// Gets the active project's name. May be <see langword="null"/>.
    /// </summary>
    public string ActiveProject
    {
        get => (string)GetValue(ActiveProjectProperty);
        private set => SetValue(ActiveProjectPropertyKey, value);
    }

    public static RoutedCommand MigrateAllUploadsCommand { get; }

    private static void OnActiveProjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((UploadManagement)d).SubscribeToActiveDocumentChanges();
    }

    /// <summary>
    /// Adds a Loaded handler that stores the popup placement token, then rebuilds the list so the
    /// new active project name is included.
    /// </summary>
    private void SubscribeToActiveDocumentChanges()
    {
        Loaded += (_, __) => { _popupPlacementToken = PopupHelper.EnsureRightHandedPopupPlacement(); };
        OnProjectsChanged(null, null);
    }

    public bool UserIsLoggedIn => _userAccountStateProvider?.UserIsLoggedIn ?? false;

    public bool UserCanLogIn => _userAccountStateProvider?.LicenseSupportsUploadsMigration ?? false;

    /// <summary>
    /// The license types Trial, Educational and NotForResale map to localized texts. Any other
    /// type, or a missing provider, yields an empty string.
    /// </summary>
    public string UserLicenseState => _userAccountStateProvider is { } provider
        ? GetLicenseState(provider.MigrationLicenseType)
        : string.Empty;

    private string GetLicenseState(MigrationLicenseType licenseType) => licenseType switch
    {
        MigrationLicenseType.Trial => Localization.UploadManagement.LicenseState_Trial,
        MigrationLicenseType.Educational => Localization.UploadManagement.LicenseState_Educational,
        MigrationLicenseType.NotForResale => Localization.UploadManagement.LicenseState_Reseller,
        _ => string.Empty
    };

    /// <summary>
    /// Called by the Unity container during DependencyInjector.InjectDependencies, before
    /// InitializeComponent.
    /// </summary>
    [InjectionMethod]
    public void SetupDependencies(
        ILanguagesProvider languagesProvider,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        ICadDocuments documents,
        UploadsMigrationState migrationState,
        UserAccountStateProvider userAccountStateProvider,
        IUploadsMigrationDataProvider uploadsMigrationDataProvider,
        UploadsMigrationController uploadsMigrationController,
        UploadMigrationDialogs uploadMigrationDialogs,
        ISettingsDataProvider settingsDataProvider,
        Func<IProgressInfo> progressInfoFactory,
        StandaloneExportState standaloneExportState,
        ILogger logger)
    {
        _languagesProvider = languagesProvider;
        _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
        _documents = documents;
        _migrationState = migrationState;
        _userAccountStateProvider = userAccountStateProvider;
        _uploadsMigrationDataProvider = uploadsMigrationDataProvider;
        _uploadsMigrationController = uploadsMigrationController;
        _uploadMigrationDialogs = uploadMigrationDialogs;
        _settingsDataProvider = settingsDataProvider;
        _progressInfoFactory = progressInfoFactory;
        _standaloneExportState = standaloneExportState;
        _logger = logger;
    }

    /// <summary>
    /// Whenever the <see cref="PanoramaManager"/>'s loading state changes, we check for migration data. Then, if
    /// there is any, a dialog prompt to migrate it will be presented.
    /// </summary>
    private async void PanoramaManager_IsLoadingChanged(object? sender, EventArgs e)
    {
        // Only the switch from loading to not loading triggers the migration check.
        if (PanoramaManager.IsLoading)
            return;
        // The handler is async void, so any failure is logged here instead of escaping to the
        // dispatcher.
        try
        {
            await HandleMigrationReadyDataAsync();
        }
        catch (Exception ex)
        {
            _logger.LogException(ex);
        }
    }

    private async Task HandleMigrationReadyDataAsync()
    {
        // The prompt appears only when the user is logged in and the PromptToMigrateUploads
        // setting is true. Migration starts only if data exists and the user confirms the dialog.
        bool promptToMigrateUploads = _settingsDataProvider.CurrentSettingsData.GetValue<PromptToMigrateUploads, bool>();
        if (_userAccountStateProvider.UserIsLoggedIn
            && promptToMigrateUploads)
        {
            MigrationReadyUploadData migrationReadyModels = await _uploadsMigrationDataProvider.GetAllMigrationDataAsync();
            if (migrationReadyModels.HasData &&
                _uploadMigrationDialogs.ShowPromptToMigrateUploadsDialog(() => Window.GetWindow(this)!, migrationReadyModels.PanoramaCount, migrationReadyModels.Standalones.Count))
            {
                await MigrateAllUploadsAsync();
            }
        }
    }

    /// <summary>
    /// Runs one migration: it marks the state as migrating, shows a cancellable modal progress
    /// operation, and reports failed items. The finally block always ends the state, clears the
    /// modal, completes the progress and disposes the token source, whether migration succeeds, is
    /// cancelled or throws.
    /// </summary>
    private async Task MigrateAllUploadsAsync()
    {
        var cts = new CancellationTokenSource();
        var progressInfo = _progressInfoFactory();
        progressInfo.SetCancellationTokenSource(cts);
        // The item count is read before migration starts and becomes the progress maximum.
        int migrationItemsCount = _uploadsMigrationDataProvider.GetCurrentMigrationReadyItemsCount();

        try
        {
            _migrationState.BeginMigration();

            StartMigrationModalOperation(
                migrationItemsCount,
                Localization.UploadManagement.Migration_Progress_Title,
                progressInfo,
                cts);

            (IEnumerable<PanoramaData> failedPanoramas, IEnumerable<UserIdentifiedPackageDetails> failedStandalones) =
                await _uploadsMigrationController.MigrateUploadsAsync(progressInfo, cts.Token);

            // Partial failures come back as lists rather than exceptions, so they get their own
            // dialog listing the failed panoramas and standalones.
            if (failedPanoramas.Any() || failedStandalones.Any())
            {
                _uploadMigrationDialogs.ShowUploadMigrationFailedMessage(() => Window.GetWindow(this)!,
                    failedPanoramas,
                    failedStandalones);
            }
        }
        catch (OperationCanceledException)
        {

        }
        catch (Exception ex)
        {
            _logger.LogException(ex);
            MessageBox.Show(Window.GetWindow(this), Localization.UploadManagement.Migration_MigrationFailed_Body, Localization.UploadManagement.Migration_MigrationFailed_Title, MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            // Runs even after a cancellation, which is otherwise ignored without any message.
            _migrationState.EndMigration();
            ModalOperation.ClearModalOperation(this);
            progressInfo.Complete();
            cts.Dispose();
        }
    }

    private void StartMigrationModalOperation(int migrationItemsCount, string title, IProgressInfo progressInfo, CancellationTokenSource cancellationTokenSource)
    {
        // Each migration creates a fresh copy of the template content bound to progressInfo, so
        // the dialog shows that run's progress.
        var content = _migrationModalOperationTemplate.LoadContent() as FrameworkElement;
        content!.DataContext = progressInfo;
        // The progress starts at 0 of migrationItemsCount. For example, 5 ready items show 0/5
        // under the title.
        progressInfo.SetProgress(0, migrationItemsCount, title);

        ModalOperation.SetModalOperation(this, new ModalOperation(title, content, cancellationTokenSource));
    }

    /// <summary>
    /// Both document events may arrive off the UI thread, so the DependencyProperty update is
    /// marshalled to the dispatcher.
    /// </summary>
    private void OnActiveDocumentChanged(object? sender, EventArgs e) =>
        Dispatcher.Invoke(UpdateActiveProject);

    private void CadDocuments_OnDocumentRenamed(object? sender, DocumentRenamedEventArgs e) =>
        Dispatcher.Invoke(UpdateActiveProject);

    /// <summary>
    /// A login change affects both the bound status texts and every project's migration flag.
    /// </summary>
    private void UserAccountStateProvider_OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        InvokeMigrationRelatedPropertyChanges();
        UpdateProjectViewModels();
    }

    private void InvokeMigrationRelatedPropertyChanges()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserIsLoggedIn)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserCanLogIn)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserLicenseState)));
    }

    private void StandaloneExportState_OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A modal is shown only for web exports while the user is logged in. While IsRunning is
        // true the modal has neither content nor cancellation, and it is cleared when the export
        // finishes.
        if(!UserIsLoggedIn || !_standaloneExportState.IsWebExport)
            return;

        Dispatcher.InvokeAsync(() =>
        {
            ModalOperation.SetModalOperation(this,
                _standaloneExportState.IsRunning ? new ModalOperation(Localization.WebStandalone.Upload_Progress_Name, null, null) : null);
        });
    }

    private void UploadsMigrationDataProvider_OnMigrationDataChanged(object? sender, EventArgs e) => UpdateProjectViewModels();

    private void UpdateProjectViewModels()
    {
        // When the user is logged out, every project gets false without querying the provider.
        foreach (var project in _projects)
        {
            project.ContainsMigrationReadyContent =
                UserIsLoggedIn && _uploadsMigrationDataProvider.GetProjectContainsMigrationReadyContent(project.Name);
        }
        // Re-queries CanExecute, because the ready-item count that drives the migrate command may
        // have changed.
        Dispatcher.Invoke(CommandManager.InvalidateRequerySuggested);
    }

    private void UpdateActiveProject()
    {
        // The renderer's source name takes priority over the CAD document's. If neither exists,
        // ActiveProject becomes null.
        ActiveProject = _rendererActiveDocumentObserver.Source?.Name ?? _documents.ActiveDocument?.Name;
        EnsureProjectSelection();
    }

    private void EnsureProjectSelection()
    {
        // An existing selection is kept. Only when the selected name is missing from the list does
        // the selection fall back to the active project, and it is selected and scrolled to only
        // if that project is listed.
        if (!TryGetProjectViewModelByName(SelectedProject, out _))
        {
            SelectedProject = ActiveProject;

            if (TryGetProjectViewModelByName(ActiveProject, out var found))
            {
                ProjectsList.SelectedItem = found;
                ProjectsList.ScrollIntoView(found);
            }
        }
    }

    /// <summary>
    /// Returns false both when no item matches and when SingleOrDefault throws because several
    /// items share the name.
    /// </summary>
    private bool TryGetProjectViewModelByName(string projectName, out UploadManagementProjectViewModel projectViewModel)
    {
        try
        {
            projectViewModel = _projects.SingleOrDefault(x => x.Name == projectName);
        }
        catch
        {
            projectViewModel = null;
            return false;
        }

        return projectViewModel is not null;
    }

    private void OnProjectsChanged(object? sender, EventArgs? e)
    {
        // Example: panoramas [A, B], standalones [B, C] and active D give [A, B, B, C, D], then
        // [A, B, C, D] after Distinct. If _projects held [A, E], then E is removed and B, C and D
        // are added.
        var uploadProjects = PanoramaManager.ViewModel.Projects.Concat(WebStandalonesManager.ViewModel.Projects).ToList();
        if (ActiveProject != null)
            // include active project
            uploadProjects.Add(ActiveProject);
        uploadProjects = uploadProjects.Distinct().ToList();

        // This query is lazy, so the Except below sees the names left after removals. That keeps A
        // from being added twice.
        var existingProjectNames = _projects.Select(x => x.Name);
        var projectsToRemove = existingProjectNames.Except(uploadProjects);
        _projects.Where(x => projectsToRemove.Contains(x.Name)).ToList().ForEach(p => _projects.Remove(p));

        // add projects
        var newProjects = uploadProjects.Except(existingProjectNames).ToList();
        newProjects.ForEach(p => _projects.Add(CreateProject(p)));

        // Removing the selected project can leave no selection, and this restores one from the
        // active project.
        EnsureProjectSelection();

        // after the items changed, scroll to the selected item, if this changed the selection
        ProjectsList.ScrollIntoView(ProjectsList.SelectedItem);
    }

    private UploadManagementProjectViewModel CreateProject(string name) => new UploadManagementProjectViewModel
    {
        Name = name,
        ContainsMigrationReadyContent = UserIsLoggedIn && _uploadsMigrationDataProvider.GetProjectContainsMigrationReadyContent(name)
    };

    private void SearchBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        string filter = SearchBox.Text;
        // A case-insensitive substring match in the current culture. An empty filter shows every
        // project.
        ProjectsList.Items.Filter = obj =>
        {
            var vm = (UploadManagementProjectViewModel)obj;
            return vm == null || string.IsNullOrEmpty(filter) || vm.Name.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) > -1;
        };

        // if current project exists - set selection
        if (TryGetProjectViewModelByName(SelectedProject, out var project) && ProjectsList is { SelectedItem: null } projectsList)
        {
            // Filtering can clear SelectedItem, so the item for SelectedProject is re-selected
            // when it still exists.
            projectsList.SelectedItem = project;
        }
    }

    private void ProjectsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only added items update SelectedProject. A deselection, such as the filter hiding the
        // item, keeps the previous name.
        var added = e.AddedItems.Cast<UploadManagementProjectViewModel>().FirstOrDefault();
        if (added != null)
        {
            SelectedProject = added.Name;
        }
    }

    /// <summary>
    /// Forwards Select All to the content of the tab that is currently selected.
    /// </summary>
    private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e) =>
        ApplicationCommands.SelectAll.Execute(null, (UserControl)((TabItem)Tabs.SelectedItem).Content);

    private void MigrateAllUploadsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // If the provider is null, the lifted comparison null > 0 is false, which disables the
        // command.
        e.CanExecute = UserIsLoggedIn &&
                       _uploadsMigrationDataProvider?.GetCurrentMigrationReadyItemsCount() > 0;
        e.Handled = true;
    }

    private async void MigrateAllUploadsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        try
        {
            MigrationReadyUploadData migrationReadyData = await _uploadsMigrationDataProvider.GetAllMigrationDataAsync();
            // After confirmation, migration is started without awaiting. Its own try/catch/finally
            // handles errors and cleanup.
            if (_uploadMigrationDialogs.ShowPromptToMigrateUploadsDialog(() => Window.GetWindow(this)!, migrationReadyData.PanoramaCount, migrationReadyData.Standalones.Count))
            {
                // don't block the UI
#pragma warning disable CS4014 // Because this operation is not awaited, execution of the current method continues before the call is completed
                MigrateAllUploadsAsync();
#pragma warning restore CS4014
            }
        }
        catch (Exception ex)
        {
            _logger.LogException(ex);
        }
    }

    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
        base.OnVisualParentChanged(oldParent);

        // dispose whenever we get a window parent
        if (VisualParent != null)
        {
            // Moves the Closed subscription from the old window to the new one, so at most one
            // window triggers cleanup.
            if (oldParent != null)
                Window.GetWindow(oldParent).Closed -= OnWindowClosed;

            Window.GetWindow(this).Closed += OnWindowClosed;
        }
    }

    private void OnWindowClosed(object? sender, EventArgs? e)
    {
        ((Window)sender!).Closed -= OnWindowClosed;
        // Unsubscribes from the host window, detaches the IsLoading value-changed handler, and
        // disposes both child view models and the popup token.
        DependencyPropertyDescriptor.FromProperty(PanoramaManagement.IsLoadingProperty, typeof(PanoramaManagement))
            .RemoveValueChanged(PanoramaManager, PanoramaManager_IsLoadingChanged);
        PanoramaManager.ViewModel.Dispose();
        WebStandalonesManager.ViewModel.Dispose();

        _popupPlacementToken?.Dispose();
        _popupPlacementToken = null;
    }
}
