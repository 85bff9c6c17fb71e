/*
 * View model for a dialog that chooses the geographic location and area for a site model import,
 * and then starts the import. The constructor starts two asynchronous loads, and IsLoading stays
 * true until both report back. One load fetches the starting location, either the last import's
 * parameters with a reverse-geocoded address or the current model's location data. The other
 * fetches the cached model outlines. Text typed into SearchQuery starts a coordinate or address
 * geocode and fills AddressSearchSuggestions; choosing a suggestion rewrites Parameters through
 * ApplyLocationResult. Every change on Parameters goes through Parameters_OnPropertyChanged, which
 * recomputes the bounds check, area status, address and ImportDisabledReason that gates
 * ImportAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Eltador.Base;
using Eltador.Core;
using Eltador.Core.Progress;
using Eltador.Localization;
using Eltador.SiteModels;
using Eltador.SiteModels.Geocoding;
using Eltador.SiteModels.Maps;
using static Eltador.Localization.SiteModels;

namespace Eltador.Gui.SiteModels
{
    /// <summary>
    /// Dependent notifications such as ImportDisabledReason and IsSearchBoxPopupOpen are raised
    /// only when SetProperty reports that the backing field actually changed.
    /// </summary>
    public class SiteModelImportDialogViewModel : ViewModelBase
    {
        private readonly IGeocodingClient _geocodingClient;
        private readonly IModelLocationDataProvider _modelLocationDataProvider;
        private readonly ILanguagesProvider _languagesProvider;
        private readonly ISiteModelController _siteModelController;
        private readonly ILogger _logger;
        private ModelLocationData _initialModelLocationData;
        /// <summary>
        /// Token source of the search query now running, guarded by _lock. ApplyQuery replaces it,
        /// ApplySearchSuggestion cancels it, and the result handlers dispose and clear it.
        /// </summary>
        private CancellationTokenSource _onCancelLocationQuery;
        private readonly object _lock = new object();
        /// <summary>
        /// Token source of the running reverse-geocode of CurrentGeoLocation. ApplyLocationResult
        /// also cancels it so that a late lookup cannot overwrite the address it has just set.
        /// </summary>
        private CancellationTokenSource _addressUpdateCancel;
        /// <summary>
        /// True only while ApplyLocationResult writes Parameters; it stops
        /// Parameters_OnPropertyChanged from starting an address lookup, because the address is
        /// then supplied directly.
        /// </summary>
        private bool _applyingLocationResult;
        private bool _updatingAddress;
        /// <summary>
        /// Both loading flags start true, so IsLoading holds from construction until each load's
        /// handler clears its flag.
        /// </summary>
        private bool _loadingInitialLocation = true;
        private bool _loadingModelOutline = true;
        private bool _locationOutOfBounds;
        private SiteModelAreaStatus _areaStatus;
        private GeocodingAddress _address;
        private SiteModelOutlines _modelOutlines;
        private string _searchQuery;
        private bool _noSearchResults;
        private List<AddressSuggestionViewModel> _addressSearchSuggestions = new List<AddressSuggestionViewModel>();

        public SiteModelImportDialogViewModel(IGeocodingClient geocodingClient, IModelLocationDataProvider modelLocationDataProvider,
            ILanguagesProvider languagesProvider, ISiteModelController siteModelController, ILogger logger)
        {
            _geocodingClient = geocodingClient;
            _modelLocationDataProvider = modelLocationDataProvider;
            _languagesProvider = languagesProvider;
            _siteModelController = siteModelController;
            _logger = logger;

            // Parameters is assigned here, before any handler or binding reads it through
            // ImportDisabledReason or CanResetModelLocation.
            InitializeSiteModelImportParameters();

            // FromCurrentSynchronizationContext throws if the calling thread has no
            // synchronization context, so the view model has to be created on the UI thread; the
            // handlers then run there too.
            _siteModelController.GetCachedModelOutlines().ContinueWith(HandleModelOutlinesResult, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Computed from two flags, so each handler that clears a flag has to raise the IsLoading
        /// change itself.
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
                // ImportDisabledReason reads this flag, so its change is raised along with it.
                if (SetProperty(ref _locationOutOfBounds, value))
                    RaisePropertyChanged(nameof(ImportDisabledReason));
            }
        }

        public SiteModelAreaStatus AreaStatus
        {
            get => _areaStatus;
            private set
            {
                if (SetProperty(ref _areaStatus, value))
                    RaisePropertyChanged(nameof(ImportDisabledReason));
            }
        }
        public SiteModelOutlines ModelOutlines
        {
            get => _modelOutlines;
            private set => SetProperty(ref _modelOutlines, value);
        }

        public event EventHandler LocationResultApplied;

        public SiteModelImportParameters Parameters { get; private set; }

        private void InitializeSiteModelImportParameters()
        {
            // Last import parameters are reused as they are and only their address is looked up;
            // without them, defaults are used together with the current model's own location.
            if (_siteModelController.TryGetLastImportParameters(out var parameters))
            {
                Parameters = parameters;
                Parameters.PropertyChanged += Parameters_OnPropertyChanged;

                // The stored parameters are passed on so that their area size, centre and rotation
                // survive ApplyLocationResult instead of being reset to defaults.
                _geocodingClient.GetLocationDataAsync(Parameters.CurrentGeoLocation,
                    _languagesProvider.ActiveLanguage).ContinueWith(t => HandleInitialCoordinateLocationResult(t, parameters),
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                Parameters = new SiteModelImportParameters();
                Parameters.PropertyChanged += Parameters_OnPropertyChanged;

                _modelLocationDataProvider.GetCurrentModelLocationDataAsync().ContinueWith(HandleInitialModelLocationResult,
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Any status other than RanToCompletion leaves ModelOutlines unset. Faults are logged,
        /// cancellation passes silently, and the loading flag is cleared in every case.
        /// </summary>
        private void HandleModelOutlinesResult(Task<SiteModelOutlines> task)
        {
            switch (task.Status)
            {
                case TaskStatus.RanToCompletion:
                    ModelOutlines = task.Result;
                    break;
                case TaskStatus.Faulted:
                    _logger.LogError(task.Exception);
                    break;
            }

            _loadingModelOutline = false;
            RaisePropertyChanged(nameof(IsLoading));
        }

        /// <summary>
        /// The popup shows either the "no results" state or the list of suggestions.
        /// </summary>
        public bool IsSearchBoxPopupOpen => NoSearchResults || AddressSearchSuggestions.Any();

        /// <summary>
        /// Can reset model location if it is different from <see cref="_initialModelLocationData"/>.
        /// </summary>
        public bool CanResetModelLocation => _initialModelLocationData?.GeoLocationAddress?.GeoLocation is GeocodingPoint initialLocation
                                             && initialLocation != Parameters.CurrentGeoLocation;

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
        /// Checks run in priority order and the first failure wins: if Validate fails and the
        /// location is also out of bounds, only the no-data message is returned. Null means the
        /// import is allowed.
        /// </summary>
        public string ImportDisabledReason
        {
            get
            {
                if (!Parameters.Validate())
                    return SiteModelData_NoData_Body;

                if (LocationOutOfBounds)
                    return SiteModelData_OutOfBounds_Body;

                if (AreaStatus == SiteModelAreaStatus.TooLarge)
                    return SiteModelData_AreaTooLarge_Body;

                return null;
            }
        }

        /// <summary>
        /// The stored coordinate is kept as the location and only the address comes from the
        /// geocoder. If the task faulted or was cancelled, _initialModelLocationData stays null and
        /// CanResetModelLocation stays false.
        /// </summary>
        private void HandleInitialCoordinateLocationResult(Task<GeocodingResult> task, SiteModelImportParameters parameters)
        {
            switch (task.Status)
            {
                case TaskStatus.RanToCompletion:
                    var geocoding = task.Result;
                    var geoLocationAddress = new GeoLocationAddress
                    {
                        GeoLocation = parameters.CurrentGeoLocation,
                        Address = geocoding.Address
                    };
                    var locationData = new ModelLocationData { GeoLocationAddress = geoLocationAddress };
                    InitializeSiteModelLocation(locationData, parameters);
                    break;
                case TaskStatus.Faulted:
                    _logger.LogError(task.Exception);
                    break;
            }

            EndLocationLoading();
        }

        /// <summary>
        /// Same completion handling as the coordinate case, but the model's location data is
        /// applied without prior parameters, so the area takes default values.
        /// </summary>
        private void HandleInitialModelLocationResult(Task<ModelLocationData> task)
        {
            switch (task.Status)
            {
                case TaskStatus.RanToCompletion:
                    InitializeSiteModelLocation(task.Result);
                    break;
                case TaskStatus.Faulted:
                    _logger.LogError(task.Exception);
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
        /// With parameters null, ApplyLocationResult resets the area to the default size, centred
        /// on the point, with no rotation.
        /// </summary>
        private void InitializeSiteModelLocation(ModelLocationData modelLocationData, SiteModelImportParameters parameters = null)
        {
            _initialModelLocationData = modelLocationData;
            ApplyLocationResult(modelLocationData.GeoLocationAddress.GeoLocation, modelLocationData.GeoLocationAddress.Address, parameters);
        }

        /// <summary>
        /// Dereferences _initialModelLocationData, which is set only after an initial location load
        /// succeeds. The area is reset to its defaults around the initial point as well.
        /// </summary>
        public void ResetModelLocation()
        {
            InitializeSiteModelLocation(_initialModelLocationData);
        }

        public void ApplyQuery()
        {
            // Because this throws, setting SearchQuery to a different value while either load is
            // running throws InvalidOperationException.
            if (IsLoading)
                throw new InvalidOperationException("ViewModel is still loading.");

            // Earlier results are cleared before the new request starts, so the popup closes while
            // it runs.
            NoSearchResults = false;
            AddressSearchSuggestions = new List<AddressSuggestionViewModel>();

            CancellationToken cancellationToken;
            CancellationTokenSource onCancelLocationQueryCopy;
            // The source is swapped under the lock and the old one is cancelled, so the
            // continuation of a superseded query sees cancellation and skips its handler.
            lock (_lock)
            {
                onCancelLocationQueryCopy = _onCancelLocationQuery;
                _onCancelLocationQuery = new CancellationTokenSource();
                cancellationToken = _onCancelLocationQuery.Token;
                if (onCancelLocationQueryCopy != null)
                {
                    onCancelLocationQueryCopy.Cancel();
                    onCancelLocationQueryCopy.Dispose();
                }
            }

            // An empty query only cancels the previous search and starts nothing.
            if (string.IsNullOrEmpty(SearchQuery))
                return;

            // The catch handles only exceptions thrown while starting a request; a request that
            // fails later reaches the handlers as a task that did not run to completion.
            try
            {
                if (GeocodingPoint.TryParse(SearchQuery, out var coordinate))
                {
                    // User entered coordinate...
                    _geocodingClient.GetLocationDataAsync(coordinate, _languagesProvider.ActiveLanguage, cancellationToken)
                        .ContinueWith(t =>
                        {
                            // The check runs on the UI thread, which drops results of a query
                            // replaced by a later ApplyQuery or cancelled by
                            // ApplySearchSuggestion.
                            if (!cancellationToken.IsCancellationRequested)
                                HandleCoordinateBasedLocationResult(t);
                        }, TaskScheduler.FromCurrentSynchronizationContext());

                }
                else
                {
                    var task = _geocodingClient.GetLocationDataAsync(SearchQuery, _languagesProvider.ActiveLanguage, cancellationToken)
                        .ContinueWith(t =>
                        {
                            if (!cancellationToken.IsCancellationRequested)
                                HandleAddressBasedLocationResult(t);
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);

                NoSearchResults = true;
            }
        }

        /// <summary>
        /// The pending query is cancelled so its late results cannot reopen the suggestion list
        /// after a choice is made.
        /// </summary>
        public void ApplySearchSuggestion(GeoLocationAddress selectedItem)
        {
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

        /// <summary>
        /// ImportDisabledReason is evaluated once for the check and again for the exception
        /// message.
        /// </summary>
        public async Task ImportAsync(ProgressInfo progressInfo, CancellationToken cancellationToken)
        {
            if (ImportDisabledReason != null)
                throw new InvalidOperationException(ImportDisabledReason);

            await _siteModelController.ImportAsync(Parameters, progressInfo, cancellationToken);
        }

        /// <summary>
        /// This query has finished, so its source is disposed and cleared; a later ApplyQuery then
        /// finds nothing to cancel.
        /// </summary>
        private void HandleCoordinateBasedLocationResult(Task<GeocodingResult> task)
        {
            lock (_lock)
            {
                _onCancelLocationQuery?.Dispose();
                _onCancelLocationQuery = null;
            }

            // A faulted or cancelled task is treated the same as an empty result.
            GeocodingResult result = task.Status == TaskStatus.RanToCompletion ? task.Result : null;
            // A result with no address at longitude 0 and latitude 0 counts as empty; a result at
            // 0,0 that does carry an address is still offered.
            if (result is null || result.Address is null && result.Lon == decimal.Zero && result.Lat == decimal.Zero) // empty result
            {
                NoSearchResults = true;
                return;
            }

            AddressSearchSuggestions = new List<AddressSuggestionViewModel> {CreateSuggestionFromGeocodingResult(result)};
        }

        /// <summary>
        /// Same cleanup as the coordinate handler. Suggestions keep the order in which the geocoder
        /// returned them.
        /// </summary>
        private void HandleAddressBasedLocationResult(Task<GeocodingResult[]> task)
        {
            lock (_lock)
            {
                _onCancelLocationQuery?.Dispose();
                _onCancelLocationQuery = null;
            }

            GeocodingResult[] results = task.Status == TaskStatus.RanToCompletion ? task.Result : null;
            if (results == null || !results.Any())
            {
                NoSearchResults = true;
                return;
            }

            var suggestions = results.Select(x => CreateSuggestionFromGeocodingResult(x));
            AddressSearchSuggestions = suggestions.ToList();
        }

        /// <summary>
        /// The suggestion's point is built from the result's own coordinates, and DisplayName is
        /// the text shown in the list.
        /// </summary>
        private AddressSuggestionViewModel CreateSuggestionFromGeocodingResult(GeocodingResult geocodingResult)
        {
            var geoAddress = new GeoLocationAddress
            {
                GeoLocation = new GeocodingPoint(geocodingResult),
                Address = geocodingResult.Address
            };
            return new AddressSuggestionViewModel
            {
                GeoLocationAddress = geoAddress,
                DisplayName = geocodingResult.DisplayName
            };
        }

        /// <summary>
        /// Example: with parameters null and point P, the result is CurrentGeoLocation P, AreaSize
        /// DefaultAreaSize, AreaCenter P, AreaRotation 0. Each setter can fire
        /// Parameters_OnPropertyChanged while the flag is still set.
        /// </summary>
        private void ApplyLocationResult(GeocodingPoint point, GeocodingAddress address, SiteModelImportParameters parameters = null)
        {
            _applyingLocationResult = true;
            // Cancels any address lookup still running, so a stale address cannot replace the one
            // set below.
            _addressUpdateCancel?.Cancel();
            try
            {
                Parameters.CurrentGeoLocation = point;
                Parameters.AreaSize = parameters?.AreaSize ?? SiteModelImportParameters.DefaultAreaSize;
                Parameters.AreaCenter = parameters?.AreaCenter ?? point;
                Parameters.AreaRotation = parameters?.AreaRotation ?? 0;
                Address = address;
                // Clearing the query goes through the SearchQuery setter and ApplyQuery, which
                // cancels any pending search without starting a new one.
                SearchQuery = null;
            }
            finally
            {
                // Cleared in finally so that a setter that throws cannot leave address lookups
                // suppressed; the event fires only when every step succeeded.
                _applyingLocationResult = false;
            }

            LocationResultApplied?.Invoke(this, EventArgs.Empty);
        }

        private void Parameters_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SiteModelImportParameters.ImportBuildings):
                case nameof(SiteModelImportParameters.ImportStreets):
                case nameof(SiteModelImportParameters.ImportTopography):
                    RaisePropertyChanged(nameof(ImportDisabledReason));
                    break;
                case nameof(SiteModelImportParameters.CurrentGeoLocation):
                    RaisePropertyChanged(nameof(CanResetModelLocation));
                    // Only moves made outside ApplyLocationResult, such as direct edits of
                    // CurrentGeoLocation, start a reverse-geocode. The returned task is discarded,
                    // since UpdateAddressAsync catches its own failures.
                    if (!_applyingLocationResult)
                        _ = UpdateAddressAsync();

                    UpdateLocationOutOfBounds();
                    break;
                case nameof(SiteModelImportParameters.AreaCenter):
                case nameof(SiteModelImportParameters.AreaSize):
                case nameof(SiteModelImportParameters.AreaRotation):
                    UpdateLocationOutOfBounds();
                    // AreaStatus depends only on AreaSize but is recomputed on centre and rotation
                    // changes too.
                    AreaStatus = MapAreaValidationRule.Validate(Parameters.AreaSize);
                    break;
            }
        }

        private async Task UpdateAddressAsync()
        {
            // Each call supersedes the previous lookup by cancelling it before publishing its own
            // source in the field.
            _addressUpdateCancel?.Cancel();
            var cancel = _addressUpdateCancel = new CancellationTokenSource();

            UpdatingAddress = true;
            try
            {
                var result = await _geocodingClient.GetLocationDataAsync(Parameters.CurrentGeoLocation, _languagesProvider.ActiveLanguage, cancel.Token);
                // Covers a cancellation that arrives after the client has already returned a
                // result, so a superseded lookup never writes Address.
                cancel.Token.ThrowIfCancellationRequested();

                Address = result.Address;
            }
            catch
            {
                // Any exception of a lookup that was not cancelled clears the address rather than
                // keeping the one for an earlier location.
                if (!cancel.IsCancellationRequested)
                    Address = null;
            }
            finally
            {
                // Only the lookup that still owns the field clears it and UpdatingAddress.
                // Example: A starts, then B starts and the field holds B; when A ends the compare
                // fails and nothing changes; when B ends, both are cleared.
                if (Interlocked.CompareExchange(ref _addressUpdateCancel, null, cancel) == cancel)
                    UpdatingAddress = false;

                // Each call disposes only the source it created, whether it finished, failed or
                // was superseded.
                cancel.Dispose();
            }
        }

        private void UpdateLocationOutOfBounds()
        {
            // Holds the inverse of MetresPerPixel at the area centre's latitude, and level 10 is
            // used for every conversion here, so all points share one tile space.
            var metersPerPixel = 1 / GeographicTileSpaceConverter.MetresPerPixel((double)Parameters.AreaCenter.Latitude, 10);
            var origin = GeographicTileSpaceConverter.GetTileLocation(Parameters.AreaCenter, 10);
            var size = (Vector)Parameters.AreaSize * metersPerPixel / 256d;
            var currentLocation = GeographicTileSpaceConverter.GetTileLocation((Point)Parameters.CurrentGeoLocation, 10);
            // Rotating the location by the negative area rotation around the area centre undoes
            // the area's rotation, so an axis-aligned rectangle test is enough; with rotation 0
            // the point is unchanged.
            currentLocation = new RotateTransform(-Parameters.AreaRotation, origin.X, origin.Y).Transform(currentLocation);
            // The rectangle is centred on the area centre because its corner is the origin minus
            // half the size; Rect.Contains counts points on the edge as inside.
            LocationOutOfBounds = !new Rect(origin - size / 2, size).Contains(currentLocation);
        }
    }
}
