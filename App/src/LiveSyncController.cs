/*
 * Keeps a renderer scene in step with one Revit 3D view by turning Revit change events into
 * element change sets and handing them to the view sync controller. Document changes for the
 * tracked view's document become one added/modified/deleted set. Design-option switches are folded
 * into it, and sun and location edits are stripped out and sent as a sun position instead. All of
 * this merges into a single pending set. With live updates on, material edits are applied at once
 * and one flush per host cycle sends the pending set; with them off, changes build up until a
 * settings change. BeginTracking must set the tracked view before any change is forwarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace App
{
    public class LiveSyncController
    {
        private readonly UIControlledApplication controlledApplication;
        private readonly IColorPalette liveSettings;
        private readonly IApiProvider apiProvider;
        private readonly ExportSettings exportSettings;
        private readonly ApplicationHost applicationHost;
        private readonly ActivityTracker activityTracker;
        private readonly MaterialConverter materialConverter;
        private readonly ISunSettingsProvider sunSettingsProvider;
        private readonly IMaterialApplier materialApplier;
        private readonly IDecalProvider decalProvider;
        private readonly IMaterialRegistry materialRegistry;
        private readonly ViewSyncController viewSyncController;
        private readonly MaterialFinder materialFinder;
        private UIApplication uiApplication;
        /// <summary>
        /// Null means nothing is waiting; every handler either creates this set or merges into it,
        /// and every send to viewSyncController resets it to null.
        /// </summary>
        private ElementChangeTracker pendingChanges;
        /// <summary>
        /// Null before BeginTracking and after the stop event; while it is null or invalid,
        /// IsRelevantDocument rejects every document change.
        /// </summary>
        private View3D activeView;
        /// <summary>
        /// Ensures at most one FlushPendingChanges is queued at a time; set when a flush is queued
        /// and cleared when it runs.
        /// </summary>
        private bool flushScheduled;
        /// <summary>
        /// Last seen active design option, compared by reference in CollectDesignOptionChanges to
        /// detect a switch.
        /// </summary>
        private DesignOption activeDesignOption;

        public LiveSyncController(UIControlledApplication controlledApplication, IColorPalette liveSettings, IApiProvider apiProvider, ExportSettings exportSettings, ApplicationHost applicationHost, ActivityTracker activityTracker, MaterialConverter materialConverter, ISunSettingsProvider sunSettingsProvider, IMaterialApplier materialApplier, IDecalProvider decalProvider, IMaterialRegistry materialRegistry, ViewSyncController viewSyncController, MaterialFinder materialFinder)
        {
            this.controlledApplication = controlledApplication;
            this.liveSettings = liveSettings;
            this.apiProvider = apiProvider;
            this.exportSettings = exportSettings;
            this.applicationHost = applicationHost;
            this.activityTracker = activityTracker;
            this.materialConverter = materialConverter;
            this.sunSettingsProvider = sunSettingsProvider;
            this.materialApplier = materialApplier;
            this.decalProvider = decalProvider;
            this.materialRegistry = materialRegistry;
            this.viewSyncController = viewSyncController;
            this.materialFinder = materialFinder;

            // Events are wired before any view is tracked, so early changes are dropped by
            // IsRelevantDocument; the UIApplication arrives later through the queued
            // OnApplicationAvailable callback.
            SubscribeEvents();
            applicationHost.Enqueue(OnApplicationAvailable);
        }

        private void SubscribeEvents()
        {
            controlledApplication.ControlledApplication.DocumentChanged +=
                OnDocumentChanged;
            controlledApplication.ControlledApplication.DocumentSynchronizedWithCentral +=
                OnDocumentSynchronized;
            liveSettings.PropertyChanged += OnSettingsChanged;
            apiProvider.EltadorStopped += OnEltadorStopped;
        }

        private void OnDocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs changeArgs)
        {
            Document document = changeArgs.GetDocument();
            if (!IsRelevantDocument(document))
                return;

            ElementChangeTracker changes = CreateChangeTracker(changeArgs);
            // Fetched separately because CreateChangeTracker's inverted filter leaves DesignOption
            // elements out of the modified set.
            ICollection<ElementId> modifiedDesignOptionIds = changeArgs.GetModifiedElementIds(new ElementClassFilter(typeof(DesignOption)));

            // Design-option changes are merged first, so the sun/location pass then strips sun and
            // location ids from the combined modified set.
            CollectDesignOptionChanges(changes, modifiedDesignOptionIds, activeView);
            ProcessSunAndLocationChanges(changes.ModifiedElementIds, activeView);

            // Any change to the tracked view's own element forces a full export rather than a
            // per-element update.
            if (changes.ModifiedElementIds.Contains(activeView.Id))
            {
                changes.NeedsFullExport = true;
            }

            if (pendingChanges == null)
            {
                pendingChanges = changes;
            }
            else
            {
                pendingChanges.MergeFrom(changes);
            }

            // When live updates are off, the merged set simply stays in pendingChanges until
            // OnSettingsChanged sends it.
            if (liveSettings.LiveUpdatesEnabled)
            {
                if (IsUndoOperationPending(changeArgs))
                {
                    viewSyncController.UpdateElement(activeView, pendingChanges);
                    pendingChanges = null;
                    return;
                }

                // Runs before the flush is queued and removes material ids from pendingChanges, so
                // the flush sends only non-material elements.
                ApplyMaterialChanges(changeArgs, document);

                // Example: three change events before the host runs its queue; the first queues a
                // flush, the next two only merge, and one UpdateElement sends all three.
                if (!flushScheduled)
                {
                    flushScheduled = true;
                    applicationHost.Enqueue(FlushPendingChanges);
                }
            }
        }

        private bool IsUndoOperationPending(Autodesk.Revit.DB.Events.DocumentChangedEventArgs changeArgs)
        {
            if (changeArgs.Operation != Autodesk.Revit.DB.Events.UndoOperation.TransactionCommitted)
                return false;

            DisplayStyle displayStyle = uiApplication.ActiveUIDocument.ActiveView.DisplayStyle;
            return false;
        }

        /// <summary>
        /// Re-converts each modified material with the current material selection, registers it
        /// under its id and removes it from the pending set; with no modified materials nothing is
        /// reapplied.
        /// </summary>
        private void ApplyMaterialChanges(Autodesk.Revit.DB.Events.DocumentChangedEventArgs changeArgs, Document document)
        {
            ICollection<ElementId> materialIds = changeArgs.GetModifiedElementIds(new ElementClassFilter(typeof(Material)));
            if (materialIds.Count == 0)
                return;

            MaterialSelection selection = exportSettings.MaterialSelection.ActiveValue;
            foreach (ElementId materialId in materialIds)
            {
                Material material = (Material)document.GetElement(materialId);
                EltadorMaterial converted = materialConverter.ConvertMaterial(material, selection, null);
                materialRegistry.Register(new ElementKey(materialId), converted);
                pendingChanges.ModifiedElementIds.Remove(materialId);
            }

            // Applies the whole registry, not just the changed materials, to the root instance.
            materialApplier.ApplyMaterials(decalProvider.RootInstance, materialRegistry.AllMaterials);
        }

        private void FlushPendingChanges()
        {
            // Cleared before sending, so any change event arriving after this point queues a fresh
            // flush.
            flushScheduled = false;
            if (pendingChanges != null)
            {
                viewSyncController.UpdateElement(activeView, pendingChanges);
                pendingChanges = null;
            }
        }

        private bool IsRelevantDocument(Document document)
        {
            // Checks run in order. The tracked view is confirmed valid before its Document is
            // read, and changes from any other open document are ignored.
            if (!apiProvider.IsRunning)
                return false;

            if (activityTracker.IsActive)
                return false;

            if (activeView == null || !activeView.IsValidObject)
                return false;

            if (!document.Equals(activeView.Document))
                return false;

            return true;
        }

        private ElementChangeTracker CreateChangeTracker(Autodesk.Revit.DB.Events.DocumentChangedEventArgs changeArgs)
        {
            HashSet<ElementId> addedIds = new HashSet<ElementId>(changeArgs.GetAddedElementIds());
            // The true argument inverts the filter, giving modified ids of every element that is
            // not a DesignOption.
            HashSet<ElementId> modifiedIds = new HashSet<ElementId>(changeArgs.GetModifiedElementIds(new ElementClassFilter(typeof(DesignOption), true)));
            HashSet<ElementId> deletedIds = new HashSet<ElementId>(changeArgs.GetDeletedElementIds());
            return new ElementChangeTracker(addedIds, modifiedIds, deletedIds);
        }

        private void CollectDesignOptionChanges(ElementChangeTracker changes, IEnumerable<ElementId> modifiedDesignOptionIds, View3D view)
        {
            Document document = view.Document;
            DesignOption currentDesignOption = document.GetElement(DesignOption.GetActiveDesignOptionId(document)) as DesignOption;
            // currentDesignOption is null when the lookup yields no DesignOption; a switch to or
            // from null also counts as a change.
            if (!ReferenceEquals(activeDesignOption, currentDesignOption))
            {
                DesignOption previousDesignOption = activeDesignOption;
                activeDesignOption = currentDesignOption;

                var modifiedDesignOptions = new List<DesignOption>(2);
                modifiedDesignOptions.AddRange(modifiedDesignOptionIds.Select(document.GetElement).OfType<DesignOption>());
                // Receives the previous and new options plus the modified DesignOption elements,
                // and its result is merged into the caller's set.
                ElementChangeTracker designOptionChanges = DesignOptionChangeCalculator.CalculateChanges(view, previousDesignOption, activeDesignOption, modifiedDesignOptions);
                changes.MergeFrom(designOptionChanges);
            }
        }

        /// <summary>
        /// Removes sun and location ids from the modified set so they are not resent as geometry,
        /// and sends a sun position instead. Example: a modified set holding the tracked view's sun
        /// settings and a SiteLocation loses both ids, and the view's sun position is used.
        /// </summary>
        private void ProcessSunAndLocationChanges(ICollection<ElementId> modifiedIds, View3D view)
        {
            Document document = view.Document;
            var handledIds = new List<ElementId>();
            SunPositionData viewSunPosition = null;
            SunPositionData siteSunPosition = null;

            foreach (ElementId elementId in modifiedIds)
            {
                Element element = document.GetElement(elementId);
                if (element is SunAndShadowSettings)
                {
                    handledIds.Add(elementId);

                    // Sun settings owned by another view are still removed but supply no position.
                    if (element.ViewSpecific)
                    {
                        if (element.OwnerViewId == view.Id)
                        {
                            viewSunPosition = sunSettingsProvider.GetSunPosition((SunAndShadowSettings)element);
                        }
                    }
                }

                if (element is SiteLocation)
                {
                    handledIds.Add(elementId);
                    siteSunPosition = sunSettingsProvider.GetSunPosition((SiteLocation)element);
                }

                // A ProjectLocation change also removes its resolved SiteLocation id, and the sun
                // position is taken from that site.
                if (element is ProjectLocation projectLocation)
                {
                    handledIds.Add(elementId);

                    SiteLocation siteLocation = ViewRegistry.ProjectLocations.GetSiteLocation(projectLocation);
                    handledIds.Add(siteLocation.Id);

                    siteSunPosition = sunSettingsProvider.GetSunPosition(siteLocation);
                }
            }

            // Removal happens after the loop because removing from the set while enumerating it
            // would invalidate the enumerator.
            foreach (ElementId elementId in handledIds)
            {
                modifiedIds.Remove(elementId);
            }

            // The tracked view's own sun settings win over any site position; among several site
            // changes, the last one seen wins.
            SunPositionData sunPosition = viewSunPosition ?? siteSunPosition;
            if (sunPosition != null)
            {
                // If no access is granted the sun update is skipped, while the stripped ids stay
                // removed.
                using (ISunAndLocationAccess access = apiProvider.RequestSunAndLocationApiAccess())
                {
                    if (access == null)
                        return;

                    FrameResult result = access.SetSunPosition(sunPosition);
                }
            }
        }

        /// <summary>
        /// Sets the baseline for later change tracking: the tracked view, its document's active
        /// design option, and a full refresh from the export result. Any pending set is then
        /// discarded.
        /// </summary>
        public void BeginTracking(View3D view, ExportResult exportResult)
        {
            if (view == null)
                throw new ArgumentNullException(EmbeddedStrings.GetString(6723));

            if (!view.IsValidObject)
                throw new ArgumentException(EmbeddedStrings.GetString(6732), EmbeddedStrings.GetString(6723));

            activeView = view;

            Document document = view.Document;
            activeDesignOption = document.GetElement(
                    DesignOption.GetActiveDesignOptionId(document)) as
                DesignOption;

            viewSyncController.RefreshView(view, exportResult);

            pendingChanges = null;
        }

        public void UpdateActiveView(View3D view)
        {
            if (view == null)
                throw new ArgumentNullException(EmbeddedStrings.GetString(6723));

            if (!view.IsValidObject)
                throw new ArgumentException(EmbeddedStrings.GetString(6732), EmbeddedStrings.GetString(6723));

            if (!apiProvider.IsRunning)
                return;

            // A tracked view that has become invalid is treated as none, so ComputeViewDelta
            // receives null as the old view.
            if (activeView != null)
            {
                if (!activeView.IsValidObject)
                    activeView = null;
            }

            // Switching to the already tracked view is a no-op.
            if (Equals(activeView, view))
                return;

            ElementChangeTracker viewDelta = ViewDiffer.ComputeViewDelta(activeView, view);
            activeView = view;

            if (pendingChanges == null)
            {
                pendingChanges = viewDelta;
            }
            else
            {
                pendingChanges.MergeFrom(viewDelta);
            }
            // Sent at once whatever LiveUpdatesEnabled says, together with any changes pending
            // from before the switch.
            viewSyncController.UpdateElement(activeView, pendingChanges);
            pendingChanges = null;
        }

        /// <summary>
        /// Rebuilds every registry entry with the current material selection. Entries whose
        /// material can no longer be found keep their previous converted value, so the registry
        /// never loses keys here.
        /// </summary>
        public void RefreshMaterials()
        {
            if (activeView == null || !activeView.IsValidObject)
                return;

            Document document = activeView.Document;

            var materials = new Dictionary<ElementKey, EltadorMaterial>();

            MaterialSelection selection = exportSettings.MaterialSelection.ActiveValue;

            foreach (var entry in materialRegistry.AllMaterials)
            {
                ElementKey key = entry.Key;
                Material material = FindMaterial(key.Id, document);
                if (material != null)
                {
                    EltadorMaterial converted = materialConverter.ConvertMaterial(material, selection, null);
                    materials[entry.Key] = converted;
                }
                else
                {
                    materials[entry.Key] = entry.Value;
                }
            }
            materialRegistry.ReplaceAll(materials);
            materialApplier.ApplyMaterials(decalProvider.RootInstance, materials);
        }

        private void OnApplicationAvailable(UIApplication application)
        {
            uiApplication = application;
        }

        private void OnDocumentSynchronized(object sender, Autodesk.Revit.DB.Events.DocumentSynchronizedWithCentralEventArgs eventArgs)
        {
            // Runs only after a successful synchronize while the API is running.
            if (eventArgs.Status != Autodesk.Revit.DB.Events.RevitAPIEventStatus.Succeeded || !apiProvider.IsRunning)
                return;

            if (liveSettings.LiveUpdatesEnabled)
            {
                viewSyncController.RefreshView(activeView);
            }
            else
            {
                // With live updates off, this replaces any collected changes with a set that only
                // requests a full export.
                pendingChanges = new ElementChangeTracker
                {
                    NeedsFullExport = true
                };
            }
        }

        /// <summary>
        /// Any property change while live updates are on sends the pending set immediately,
        /// including changes gathered while updates were off.
        /// </summary>
        private void OnSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            if (liveSettings.LiveUpdatesEnabled)
            {
                if (pendingChanges != null)
                {
                    viewSyncController.UpdateElement(activeView, pendingChanges);
                    pendingChanges = null;
                }
            }
        }

        private void OnEltadorStopped(object sender, EventArgs eventArgs)
        {
            // Clearing the view makes IsRelevantDocument reject changes and RefreshMaterials
            // return early until tracking begins again.
            activeView = null;
        }

        /// <summary>
        /// The key id is either an ElementId in the host document or a LinkedElementKey resolved
        /// through its link instance. Any other type, a missing link instance or an unloaded link
        /// yields null.
        /// </summary>
        private static Material FindMaterial(object id, Document document)
        {
            switch (id)
            {
                case ElementId elementId:
                    return document.GetElement(elementId) as Material;
                case LinkedElementKey linkedKey:
                    var linkInstance =
                        document.GetElement(linkedKey.LinkedProjectId) as RevitLinkInstance;
                    if (linkInstance != null)
                    {
                        Document linkDocument = linkInstance.GetLinkDocument();
                        return linkDocument?.GetElement(linkedKey.ElementId) as
                            Material;
                    }

                    break;
            }

            return null;
        }
    }
}
