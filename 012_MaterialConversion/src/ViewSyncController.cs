/*
 * Keeps a rendered copy of one Revit 3D view in step with the model. The constructor subscribes to
 * the document-changed and synchronized-with-central events. Attach then binds a view, a view
 * request and a cancellation token, exports the view once and clears any pending state. Each
 * change event passes through CanChangeActiveView and becomes an ElementChangeSet. Design option,
 * sun and location elements are taken out of that set and handled on their own, and the rest is
 * merged into the pending _modelChange. Edited materials are converted again, cached and sent as a
 * preview at once, and their ids are kept so Sync can drop them from the pending set before
 * handing it to the view updater.
 */
#pragma warning disable 169
namespace MaterialConversion
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;

	/// <summary>
	/// This class is used to observe changes to the model and export changes to the renderer.
	/// </summary>
	public partial class ViewSyncController
	{
		/// <summary>
		/// Stores the collaborators and subscribes to the application events right away, so change
		/// events can arrive before Attach. CanChangeActiveView ignores those events while no view
		/// is attached.
		/// </summary>
		public ViewSyncController(UIControlledApplication application, ITaskScheduler taskScheduler,
			ActivityCounter activityCounter, MaterialConverter materialConverter,
			SunPositionConverter sunPositionConverter, IDecalSource decalSource,
			IMaterialCache materialCache, IViewUpdater viewUpdater, Logger logger,
			UIApplication uiApplication, IStartupService startupService,
			DesignOptionSwitcher designOptionSwitcher, ViewComparer viewComparer)
		{
			this._application = application; 
			this._taskScheduler = taskScheduler;
			this._activityCounter = activityCounter;
			this._materialConverter = materialConverter;
			this._sunPositionConverter = sunPositionConverter;
			this._decalSource = decalSource;
			this._materialCache = materialCache;
			this._viewUpdater = viewUpdater;
			this._logger = logger;
			this._uiApplication = uiApplication;
			this._startupService = startupService;
			this._designOptionSwitcher = designOptionSwitcher;
			this._viewComparer = viewComparer;

			_modifiedElementIds = new HashSet<ElementId>();

			SetupEvents();
		}

		private bool ShouldListen
		{
			get { return true; }
		}

		#region Event Callback Handlers
		
		private void SetupEvents()
		{
			_application.ControlledApplication.DocumentChanged += OnDocumentChanged;
			_application.ControlledApplication.DocumentSynchronizedWithCentral += OnDocumentSyncedWithCentral;
		}

		/// <summary>
		/// Sends the pending change set to the view updater for the active view. Materials already
		/// sent by ApplyChangesImmediately are removed first, so they are not exported twice.
		/// Afterwards both the pending set and the material record start empty. Requires
		/// _modelChange to be non-null.
		/// </summary>
		private void Sync()
		{	
			_modelChange.ModifiedElementIds.ExceptWith(_modifiedElementIds);
			_viewUpdater.Sync(_activeView, _modelChange, _viewRequest, _cancellationToken);
			_modelChange = null;
			_modifiedElementIds.Clear();
		}

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs args)
        {
            Document document = args.GetDocument();
            if (!CanChangeActiveView(document))
            {
                return;
            }
            // After an undo or redo, the recorded material ids no longer match what was sent.
            // Clearing them lets those materials go through the next Sync as ordinary changes.
            if (args.Operation == UndoOperation.TransactionUndone ||
                 args.Operation == UndoOperation.TransactionRedone)
            {
                // our undo stack is invalid
                _modifiedElementIds.Clear();
            }
            // Modified ids here exclude design option elements. Those are read separately on the
            // next line and passed to HandleDesignOptionChanges.
            ElementChangeSet modelChange = GetModelChanges(args);
            ICollection<ElementId> designOptionIds = args.GetModifiedElementIds(new ElementClassFilter(typeof(DesignOption)));
            HandleDesignOptionChanges(modelChange, designOptionIds, _activeView);
            // This call removes sun and location ids from modelChange.ModifiedElementIds in place,
            // so they never reach the exporter as element changes.
            HandleSunAndLocationChanges(modelChange.ModifiedElementIds);
            // An edit to the active view element itself forces a full export instead of a
            // per-element update.
            if (modelChange.ModifiedElementIds.Contains(_activeView.Id))
            {
                modelChange.NeedsFullExport = true;
            }
            // A rolled-back transaction group that leaves no element changes still requests a
            // linked project check.
            if (modelChange.IsEmpty && args.Operation == UndoOperation.TransactionGroupRolledBack)
            {
                modelChange.NeedsLinkedProjectCheck = true;
            }
            // Merged even when empty, so the pending set accumulates across events until Sync
            // consumes it.
            OnApplyBulkChanges(modelChange);
            if (ShouldListen)
            {
                if (IsTransactionMode())
                {
                    Sync();
                    return;
                }
                ApplyChangesImmediately();
                InvokeApplyUpdates();
            }

            bool IsTransactionMode()
            {
                if (args.Operation != UndoOperation.TransactionCommitted)
                {
                    return false;
                }
                DisplayStyle displayStyle = _uiApplication.ActiveUIDocument.ActiveView.DisplayStyle;
                return false;
            }

            // Converts every modified material again, stores it in the cache under its ElementId
            // and records the id. A preview carrying the whole cache is sent only when at least
            // one material changed.
            void ApplyChangesImmediately()
            {
                // Determine what changed and respond accordingly
                ICollection<ElementId> materialIds = args.GetModifiedElementIds(new ElementClassFilter(typeof(Material)));
                if (materialIds.Count == 0) return;

                foreach (ElementId materialId in materialIds)
                {
                    var material = (Material)document.GetElement(materialId);
                    MaterialResult materialResult = _materialConverter.ConvertMaterial(material, null);
                    _materialCache.AddOrUpdate(new MaterialKey(materialId), materialResult);
                    _modifiedElementIds.Add(materialId);
                }

                _viewRequest.SetPreview(new PreviewResult()
                {
                    Geometry = _decalSource.RootInstance,
                    Materials = new MaterialMap(_materialCache.AllMaterials)
                });
            }
        }

		/// <summary>
		/// Keeps a single pending change set: the first event's set becomes it, and later ones are
		/// merged into it.
		/// </summary>
		private void OnApplyBulkChanges(ElementChangeSet modelChange)
		{
			if (_modelChange == null)
			{
				_modelChange = modelChange;
			}
			else
			{
				_modelChange.MergeFrom(modelChange);
			}
		}

		/// <summary>
		/// After a successful synchronize with central, logs the document title and exports the
		/// whole active view again rather than relying on individual change events.
		/// </summary>
		private void OnDocumentSyncedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs args)
		{
			Document document = args.Document;
			if (!CanChangeActiveView(document)) return;
			if (args.Status != RevitAPIEventStatus.Succeeded) return;

			if (ShouldListen)
			{
				Log2.Info(this._logger, StringResources.ReadString(3772) + document.Title + StringResources.ReadString(3791));
				_viewUpdater.ExportView(_activeView, _viewRequest, _cancellationToken);
				return;
			}

			_modelChange = new ElementChangeSet()
			{
				NeedsFullExport = true
			};
		}

		#endregion

		#region Event Callback Helper Methods
		
		/// <summary>
		/// Gate for both event handlers. Events are ignored once the token is cancelled, while the
		/// activity counter reports activity, when no valid view is attached, or when the event
		/// comes from a document other than the view's.
		/// </summary>
		private bool CanChangeActiveView(Document document)
		{
			if (_cancellationToken.IsCancellationRequested)
			{
				return false;
			}
			if (_activityCounter.IsActive)
			{
				return false;
			}
			if (_activeView == null || !_activeView.IsValidObject)
			{
				return false;
			}
			
			// We should only process if the document matches since we need to be able to use its ActiveView
			if (!document.Equals(_activeView.Document))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds the change set from the event. Added and deleted ids are taken as given. Modified
		/// ids use the inverted DesignOption filter, so they include every modified element except
		/// design options. Each list is copied into its own HashSet, so later in-place removals do
		/// not touch the event's collections.
		/// </summary>
		private ElementChangeSet GetModelChanges(DocumentChangedEventArgs args)
		{
			return new ElementChangeSet(
				new HashSet<ElementId>(args.GetAddedElementIds()),
				new HashSet<ElementId>(args.GetModifiedElementIds(new ElementClassFilter(typeof(DesignOption), true))),
				new HashSet<ElementId>(args.GetDeletedElementIds())
			);
		}
		
		/// <summary>
		/// Compares the document's active design option with the one remembered in _designOption.
		/// Only when they differ does it remember the new one and merge the switcher's changes for
		/// the old and new option, given the design options modified in this event. Otherwise
		/// modelChange is left untouched. A null active option is compared like any other value.
		/// </summary>
		private void HandleDesignOptionChanges(ElementChangeSet modelChange, IEnumerable<ElementId> designOptionIds, View3D view)
		{ 
			Document doc = view.Document;
			var designOption = doc.GetElement(DesignOption.GetActiveDesignOptionId(doc)) as DesignOption;
			if (_designOption != designOption)
			{
				var oldDesignOption = _designOption;
				_designOption = designOption;
				
				List<DesignOption> designOptions = new List<DesignOption>(2);
				designOptions.AddRange(designOptionIds.Select(doc.GetElement).OfType<DesignOption>());
				ElementChangeSet designOptionChange = _designOptionSwitcher.GetDesignOptionChanges(view, oldDesignOption, _designOption, designOptions);
				modelChange.MergeFrom(designOptionChange);
			}
		}
		
		/// <summary>
		/// Pulls sun and location elements out of the modified set and turns them into a sun
		/// position update. Sun settings owned by the active view are converted directly and take
		/// precedence. Otherwise a site or project location change recomputes the sun from the
		/// view's own settings. Example: modified {wall, SiteLocation} leaves {wall} and calls
		/// UpdateSunPosition. Sun settings owned by another view are only removed.
		/// </summary>
		private void HandleSunAndLocationChanges(ICollection<ElementId> modifiedElementIds)
		{
			Document doc = _activeView.Document;
			List<ElementId> sunAndLocationElementIds = new List<ElementId>();

			SunPosition sunPosition = null;

			bool locationChanged = false;
			foreach (ElementId modifiedElementId in modifiedElementIds)
			{
				Element element = doc.GetElement(modifiedElementId);
				if (element is SunAndShadowSettings sunAndShadowSettings)
				{
					sunAndLocationElementIds.Add(modifiedElementId);

					if (element.ViewSpecific &&
						element.OwnerViewId == _activeView.Id)
					{
						sunPosition = _sunPositionConverter.ConvertSunAndShadow(sunAndShadowSettings);
					}
				}

				if (element is SiteLocation)
				{
					sunAndLocationElementIds.Add(modifiedElementId);

					locationChanged = true;
				}

				if (element is ProjectLocation projectLocation)
				{
					sunAndLocationElementIds.Add(modifiedElementId);

					// A ProjectLocation edit also removes the id of its SiteLocation from the
					// modified set.
					SiteLocation siteLocation = GeometryHelpers.ProjectLocations.GetSiteLocation(projectLocation);
					sunAndLocationElementIds.Add(siteLocation.Id);

					locationChanged = true;
				}
			}

			foreach (ElementId sunAndLocationElementId in sunAndLocationElementIds)
			{
				// ensure these are not exported as regular element changes.
				modifiedElementIds.Remove(sunAndLocationElementId);
			}

			if (sunPosition != null)
			{
				_viewRequest.SetSunPosition(sunPosition);
				return;
			}

			if (locationChanged)
			{
				UpdateSunPosition();
			}
		}

		/// <summary>
		/// Sends the view's current sun settings. A view without sun settings leaves the last sun
		/// position unchanged.
		/// </summary>
		private void UpdateSunPosition()
		{
			if (_activeView.SunAndShadowSettings != null)
			{
				_viewRequest.SetSunPosition(_sunPositionConverter.ConvertSunAndShadow(_activeView.SunAndShadowSettings));
			}
		}

		#endregion

		#region Public Interface

		/// <summary>
		/// Attaches the controller to a view and starts an export of it.
		/// </summary>
		/// <param name="view">The view to follow.</param>
		/// <param name="viewRequest">Receives the changes of the view.</param>
		/// <param name="cancellationToken">To allow cancellation</param>
		/// <exception cref="System.ArgumentNullException">Thrown if <paramref name="view"/> is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown if <paramref name="view"/> is not valid element (deleted?).</exception>
		public void Attach(View3D view, IViewRequest viewRequest, CancellationToken cancellationToken)
		{
			if (view == null)
			{
				throw new ArgumentNullException(StringResources.ReadString(3896));
			}
			if (!view.IsValidObject)
			{
				throw new System.ArgumentException(StringResources.ReadString(3905), StringResources.ReadString(3896));
			}

			// Fields are assigned before UpdateViewItem, which reads _activeView and _viewRequest.
			_activeView = view;
			_viewRequest = viewRequest;
			_cancellationToken = cancellationToken;

			UpdateViewItem();

			Document document = view.Document;
			// Remembers the active design option so the first change event compares against the
			// state at attach time.
			_designOption = document.GetElement(DesignOption.GetActiveDesignOptionId(document)) as DesignOption;

			_viewUpdater.ExportView(view, _viewRequest, _cancellationToken);

			UpdateSunPosition();
			UpdateElementFilter();

			// Pending changes are dropped after the full export, since anything collected before
			// it is already covered by the export.
			_modelChange = null;
			_modifiedElementIds.Clear();
		}

		private void UpdateViewItem()
		{
			View3DItem viewItem = _startupService.CreateViewItem(_activeView);
			_viewRequest.SetViewItem(viewItem);
		}

		private void UpdateElementFilter()
		{
			ElementFilterResult elementFilter = ElementFilterHelper.CreateFilter(_activeView, true);
			_viewRequest.SetElementFilter(elementFilter);
		}

		/// <summary>
		/// Switches to another view and exports the differences between both views.
		/// </summary>
		/// <param name="view">The view to switch to.</param>
		public void SwitchView(View3D view)
		{
			if (view == null)
			{
				throw new ArgumentNullException(StringResources.ReadString(3896));
			}
			if (!view.IsValidObject)
			{
				throw new System.ArgumentException(StringResources.ReadString(3905), StringResources.ReadString(3896));
			}

			// A deleted previous view is treated as none, so the comparer receives null instead of
			// an invalid element.
			if (_activeView != null && !_activeView.IsValidObject)
			{
				_activeView = null;
			}

			// Switching to the view that is already attached does nothing.
			if (Equals(_activeView, view))
			{
				return;
			}

			// The view differences join any pending model changes so one Sync sends both. The view
			// item, element filter and sun are then refreshed for the new view.
			ElementChangeSet viewChange = _viewComparer.CompareViews(_activeView, view);
			_activeView = view;
			if (_modelChange == null)
			{
				_modelChange = viewChange;
			}
			else
			{
				_modelChange.MergeFrom(viewChange);
			}

			Sync();
			UpdateViewItem();
			UpdateElementFilter();
			UpdateSunPosition();
		}

		/// <summary>
		/// Converts all cached materials again and sends them to the view. Useful to catch any changes that might have
		/// happened in between.
		/// </summary>
		public void SyncMaterials()
		{
			if (_activeView == null || !_activeView.IsValidObject) return;

			Document document = _activeView.Document;
			Dictionary<MaterialKey, MaterialResult> materials = new Dictionary<MaterialKey, MaterialResult>();
			// Each cached key is converted again from its current material. A key whose material
			// no longer resolves keeps its cached result, so the cache never shrinks here.
			foreach (KeyValuePair<MaterialKey, MaterialResult> entry in _materialCache.AllMaterials)
			{
				MaterialKey key = entry.Key;
				Material material = GetMaterial(key.Id);
				if (material != null)
				{
					MaterialResult materialResult = _materialConverter.ConvertMaterial(material, null);
					materials[entry.Key] = materialResult;
				}
				else
				{
					materials[entry.Key] = entry.Value;
				}
			}

			// The rebuilt map replaces the cache and is sent as the preview materials.
			_materialCache.ReplaceAll(materials);
			_viewRequest.SetPreview(new PreviewResult()
			{
				Geometry = _decalSource.RootInstance,
				Materials = new MaterialMap(materials)
			});

			// A key carries either a plain ElementId in the host document or a LinkedElementKey
			// naming a link instance and an element inside its document. A missing link instance,
			// an unloaded link document or a non-material element yields null.
			Material GetMaterial(object id)
			{
				if (id is ElementId elementId)
				{
					return document.GetElement(elementId) as Material;
				}
				if (id is LinkedElementKey linkedKey)
				{
					RevitLinkInstance linkInstance = document.GetElement(linkedKey.LinkedProjectId) as RevitLinkInstance;
					if (linkInstance != null)
					{
						Document linkDocument = linkInstance.GetLinkDocument();
						if (linkDocument == null)
						{
							return null;
						}
						return linkDocument.GetElement(linkedKey.ElementId) as Material;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Sends remaining pending changes, if any; Sync needs a non-null _modelChange.
		/// </summary>
		private void Shutdown()
		{
			_listen = false;
			if (_modelChange != null)
			{
				Sync();
			}
		}

		#endregion

		#region Fields
		
		private readonly UIControlledApplication _application;
		private readonly ITaskScheduler _taskScheduler;
		private readonly ActivityCounter _activityCounter;
		private readonly MaterialConverter _materialConverter;
		private readonly SunPositionConverter _sunPositionConverter;
		private readonly IDecalSource _decalSource;
		private readonly IMaterialCache _materialCache;
		private readonly Logger _logger;
		private readonly UIApplication _uiApplication;
		private readonly IStartupService _startupService;
		private readonly DesignOptionSwitcher _designOptionSwitcher;
		private readonly ViewComparer _viewComparer;
		/// <summary>
		/// Ids of materials already sent by ApplyChangesImmediately since the last Sync or Attach.
		/// </summary>
		private readonly HashSet<ElementId> _modifiedElementIds;
		private View3D _activeView;
		/// <summary>
		/// Active design option seen last, compared on each change event.
		/// </summary>
		private DesignOption _designOption = null;

		private bool _listen = false;
		private IViewRequest _viewRequest;
		/// <summary>
		/// Pending changes not yet sent; null when nothing is pending.
		/// </summary>
		private ElementChangeSet _modelChange;
		private CancellationToken _cancellationToken;
		private readonly IViewUpdater _viewUpdater;
		#endregion
	}
}
