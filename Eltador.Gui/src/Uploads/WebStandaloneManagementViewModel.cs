/*
 * Keeps a WPF-bindable list of the user's web standalone packages, plus the ids of those ready for
 * migration, in step with the provider. The constructor subscribes to authentication, upload and
 * migration-data events and starts loading migration data, and Dispose detaches those same
 * handlers. A change in login status reloads the whole list through RefreshAsync. An upload
 * appends one entry on the dispatcher captured at construction. Delete and replace change the list
 * only after the provider call returns. Projects is rebuilt from the list on every read, so each
 * change to the list raises its notification by hand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using Eltador.Account.Authentication;
using Eltador.Execution;
using Eltador.Localization;
using Eltador.Renderer;
using Eltador.UploadsMigration;
using Eltador.WebStandalone;
using Eltador.WebStandalone.Dto;

namespace Eltador.Gui.Uploads
{
    public sealed class WebStandaloneManagementViewModel : ObservableObject, IDisposable
    {
        private readonly IWebStandaloneProvider _webStandaloneProvider;
        private readonly IAuthenticationManager _authenticationManager;
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private readonly IUploadsMigrationDataProvider _uploadsMigrationDataProvider;
        private readonly ILogger _logger;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Only this class changes this collection; bindings see it through the read-only
        /// WebStandalones wrapper created in the constructor.
        /// </summary>
        private readonly ObservableCollection<UserIdentifiedPackageDetails> _webStandalonesWriteable;

        private IReadOnlyCollection<Guid> _migrationReadyWebStandalones = Array.Empty<Guid>();

        public ReadOnlyObservableCollection<UserIdentifiedPackageDetails> WebStandalones { get; }
        public IReadOnlyCollection<Guid> MigrationReadyWebStandalones
        {
            get => _migrationReadyWebStandalones;
            private set => SetProperty(ref _migrationReadyWebStandalones, value);
        }

        /// <summary>
        /// Built on every read with duplicates removed, e.g. entries A/p1, B/p1 and C/p2 give p1
        /// and p2.
        /// </summary>
        public IEnumerable<string> Projects
        {
            get => WebStandalones.Select(p => p.ProjectName)
                                .Distinct();
        }

        public bool IsUserLoggedIn
        {
            get => _authenticationManager.AuthenticationStatus == AuthenticationStatus.AUTHENTICATED;
        }

        public WebStandaloneManagementViewModel(
            IWebStandaloneProvider webStandaloneProvider,
            IAuthenticationManager authenticationManager,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver,
            IUploadsMigrationDataProvider uploadsMigrationDataProvider,
            ILogger logger)
        {
            _webStandaloneProvider = webStandaloneProvider;
            _authenticationManager = authenticationManager;
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _uploadsMigrationDataProvider = uploadsMigrationDataProvider;
            _logger = logger;
            // Dispatcher of the constructing thread; OnPackageUploaded uses it to add the new
            // entry on this thread rather than on the thread raising the event.
            _dispatcher = Dispatcher.CurrentDispatcher;

            _webStandalonesWriteable = new ObservableCollection<UserIdentifiedPackageDetails>();
            WebStandalones = new ReadOnlyObservableCollection<UserIdentifiedPackageDetails>(_webStandalonesWriteable);

            _authenticationManager.AuthenticationStatusChanged += OnAuthenticationStatusChanged;
            _webStandaloneProvider.PackageUploaded += OnPackageUploaded;
            _uploadsMigrationDataProvider.MigrationDataChanged += StandaloneMigrationController_OnMigrationDataChanged;

            // Not awaited because we want it to run concurrently
            _ = UpdateMigrationDataAsync();
        }

        private void OnAuthenticationStatusChanged(AuthenticationStatus obj)
        {
            // Not awaited; RefreshAsync logs and rethrows, so a failed reload ends up only in this
            // discarded task.
            _ = RefreshAsync();
            RaisePropertyChanged(nameof(IsUserLoggedIn));
        }

        private void OnPackageUploaded(object sender, PackageUploadedEventArgs e)
        {
            // Unlike entries loaded in RefreshAsync, CreateTime here is local time at the moment
            // of the event. ProjectName comes from whatever renderer document is active when the
            // event arrives.
            var stanadalone = new UserIdentifiedPackageDetails(
                new PackageDetails
                {
                    CreateTime = DateTime.Now,
                    Id = e.UploadResult.PackageId,
                    ViewLink = e.UploadResult.Location.ToString(),
                    ProjectName = _rendererActiveDocumentObserver.Source.Name
                },
                e.Owner
            );
            _ = _dispatcher.InvokeAsync(() =>
            {
                _webStandalonesWriteable.Add(stanadalone);
                RaisePropertyChanged(nameof(Projects));
            });
        }
        /// <summary>
        /// Async void event handler, so the catch keeps any exception from escaping to the caller's
        /// synchronization context.
        /// </summary>
        private async void StandaloneMigrationController_OnMigrationDataChanged(object sender, EventArgs e)
        {
            try
            {
                await UpdateMigrationDataAsync();
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
        }

        private async Task UpdateMigrationDataAsync()
        {
            try
            {
                var migrationData = await _uploadsMigrationDataProvider.GetAllMigrationDataAsync();
                // A null result or an empty Standalones list both give an empty list; otherwise
                // only the ids are kept.
                MigrationReadyWebStandalones = migrationData?.Standalones.Any() == true
                ? migrationData.Standalones.Select(s => s.Id).ToList()
                : new List<Guid>();
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
        }

        public async Task RefreshAsync()
        {
            try
            {
                var standalones = await _webStandaloneProvider.GetAllAsync();
                // Cleared only after the fetch succeeds, so a failed fetch leaves the previous
                // entries in place.
                _webStandalonesWriteable.Clear();
                foreach (var standalone in standalones)
                {
                    // Server times are treated as UTC whatever their Kind, then converted to local
                    // time; e.g. 12:00 with Unspecified kind becomes 14:00 at UTC+2.
                    standalone.CreateTime = DateTime.SpecifyKind(standalone.CreateTime, DateTimeKind.Utc)
                        .ToLocalTime();
                    // A missing project name gets a localized placeholder, so filtering and
                    // grouping by project name still work.
                    standalone.ProjectName ??= Localization.UploadManagement.UnknownProject_Name;
                    _webStandalonesWriteable.Add(standalone);
                }
                RaisePropertyChanged(nameof(Projects));
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
                throw;
            }
        }
        public async Task DeleteStandaloneAsync(UserIdentifiedPackageDetails standalone, CancellationToken cancellationToken = default)
        {
            try
            {
                // WaitAsync only stops waiting when cancelled; the delete call itself never gets
                // the token. The catch filter lets cancellation propagate without being logged.
                await _webStandaloneProvider.DeleteAsync(standalone.Id, standalone.Owner)
                                           .WaitAsync(cancellationToken);

                _webStandalonesWriteable.Remove(standalone);
                // Projects only changes when the removed entry was the last one in its project.
                if (!Projects.Contains(standalone.ProjectName))
                {
                    RaisePropertyChanged(nameof(Projects));
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogException(ex);
                throw;
            }
        }

        public async Task<UserIdentifiedPackageDetails> ReplaceStandaloneAsync(
            UserIdentifiedPackageDetails source,
            UserIdentifiedPackageDetails target)
        {
            // Not wrapped in a try, so provider failures reach the caller without being logged.
            // Both source and target are then removed and replaced by one entry built from the
            // returned details, keeping the target's owner.
            PackageDetails details = await _webStandaloneProvider.ReplaceAsync(source.Id, target.Id);
            details.CreateTime = DateTime.SpecifyKind(details.CreateTime, DateTimeKind.Utc)
                .ToLocalTime();
            details.ProjectName ??= Localization.UploadManagement.UnknownProject_Name;
            _webStandalonesWriteable.Remove(source);
            _webStandalonesWriteable.Remove(target);

            var webStandalone = new UserIdentifiedPackageDetails(details, target.Owner);
            _webStandalonesWriteable.Add(webStandalone);
            RaisePropertyChanged(nameof(Projects));

            return webStandalone;
        }

        /// <summary>
        /// Only detaches the event handlers; a load that is already running still completes and
        /// updates the properties.
        /// </summary>
        public void Dispose()
        {
            _authenticationManager.AuthenticationStatusChanged -= OnAuthenticationStatusChanged;
            _webStandaloneProvider.PackageUploaded -= OnPackageUploaded;
            _uploadsMigrationDataProvider.MigrationDataChanged -= StandaloneMigrationController_OnMigrationDataChanged;
        }
    }
}
