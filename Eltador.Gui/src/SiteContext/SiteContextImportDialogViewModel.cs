/*
 * View model for a site context import dialog: it picks the starting location, runs address
 * searches and validates the import area before handing the parameters to the controller. The
 * constructor takes the saved import parameters if there are any, otherwise new parameters and the
 * model's own location, and loads the model outlines alongside. IsLoading stays true until both
 * continuations have run on the synchronization context of the constructing thread, so it must be
 * built on a thread that has one. Search text is read as coordinates or as an address, and each
 * result becomes a suggestion. Picking a suggestion or resetting applies a location that rewrites
 * the area parameters. Every change to Parameters comes back through Parameters_OnPropertyChanged,
 * which refreshes the address, the out-of-bounds flag, AreaStatus and ImportDisabledReason;
 * ImportAsync checks that reason before it imports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Eltador.EltadorSettings.Localization;
using Eltador.SiteContext;
using Eltador.SiteContext.Geocoding;
using Eltador.SiteContext.Maps;

namespace Eltador.Gui.SiteContext
{
    public class SiteContextImportDialogViewModel : ObservableObject
    {
        private readonly IGeocodingClient _geocodingClient;
        private readonly IModelLocationDataProvider _modelLocationDataProvider;
        private readonly ILanguagesProvider _languagesProvider;
        private readonly ISiteContextController _siteContextController;
        private readonly ILogger _logger;
        private ModelLocationData _initialModelLocationData;
        /// <summary>
        /// Both flags start true and are cleared by separate continuations, so IsLoading stays true
        /// until both loads have finished.
        /// </summary>
        private bool _loadingInitialLocation = true;
        private bool _loadingModelOutline = true;
        /// <summary>
        /// Guards swapping, cancelling and disposing _onCancelLocationQuery, which ApplyQuery,
        /// ApplySearchSuggestion and both search result handlers all touch.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Belongs to the search currently running; each new query cancels the previous one, and
        /// its continuation is registered with this token so it is skipped.
        /// </summary>
        private CancellationTokenSource _onCancelLocationQuery;
        /// <summary>
        /// Belongs to the latest reverse geocoding call in UpdateAddressAsync; ApplyLocationResult
        /// also cancels it so an older lookup cannot overwrite the address it sets.
        /// </summary>
        private CancellationTokenSource _addressUpdateCancel;
        /// <summary>
        /// True only inside ApplyLocationResult, so setting CurrentGeoLocation there does not start
        /// a reverse geocoding call for an address it already supplies.
        /// </summary>
        private bool _applyingLocationResult;
        private List<AddressSuggestionViewModel> _addressSearchSuggestions = new List<AddressSuggestionViewModel>();
        private bool _updatingAddress;
        private bool _locationOutOfBounds;
        private SiteContextAreaStatus _areaStatus;
        private ICadModelOutlines _modelOutlines;
        private GeocodingAddress _address;
        private string _searchQuery;
        private bool _noSearchResults;

        /// <summary>
        /// Has no setter, so every place that clears a loading flag must raise the change for
        /// IsLoading itself.
        /// </summary>
        public bool IsLoading => _loadingInitialLocation || _loadingModelOutline;
        public bool UpdatingAddress
        {
            get => _updatingAddress;
            private set => SetProperty(ref _updatingAddress, value);
        }

        public bool LocationOutOfBounds
        {
            get => _locationOutOfBounds;
            private set
            {
                if (SetProperty(ref _locationOutOfBounds, value))
                    RaisePropertyChanged(nameof(ImportDisabledReason));
            }
        }

        public SiteContextAreaStatus AreaStatus
        {
            get => _areaStatus;
            private set
            {
                if (SetProperty(ref _areaStatus, value))
                    RaisePropertyChanged(nameof(ImportDisabledReason));
            }
        }

        public ICadModelOutlines ModelOutlines
        {
            get => _modelOutlines;
            private set => SetProperty(ref _modelOutlines, value);
        }

        public event EventHandler LocationResultApplied;
        public event EventHandler<UnobservedTaskExceptionEventArgs> QueryError;

        public SiteContextImportDialogViewModel(IGeocodingClient geocodingClient, IModelLocationDataProvider modelLocationDataProvider, ILanguagesProvider languagesProvider, ISiteContextController siteContextController, ILogger logger)
        {
            _geocodingClient = geocodingClient;
            _modelLocationDataProvider = modelLocationDataProvider;
            _languagesProvider = languagesProvider;
            _siteContextController = siteContextController;
            _logger = logger;
            InitializeSiteContextImportParameters();
            // The continuation runs whether the load completed, faulted or was cancelled, and it
            // runs on the UI context.
            _siteContextController.LoadModelOutlinesAsync().ContinueWith(HandleModelOutlinesResult, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public SiteContextImportParameters Parameters { get; private set; }

        private void InitializeSiteContextImportParameters()
        {
            // With saved parameters, the stored point is reverse-geocoded only to get its address,
            // and the saved parameters are passed on so their area settings are kept.
            if (_siteContextController.TryLoadImportParameters(out SiteContextImportParameters parameters))
            {
                Parameters = parameters;
                Parameters.PropertyChanged += Parameters_OnPropertyChanged;

                _geocodingClient
                    .GetLocationDataAsync(Parameters.CurrentGeoLocation, _languagesProvider.ActiveLanguage)
                    .ContinueWith(t => HandleInitialCoordinateLocationResult(t, parameters), TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                Parameters = new SiteContextImportParameters();
                Parameters.PropertyChanged += Parameters_OnPropertyChanged;

                _modelLocationDataProvider
                    .GetModelLocationDataAsync()
                    .ContinueWith(HandleInitialModelLocationResult, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void HandleModelOutlinesResult(Task<ICadModelOutlines> task)
        {
            switch (task.Status)
            {
                case TaskStatus.RanToCompletion:
                    ModelOutlines = task.Result;
                    break;
                case TaskStatus.Faulted:
                    _logger.LogException(task.Exception.InnerException);
                    break;
            }

            // Cleared for every task status; when the load is cancelled or faulted, ModelOutlines
            // stays null.
            _loadingModelOutline = false;
            RaisePropertyChanged(nameof(IsLoading));
        }

        public bool IsSearchBoxPopupOpen => NoSearchResults || AddressSearchSuggestions.Any();

        /// <summary>
        /// False until an initial location has loaded, because the null-conditional chain then
        /// fails the pattern match.
        /// </summary>
        public bool CanResetModelLocation => _initialModelLocationData?.GeoLocationAddress?.GeoLocation is GeocodingPoint initialLocation && initialLocation != Parameters.CurrentGeoLocation;

        public GeocodingAddress Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }

        public string SearchQuery
        {
            get => _searchQuery;
            set
            {
                // Only a real change runs ApplyQuery, and ApplyQuery throws while IsLoading is
                // true.
                if (SetProperty(ref _searchQuery, value))
                    ApplyQuery();
            }
        }

        public List<AddressSuggestionViewModel> AddressSearchSuggestions
        {
            get => _addressSearchSuggestions;
            set
            {
                if (SetProperty(ref _addressSearchSuggestions, value))
                    RaisePropertyChanged(nameof(IsSearchBoxPopupOpen));
            }
        }

        public bool NoSearchResults
        {
            get => _noSearchResults;
            set
            {
                if (SetProperty(ref _noSearchResults, value))
                    RaisePropertyChanged(nameof(IsSearchBoxPopupOpen));
            }
        }

        /// <summary>
        /// Checks run in order: no import option enabled, then location out of bounds, then area
        /// too large. A null result means import is allowed, so if nothing is enabled the no-data
        /// text wins even when the area is too large.
        /// </summary>
        public string ImportDisabledReason =>
            !Parameters.AnyImportOptionsEnabled() ? Localization.SiteContext.SiteContextData_NoData_Body :
            LocationOutOfBounds ? Localization.SiteContext.SiteContextData_OutOfBounds_Body :
            AreaStatus == SiteContextAreaStatus.TooLarge ? Localization.SiteContext.SiteContextData_AreaTooLarge_Body :
            null;

        private void HandleInitialCoordinateLocationResult(Task<GeocodingResult> task, SiteContextImportParameters parameters)
        {
            switch (task.Status)
            {
                case TaskStatus.RanToCompletion:
                    var geocodingResult = task.Result;
                    var geoLocationAddress = new GeoLocationAddress
                    {
                        GeoLocation = parameters.CurrentGeoLocation,
                        Address = geocodingResult.Address
                    };

                    InitializeSiteContextLocation(new ModelLocationData { GeoLocationAddress = geoLocationAddress }, parameters);
                    break;
                case TaskStatus.Faulted:
                    HandleQueryTaskError(task);
                    break;
            }

            // Called for every task status, so the dialog leaves the loading state even when
            // geocoding fails.
            EndLocationLoading();
        }

        private void HandleInitialModelLocationResult(Task<ModelLocationData> task)
        {
            switch (task.Status)
            {
                case TaskStatus.RanToCompletion:
                    InitializeSiteContextLocation(task.Result);
                    break;
                case TaskStatus.Faulted:
                    HandleQueryTaskError(task);
                    break;
            }

            EndLocationLoading();
        }

        private void EndLocationLoading()
        {
            _loadingInitialLocation = false;
            RaisePropertyChanged(nameof(IsLoading));
        }

        /// <summary>
        /// When parameters is null, ApplyLocationResult resets the area to the default size,
        /// centred on the point, with no rotation.
        /// </summary>
        private void InitializeSiteContextLocation(ModelLocationData modelLocationData, SiteContextImportParameters parameters = null)
        {
            _initialModelLocationData = modelLocationData;
            ApplyLocationResult(modelLocationData.GeoLocationAddress.GeoLocation, modelLocationData.GeoLocationAddress.Address, parameters);
        }

        #region Input Handling

        /// <summary>
        /// Passes no parameters, so the area goes back to its defaults; the initial location must
        /// already have loaded.
        /// </summary>
        public void ResetModelLocation() => InitializeSiteContextLocation(_initialModelLocationData);

        public void ApplyQuery()
        {
            if (IsLoading)
                throw new InvalidOperationException("ViewModel is still loading.");

            NoSearchResults = false;
            AddressSearchSuggestions = new List<AddressSuggestionViewModel>();

            CancellationToken onCancelLocationQueryToken;
            // The new source is stored before the old one is cancelled, so the cancelled query's
            // continuation can no longer clear the current source.
            lock (_lock)
            {
                CancellationTokenSource prevToken = _onCancelLocationQuery;
                _onCancelLocationQuery = new CancellationTokenSource();
                onCancelLocationQueryToken = _onCancelLocationQuery.Token;
                if (prevToken != null)
                {
                    prevToken.Cancel();
                    prevToken.Dispose();
                }
            }

            try
            {
                // An empty query leaves the suggestions empty and NoSearchResults false, which
                // closes the popup.
                if (string.IsNullOrEmpty(SearchQuery))
                    return;

                // Text that parses as a point is reverse-geocoded into one result; any other text
                // is searched as an address and may return several.
                if (GeocodingPoint.TryParse(SearchQuery, out GeocodingPoint point))
                {
                    _geocodingClient
                        .GetLocationDataAsync(point, _languagesProvider.ActiveLanguage, onCancelLocationQueryToken)
                        .ContinueWith(HandleCoordinateBasedLocationResult, onCancelLocationQueryToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    _geocodingClient
                        .GetLocationDataAsync(SearchQuery, _languagesProvider.ActiveLanguage, onCancelLocationQueryToken)
                        .ContinueWith(HandleAddressBasedLocationResult, onCancelLocationQueryToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
            catch (Exception e)
            {
                _logger.LogException(e);
                NoSearchResults = true;
                QueryError?.Invoke(this, new UnobservedTaskExceptionEventArgs(new AggregateException(e)));
            }
        }

        public void ApplySearchSuggestion(GeoLocationAddress selectedItem)
        {
            // Cancels any search still running so its results cannot fill the suggestions again
            // after one has been picked.
            lock (_lock)
            {
                if (_onCancelLocationQuery != null)
                {
                    _onCancelLocationQuery.Cancel();
                    _onCancelLocationQuery.Dispose();
                    _onCancelLocationQuery = null;
                }
            }

            ApplyLocationResult(selectedItem.GeoLocation, selectedItem.Address);
            AddressSearchSuggestions = new List<AddressSuggestionViewModel>();
        }

        #endregion

        /// <summary>
        /// Throws before starting if ImportDisabledReason is set. Cancellation passes through
        /// unlogged; any other error is logged and rethrown.
        /// </summary>
        public async Task ImportAsync(IProgressInfo progressInfo, CancellationToken cancellationToken)
        {
            if (ImportDisabledReason != null)
                throw new InvalidOperationException(ImportDisabledReason);

            try
            {
                await _siteContextController.ImportSiteContextAsync(Parameters, progressInfo, cancellationToken);
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                _logger.LogException(e, "Failed to import site context");
                throw;
            }
        }

        #region Handling Results

        private void HandleCoordinateBasedLocationResult(Task<GeocodingResult> task)
        {
            // The search has finished, so its source is released and ApplySearchSuggestion has
            // nothing to cancel.
            lock (_lock)
            {
                _onCancelLocationQuery?.Dispose();
                _onCancelLocationQuery = null;
            }

            GeocodingResult result = task.Status == TaskStatus.RanToCompletion ? task.Result : null;

            // A result with no address at latitude and longitude zero counts as empty. A cancelled
            // or empty task only sets NoSearchResults, because HandleQueryTaskError reports
            // faulted tasks alone.
            if (result == null || (result.Address == null && result.Lon == decimal.Zero && result.Lat == decimal.Zero))
            {
                NoSearchResults = true;
                HandleQueryTaskError(task);
                return;
            }

            AddressSearchSuggestions = new List<AddressSuggestionViewModel> { CreateSuggestionFromGeocodingResult(result) };
        }

        private void HandleAddressBasedLocationResult(Task<GeocodingResult[]> task)
        {
            lock (_lock)
            {
                _onCancelLocationQuery?.Dispose();
                _onCancelLocationQuery = null;
            }

            GeocodingResult[] results = task.Status == TaskStatus.RanToCompletion ? task.Result : null;

            // A null array, from a task that did not complete, and an empty array both mean no
            // results.
            if (results == null || !results.Any())
            {
                NoSearchResults = true;
                HandleQueryTaskError(task);
                return;
            }

            // Makes one suggestion per result, in the order the client returned them.
            var searchSuggestions = results.Select(x => CreateSuggestionFromGeocodingResult(x));
            AddressSearchSuggestions = searchSuggestions.ToList();
        }

        private AddressSuggestionViewModel CreateSuggestionFromGeocodingResult(GeocodingResult geocodingResult)
        {
            var geoLocationAddress = new GeoLocationAddress
            {
                GeoLocation = new GeocodingPoint(geocodingResult),
                Address = geocodingResult.Address
            };

            return new AddressSuggestionViewModel
            {
                GeoLocationAddress = geoLocationAddress,
                DisplayName = geocodingResult.DisplayName
            };
        }

        /// <summary>
        /// With parameters null, the area is reset: for example, choosing a suggestion sets
        /// AreaSize to DefaultAreaSize, AreaCenter to the point and AreaRotation to 0.
        /// </summary>
        private void ApplyLocationResult(GeocodingPoint point, GeocodingAddress address, SiteContextImportParameters parameters = null)
        {
            _applyingLocationResult = true;
            _addressUpdateCancel?.Cancel();

            try
            {
                Parameters.CurrentGeoLocation = point;
                Parameters.AreaSize = parameters?.AreaSize ?? SiteContextImportParameters.DefaultAreaSize;
                Parameters.AreaCenter = parameters?.AreaCenter ?? point;
                Parameters.AreaRotation = parameters?.AreaRotation ?? 0.0;
                Address = address;
                // Clearing the query runs ApplyQuery if it held text, which cancels any pending
                // search and empties the suggestions.
                SearchQuery = null;
            }
            finally
            {
                // Reset in finally so a throwing setter cannot leave address updates switched off
                // for good.
                _applyingLocationResult = false;
            }

            // Raised after all parameters are set, so listeners read a consistent location.
            LocationResultApplied?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Address Updating

        private void Parameters_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SiteContextImportParameters.CurrentGeoLocation):
                    RaisePropertyChanged(nameof(CanResetModelLocation));
                    if (!_applyingLocationResult)
                        UpdateAddressAsync();
                    UpdateLocationOutOfBounds();
                    break;
                case nameof(SiteContextImportParameters.AreaCenter):
                case nameof(SiteContextImportParameters.AreaSize):
                case nameof(SiteContextImportParameters.AreaRotation):
                    UpdateLocationOutOfBounds();
                    // Only AreaSize is validated here; the result feeds ImportDisabledReason
                    // through the AreaStatus setter.
                    AreaStatus = MapAreaValidationRule.Validate(Parameters.AreaSize);
                    break;
                case nameof(SiteContextImportParameters.ImportBuildings):
                case nameof(SiteContextImportParameters.ImportStreets):
                case nameof(SiteContextImportParameters.ImportTopography):
                    RaisePropertyChanged(nameof(ImportDisabledReason));
                    break;
            }
        }

        private async Task UpdateAddressAsync()
        {
            _addressUpdateCancel?.Cancel();
            // The source is kept in a local, so this call checks and disposes its own token even
            // after a newer call has replaced the field.
            var cts = _addressUpdateCancel = new CancellationTokenSource();
            UpdatingAddress = true;

            try
            {
                GeocodingResult geocodingResult = await _geocodingClient.GetLocationDataAsync(Parameters.CurrentGeoLocation, _languagesProvider.ActiveLanguage, cts.Token);
                // Throws if a newer update or an applied location cancelled this call after the
                // lookup finished, so a stale address is never written.
                cts.Token.ThrowIfCancellationRequested();

                Address = geocodingResult.Address;
            }
            catch
            {
                // On cancellation the address is left alone, because the newer call or the applied
                // result owns it; any other failure clears it.
                if (!cts.IsCancellationRequested)
                    Address = null;
            }
            finally
            {
                // Clears the field only if it still holds this call's source, so only the latest
                // call switches UpdatingAddress off.
                if (Interlocked.CompareExchange(ref _addressUpdateCancel, null, cts) == cts)
                    UpdatingAddress = false;
                cts.Dispose();
            }
        }

        #endregion

        #region Model Outline

        private void UpdateLocationOutOfBounds()
        {
            // Everything is measured in tile space at zoom level 10. The inverse of MetresPerPixel
            // turns metres into pixels, and the size is then divided by 256.0 before it is
            // compared with the tile locations.
            double metresPerPixel = 1.0 / GeographicTileSpaceConverter.MetresPerPixel((double) Parameters.AreaCenter.Latitude, 10);
            var locationCenterWorld = GeographicTileSpaceConverter.GetTileLocation(Parameters.AreaCenter, 10).ToPoint();
            var areaSizeWorld = (System.Windows.Vector) Parameters.AreaSize * metresPerPixel / 256.0;

            var currentLocationWorld = GeographicTileSpaceConverter.GetTileLocation(Parameters.CurrentGeoLocation, 10).ToPoint();
            // Turns the pin by the negative area rotation around the area centre, so an
            // axis-aligned Rect can test a rotated area.
            var transform = new System.Windows.Media.RotateTransform(-Parameters.AreaRotation, locationCenterWorld.X, locationCenterWorld.Y);
            currentLocationWorld = transform.Transform(currentLocationWorld);

            // The top-left corner is the centre minus half the size, so the rectangle is centred
            // on AreaCenter.
            var areaRect = new System.Windows.Rect(locationCenterWorld - (areaSizeWorld / 2.0), areaSizeWorld);
            LocationOutOfBounds = !areaRect.Contains(currentLocationWorld);
        }

        #endregion

        #region Error Handling

        private void HandleQueryTaskError(Task task)
        {
            // Only faulted tasks are logged and reported; cancelled tasks and empty results pass
            // silently.
            if (task.Status == TaskStatus.Faulted)
            {
                _logger.LogException(task.Exception.InnerException);
                QueryError?.Invoke(this, new UnobservedTaskExceptionEventArgs(task.Exception));
            }
        }

        #endregion
    }
}
