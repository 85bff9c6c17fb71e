/*
 * Keeps per-view data embedded in CAD documents (favorite flag, linked visual-settings preset, sun
 * position) in step with the document's views and embedded settings. The constructor subscribes
 * weakly to active-document changes, view renames, view removals and preset-list changes. The
 * rename handler rewrites the stored view reference. UpdateViewsDataAsync, run one pass at a time,
 * validates every entry, refreshes stored preset names, writes changed entries and then deletes or
 * trims invalid ones. An editing session from BeginEditingOperation holds back rename rewrites and
 * cleanup until it is disposed, while the query methods build a provider per call and turn any
 * exception into false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.EltadorViews;
using Eltador.Renderer;

namespace Eltador.ViewManagement
{
    public partial class EltadorViewDataManager : ObservableObject, IEltadorViewDataManager
    {
        private readonly IEmbeddedEltadorViewsProviderFactory _eltadorViewsProviderFactory;
        private readonly IEmbeddedSettingsProviderFactory _embeddedSettingsProviderFactory;
        private readonly ICadViews _cadViews;
        private readonly VisualSettingsManager _visualSettingsManager;
        private readonly IRendererActiveDocumentObserver _rendererDocumentObserver;
        private readonly ILogger _logger;
        /// <summary>
        /// Created with an initial and maximum count of one, so only one UpdateViewsDataAsync pass
        /// runs at a time; later callers wait for the lock instead of being dropped.
        /// </summary>
        private readonly SemaphoreSlim _updateViewsDataLock;

        private EditingOperationSession _editingOperation;
        /// <summary>
        /// Assign through this property rather than the field so that listeners bound to
        /// IsEditingOperationInProgress are notified.
        /// </summary>
        private EditingOperationSession EditingOperation
        {
            get { return _editingOperation; }
            set
            {
                _editingOperation = value;
                RaisePropertyChanged(nameof(IsEditingOperationInProgress));
            }
        }
        public bool IsEditingOperationInProgress => !(_editingOperation is null);
        /// <summary>
        /// Only one session may be open at a time; a second call before the first is disposed
        /// throws. The session registers itself in its constructor, and the caller must dispose the
        /// returned object to end the operation.
        /// </summary>
        public IDisposable BeginEditingOperation()
        {
            if (IsEditingOperationInProgress)
            {
                throw new InvalidOperationException("An editing operation is already in progress.");
            }

            return new EditingOperationSession(this);
        }
        /// <summary>
        /// Raised after a rename rewrite, a save and a removal. It is raised on the calling thread
        /// with empty arguments.
        /// </summary>
        public event EventHandler<EventArgs> EltadorViewsDataChanged;

        public EltadorViewDataManager(
           IEmbeddedEltadorViewsProviderFactory eltadorViewsProviderFactory,
           IEmbeddedSettingsProviderFactory embeddedSettingsProviderFactory,
           ICadViews cadViews,
           VisualSettingsManager visualSettingsManager,
           IRendererActiveDocumentObserver rendererDocumentObserver,
           ILogger logger)
        {
            _eltadorViewsProviderFactory = eltadorViewsProviderFactory;
            _embeddedSettingsProviderFactory = embeddedSettingsProviderFactory;
            _cadViews = cadViews;
            _visualSettingsManager = visualSettingsManager;
            _rendererDocumentObserver = rendererDocumentObserver;
            _logger = logger;

            _updateViewsDataLock = new SemaphoreSlim(1, 1);

            // The weak event managers keep only weak references to this manager, so the observed
            // sources do not keep it alive. This handler is filtered to changes of the Source
            // property.
            PropertyChangedEventManager.AddHandler(_rendererDocumentObserver, RendererDocumentObserver_OnActiveDocumentChanged, $"{nameof(IRendererActiveDocumentObserver.Source)}");
            WeakEventManager<ICadViews, ViewChangedEventArgs>.AddHandler(_cadViews, nameof(_cadViews.ViewChanged), CadViews_UpdateViewReferenceOnViewRenamed);
            WeakEventManager<ICadViews, ViewRemovedEventArgs>.AddHandler(_cadViews, nameof(_cadViews.ViewRemoved), CadViews_OnViewRemoved);
            PropertyChangedEventManager.AddHandler(_visualSettingsManager, VisualSettingsManager_OnAllPresetsChanged, nameof(VisualSettingsManager.AllPresets));
        }

        /// <summary>
        /// Runs only when the name actually changed. The async work is handed to the event
        /// arguments through AddAwaitedTask rather than awaited, because an event handler returns
        /// void.
        /// </summary>
        private void CadViews_UpdateViewReferenceOnViewRenamed(object sender, ViewChangedEventArgs e)
        {
            if (e.OldName != e.View.Name)
            {
                e.AddAwaitedTask(UpdateViewReferenceOnViewRenamedAsync());
            }

            async Task UpdateViewReferenceOnViewRenamedAsync()
            {
                ICadDocument document = e.View.Document;

                // While an editing operation is active, or the document is missing, closed or not
                // accessible, the stored references are left untouched.
                if (IsEditingOperationInProgress
                    || document is null
                    || document.IsClosed
                    || !document.IsAccessible)
                {
                    return;
                }

                IEmbeddedEltadorViewsProvider eltadorViewsProvider =
                    _eltadorViewsProviderFactory.CreateForDocument(document);

                if (!eltadorViewsProvider.AllMetadata.Any())
                {
                    return;
                }

                foreach (EmbeddedMetadata metadata in eltadorViewsProvider.AllMetadata)
                {
                    // Entries are matched by the view's old name. Example: renaming view "A" to
                    // "B" finds the entry whose ViewReference.Name is "A", sets it to "B" and
                    // stores it under the name "B". Because of the break, only the first match is
                    // rewritten.
                    if (eltadorViewsProvider.TryGetPayload(metadata.Id, out EmbeddedData<EltadorViewData> embeddedEltadorViewData)
                        && embeddedEltadorViewData.Payload.ViewReference.Name == e.OldName)
                    {
                        EltadorViewData updatedEltadorViewData = embeddedEltadorViewData.Payload;
                        updatedEltadorViewData.ViewReference.Name = e.View.Name;
                        // The new EmbeddedData carries the new view name, so later name-based
                        // lookups such as TryGetViewData(view.Name) find the entry under "B".
                        var updatedEmbeddedData = new EmbeddedData<EltadorViewData>(e.View.Name, updatedEltadorViewData);

                        await eltadorViewsProvider.SetAsync(metadata.Id, updatedEmbeddedData);

                        EltadorViewsDataChanged?.Invoke(this, EventArgs.Empty);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs in three phases against the active renderer document: validate every entry, write
        /// the entries that changed, then delete or trim the invalid ones. It returns at once,
        /// without taking the lock, when no document is active.
        /// </summary>
        protected virtual async Task UpdateViewsDataAsync()
        {
            ICadDocument activeCadDocument = _rendererDocumentObserver.Source;
            if (activeCadDocument is null)
            {
                return;
            }

            // The lock is taken only after the null check, and the finally block releases it on
            // every path, including exceptions.
            await _updateViewsDataLock.WaitAsync();

            try
            {
                var updatedViewsData = new Dictionary<Guid, EmbeddedData<EltadorViewData>>();
                IEmbeddedEltadorViewsProvider eltadorViewsProvider = _eltadorViewsProviderFactory.CreateForDocument(activeCadDocument);
                // Records the validation outcome per entry id, so the last phase knows whether to
                // delete the whole entry or clear only one part.
                var deletionCandidates = new Dictionary<Guid, EltadorViewDataValidationStates>();
                // Fetched once and reused by ValidateEltadorViewData for every entry.
                ICadView[] allViewsInRendererDocument = await _cadViews.GetAllViewsAsync(activeCadDocument);
                IEmbeddedSettingsProvider embeddedSettingsProvider = _embeddedSettingsProviderFactory.CreateForDocument(activeCadDocument);

                foreach (var metadata in eltadorViewsProvider.AllMetadata)
                {
                    if (!eltadorViewsProvider.TryGetPayload(metadata.Id, out EmbeddedData<EltadorViewData> embeddedEltadorViewData))
                    {
                        continue;
                    }

                    // While an editing operation is active, each entry is skipped: nothing is
                    // validated, refreshed or queued, so the pass writes nothing.
                    if (EditingOperation is object)
                    {
                        continue;
                    }

                    EltadorViewDataValidationStates viewDataValidationState = ValidateEltadorViewData(embeddedEltadorViewData.Payload);
                    // Valid entries and entries with one invalid part carry on to the name refresh
                    // below. Invalid entries are queued for deletion and skipped. An unknown state
                    // is logged and skipped.
                    switch (viewDataValidationState)
                    {
                        case EltadorViewDataValidationStates.Valid
                            : break;
                        case EltadorViewDataValidationStates.InvalidFavoriteState
                            : deletionCandidates.Add(metadata.Id, viewDataValidationState);
                            break;
                        case EltadorViewDataValidationStates.InvalidVisualSettings
                            : deletionCandidates.Add(metadata.Id, viewDataValidationState);
                            break;
                        case EltadorViewDataValidationStates.Invalid
                            : deletionCandidates.Add(metadata.Id, viewDataValidationState);
                            continue;
                        default
                            : _logger.LogError($"Non exhaustive code switch. The enum {nameof(viewDataValidationState)} doesn't have the member {viewDataValidationState}.");
                            continue;
                    }

                    // Keeps the stored preset name in step with the embedded settings. Example:
                    // the stored name is "Day" and the settings metadata with the same Identifier
                    // is now named "Daylight", so the name becomes "Daylight".
                    PresetSettingsSource settings = embeddedEltadorViewData.Payload.VisualSettings;
                    if (settings != null && UpdateSettingsData(settings, out string updatedSettingsName))
                    {
                        settings.Name = updatedSettingsName;
                    }

                    // Only entries for which Equals against their metadata returns false are
                    // queued for writing.
                    if (!embeddedEltadorViewData.Equals(metadata))
                    {
                        updatedViewsData.Add(metadata.Id, embeddedEltadorViewData);
                    }
                }

                // Each write has its own try block, so one failed write is logged and the
                // remaining entries are still written.
                try
                {
                    foreach (KeyValuePair<Guid, EmbeddedData<EltadorViewData>> handle in updatedViewsData)
                    {
                        try
                        {
                            await eltadorViewsProvider.SetAsync(handle.Key, handle.Value);
                        }
                        catch (Exception e)
                        {
                            _logger.LogException(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.LogException(e);
                }


                // Checked again because the awaited writes above give an editing session the
                // chance to start. In that case no deletion or trimming happens.
                if (EditingOperation is object)
                {
                    return;
                }

                //As deletion of the views can later also depend from the updating of the metadata, they are executed after updating (end can individually fail)
                try
                {
                    foreach (KeyValuePair<Guid, EltadorViewDataValidationStates> handle in deletionCandidates)
                    {
                        try
                        {
                            Guid viewDataId = handle.Key;

                            // Only the three invalid states are ever queued. The two partial
                            // states read the payload again, picking up the writes made just
                            // above, then null the invalid part and store the entry.
                            switch (handle.Value)
                            {
                                case EltadorViewDataValidationStates.Valid
                                : break;
                                case EltadorViewDataValidationStates.Invalid
                                : await eltadorViewsProvider.DeleteAsync(viewDataId);
                                    break;
                                case EltadorViewDataValidationStates.InvalidFavoriteState
                                : if (eltadorViewsProvider.TryGetPayload(viewDataId, out EmbeddedData<EltadorViewData> eltadorViewData))
                                    {
                                        eltadorViewData.Payload.FavoriteState = null;
                                        await eltadorViewsProvider.SetAsync(viewDataId, eltadorViewData);
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                case EltadorViewDataValidationStates.InvalidVisualSettings
                                : if (eltadorViewsProvider.TryGetPayload(viewDataId, out EmbeddedData<EltadorViewData> eltadorSettingsViewData))
                                    {
                                        eltadorSettingsViewData.Payload.VisualSettings = null;
                                        await eltadorViewsProvider.SetAsync(viewDataId, eltadorSettingsViewData);
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.LogException(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.LogException(e);
                }

                // Returns Invalid when the referenced view no longer exists in the document, or
                // when the entry holds no favorite state, no settings and no sun position. A
                // favorite state counts as bad only if it is present with IsFavorite false. Linked
                // settings count as bad only if their Identifier is missing from the embedded
                // settings metadata.
                EltadorViewDataValidationStates ValidateEltadorViewData(EltadorViewData eltadorViewData)
                {
                    if (!allViewsInRendererDocument.Any(x => x.Name == eltadorViewData.ViewReference.Name))
                    {
                        return EltadorViewDataValidationStates.Invalid;
                    }

                    if (eltadorViewData.FavoriteState is null 
                        && eltadorViewData.VisualSettings is null
                        && eltadorViewData.SunPosition is null)
                    {
                        return EltadorViewDataValidationStates.Invalid;
                    }

                    bool isFavoriteState = eltadorViewData.FavoriteState is null || eltadorViewData.FavoriteState.IsFavorite;
                    bool isVisualSettings = eltadorViewData.VisualSettings is null || embeddedSettingsProvider.AllMetadata.Any(p => p.Id == eltadorViewData.VisualSettings.Identifier);
                    
                    // Example: FavoriteState with IsFavorite false plus a settings link whose
                    // Identifier is missing gives Invalid, so the whole entry is deleted rather
                    // than trimmed.
                    if (!isFavoriteState && !isVisualSettings)
                    {
                        return EltadorViewDataValidationStates.Invalid;
                    }
                    else if (!isFavoriteState)
                    {
                        return EltadorViewDataValidationStates.InvalidFavoriteState;
                    }
                    else if(!isVisualSettings)
                    {
                        return EltadorViewDataValidationStates.InvalidVisualSettings;
                    }
                    else
                    {
                        return EltadorViewDataValidationStates.Valid;
                    }
                }

                // Returns true only when the linked preset still exists and its current name
                // differs from the stored one. A missing preset returns false with a null name, so
                // the stored name is kept.
                bool UpdateSettingsData(PresetSettingsSource presetSettings, out string updatedName)
                {
                    EmbeddedMetadata settingsMetadata = embeddedSettingsProvider.AllMetadata
                        .FirstOrDefault(p => p.Id == presetSettings.Identifier);

                    if (settingsMetadata != null)
                    {
                        updatedName = settingsMetadata.Name;
                        return updatedName != presetSettings.Name;
                    }

                    updatedName = null;
                    return false;
                }
            }
            finally
            {
                // Released here so an exception in any phase cannot leave later passes waiting
                // forever.
                _updateViewsDataLock.Release();
            }
        }

        /// <summary>
        /// When the linked preset is the active one, its current visual settings are first saved
        /// into the preset so the link points to up-to-date data. The entry is then fetched or
        /// created by view name, and all three parts are overwritten.
        /// </summary>
        public async Task SaveViewDataAsync(ICadDocument document, string viewName, PresetSettingsSource settings, bool isFavorite, ViewSunPosition sunPosition)
        {
            if (_visualSettingsManager.ActivePreset.Id == settings?.Identifier)
            {
                await _visualSettingsManager.SaveVisualSettingsIntoActivePresetAsync();
            }

            IEmbeddedEltadorViewsProvider eltadorViewsProvider = _eltadorViewsProviderFactory.CreateForDocument(document);

            (Guid id, EmbeddedData<EltadorViewData> embeddedData) = eltadorViewsProvider.GetOrCreateEmbeddedData(viewName);
            EltadorViewData eltadorViewData = embeddedData.Payload;

            // False is stored as null rather than as IsFavorite false. Validation accepts a null
            // favorite state, while a present false one would mark the entry for trimming.
            eltadorViewData.FavoriteState = isFavorite ? new FavoriteState() { IsFavorite = true } : null;
            embeddedData.Payload.VisualSettings = settings;
            embeddedData.Payload.SunPosition = sunPosition;

            // If the favorite flag, settings and sun position are all empty, the entry is still
            // written, and the next UpdateViewsDataAsync pass finds it Invalid and deletes it.
            await eltadorViewsProvider.SetAsync(id, embeddedData);
            EltadorViewsDataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing when no entry has this view name.
        /// </summary>
        public async Task RemoveViewDataAsync(ICadDocument document, string viewName)
        {
            IEmbeddedEltadorViewsProvider eltadorViewsProvider = _eltadorViewsProviderFactory.CreateForDocument(document);
            if (!eltadorViewsProvider.ContainsName(viewName))
            {
                return;
            }

            // Single throws if more than one metadata entry carries this name; the ContainsName
            // check above rules out the empty case.
            Guid viewId = eltadorViewsProvider.AllMetadata.Single(x => x.Name == viewName).Id;

            await eltadorViewsProvider.DeleteAsync(viewId);
            EltadorViewsDataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Any exception while creating the provider or reading the entry is swallowed, and the
        /// method reports false, as it also does for missing data.
        /// </summary>
        public bool IsFavoriteView(ICadView view)
        {
            try
            {
                IEmbeddedEltadorViewsProvider provider = _eltadorViewsProviderFactory.CreateForDocument(view.Document);

                if (provider.TryGetViewData(view.Name, out EltadorViewData eltadorViewData))
                {
                    return eltadorViewData.FavoriteState?.IsFavorite ?? false;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// True only when an entry exists for the view and holds a settings link. Exceptions are
        /// swallowed and give false.
        /// </summary>
        public bool IsLinkedToSettings(ICadView view)
        {
            try
            {
                IEmbeddedEltadorViewsProvider provider = _eltadorViewsProviderFactory.CreateForDocument(view.Document);
                if (!provider.ContainsName(view.Name))
                {
                    return false;
                }

                return provider.TryGetViewData(view.Name, out EltadorViewData eltadorViewData) && eltadorViewData.VisualSettings != null;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// The sun position itself is discarded; only whether one is stored matters.
        /// </summary>
        public bool HasExplicitSunPosition(ICadView view)
        {
            return TryGetSunPosition(view, out ViewSunPosition sunPosition);
        }

        /// <summary>
        /// Resolves the view's link first and then reads the settings from the document's embedded
        /// settings by Identifier. This can still return false when the linked preset no longer
        /// exists there.
        /// </summary>
        public bool TryGetLinkedSettings(ICadView view, out SettingsData settings)
        {
            if (TryGetLinkedSettingsPresetSource(view, out PresetSettingsSource presetSettings))
            {
                return _embeddedSettingsProviderFactory.CreateForDocument(view.Document).TryGetSettingsData(presetSettings.Identifier, out settings);
            }

            settings = null;
            return false;
        }

        /// <summary>
        /// Returns the name stored with the link, which UpdateViewsDataAsync keeps in step with the
        /// embedded settings metadata.
        /// </summary>
        public bool TryGetLinkedSettingsName(ICadView view, out string settingsName)
        {
            if (TryGetLinkedSettingsPresetSource(view, out PresetSettingsSource presetSettings))
            {
                settingsName = presetSettings.Name;
                return true;
            }

            settingsName = null;
            return false;
        }

        /// <summary>
        /// Returns true only when an entry exists for the view and holds a non-null settings link.
        /// All other cases, including exceptions, return false with a null out value.
        /// </summary>
        public bool TryGetLinkedSettingsPresetSource(ICadView view, out PresetSettingsSource linkedPresetSettingsSource)
        {
            try
            {
                IEmbeddedEltadorViewsProvider provider = _eltadorViewsProviderFactory.CreateForDocument(view.Document);

                if (provider.TryGetViewData(view.Name, out EltadorViewData eltadorViewData))
                {
                    PresetSettingsSource linkedSettingsData = eltadorViewData.VisualSettings;
                    if (linkedSettingsData != null)
                    {
                        linkedPresetSettingsSource = linkedSettingsData;
                        return true;
                    }
                }
            }
            catch { }

            linkedPresetSettingsSource = null;
            return false;
        }

        /// <summary>
        /// Same pattern as the settings lookup: true only when a non-null sun position is stored
        /// for the view, and false with null otherwise or on any exception.
        /// </summary>
        public bool TryGetSunPosition(ICadView view, out ViewSunPosition sunPosition)
        {
            try
            {
                IEmbeddedEltadorViewsProvider provider = _eltadorViewsProviderFactory.CreateForDocument(view.Document);

                if (provider.TryGetViewData(view.Name, out EltadorViewData eltadorViewData))
                {
                    ViewSunPosition viewSunPosition = eltadorViewData.SunPosition;
                    if (viewSunPosition != null)
                    {
                        sunPosition = viewSunPosition;
                        return true;
                    }
                }
            }
            catch { }

            sunPosition = null;
            return false;
        }

        private void RaiseEltadorViewsDataChanged(Task task)
        {
            EltadorViewsDataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Setting itself as the manager's current operation in the constructor is what makes
        /// IsEditingOperationInProgress true. Disposing clears it only if this is still the current
        /// session, so disposing an old session cannot end a newer one.
        /// </summary>
        private class EditingOperationSession : Disposable
        {
            private readonly EltadorViewDataManager _viewDataManager;

            public EditingOperationSession(EltadorViewDataManager viewDataManager)
            {
                _viewDataManager = viewDataManager;
                _viewDataManager.EditingOperation = this;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && _viewDataManager.EditingOperation == this)
                {
                    _viewDataManager.EditingOperation = null;
                }
            }
        }
    }
}
