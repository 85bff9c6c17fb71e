/*
 * Keeps a cache of camera and sun-position data for CAD views flagged as favorite, and rebuilds
 * the renderer's scene list from the cached entries of the document being rendered. Handlers bound
 * in the constructor react to favorite-data changes, to changes of the rendered document, to
 * document closing and access changes, and to views being added, changed or removed. Each of these
 * handlers takes the single-slot semaphore before touching the cache, so their awaits cannot
 * interleave cache edits. SendCacheToEltador turns the cache into scenes, and UpdateCacheAsync
 * refreshes the favorite flags and fetches newly favorite views before a send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Comparers;
using Eltador.EltadorSettings.Localization;
using Eltador.RendererApi;

namespace Eltador.ViewManagement
{
    public class FavoriteViewSyncer : IFavoriteViewSyncer
    {
        private readonly IEltadorInstance _instance;
        private readonly IEltadorViewDataManager _eltadorViewDataManager;
        private readonly Renderer.IRendererActiveDocumentObserver _activeDocumentObserver;
        private readonly ICadDocuments _documents;
        private readonly ICadViews _views;
        private readonly ILanguagesProvider _languagesProvider;
        private readonly ILogger _logger;
        /// <summary>
        /// Entries are not dropped when a view stops being a favorite during a data refresh;
        /// SetIsFavoriteFlags clears IsFavorite in place instead, and sends skip such entries.
        /// </summary>
        private readonly Dictionary<ICadView, ViewData> _cachedViews = new Dictionary<ICadView, ViewData>();
        /// <summary>
        /// An initial count of 1 makes this an async mutex, because the Dictionary is not
        /// thread-safe and handlers await in the middle of updates.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1);

        public FavoriteViewSyncer(
            IEltadorInstance instance,
            IEltadorViewDataManager eltadorViewDataManager,
            Renderer.IRendererActiveDocumentObserver activeDocumentObserver,
            ICadDocuments documents,
            ICadViews views,
            ILanguagesProvider languagesProvider,
            ILogger logger)
        {
            _instance = instance;
            _eltadorViewDataManager = eltadorViewDataManager;
            _activeDocumentObserver = activeDocumentObserver;
            _documents = documents;
            _views = views;
            _languagesProvider = languagesProvider;
            _logger = logger;

            // Subscriptions start here, so handlers can run as soon as construction finishes.
            BindToEvents();
        }

        /// <summary>
        /// The cache is filled only while the instance is running.
        /// </summary>
        private bool NeedsData => _instance.IsRunning;

        private AlphaNumericalComparer CreateStringComparer()
        {
            return new AlphaNumericalComparer(_languagesProvider.ActiveLanguage, false);
        }

        private void BindToEvents()
        {
            // The returned task is discarded, so whoever raises this event does not wait for the
            // refresh.
            _eltadorViewDataManager.EltadorViewsDataChanged += (sender, args) =>
                _ = _logger.ExecuteSafelyAsync(OnEltadorViewsDataChangedAsync, doNotReportCrash: true);

            _activeDocumentObserver.PropertyChanged += (sender, args) =>
            {
                // Only a change of Source matters; every other property notification is ignored.
                if (args.PropertyName != nameof(_activeDocumentObserver.Source))
                {
                    return;
                }

                _ = _logger.ExecuteSafelyAsync(
                    () => OnRenderedDocumentChangedAsync(_activeDocumentObserver.Source),
                    doNotReportCrash: true);
            };

            // Unlike the two handlers above, document and view handlers give their task to the
            // event args instead of discarding it.
            _documents.DocumentClosed += (sender, args) =>
                args.AddAwaitedTask(OnDocumentClosedAsync(args.Document));

            // This uses the observer's current Source, not the document carried by the event.
            _documents.DocumentAccessChanged += (sender, args) =>
                args.AddAwaitedTask(OnRenderedDocumentChangedAsync(_activeDocumentObserver.Source));

            _views.ViewAdded += (sender, args) =>
                args.AddAwaitedTask(OnViewAddedAsync(args.View));

            _views.ViewChanged += (sender, args) =>
                args.AddAwaitedTask(OnViewChangedAsync(args.View));

            _views.ViewRemoved += (sender, args) =>
                args.AddAwaitedTask(OnViewRemovedAsync(args.View));
        }

        private async Task OnEltadorViewsDataChangedAsync()
        {
            await _lock.WaitAsync();

            try
            {
                // Scenes are rebuilt only when a flag changed for the rendered document or a new
                // favorite was cached.
                if (!await UpdateCacheAsync(_activeDocumentObserver.Source))
                {
                    return;
                }

                SendCacheToEltador();
            }
            finally
            {
                _lock.Release();
            }
        }

        private async Task OnRenderedDocumentChangedAsync(ICadDocument document)
        {
            // These checks run before the lock is taken, so a skipped call never waits on another
            // handler.
            if (!NeedsData)
            {
                return;
            }

            if (document is null || document.IsClosed || !document.IsAccessible)
            {
                return;
            }

            await _lock.WaitAsync();

            try
            {
                var views = await _views.GetAllViewsAsync(document);

                foreach (var view in views)
                {
                    // Views that are already cached keep their old data, and the send below
                    // happens even if nothing new was added.
                    if (IsUncachedFavoriteView(view))
                    {
                        _cachedViews[view] = await GetViewDataAsync(view);
                    }
                }

                SendCacheToEltador();
            }
            finally
            {
                _lock.Release();
            }
        }

        private bool IsUncachedFavoriteView(ICadView view)
        {
            return !_cachedViews.ContainsKey(view) && _eltadorViewDataManager.IsFavoriteView(view);
        }

        private async Task OnDocumentClosedAsync(ICadDocument document)
        {
            await _lock.WaitAsync();

            try
            {
                // ToList takes a snapshot, because removing keys while enumerating the dictionary
                // would throw; no send follows, as closed documents are not shown.
                foreach (var view in _cachedViews.Keys.Where(x => x.Document == document).ToList())
                {
                    _cachedViews.Remove(view);
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        private async Task OnViewAddedAsync(ICadView view)
        {
            await _lock.WaitAsync();

            try
            {
                // Views of other documents and views that are not favorites are never cached here.
                if (!NeedsData || view.Document != _activeDocumentObserver.Source)
                {
                    return;
                }

                if (_eltadorViewDataManager.IsFavoriteView(view))
                {
                    _cachedViews[view] = await GetViewDataAsync(view);

                    SendCacheToEltador();
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        private async Task OnViewChangedAsync(ICadView view)
        {
            await _lock.WaitAsync();

            try
            {
                // Dropping the entry means the view is captured again the next time its document
                // is rendered, rather than reusing stale camera data.
                if (!NeedsData || view.Document != _activeDocumentObserver.Source)
                {
                    _cachedViews.Remove(view);
                    return;
                }

                if (_eltadorViewDataManager.IsFavoriteView(view))
                {
                    _cachedViews[view] = await GetViewDataAsync(view);

                    SendCacheToEltador();
                }
                else if (_cachedViews.TryGetValue(view, out var cached))
                {
                    // Only a formerly favorite entry was part of the scene list, so only then is a
                    // rebuild needed.
                    _cachedViews.Remove(view);

                    if (cached.IsFavorite)
                    {
                        SendCacheToEltador();
                    }
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        private async Task OnViewRemovedAsync(ICadView view)
        {
            await _lock.WaitAsync();

            try
            {
                // With the instance stopped the entry is removed without a send, since nothing is
                // being rendered.
                if (!NeedsData)
                {
                    _cachedViews.Remove(view);
                    return;
                }

                if (_cachedViews.TryGetValue(view, out var cached))
                {
                    _cachedViews.Remove(view);

                    // Removing a view from a document that is not being rendered does not change
                    // the visible scenes.
                    if (view.Document == _activeDocumentObserver.Source && cached.IsFavorite)
                    {
                        SendCacheToEltador();
                    }
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// The camera is read first and then the sun position; IsFavorite starts true because only
        /// favorite views are captured.
        /// </summary>
        private async Task<ViewData> GetViewDataAsync(ICadView view)
        {
            ViewData data = new ViewData
            {
                Camera = await view.GetCameraAsync(),
                SunPosition = await view.GetSunPositionAsync(),
                IsFavorite = true
            };

            return data;
        }

        /// <summary>
        /// Rebuilds scenes from the current cache without refreshing it first.
        /// </summary>
        public void SendToEltador() => SendCacheToEltador();

        private void SendCacheToEltador()
        {
            var renderedDocument = _activeDocumentObserver.Source;

            // A null Source gives null here, and null is not equal to true, so both a missing and
            // an inaccessible document stop the send.
            if (renderedDocument?.IsAccessible != true)
            {
                return;
            }

            // Entries for other documents or with IsFavorite cleared stay in the cache but are
            // left out of the scenes.
            var cachedFavoriteViews = _cachedViews
                .Where(x => x.Key.Document == renderedDocument && x.Value.IsFavorite)
                .ToList();

            var comparer = CreateStringComparer();
            // Scene numbers follow this name order: three views A, B and C become scenes 1, 2 and
            // 3.
            cachedFavoriteViews.Sort((a, b) => comparer.Compare(a.Key.Name, b.Key.Name));

            using var scope = _instance.BeginApiScope();

            // If no scene API is available, the existing scenes are left untouched.
            if (!scope.TryGetSceneApi(out var sceneApi))
            {
                return;
            }

            // The scene list is replaced as a whole, so numbering stays contiguous from 1 after
            // every send.
            sceneApi.RemoveAllScenes();

            int number = 1;

            foreach (var item in cachedFavoriteViews)
            {
                sceneApi.AddScene(number, item.Key.Name, new SceneParams
                {
                    Camera = CameraConverter.ToCameraParams(item.Value.Camera),

                    // It is possible to have a scene with just camera and undefined time, so create the data based only on the existence of sun position.
                    Time = item.Value.SunPosition is null
                        ? new SceneTimeParams { SunMode = EltadorAPI.SunMode.Undefined }
                        : SunPositionConverter.ToSunAndLocationSettings(item.Value.SunPosition).ToSceneTimeParams(),
                });
                number++;
            }
        }

        private async Task<bool> UpdateCacheAsync(ICadDocument document)
        {
            // Flags are refreshed even while stopped, but in that case false is returned so
            // nothing is sent.
            var viewsUpdated = SetIsFavoriteFlags(document);

            if (!NeedsData)
            {
                return false;
            }

            var anyViewAdded = await GetViewDataAndUpdateCache(document);

            return anyViewAdded || viewsUpdated;
        }

        /// <summary>
        /// Every cached entry has its flag updated whatever its document, but only changes on the
        /// given document count: a view of another document losing its favorite flag is updated and
        /// still leaves the result false.
        /// </summary>
        private bool SetIsFavoriteFlags(ICadDocument cadDocument)
        {
            var viewsUpdated = false;

            foreach (var cachedView in _cachedViews)
            {
                var isFavorite = _eltadorViewDataManager.IsFavoriteView(cachedView.Key);

                if (isFavorite != cachedView.Value.IsFavorite && cachedView.Key.Document == cadDocument)
                {
                    viewsUpdated = true;
                }

                // Assigning through the value object does not change the dictionary itself, so
                // enumeration stays valid.
                cachedView.Value.IsFavorite = isFavorite;
            }

            return viewsUpdated;
        }

        private async Task<bool> GetViewDataAndUpdateCache(ICadDocument cadDocument)
        {
            var anyViewAdded = false;
            // The filter runs lazily during the loop, checking each view against the cache as it
            // is reached.
            var views = (await _views.GetAllViewsAsync(cadDocument)).Where(v => !_cachedViews.ContainsKey(v));

            foreach (var view in views)
            {
                if (_eltadorViewDataManager.IsFavoriteView(view))
                {
                    _cachedViews[view] = await GetViewDataAsync(view);
                    anyViewAdded = true;
                }
            }

            return anyViewAdded;
        }

        /// <summary>
        /// Camera and SunPosition are fixed when captured, while IsFavorite stays settable so
        /// SetIsFavoriteFlags can flip it in place.
        /// </summary>
        private class ViewData
        {
            public Camera Camera { get; init; }

            public SunPosition SunPosition { get; init; }

            public bool IsFavorite { get; set; }
        }
    }
}
