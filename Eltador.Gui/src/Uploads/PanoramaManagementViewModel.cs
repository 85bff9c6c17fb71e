/*
 * Keeps an observable list of panorama view models in step with the provider. Reads come from
 * RefreshAsync, which passes Apply as the provider's callback, or from the PanoramaRead event, and
 * deletions come from PanoramaDeleted. Every list change runs on the dispatcher captured at
 * construction. A change in sign-in status raises IsUserLoggedIn and starts a refresh that is not
 * awaited. Dispose detaches the three handlers that the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Eltador.Account.Authentication;
using Eltador.Panorama;

namespace Eltador.Gui.Uploads
{
    /// <summary>
    /// The panoramas of the uploads manager: every local panorama (and the account's when signed in) as the
    /// provider reads them, kept up to date when panoramas are captured, read again or deleted. Changes from other
    /// threads go through the dispatcher of the thread that built it.
    /// </summary>
    public sealed class PanoramaManagementViewModel : ObservableObject, IDisposable
    {
        private readonly IPanoramaProvider _panoramaProvider;
        private readonly IAuthenticationManager _authenticationManager;
        private readonly Dispatcher _dispatcher;

        public PanoramaManagementViewModel(IPanoramaProvider panoramaProvider, IAuthenticationManager authenticationManager)
        {
            _panoramaProvider = panoramaProvider;
            _authenticationManager = authenticationManager;
            // Captured from the thread that constructs the object, so the object should be built
            // on the thread whose controls bind to Panoramas.
            _dispatcher = Dispatcher.CurrentDispatcher;

            _panoramaProvider.PanoramaRead += OnPanoramaRead;
            _panoramaProvider.PanoramaDeleted += OnPanoramaDeleted;
            _authenticationManager.AuthenticationStatusChanged += OnAuthenticationStatusChanged;
        }

        public ObservableCollection<PanoramaViewModel> Panoramas { get; } = new ObservableCollection<PanoramaViewModel>();

        /// <summary>
        /// Recomputed on every read in first-seen order and never cached, so bindings only learn of
        /// a change through the RaisePropertyChanged calls after each list edit.
        /// </summary>
        public IEnumerable<string> Projects => Panoramas.Select(p => p.Project).Distinct();

        public bool IsUserLoggedIn => _authenticationManager.AuthenticationStatus == AuthenticationStatus.AUTHENTICATED;

        /// <summary>
        /// Reads all panoramas again.
        /// </summary>
        public Task RefreshAsync()
        {
            return _panoramaProvider.LoadAllAsync(Apply);
        }

        /// <summary>
        /// Replaces the account's panorama <paramref name="target"/> by the local <paramref name="source"/>.
        /// </summary>
        public async Task ReplaceAsync(PanoramaViewModel source, PanoramaViewModel target, IProgress<ByteCountProgress> progress = null)
        {
            // The two cloud-state notifications are raised only after the replace completes; if it
            // throws, neither row is told.
            await _panoramaProvider.ReplaceAsync(source.File, target.Data.AccountPanoramaGuid, progress);
            source.RaiseCloudStateChanged();
            target.RaiseCloudStateChanged();
        }

        private void OnPanoramaRead(object sender, PanoramaReadEventArgs e) => Apply(e);

        /// <summary>
        /// A clean read replaces the list; otherwise the panoramas read are added or updated.
        /// </summary>
        private void Apply(PanoramaReadEventArgs e)
        {
            OnDispatcher(() =>
            {
                // A clean read clears the list first, so view models for files missing from this
                // read are dropped. A non-clean read only adds or updates entries and never
                // removes any.
                if (e.Clean)
                {
                    Panoramas.Clear();
                }
                foreach (KeyValuePair<string, PanoramaData> panorama in e.Panoramas)
                {
                    // Matches by file key with a linear scan. If "a.pano" is already listed, that
                    // same view model is updated in place rather than replaced by a new one.
                    PanoramaViewModel existing = Panoramas.FirstOrDefault(p => p.File == panorama.Key);
                    if (existing != null)
                    {
                        existing.Update(panorama.Value);
                    }
                    else
                    {
                        Panoramas.Add(new PanoramaViewModel(panorama.Key, panorama.Value, _panoramaProvider));
                    }
                }
                RaisePropertyChanged(nameof(Projects));
            });
        }

        private void OnPanoramaDeleted(object sender, PanoramaDeletedEventArgs e)
        {
            OnDispatcher(() =>
            {
                // The matches are copied with ToList before removing them, because removing from
                // Panoramas while the Where query still enumerates it would throw.
                foreach (PanoramaViewModel panorama in Panoramas.Where(p => p.File == e.FileName).ToList())
                {
                    Panoramas.Remove(panorama);
                }
                RaisePropertyChanged(nameof(Projects));
            });
        }

        private void OnAuthenticationStatusChanged(AuthenticationStatus status)
        {
            RaisePropertyChanged(nameof(IsUserLoggedIn));
            // The refresh is discarded, so a failure in that task is not observed here.
            _ = RefreshAsync();
        }

        private void OnDispatcher(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Invoke is synchronous, so the raising thread waits until the UI thread has
                // applied the change.
                _dispatcher.Invoke(action);
            }
        }

        public void Dispose()
        {
            _panoramaProvider.PanoramaRead -= OnPanoramaRead;
            _panoramaProvider.PanoramaDeleted -= OnPanoramaDeleted;
            _authenticationManager.AuthenticationStatusChanged -= OnAuthenticationStatusChanged;
        }
    }
}
