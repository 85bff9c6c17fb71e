/*
 * Coordinates how a user edits assets inside the renderer: placing single assets, generating and
 * confirming multi-asset distributions, drag-area selection, customizing, deleting, replacing and
 * transforming assets. Each edit is recorded as an IAssetOperation in the observable
 * _pendingChanges list, exposed read-only as PendingChanges. The edits reach the document only
 * when ApplyChangesAsync hands them to the asset modificator, and DiscardChanges rolls the world
 * back to the snapshot in _originalWorldState. Renderer calls run inside short API scopes from the
 * instance, and most steps do nothing when the needed API cannot be obtained. ActiveTool acts as a
 * state machine: SwitchTool tears down the old tool's renderer mode before the new tool is set.
 * Transforming a world asset swaps it for a selectable placeholder, held in
 * _transformationBaseOperation until an edit commits it to the pending list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Assets;
using Eltador.Assets.Customization;
using Eltador.Assets.Modification;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.ClickTracking;
using Eltador.Collections;
using Eltador.Execution;
using Eltador.ExtensionMethods;
using Eltador.Logging;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.WorldExport;
using Eltador.WorldTransfer;
using GlmSharp;
using static Eltador.Renderer.RendererNavigationController;
using static Eltador.RendererApi.EltadorApiExtensions;
using static Eltador.RendererApi.EltadorAPI;
using static Eltador.RendererApi.EltadorInstanceExtensions;
using static Eltador.ExtensionMethods.GlmExtensionMethods;
using ManualResetEvent = System.Threading.ManualResetEvent;
using ModelAssetCustomization = Eltador.Assets.Customization.PlacedAssetCustomizations;

namespace Eltador.RendererAssetLibrary
{
	/// <summary>
	/// Bridges the renderer's placeholder and interaction APIs with the local asset world state,
	/// and notifies bindings through ObservableObject property changes.
	/// </summary>
	public class RendererAssetInteractionController : ObservableObject, IRendererAssetInteractionController
	{
		private readonly IEltadorInstance _instance;
		private readonly IRendererAssetWorldState _rendererAssetWorldState;
		private readonly IEltadorUiDispatcher _eltadorUiDispatcher;
		private readonly IEltadorView _eltadorView;
		private readonly IModifiableWorldTree _world;
		private readonly IModifiableMaterialsCollection _materials;
		private readonly IAssetMouseState _assetMouseState;
		private readonly AssetLibraryModeController _assetLibraryModeController;
		private readonly AssetPreviewController _assetPreviewController;
		private readonly IHostVersionReader _hostVersionReader;
		private readonly IAssetModificator _assetModificator;
		private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
		private readonly EltadorViewIdManager _eltadorViewIdManager;
		private readonly IAssetPlacementDefinitionProvider _assetPlacementDefinitionProvider;
		private readonly ILogger _logger;
		/// <summary>
		/// Hands out instance ids for placeholder instances of any model; reset together with the
		/// view's placeholder model ids when all placeholders are cleared.
		/// </summary>
		private readonly IdManager _placeholderInstanceIds = new IdManager();
		/// <summary>
		/// The three subscription contexts make EnterAssetInteractionMode register each renderer
		/// callback only once; OnEltadorStopped disposes and nulls them so the next run registers
		/// again.
		/// </summary>
		private IDisposable _placeholderPlacedCallbackSubscriptionContext;
		private IDisposable _updateDragAreaSelectionCallbackGeometrySubscriptionContext;
		private IDisposable _updateDragAreaSelectionCallbackPlaceholderSubscriptionContext;
		/// <summary>
		/// Holds every uncommitted edit. It is built with the UI dispatcher, and the constructor
		/// hooks its CollectionChanged to OnPendingChangesChanged.
		/// </summary>
		private readonly ObservableCollection<IAssetOperation> _pendingChanges;
		/// <summary>
		/// Non-null while a PendingChangesScope is alive; OnPendingChangesChanged then skips its
		/// work until the scope replays a single Reset.
		/// </summary>
		private IDisposable _pendingChangesScope;
		/// <summary>
		/// Model and definition of the asset currently under the single-placement cursor; default
		/// when nothing is being placed.
		/// </summary>
		private (PlaceholderModel model, AssetPlacementDefinition data) _currentPlacementData;
		/// <summary>
		/// _originalWorldState is the world before the first edit that removed assets from it, used
		/// by discard and apply; _preTransformationWorldState is the world before the current
		/// transformation placeholder, used to roll that placeholder back.
		/// </summary>
		private ExportedModelInstance _originalWorldState, _preTransformationWorldState;
		/// <summary>
		/// True while input fields are being filled from renderer data, so
		/// UpdateSelectedAssetTransformation does not send those values straight back.
		/// </summary>
		private bool _updatingTransformationFromRenderer;
		private AssetInteractionTool _activeTool;
		private bool _isCustomizing;
		private bool _isInDragAreaSelectionMode;
		/// <summary>
		/// Cancelled and replaced each time the multi-placement tool is deactivated; every
		/// generation links its own token to the current one.
		/// </summary>
		private CancellationTokenSource _cancelOnExitMultiPlacement = new CancellationTokenSource();
		/// <summary>
		/// Starts signaled; a generation resets it and sets it again in its finally block, and
		/// DeactivateMultiAssetPlacementTool waits on it.
		/// </summary>
		private readonly ManualResetEvent _multiPlacementGenerationWait = new ManualResetEvent(true);
		/// <summary>
		/// Guards _pendingAssetDistribution together with AssetDistributionState, so readers never
		/// see one without the other.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Number of distribution items turned into placeholders before each world update; 60 items
		/// run as chunks of 25, 25 and 10.
		/// </summary>
		private const int AssetDistributionChunkSize = 25;
		private IReadOnlyCollection<PlacedAsset> _pendingAssetDistribution;
		private AssetDistributionState _assetDistributionState;
		private MultiAssetPlacementAreaSelectionMethod _areaSelectionMethod;
		private float _rectangularAreaWidth = (float) Math.PI / 40;
		public const float RectangularAreaSquareWidth = (float) Math.PI / 10;
		/// <summary>
		/// Actions deferred until the running placeholder transformation ends;
		/// OnTransformationEnded runs and clears them.
		/// </summary>
		private Action _postTransformAction;
		private bool _isTransformationInProgress;
		private bool _isActivatingTransformationTool;
		/// <summary>
		/// The spatial operation whose placeholder is being transformed. It can exist before it is
		/// in _pendingChanges, and it is added there only on the first committed change.
		/// </summary>
		private ISpatialOperation _transformationBaseOperation;
		/// <summary>
		/// Sent to the renderer when rotation snapping is on; 0 is sent to turn snapping off.
		/// </summary>
		private const float SnapIncrementDegrees = 45.0f;
		private bool _rotationSnapping;
		/// <summary>
		/// The three values below mirror the numeric input fields and are filled from decomposed
		/// matrices by UpdateTransformation.
		/// </summary>
		private vec3 _assetTranslation;
		private vec3 _assetRotation;
		private float _assetScale = 1;


		/// <summary>
		/// Converts the next id from _placeholderInstanceIds to the uint the renderer API takes.
		/// </summary>
		public uint GetPlaceholderInstanceId()
		{
			return (uint)_placeholderInstanceIds.GetId();
		}

		/// <summary>
		/// Stores the collaborators and subscribes to pending-change, selection,
		/// placeholder-transform, late-definition and instance-stopped events. The read-only
		/// PendingChanges wrapper is created over the same collection that later edits modify.
		/// </summary>
		public RendererAssetInteractionController(
			IEltadorInstance instance,
			IRendererAssetWorldState rendererAssetWorldState,
			IEltadorUiDispatcher eltadorUiDispatcher,
			IEltadorView eltadorView,
			IModifiableWorldTree world,
			IModifiableMaterialsCollection materials,
			IAssetMouseState assetMouseState,
			AssetLibraryModeController assetLibraryModeController,
			AssetPreviewController assetPreviewController,
			IHostVersionReader hostVersionReader,
			IAssetModificator assetModificator,
			IRendererActiveDocumentObserver rendererActiveDocumentObserver,
			EltadorViewIdManager eltadorViewIdManager,
			IAssetPlacementDefinitionProvider assetPlacementDefinitionProvider,
			ILogger logger)
		{
			_instance = instance;
			_rendererAssetWorldState = rendererAssetWorldState;
			_eltadorUiDispatcher = eltadorUiDispatcher;
			_eltadorView = eltadorView;
			_world = world;
			_materials = materials;
			_assetMouseState = assetMouseState;
			_assetLibraryModeController = assetLibraryModeController;
			_assetPreviewController = assetPreviewController;
			_hostVersionReader = hostVersionReader;
			_assetModificator = assetModificator;
			_rendererActiveDocumentObserver = rendererActiveDocumentObserver;
			_eltadorViewIdManager = eltadorViewIdManager;
			_assetPlacementDefinitionProvider = assetPlacementDefinitionProvider;
			_logger = logger;
			// Writes to this collection are tied to the UI dispatcher, which lets renderer
			// callbacks and background work modify the list.
			_pendingChanges = new ThreadSafeWriteAccessObservableCollection<IAssetOperation>(eltadorUiDispatcher);
			PendingChanges = new Eltador.Collections.ReadOnlyObservableCollection<IAssetOperation>(_pendingChanges);
			_pendingChanges.CollectionChanged += OnPendingChangesChanged;
			_assetMouseState.SelectedEntities.CollectionChanged += OnSelectedEntitiesChanged;
			_assetLibraryModeController.PlaceholderTransformed += OnPlaceholderTransformationChanged;
			_assetPlacementDefinitionProvider.AssetDefinitionLateLoaded += AssetPlacementDefinitionProvider_AssetDefinitionLateLoaded;
			// OnEltadorStopped resets all tool and placeholder state whenever the renderer
			// instance stops.
			_instance.AddStoppedWeakEventHandler(OnEltadorStopped);
		}

		public IReadOnlyObservableCollection<IAssetOperation> PendingChanges { get; }
		public event EventHandler<AssetPlacementUserAction> AssetPlaced;
		/// <summary>
		/// Re-evaluated on each read; OnPendingChangesChanged raises its change notification.
		/// </summary>
		public bool HasPendingChanges => PendingChanges.Any();

		public bool IsPlacingSingleAsset
		{
			get
			{
				// Copies the tuple once so both members are checked from the same snapshot.
				var currentPlacementData = _currentPlacementData;
				return currentPlacementData.model != null || currentPlacementData.data != null;
			}
		}

		public AssetInteractionTool ActiveTool
		{
			get => _activeTool;
			private set => SetProperty(ref _activeTool, value);
		}

		public bool IsCustomizing
		{
			get => _isCustomizing;
			private set => SetProperty(ref _isCustomizing, value);
		}

		public bool IsInDragAreaSelectionMode
		{
			get => _isInDragAreaSelectionMode;
			set
			{
				// Outside the Selection tool the value is forced to false, so drag-area selection
				// can only be turned on while selecting.
				value = value && ActiveTool == AssetInteractionTool.Selection;
				if (_isInDragAreaSelectionMode == value) return;
				// The field changes only after the renderer confirmed the mode switch; without an
				// interaction API the property keeps its old value.
				using (var scope = _instance.BeginApiScope())
				{
					if (!scope.TryGetInteractionApi(out var interactionApi)) return;
					if (value)
					{
						interactionApi.EnterDragAreaSelectionMode();
					}
					else
					{
						interactionApi.LeaveDragAreaSelectionMode();
					}

					_isInDragAreaSelectionMode = value;
					// Visual effects are reapplied because selection highlighting depends on
					// whether drag-area selection is active.
					_assetMouseState.ReapplyVisualEffects();
				}
			}
		}

		public event EventHandler<EntityEventArgs> EntityDeleted;

		/// <summary>
		/// Gets or creates the placeholder model inside an API scope, then runs the private
		/// PlaceAsset synchronously on the UI dispatcher. It returns the default id when the
		/// placeholder API is unavailable.
		/// </summary>
		public RendererInstanceId PlaceAsset(AssetPlacementDefinition definition, PlaceholderTransformation placeholderTransformation)
		{
			using (var scope = _instance.BeginApiScope())
			{
				if (!scope.TryGetPlaceholderApi(out var placeholderApi))
				{
					return default;
				}

				var placeholder = GetOrCreatePlaceholderModel(definition, placeholderApi);
				return _eltadorUiDispatcher.Invoke(() => PlaceAsset(placeholder, definition, placeholderTransformation));
			}
		}

		/// <summary>
		/// Keeps the numeric input fields in step with transformations reported by the mode
		/// controller.
		/// </summary>
		private void OnPlaceholderTransformationChanged(object sender, PlaceholderTransformedEventArgs e)
		{
			UpdateInputFields(e.TransformationMatrix.ToDoubleMat4());
		}

		/// <summary>
		/// Raises HasPendingChanges when the list goes from empty to non-empty or is reset. For
		/// example, adding one item to an empty list gives NewItems.Count 1 == Count 1 and raises
		/// the notification, while adding to a list of three does not. When the list becomes empty
		/// through another action, both world snapshots are also forgotten.
		/// </summary>
		private void OnPendingChangesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_pendingChangesScope != null)
			{
				// Let the scope handle this later
				return;
			}

			if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Count == _pendingChanges.Count ||
			    e.Action == NotifyCollectionChangedAction.Reset)
			{
				RaisePropertyChanged(nameof(HasPendingChanges));
			}
			else if (_pendingChanges.Count == 0)
			{
				RaisePropertyChanged(nameof(HasPendingChanges));
				_originalWorldState = null;
				_preTransformationWorldState = null;
			}
		}

		/// <summary>
		/// Deselecting the transformed placeholder, or a selection reset outside
		/// ActivateTransformationTool, leaves edit mode and clears the transformation placeholder.
		/// When a known placeholder is added to the selection, its transform fills the input
		/// fields.
		/// </summary>
		private void OnSelectedEntitiesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Remove
			    && _transformationBaseOperation != null
			    && e.OldItems.Contains(_transformationBaseOperation.RendererInstanceId)
			    || e.Action == NotifyCollectionChangedAction.Reset
			    && _transformationBaseOperation != null && !_isActivatingTransformationTool)
			{
				OnTransformedEntityDeselected();
			}

			// Only the first added item is checked; geometry ids have no placeholder transform and
			// are skipped.
			if (e.Action == NotifyCollectionChangedAction.Add && _rendererAssetWorldState.TryGetPlaceholderTransform((RendererInstanceId)e.NewItems[0], out var placeholderTransformationMatrix))
			{
				UpdateInputFields(placeholderTransformationMatrix);
			}
		}

		/// <summary>
		/// Returns the operation that affects a renderer entity. The transformation base wins even
		/// when it is not yet pending. Spatial operations match by renderer id, and path operations
		/// match by export id when the entity's path is known. Returns null when none matches.
		/// </summary>
		public IAssetOperation GetPendingOperation(RendererInstanceId instanceId)
		{
			ExportId? exportId = null;
			if (_eltadorView.RendererIdPathLookup.TryGetValue(instanceId, out var path))
			{
				exportId = GetInstanceId(path);
			}

			if (_transformationBaseOperation?.RendererInstanceId == instanceId)
			{
				return _transformationBaseOperation;
			}

			return PendingChanges
				.FirstOrDefault(
					op => op is ISpatialOperation so
						? so.RendererInstanceId == instanceId
						: exportId.HasValue && op is IEntityPathOperation entityPathOperation &&
						  GetInstanceId(entityPathOperation.EntityPath) == exportId);
		}

		/// <summary>
		/// The guard flag stays set while the InputFieldsUpdated handlers run, then is cleared in
		/// finally even if a handler throws.
		/// </summary>
		private void UpdateInputFields(dmat4 transformation)
		{
			_updatingTransformationFromRenderer = true;
			try
			{
				UpdateTransformation(transformation);
				InputFieldsUpdated?.Invoke(this, EventArgs.Empty);
			}
			finally
			{
				_updatingTransformationFromRenderer = false;
			}
		}

		public event EventHandler<EventArgs> InputFieldsUpdated;

		/// <summary>
		/// Besides the reset, drops the renderer callback subscriptions and the snapping flag,
		/// because a restarted renderer starts without them.
		/// </summary>
		private void OnEltadorStopped(object sender, EventArgs e)
		{
			ResetState();
			_placeholderPlacedCallbackSubscriptionContext?.Dispose();
			_placeholderPlacedCallbackSubscriptionContext = null;
			_updateDragAreaSelectionCallbackGeometrySubscriptionContext?.Dispose();
			_updateDragAreaSelectionCallbackGeometrySubscriptionContext = null;
			_updateDragAreaSelectionCallbackPlaceholderSubscriptionContext?.Dispose();
			_updateDragAreaSelectionCallbackPlaceholderSubscriptionContext = null;
			_rotationSnapping = false;
		}

		/// <summary>
		/// Switches to the Selection tool first so the old tool's teardown still finds its
		/// placeholders. It then removes all placeholders, clears pending changes and allows
		/// teleport navigation again.
		/// </summary>
		public void ResetState()
		{
			ResetToSelectionTool();
			ResetAllPlaceholderData();
			_pendingChanges.Clear();
			using (var scope = _instance.BeginApiScope())
			{
				SetNavigationMethodAvailability(scope, RendererNavigationMethod.Teleport, true);
			}
		}

		/// <summary>
		/// Renderer-side removal only happens while the instance runs, but the id managers and
		/// local placeholder models are always reset, so ids start fresh on the next placement.
		/// </summary>
		private void ResetAllPlaceholderData()
		{
			if (_instance.IsRunning)
			{
				using (var scope = _instance.BeginApiScope())
				{
					if (scope.TryGetPlaceholderApi(out var placeholderApi))
					{
						placeholderApi.RemoveAllPlaceholders();
					}

					RendererAssetInteractionHelper.UpdateWorld(_instance);
				}
			}

			_placeholderInstanceIds.Reset();
			_eltadorViewIdManager.PlaceholderIds.Reset();
			_rendererAssetWorldState.ClearAllPlaceholderModels();
		}

		/// <summary>
		/// Registers the placeholder-placed callback and one drag-selection callback each for
		/// geometry and placeholder entities, disables teleport navigation, and selects the
		/// Selection tool. The tool is set even when no interaction API could be obtained.
		/// </summary>
		public void EnterAssetInteractionMode()
		{
			using (var scope = _instance.BeginApiScope())
			{
				if (scope.TryGetInteractionApi(out var interactionApi))
				{
					if (_placeholderPlacedCallbackSubscriptionContext == null)
					{
						interactionApi.SetOnPlaceholderPlacedCallback(
							OnPlaceholderPlaced,
							out _placeholderPlacedCallbackSubscriptionContext);
					}

					if (_updateDragAreaSelectionCallbackGeometrySubscriptionContext == null)
					{
						interactionApi.SetOnDragSelectionUpdateCallback(
							SceneEntityType.GEOMETRY,
							RendererAssetWorldState.EntityGroupId,
							uint.MaxValue,
							OnUpdateDragAreaSelectionGeometry,
							out _updateDragAreaSelectionCallbackGeometrySubscriptionContext);
					}

					if (_updateDragAreaSelectionCallbackPlaceholderSubscriptionContext == null)
					{
						interactionApi.SetOnDragSelectionUpdateCallback(
							SceneEntityType.PLACEHOLDER,
							RendererAssetWorldState.EntityGroupId,
							uint.MaxValue,
							OnUpdateDragAreaSelectionPlaceholder,
							out _updateDragAreaSelectionCallbackPlaceholderSubscriptionContext);
					}

					SetNavigationMethodAvailability(scope, RendererNavigationMethod.Teleport, false);
				}

				ActiveTool = AssetInteractionTool.Selection;
			}
		}

		public bool IsInstancedAssetModifiedElsewhere(RendererInstanceId entityId)
		{
			// Placeholders and customization previews always answer false; only a path operation
			// targeting the same export id answers true.
			if (entityId.Type == SceneEntityType.PLACEHOLDER)
			{
				// If a placeholder exists for the given instance, the placeholder is currently previewing the pending changes for the given instance.
				return false;
			}

			if (_assetPreviewController.IsCustomizationPreview(entityId))
			{
				return false;
			}

			if (!_eltadorView.RendererIdPathLookup.TryGetValue(entityId, out var path))
			{
				return false;
			}

			var instanceId = GetInstanceId(path);
			return PendingChanges.OfType<IEntityPathOperation>()
				.Any(op => GetInstanceId(op.EntityPath) == instanceId);
		}

		/// <summary>
		/// Every export-id comparison in this class goes through here, so both sides of a
		/// comparison follow the same host-dependent rule.
		/// </summary>
		private ExportId GetInstanceId(EntityPath path)
		{
			// For some reason, the InstanceId is off by one with Rhino, since its on parent of the ModelInstance
			// Bug report ID: 31128
			return _hostVersionReader.HostName == "Rhino" ? path.Parent.InstanceId : path.InstanceId;
		}

		/// <summary>
		/// Reverts the world to its pristine snapshot, removes customization preview placeholders
		/// of spatial operations, and executes the operations. It then matches each result by index
		/// to the operation it came from and returns the operations that failed.
		/// </summary>
		public async Task<ICollection<IAssetOperation>> ApplyChangesAsync(IProgress<int> progress, IEnumerable<IAssetOperation> operations)
		{
			if (_originalWorldState != null)
			{
				// Need to revert state, so that we can apply the changes to a pristine world state.
				_world.Set(_originalWorldState);
				_preTransformationWorldState = null;
			}

			// Save placed assets locally before sending changes as they are converted to PlaceholderModelInstances after sending changes.
			var operationArray = operations.ToArray();
			foreach (var spatialOperation in operationArray.OfType<ISpatialOperation>())
			{
				var instanceId =
					_assetPreviewController.DeactivateAssetCustomisationPreview(spatialOperation.RendererInstanceId);
				if (instanceId.HasValue && instanceId.Value.Type == SceneEntityType.PLACEHOLDER)
				{
					// Remove the preview, since we are going to apply the changes properly.
					RemovePlaceholderFromRenderer(instanceId.Value);
				}
			}

			// Send changes
			var operationErrors = await _assetModificator.ExecuteAssetOperationsAsync(_rendererActiveDocumentObserver.Source, progress, operationArray);

			// Collect failed operations
			var failed = new List<IAssetOperation>();
			// Result i is read as belonging to operationArray[i].
			for (var i = 0; i < operationErrors.Length; i++)
			{
				var operationResult = operationErrors[i];
				if (!operationResult.WasSuccessful)
				{
					var operation = operationArray[i];
					failed.Add(operation);
					_logger.LogError($"Asset operation of type {operation.GetType().Name} failed due to: {operationResult.Error}");
				}
			}

			// Only remove the placeholders which were successfully converted to actual assets in the model tree.
			RemovePlaceholders(placedAsset => !failed.Contains(placedAsset));

			return failed;
		}

		/// <summary>
		/// Throws when nothing is pending. Otherwise sends the renderer a diff back to the original
		/// world, restores that world, and removes every placeholder and pending operation.
		/// </summary>
		public void DiscardChanges()
		{
			if (!HasPendingChanges)
			{
				throw new InvalidOperationException("No changes to discard.");
			}

			if (_originalWorldState != null)
			{
				_eltadorView.SendDiffUpdate(_originalWorldState, _materials.CreateSnapshot(), forceUpdate: false);
				_world.Set(_originalWorldState);
				_originalWorldState = null;
				_preTransformationWorldState = null;
			}

			RemovePlaceholdersInternal(null, true);
			_pendingChanges.Clear();
		}

		/// <summary>
		/// A null filter removes every pending operation; throws when nothing is pending.
		/// </summary>
		public void RemovePlaceholders(Func<IAssetOperation, bool> filterFunction = null)
		{
			if (!HasPendingChanges)
			{
				throw new InvalidOperationException("No changes to discard.");
			}

			RemovePlaceholdersInternal(filterFunction);
		}

		/// <summary>
		/// Clearing the selection first triggers OnSelectedEntitiesChanged, which leaves edit mode
		/// before the transformed placeholder disappears. Iterating over a copy allows removal
		/// while looping. Only PlacedAsset and RendererTransformOperation entries have placeholders
		/// to remove, but every matching operation is taken off the list.
		/// </summary>
		private void RemovePlaceholdersInternal(Func<IAssetOperation, bool> filterFunction = null, bool calledFromDiscard = false)
		{
			if (_transformationBaseOperation != null && _assetMouseState.SelectedEntities.Contains(_transformationBaseOperation.RendererInstanceId))
			{
				_assetMouseState.ClearAllEntities();
			}

			// The editing scope groups the removals; the world update inside it pushes them to the
			// renderer in one step.
			using (_rendererAssetWorldState.BeginEditingScope())
			{
				foreach (var operation in _pendingChanges.ToArray())
				{
					if (filterFunction == null || filterFunction.Invoke(operation))
					{
						switch (operation)
						{
							case PlacedAsset placedAsset:
								RemovePlaceholderFromRenderer(placedAsset.RendererInstanceId);
								break;
							case RendererTransformOperation rendererTransform:
								RemovePlaceholderFromRenderer(rendererTransform.RendererInstanceId);
								break;
						}

						_pendingChanges.Remove(operation);
					}
				}

				RendererAssetInteractionHelper.UpdateWorld(_instance);
			}
		}

		/// <summary>
		/// Removes the given placeholders with their pending operations. A placeholder that stands
		/// for a transformed world asset gives back that asset's path, to be deleted from the world.
		/// </summary>
		private IEnumerable<EntityPath> DeletePlaceholders(IEnumerable<RendererInstanceId> placeholders)
		{
			// A set gives constant-time lookups while scanning all pending operations.
			var placeholderIds = placeholders.ToHashSet();
			var deletedPaths = new List<EntityPath>();
			using (_rendererAssetWorldState.BeginEditingScope())
			{
				foreach (var operation in _pendingChanges.ToArray())
				{
					switch (operation)
					{
						case PlacedAsset placedAsset when placeholderIds.Contains(placedAsset.RendererInstanceId):
							RemovePlaceholderFromRenderer(placedAsset.RendererInstanceId);
							break;
						case RendererTransformOperation transform when placeholderIds.Contains(transform.RendererInstanceId):
							RemovePlaceholderFromRenderer(transform.RendererInstanceId);
							deletedPaths.Add(transform.EntityPath);
							break;
						// Operations that do not match skip the Remove below and stay pending.
						default:
							continue;
					}

					_pendingChanges.Remove(operation);
				}

				RendererAssetInteractionHelper.UpdateWorld(_instance);
			}

			return deletedPaths;
		}

		/// <summary>
		/// Ids that are not placeholders are mapped to their customization preview placeholder, if
		/// any; without one the call does nothing. Throws KeyNotFoundException when no placeholder
		/// model is registered for the model id.
		/// </summary>
		private void RemovePlaceholderFromRenderer(RendererInstanceId instanceId, PlaceholderModelType type = PlaceholderModelType.Selectable)
		{
			if (instanceId.Type != SceneEntityType.PLACEHOLDER)
			{
				var previewInstanceId = _assetPreviewController.DeactivateAssetCustomisationPreview(instanceId);
				if (previewInstanceId.HasValue && previewInstanceId.Value.Type == SceneEntityType.PLACEHOLDER)
				{
					instanceId = previewInstanceId.Value;
				}
				else
				{
					return;
				}
			}
			var assetKey = _rendererAssetWorldState.GetAssetKeyForPlaceholder(instanceId.ModelId);
			if (!_rendererAssetWorldState.TryGetPlaceholderModel(assetKey, out var placeholderModel))
			{
				throw new KeyNotFoundException($"Could not find the placholder model for the given asset key ({assetKey.VariantId}, {assetKey.Source}).");
			}

			_rendererAssetWorldState.RemovePlaceholderInstance(placeholderModel, instanceId.InstanceId, type);
		}

		/// <summary>
		/// Returns true when something was cancelled. In Selection it only leaves drag-area mode
		/// and returns false. Placement tools fall back to Selection. Transform tools fall back to
		/// Selection when idle, and otherwise revert the running drag to the base operation's
		/// transformation.
		/// </summary>
		public bool TryCancelCurrentOperation()
		{
			switch (ActiveTool)
			{
				case AssetInteractionTool.Selection:
					IsInDragAreaSelectionMode = false;
					return false;
				case AssetInteractionTool.SingleAssetPlacement:
				case AssetInteractionTool.MultiAssetPlacement:
					return ResetToSelectionTool();
				case AssetInteractionTool.Scale:
				case AssetInteractionTool.Translation:
				case AssetInteractionTool.Rotation:
					if (!_isTransformationInProgress)
					{
						return ResetToSelectionTool();
					}

					using (var scope = _instance.BeginApiScope())
					{
						if (scope.TryGetPlaceholderApi(out var placeholderApi))
						{
							placeholderApi.CancelCurrentPlaceholderTransformation(_transformationBaseOperation.Transformation.ToFloatMat4());
							return true;
						}
						return false;
					}
				default:
					throw new NotImplementedException();
			}
		}

		public bool ResetToSelectionTool()
		{
			return SwitchTool(AssetInteractionTool.Selection);
		}

		/// <summary>
		/// Returns false when the tool is already active. Otherwise it runs the teardown of the
		/// current tool and then sets the new one. Moving between transform tools keeps edit mode,
		/// and leaving them ends transformation mode. Unknown tools throw.
		/// </summary>
		private bool SwitchTool(AssetInteractionTool tool)
		{
			if (ActiveTool == tool) return false;
			switch (ActiveTool)
			{
				case AssetInteractionTool.Selection:
					ActiveTool = tool;
					IsInDragAreaSelectionMode = false;
					return true;

				case AssetInteractionTool.SingleAssetPlacement:
					EndPlacingSingleAsset();
					ActiveTool = tool;
					return true;

				case AssetInteractionTool.MultiAssetPlacement:
					DeactivateMultiAssetPlacementTool();
					ActiveTool = tool;
					return true;

				case AssetInteractionTool.Scale:
				case AssetInteractionTool.Translation:
				case AssetInteractionTool.Rotation:
					// ActiveTool is set before EndTransformationMode so the transformation
					// teardown runs with the new tool already active.
					ActiveTool = tool;
					if (!IsTransformTool(tool))
					{
						EndTransformationMode();
					}
					return true;
				default:
					throw new NotImplementedException();
			}
		}

		#region SingleAssetPlacement

		/// <summary>
		/// Switches tools only when needed. A non-null definition ends any running placement first,
		/// so the previous model's instance count is released before the new one is counted.
		/// </summary>
		public void ActivateSingleAssetPlacementTool(AssetPlacementDefinition definition = null)
		{
			if (ActiveTool != AssetInteractionTool.SingleAssetPlacement)
			{
				SwitchTool(AssetInteractionTool.SingleAssetPlacement);
			}
			if (definition != null) // Pass null if the asset is already known
			{
				EndPlacingSingleAsset();
				BeginPlacingSingleAsset(definition);
			}
		}

		/// <summary>
		/// Requires the SingleAssetPlacement tool and does nothing unless placeholder, interaction
		/// and world APIs are all available.
		/// </summary>
		private void BeginPlacingSingleAsset(AssetPlacementDefinition definition)
		{
			VerifyState(AssetInteractionTool.SingleAssetPlacement);

			using (var scope = _instance.BeginApiScope())
			{
				if (scope.TryGetPlaceholderApi(out var placeholderApi) &&
				    scope.TryGetInteractionApi(out var interactionApi) &&
				    scope.TryGetWorldApi(out var worldApi))
				{
					var placeholderModel = GetOrCreatePlaceholderModel(definition, placeholderApi);

					// The world is updated before entering the mode so the renderer already knows
					// the placeholder model id it is given.
					RendererAssetInteractionHelper.UpdateWorld(_instance);
					interactionApi.EnterSingleAssetPlacementMode(placeholderModel.Id);

					SetCurrentPlacementData(placeholderModel, definition);

					// Wait until the placeholder has been rendered at least once
					// This mitigates the issue where the user could click on the asset library to place a placeholder 
					// before the renderer was done with initialisation and therefore not be placed.
					worldApi.WaitForNumFramesRendered(1);
				}
			}
		}

		/// <summary>
		/// Throws unless the SingleAssetPlacement tool is active. Placement data is cleared only
		/// when the interaction API can leave the mode.
		/// </summary>
		public void EndPlacingSingleAsset()
		{
			VerifyState(AssetInteractionTool.SingleAssetPlacement);

			using (var scope = _instance.BeginApiScope())
			{
				if (scope.TryGetInteractionApi(out var interactionApi))
				{
					interactionApi.LeaveSingleAssetPlacementMode();
					ClearCurrentPlacementData();
				}
			}
		}

		/// <summary>
		/// Increments the model's instance count, paired with the decrement in
		/// ClearCurrentPlacementData, and notifies IsPlacingSingleAsset bindings.
		/// </summary>
		private void SetCurrentPlacementData(PlaceholderModel placeholderModel, AssetPlacementDefinition definition)
		{
			_currentPlacementData = (placeholderModel, definition);
			_currentPlacementData.model.IncrementInstanceCount();
			RaisePropertyChanged(nameof(IsPlacingSingleAsset));
		}
		private void ClearCurrentPlacementData()
		{
			_currentPlacementData.model?.DecrementInstanceCount();
			_currentPlacementData = default;
			RaisePropertyChanged(nameof(IsPlacingSingleAsset));
		}

		/// <summary>
		/// Compares the definition ids of pending placed assets, which hold the placement
		/// definition's VariantId.
		/// </summary>
		public bool IsPlacingAsset(Guid id)
		{
			return PendingChanges
				.OfType<PlacedAsset>()
				.Any(pa => pa.Definition.Id == id);
		}

		[SuppressMessage("ReSharper", "UnusedParameter.Local", Justification = "Callback signature")]
		private void OnPlaceholderPlaced(uint placeholderId, uint instanceCount, PlaceholderTransformation placeholderTransformation)
		{
			// Clicks arriving after another tool took over are ignored.
			if (ActiveTool != AssetInteractionTool.SingleAssetPlacement) return;
			// Chain to the end of the backlog
			_eltadorUiDispatcher.InvokeAsync(()
				=> PlaceAsset(_currentPlacementData.model, _currentPlacementData.data, placeholderTransformation));
		}

		/// <summary>
		/// Adds a selectable placeholder instance, updates the world, records a PlacedAsset with
		/// the same id and transformation, and raises AssetPlaced. If adding the instance throws,
		/// the error is logged and the default id is returned with nothing recorded.
		/// </summary>
		private RendererInstanceId PlaceAsset(
			PlaceholderModel placeholder,
			AssetPlacementDefinition placementDefinition,
			PlaceholderTransformation placeholderTransformation)
		{
			var placeholderId = GetPlaceholderInstanceId();
			try
			{
				_rendererAssetWorldState.AddPlaceholderInstance(placeholder, placeholderId, placeholderTransformation, PlaceholderModelType.Selectable);
			}
			catch (Exception ex)
			{
				_logger.LogException(ex);
				return default;
			}

			RendererAssetInteractionHelper.UpdateWorld(_instance);

			var operation = new PlacedAsset
			{
				Definition = new AssetDefinition
				{
					Id = placementDefinition.VariantId,
					Name = placementDefinition.Name,
					Outline = placementDefinition.Outline
				},
				Source = placementDefinition.Source,
				RendererInstanceId = new RendererInstanceId(placeholder.Id, placeholderId, SceneEntityType.PLACEHOLDER),
				PlaceholderTransformation = placeholderTransformation,
				Transformation = placeholderTransformation.ToMatrix()
			};
			_pendingChanges.Add(operation);

			AssetPlaced?.Invoke(this, new AssetPlacementUserAction(operation.Definition.Id, "SingleAssetPlacement", operation.Source));
			return operation.RendererInstanceId;
		}
		#endregion

		#region DragAreaSelection

		/// <summary>
		/// Both adapters forward the renderer's drag-selection callback with the entity type they
		/// were registered for.
		/// </summary>
		private void OnUpdateDragAreaSelectionGeometry(
			ScreenAreaSelectionEvent selectionEvent,
			int numberOfSelectedEntities, IntPtr selectedEntityIdsPtr)
		{
			OnUpdateDragAreaSelection(
				selectionEvent, numberOfSelectedEntities, selectedEntityIdsPtr, SceneEntityType.GEOMETRY);
		}

		private void OnUpdateDragAreaSelectionPlaceholder(
			ScreenAreaSelectionEvent selectionEvent,
			int numberOfSelectedEntities, IntPtr selectedEntityIdsPtr)
		{
			OnUpdateDragAreaSelection(
				selectionEvent, numberOfSelectedEntities, selectedEntityIdsPtr, SceneEntityType.PLACEHOLDER);
		}

		private void OnUpdateDragAreaSelection(
			ScreenAreaSelectionEvent selectionEvent,
			int numberOfSelectedEntities, IntPtr selectedEntityIdsPtr, SceneEntityType entityType)
		{
			// Ignored unless drag-area selection is on under the Selection tool; intermediate
			// events are ignored too, and only END_SELECTION changes the selection.
			if (!IsInDragAreaSelectionMode || ActiveTool != AssetInteractionTool.Selection) return;

			if (selectionEvent == ScreenAreaSelectionEvent.END_SELECTION)
			{
				// Copies numberOfSelectedEntities ids from the native pointer into managed
				// structs.
				var selection = MarshallingHelper.MarshallToStructArray<ModelEntityId>(
					(uint)numberOfSelectedEntities, selectedEntityIdsPtr);
				_assetMouseState.SelectMultipleEntities(selection, entityType);
			}
		}

		#endregion
		/// <summary>
		/// Placeholder models are cached per variant and source. A new model gets its id from the
		/// view's placeholder id manager, is registered locally before being created in the
		/// renderer, and removes itself from the renderer once NoInstancesLeft fires.
		/// </summary>
		private PlaceholderModel GetOrCreatePlaceholderModel(AssetPlacementDefinition definition, IEltadorPlaceholderApi placeholderApi)
		{
			var assetKey = new AssetModelKey(definition.VariantId, definition.Source, null);
			if (_rendererAssetWorldState.TryGetPlaceholderModel(assetKey, out var placeholderModel))
			{
				return placeholderModel;
			}

			var placeholderData = definition.ToPlaceholderData();

			placeholderModel = new PlaceholderModel((uint)_eltadorViewIdManager.PlaceholderIds.GetId(), placeholderData);
			_rendererAssetWorldState.AddPlaceholderModel(assetKey, placeholderModel);
			placeholderApi.CreatePlaceholderModel(placeholderModel.Id, placeholderData);

			placeholderModel.NoInstancesLeft += PlaceholderModel_NoUsersLeft;

			return placeholderModel;
		}

		private void PlaceholderModel_NoUsersLeft(object sender, EventArgs e)
		{
			// Unsubscribes first so the handler runs once per model, then removes the model from
			// the renderer when the API is available.
			var placeholderModel = (PlaceholderModel)sender;
			placeholderModel.NoInstancesLeft -= PlaceholderModel_NoUsersLeft;
			using (var scope = _instance.BeginApiScope())
			{
				if (scope.TryGetPlaceholderApi(out var placeholderApi))
				{
					placeholderApi.RemovePlaceholderModel(placeholderModel.Id);
				}
			}
		}

		/// <summary>
		/// Throws InvalidOperationException listing the expected tools when the active tool is none
		/// of them.
		/// </summary>
		private void VerifyState(params AssetInteractionTool[] expected)
		{
			if (!expected.Contains(ActiveTool))
			{
				throw new InvalidOperationException($"Expected {string.Join("|", expected)}, but we are in {ActiveTool}.");
			}
		}

		/// <summary>
		/// Wraps a single instance set into the batch overload.
		/// </summary>
		public void CustomizeAssets(IEnumerable<RendererInstanceId> instances, ModelAssetCustomization? customizations)
		{
			CustomizeAssets(new[] { (instances, customizations) });
		}

		/// <summary>
		/// Runs inside a PendingChangesScope so HasPendingChanges is notified once at the end. The
		/// first pass ends any current preview and decides, for geometry results, whether the
		/// customization actually changes. The second pass activates previews, then updates a
		/// matching pending operation, drops a transform operation that no longer changes anything,
		/// or adds a new transform operation.
		/// </summary>
		public void CustomizeAssets(IEnumerable<(IEnumerable<RendererInstanceId> instances, ModelAssetCustomization? customizations)> values)
		{
			IsCustomizing = true;
			using (new PendingChangesScope(this))
			{
				var currentInstanceIds =
					values.SelectMany(value =>
						{
							// Serialized data exists only when submesh materials are given;
							// otherwise customization is recorded as null.
							var serializedData = value.customizations?.SubmeshMaterials?.Any() == true
								? PlacedAssetCustomizations.Serialize(value.customizations.Value) // parametric
								: null;
							return value.instances.Select(id =>
							{
								var instanceId = _assetPreviewController.DeactivateAssetCustomisationPreview(id);
								var instanceMatrix = default(dmat4);
								if (instanceId != null && instanceId.Value.Type == SceneEntityType.GEOMETRY)
								{
									if (!_rendererAssetWorldState.TryGetAssetInstance(instanceId.Value, out var instanceData))
									{
										throw new KeyNotFoundException();
									}
									var isUnchanged = true;
									instanceMatrix = instanceData.Item2;
									// Null and empty customization strings count as equal, so an
									// instance without customization that receives none stays
									// unchanged.
									if ((((SentAssetModel)instanceData.Item1.Model).Customizations ?? string.Empty) != (serializedData ?? string.Empty))
									{
										isUnchanged = false;
									}
									return (origId: id, id: instanceId.Value, mat: instanceMatrix, isUnchanged, serializedData);
								}

								return (origId: id, id: instanceId ?? id, mat: instanceMatrix, isUnchanged: true, serializedData);
							});
						}).ToArray();
				RendererAssetInteractionHelper.UpdateWorld(_instance);

				var modelInstances =
					_assetPreviewController.ActivateAssetCustomisationPreviews(currentInstanceIds.Select(t => t.id),
						currentInstanceIds.Select(t => t.serializedData));

				foreach (var (fst, modelInstance) in currentInstanceIds.Zip(modelInstances))
				{
					var (origId, previewId, mat, isOriginalInstanceUnchanged, serializedData) = fst;
					// The new preview id when a preview was created; otherwise the id left after
					// deactivating the old preview.
					RendererInstanceId currentInstanceId = modelInstance != null ? (RendererInstanceId)modelInstance : previewId;
					var resultingPending = false;
					for (var k = 0; k < PendingChanges.Count; k++)
					{
						var pendingChange = PendingChanges[k];
						switch (pendingChange)
						{
							case RendererTransformOperation rtransformOp when rtransformOp.RendererInstanceId == origId:
								// Same customization and same matrix mean the transform operation
								// has nothing left to change, so it is removed.
								if (isOriginalInstanceUnchanged && mat == rtransformOp.Transformation)
								{
									// Nothing changed
									_pendingChanges.RemoveAt(k);
								}
								else
								{
									_pendingChanges[k] = rtransformOp with { ParametricOptionsData = serializedData, RendererInstanceId = currentInstanceId };
								}

								resultingPending = true;
								break;
							case PlacedAsset placedAsset when placedAsset.RendererInstanceId == origId:
								_pendingChanges[k] = placedAsset with { ParametricOptionsData = serializedData, RendererInstanceId = currentInstanceId };
								resultingPending = true;
								break;
						}

						// The inner break only leaves the switch, so this check stops the scan at
						// the first matching operation.
						if (resultingPending)
						{
							break;
						}
					}

					_assetMouseState.SelectEntity(currentInstanceId);

					// Without a pending operation the original world instance is compared; a
					// lookup failure logs and returns from CustomizeAssets entirely.
					if (!resultingPending)
					{
						var path = _eltadorView.RendererIdPathLookup[origId];
						if (!_rendererAssetWorldState.TryGetAssetInstance(_eltadorView.Instances[path],
							out var originalInstanceData))
						{
							_logger.LogError("Failed to get asset transformation");
							return;
						}

						if (((SentAssetModel)originalInstanceData.Item1.Model).Customizations != serializedData)
						{
							// Only add a pending transform operation if it changed
							_pendingChanges.Add(new RendererTransformOperation
							{
								RendererInstanceId = currentInstanceId,
								ParametricOptionsData = serializedData,
								Transformation = originalInstanceData.Item2,
								EntityPath = path
							});
						}
					}
				}

				RendererAssetInteractionHelper.UpdateWorld(_instance);
				IsCustomizing = false;
			}
		}

		/// <summary>
		/// Placeholder entities are deleted with their pending operations, while geometry is cut
		/// out of the world snapshot. Every resulting path is then recorded as a DeleteOperation,
		/// all inside one PendingChangesScope.
		/// </summary>
		public void DeleteEntities(IEnumerable<RendererInstanceId> entities)
		{
			var wasDirty = false;
			using (new PendingChangesScope(this))
			{
				// ReSharper disable once PossibleMultipleEnumeration
				entities = entities.ToArray();
				var placedAssets = entities.Where(e => e.Type == SceneEntityType.PLACEHOLDER);
				// ReSharper disable once PossibleMultipleEnumeration
				if (_transformationBaseOperation != null && placedAssets.Contains(_transformationBaseOperation.RendererInstanceId))
				{
					// Current transformation base was deleted, so we need to leave edit mode.
					LeavePlaceholderEditMode();
				}

				var placedAssetDeletionPath = DeletePlaceholders(placedAssets);
				using (var scope = _instance.BeginApiScope())
				{
					if (!scope.TryGetWorldApi(out var worldApi))
					{
						throw new EltadorNotStartedException();
					}

					var references = new List<EntityPath>();
					foreach (var instance in entities
						.Where(e => e.Type == SceneEntityType.GEOMETRY).ToArray())
					{
						try
						{
							references.AddRange(RemoveAssetsFromRenderer(instance));
						}
						catch (KeyNotFoundException)
						{
							// Entities without a path are removed from local state and the
							// renderer directly. A matching pending PlacedAsset is dropped, or a
							// matching transform operation's path is queued for deletion; the scan
							// stops at the first match.
							wasDirty = true;
							// Don't have persistent data, so probably not a real asset.
							_rendererAssetWorldState.RemoveAssetInstance(instance);
							worldApi.RemoveModelInstance((int)instance.ModelId, (int)instance.InstanceId);
							for (var k = 0; k < _pendingChanges.Count; k++)
							{
								if (_pendingChanges[k] is PlacedAsset placedAsset)
								{
									if (placedAsset.RendererInstanceId == instance)
									{
										_pendingChanges.RemoveAt(k); 
										break;
									}
								}
								else if (_pendingChanges[k] is RendererTransformOperation tr && tr.RendererInstanceId == instance)
								{
									references.Add(tr.EntityPath);
									break;
								}
							}
						}	
					}
					
					// Paths from transformed placeholders and from removed geometry are combined
					// so each gets one DeleteOperation.
					placedAssetDeletionPath = placedAssetDeletionPath.Concat(references);
					foreach (var path in placedAssetDeletionPath)
					{
						_pendingChanges.Add(new Eltador.Assets.Modification.DeleteOperation{EntityPath = path});
					}
				}
			}

			// Changing a pending change does not trigger the changed event, when the bindings don't exist.
			if (wasDirty)
			{
				RendererAssetInteractionHelper.UpdateWorld(_instance);
			}
		}

		/// <summary>
		/// Each entity with a known transform is deleted and placed again with the new definition
		/// at the same transformation; entities without one are skipped. Returns the new
		/// placeholder ids, and any other entity type throws.
		/// </summary>
		public IEnumerable<RendererInstanceId> ReplaceEntities(IEnumerable<RendererInstanceId> entities, AssetPlacementDefinition definition)
		{
			var newInstances = new List<RendererInstanceId>();
			// DeleteEntities and PlaceAsset open their own scope or dispatch, but the outer
			// PendingChangesScope keeps notifications deferred until every entity is replaced.
			void SwitchVariant(RendererInstanceId existingId, PlaceholderTransformation placeholderTransform)
			{
				DeleteEntities(new[] { existingId });
				var newInstance = PlaceAsset(definition, placeholderTransform);
				newInstances.Add(newInstance);
			}

			using (new PendingChangesScope(this))
			{
				foreach (var entity in entities)
				{
					switch (entity.Type)
					{
						case SceneEntityType.GEOMETRY:
							if (_rendererAssetWorldState.TryGetAssetInstance(entity, out var modelInstance))
							{
								SwitchVariant(entity, modelInstance.Item2.ToPlaceholderTransformation());
							}
							break;
						case SceneEntityType.PLACEHOLDER:
							if (_rendererAssetWorldState.TryGetPlaceholderTransform(entity, out var placeholderMatrix))
							{
								SwitchVariant(entity, placeholderMatrix.ToPlaceholderTransformation());
							}
							break;
						default:
							throw new NotImplementedException();
					}
				}
			}
			return newInstances;
		}

		/// <remarks>
		/// This method will leave the pending changes scope open.
		/// </remarks>
		/// <param name="assets">The ids of the assets to remove from the renderer.</param>
		/// <returns>Root path of the erased model instances.</returns>
		private IEnumerable<EntityPath> RemoveAssetsFromRenderer(params RendererInstanceId[] assets)
		{
			// Not going through the regular pending changes update, since that would compute the diff from the pending change vs the world state.
			// Need to compute the diff as pre changes vs after changes.
			if (!assets.Any())
			{
				return Enumerable.Empty<EntityPath>();
			}

			// Throws before any state changes when any asset is read-only.
			if (assets.Any(_rendererAssetWorldState.IsAssetInstanceReadOnly))
			{
				throw new ArgumentException("Read-only assets cannot be deleted.");
			}

			// Captured only the first time, so discard returns to the world as it was before any
			// edit.
			_originalWorldState ??= _world.RootInstance;

			// Paths are de-duplicated by instance id and keyed by the export id from
			// GetInstanceId, which the rebuild below compares with sub-instance ids.
			var pathsToDelete = assets
				.Select(e => _eltadorView.RendererIdPathLookup[e])
				.Distinct(EntityPath.InstanceIdComparer)
				// Have to use the parent for the renderer id of assets.
				.ToDictionary(GetInstanceId, e => e);

			// Every id on the route from root to each deleted path; only these nodes are rebuilt,
			// and all other subtrees are returned as they are.
			var deletionHierachy = new HashSet<ExportId>(pathsToDelete.Values.SelectMany(ep => ep.ToTreePath().PathFromRootToLeaf));
			var visited = new HashSet<ExportedModelInstance>();
			// Returns a copy of the instance without sub-instances whose id is a deletion key,
			// recursing into the rest. For a path Root > Group > Item, Root and Group are rebuilt,
			// Item is dropped from Group when its key matches, and unrelated subtrees stay shared.
			// The visited set makes an instance met twice come back unchanged.
			ExportedModelInstance RemoveModelFromParent(ExportedModelInstance modelInstance)
			{
				if (!visited.Add(modelInstance))
				{
					return modelInstance;
				}
				if (!deletionHierachy.Contains(modelInstance.Id))
				{
					return modelInstance;
				}

				var instanceList = modelInstance.Definition.SubInstances.ToList();
				foreach (var subInstance in modelInstance.Definition.SubInstances)
				{
					if (pathsToDelete.ContainsKey(subInstance.Id))
					{
						instanceList.Remove(subInstance);
					}
				}
				
				return modelInstance with
				{
					Definition = modelInstance.Definition with
					{
						SubInstances = instanceList.Select(RemoveModelFromParent).ToArray()
					}
				};
			}

			var newWorldState = RemoveModelFromParent(_world.RootInstance);
			// The renderer gets the diff against its current view before the world model is
			// replaced.
			_eltadorView.SendDiffUpdate(newWorldState, _materials.CreateSnapshot(), forceUpdate: false);
			_world.Set(newWorldState);
			return pathsToDelete.Values;
		}
		#region MultiAssetPlacementTool

		private static bool IsTransformTool(AssetInteractionTool tool) =>
			tool is AssetInteractionTool.Rotation || tool is AssetInteractionTool.Scale || tool is AssetInteractionTool.Translation;

		public AssetDistributionState AssetDistributionState
		{
			get => _assetDistributionState;
			private set => SetProperty(ref _assetDistributionState, value);
		}

		/// <summary>
		/// Sent to the renderer only when the value actually changed; with no interaction API only
		/// the stored value changes.
		/// </summary>
		public MultiAssetPlacementAreaSelectionMethod AreaSelectionMethod
		{
			get => _areaSelectionMethod;
			set
			{
				if (SetProperty(ref _areaSelectionMethod, value))
				{
					using (var scope = _instance.BeginApiScope())
					{
						if (scope.TryGetInteractionApi(out var interactionApi))
						{
							interactionApi.SetAssetAreaSelectionMethod(value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same rule as AreaSelectionMethod: stored always, sent only on change.
		/// </summary>
		public float RectangularAreaWidth
		{
			get => _rectangularAreaWidth;
			set
			{
				if (SetProperty(ref _rectangularAreaWidth, value))
				{
					using (var scope = _instance.BeginApiScope())
					{
						if (scope.TryGetInteractionApi(out var interactionApi))
						{
							interactionApi.SetRectangleSelectionWidth(value);
						}
					}
				}
			}
		}
		/// <summary>
		/// After entering the renderer mode, the stored area method and width are pushed so the
		/// renderer matches this controller's properties.
		/// </summary>
		public void ActivateMultiAssetPlacementTool()
		{
			if (ActiveTool != AssetInteractionTool.MultiAssetPlacement)
			{
				SwitchTool(AssetInteractionTool.MultiAssetPlacement);
				using (var scope = _instance.BeginApiScope())
				{
					if (scope.TryGetInteractionApi(out var interactionApi))
					{
						interactionApi.EnterMultiAssetPlacementMode();
						interactionApi.SetAssetAreaSelectionMethod(AreaSelectionMethod);
						interactionApi.SetRectangleSelectionWidth(RectangularAreaWidth);
					}
				}
			}
		}

		/// <summary>
		/// Swaps in a fresh token source before cancelling the old one, so later generations link
		/// to a live token. It then blocks until any running generation has signaled, and only then
		/// clears the pending distribution and leaves the renderer mode.
		/// </summary>
		private void DeactivateMultiAssetPlacementTool()
		{
			VerifyState(AssetInteractionTool.MultiAssetPlacement);

			var cancellationTokenSource = _cancelOnExitMultiPlacement;
			_cancelOnExitMultiPlacement = new CancellationTokenSource();

			cancellationTokenSource.Cancel();
			cancellationTokenSource.Dispose();

			// Generation canceled => Wait until set to true
			_multiPlacementGenerationWait.WaitOne();

			using (var scope = _instance.BeginApiScope())
			{
				if (scope.TryGetInteractionApi(out var interactionApi))
				{
					ClearPendingAssetDistributionPlaceholders();
					interactionApi.LeaveMultiAssetPlacementMode();
				}
			}
		}

		/// <summary>
		/// Runs synchronously. It clears the previous pending distribution, marks the state
		/// Generating, asks the renderer for a distribution, and turns it into unselectable
		/// placeholders in chunks. The result is published under _lock as PendingDistribution or
		/// EmptyDistribution. Any failure sets the state to Idle and is rethrown; cancellations are
		/// not logged.
		/// </summary>
		public void GenerateAssetDistribution(

			IEnumerable<AssetPlacementDefinition> assetSet,
			MultiAssetPlacementDistributionType distribution,
			float density,
			bool randomRotation,
			CancellationToken cancellationToken = default)
		{
			// This will either block until the current pending generation is done, or block generation outside this call until this call finished
			_multiPlacementGenerationWait.Reset();
			// Always allow generations started from our side to preempt pending, possibly slightly stale, user triggered generations
			var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancelOnExitMultiPlacement.Token);
			// From here on, cancellation comes from the caller's token or from leaving the
			// multi-placement tool.
			cancellationToken = linkedTokenSource.Token;

			try
			{
				// If another generation left the state at Generating, this throws and the catch
				// below returns the state to Idle.
				ClearPendingAssetDistributionPlaceholders();
				AssetDistributionState = AssetDistributionState.Generating;

				var generatedAssetDistribution = CreateAssetPlaceholders();

				var placedAssets = HandleAssetDistributionPlacement(generatedAssetDistribution, cancellationToken);

				// Both fields are published together so preview and confirm never see a list that
				// does not match the state.
				lock (_lock)
				{
					_pendingAssetDistribution = placedAssets;
					AssetDistributionState = placedAssets.Any()
						? AssetDistributionState.PendingDistribution
						: AssetDistributionState.EmptyDistribution;
				}

				// Creates or reuses and pins one placeholder model per asset, then blocks on the
				// renderer's distribution task through a wrapper that also observes the token.
				// Without the needed APIs it returns a GENERIC_ERROR result, which the placement
				// step turns into an exception.
				MultiAssetPlacementData CreateAssetPlaceholders()
				{
					cancellationToken.ThrowIfCancellationRequested();
					using (var scope = _instance.BeginApiScope())
					{
						if (scope.TryGetInteractionApi(out var interactionApi) &&
						    scope.TryGetPlaceholderApi(out var placeholderApi))
						{
							var placementAssets = assetSet.Select(asset =>
								{
									var model = GetOrCreatePlaceholderModel(asset, placeholderApi);
									model.Pin();
									return (asset, Placeholder: model);
								})
								.ToArray();
							RendererAssetInteractionHelper.UpdateWorld(_instance);
							cancellationToken.ThrowIfCancellationRequested();
							var models = placementAssets.Select(p => p.Placeholder.Id).ToArray();
							var distributionTask = interactionApi.GenerateAssetDistributionAsync(distribution, models, density, randomRotation);

							var awaiter = TaskCancellationShim.Wrap(distributionTask, cancellationToken).GetAwaiter();
							return new MultiAssetPlacementData(awaiter.GetResult(), placementAssets);
						}
						return new MultiAssetPlacementData(new AssetDistributionResult(EltadorResult.GENERIC_ERROR, default, default), default);
					}
				}

				// Throws EltadorRendererException unless generation succeeded. A cancellation
				// during placement removes the placeholders created so far before rethrowing.
				Collection<PlacedAsset> HandleAssetDistributionPlacement(
					MultiAssetPlacementData generatedAssetDistribution,
					CancellationToken cancel)
				{
					cancel.ThrowIfCancellationRequested();
					var placedAssets = new Collection<PlacedAsset>();
					var result = generatedAssetDistribution.DistributionResult;
					if (result.EltadorResult != EltadorResult.SUCCESS)
					{
						throw new EltadorRendererException(result.EltadorResult, "Failed to generate an asset distribution.");
					}

					// Materialise placeholders in chunks
					var processedItemCount = 0;
					// Advances processedItemCount by the size of the chunk it returns; an empty
					// chunk ends the loop below.
					IEnumerable<AssetDistributionItem> GetNextChunk()
					{
						var nextChunk = result.Items
							.Skip(processedItemCount)
							.Take(AssetDistributionChunkSize);
						processedItemCount += nextChunk.Count();
						return nextChunk;
					}

					var distributionChunk = GetNextChunk();
					try
					{
						while (distributionChunk.Any())
						{
							foreach (var item in distributionChunk)
							{
								cancel.ThrowIfCancellationRequested();
								// Finds which definition produced the item through the placeholder
								// model id the renderer reported.
								var (placementDefinition, placeholder) = generatedAssetDistribution.AssetPlacementData.Single(d => d.Model.Id == item.ModelId);

								var operation = PlaceImmutablePlaceholder(placeholder, placementDefinition, item.Transformation);
								placedAssets.Add(operation);
							}

							RendererAssetInteractionHelper.UpdateWorld(_instance);

							distributionChunk = GetNextChunk();
						}
					}
					catch (OperationCanceledException)
					{
						// We got canceled meanwhile => remove previously created placeholders
						ClearAssetPlaceholders(placedAssets);
						throw;
					}

					return placedAssets;
				}

				// Adds the instance as Unselectable and builds its PlacedAsset without touching
				// the pending list; the world update happens once per chunk in the caller.
				PlacedAsset PlaceImmutablePlaceholder(
					PlaceholderModel placeholder,
					AssetPlacementDefinition placementDefinition,
					PlaceholderTransformation placeholderTransformation)
				{
					var placeholderId = GetPlaceholderInstanceId();
					_rendererAssetWorldState.AddPlaceholderInstance(placeholder, placeholderId, placeholderTransformation, PlaceholderModelType.Unselectable);

					return new PlacedAsset
					{
						Definition = new AssetDefinition
						{
							Id = placementDefinition.VariantId,
							Name = placementDefinition.Name,
							Outline = placementDefinition.Outline
						},
						Source = placementDefinition.Source,
						RendererInstanceId = new RendererInstanceId(placeholder.Id, placeholderId, SceneEntityType.PLACEHOLDER),
						PlaceholderTransformation = placeholderTransformation,
						Transformation = placeholderTransformation.ToMatrix()
					};
				}
			}
			catch (Exception exception)
			{
				if (exception is not OperationCanceledException)
				{
					_logger.LogException(exception);
				}

				AssetDistributionState = AssetDistributionState.Idle;
				throw;
			}
			finally
			{
				linkedTokenSource.Dispose();

				// Signal that generation is no longer blocked
				// This will unblock this method and pending
				_multiPlacementGenerationWait.Set();
			}
		}

		/// <summary>
		/// Runs on the thread pool and holds _lock for the whole preview activation, so confirm and
		/// clear wait for it. Failures other than cancellation are logged and clear the previews
		/// before rethrowing.
		/// </summary>
		public Task ActivateAssetPreviewAsync((Action StartAssetDataDownloadFeedback, Action EndAssetDataDownloadFeedback) assetDataDownloadFeedbackHandling, CancellationToken cancellationToken)
		{
			return Task.Run(() =>
			{
				try
				{
					lock (_lock)
					{
						_assetPreviewController.ActivateAssetPreview(_pendingAssetDistribution.Select(op => (op.RendererInstanceId, op.ParametricOptionsData)), assetDataDownloadFeedbackHandling, true, cancellationToken);
					}
				}
				catch (Exception exception)
				{
					if (exception is not OperationCanceledException)
					{
						_logger.LogException(exception);
						ClearPreviewedAssets();
					}
					throw;
				}
			});
		}

		public Task DeactivateAssetPreviewAsync()
		{
			return Task.Run(() =>
			{
				_assetPreviewController.DeactivateAssetPreview();
			});
		}

		public void ClearPreviewedAssets()
		{
			_assetPreviewController.ClearPreviewedAssets();
		}

		/// <summary>
		/// Throws unless a distribution is pending. Each placeholder becomes selectable and moves
		/// into pending changes, then all models pinned during generation are unpinned.
		/// </summary>
		public void ConfirmPendingAssetDistributionPlacement()
		{
			lock (_lock)
			{
				if (AssetDistributionState != AssetDistributionState.PendingDistribution)
				{
					throw new InvalidOperationException("No assets to confirm.");
				}

				foreach (var placedAsset in _pendingAssetDistribution)
				{
					_rendererAssetWorldState.SetPlaceholderModelType(placedAsset.RendererInstanceId, PlaceholderModelType.Selectable);
					_pendingChanges.Add(placedAsset);
				}
				_pendingAssetDistribution = null;
				AssetDistributionState = AssetDistributionState.Idle;
			}
			_rendererAssetWorldState.UnpinAllModels();
		}

		/// <summary>
		/// Removes the pending distribution's placeholders and unpins the models pinned during
		/// generation.
		/// </summary>
		public void DiscardPendingAssetDistributionPlacement()
		{
			ClearPendingAssetDistributionPlaceholders();
			_rendererAssetWorldState.UnpinAllModels();
		}

		/// <summary>
		/// Idle means nothing to clear and Generating throws. Pending or previewing distributions
		/// clear an active preview, remove their placeholders and return to Idle.
		/// </summary>
		private void ClearPendingAssetDistributionPlaceholders()
		{
			lock (_lock)
			{
				switch (AssetDistributionState)
				{
					case AssetDistributionState.Idle:
						// Nothing to do
						return;
					case AssetDistributionState.Generating:
						// Prevent errors about circular lock
						// If generation is still ongoing, this is invalid anyway
						throw new InvalidOperationException("An asset distribution is currently being generated.");
					default:
						// We either have a pending selection or are currently previewing it
						if (_assetPreviewController.IsPreviewActive)
						{
							ClearPreviewedAssets();
						}

						ClearAssetPlaceholders(_pendingAssetDistribution.ToArray());
						_pendingAssetDistribution = null;
						AssetDistributionState = AssetDistributionState.Idle;
						break;
				}
			}
		}

		/// <summary>
		/// Nothing happens for an empty list; otherwise the removals are batched into one editing
		/// scope and one world update.
		/// </summary>
		private void ClearAssetPlaceholders(IEnumerable<PlacedAsset> placedAssets)
		{
			if (!placedAssets.Any()) return;
			using (_rendererAssetWorldState.BeginEditingScope())
			{
				foreach (var previousPlacedAsset in placedAssets)
				{
					RemovePlaceholderFromRenderer(previousPlacedAsset.RendererInstanceId, PlaceholderModelType.Unselectable);
				}

				RendererAssetInteractionHelper.UpdateWorld(_instance);
			}
		}

		public void ClearSelectedArea()
		{
			using (var scope = _instance.BeginApiScope())
			{
				if (scope.TryGetInteractionApi(out var interactionApi))
				{
					interactionApi.ClearMultiAssetPlacementSelectionArea();
				}
			}
		}
		#endregion
		#region AssetTransformation

		/// <summary>
		/// True during ActivateTransformationTool, or while a transform tool is active with at
		/// least one selected entity.
		/// </summary>
		public bool IsTransformationToolActive => _isActivatingTransformationTool ||
		                                          IsTransformTool(ActiveTool) &&
		                                          _assetMouseState.SelectedEntities.Any();

		private void OnTransformationStarted()
		{
			_isTransformationInProgress = true;
		}

		/// <summary>
		/// Runs the deferred actions once and drops them, so late-loaded definitions are applied
		/// after the drag finishes.
		/// </summary>
		private void OnTransformationEnded()
		{
			_isTransformationInProgress = false;
			_postTransformAction?.Invoke();
			_postTransformAction = null;
		}

		public bool RotationSnapping
		{
			get => _rotationSnapping;
			set
			{
				// The value is stored only after the renderer accepted it, so the property keeps
				// its old value when no placeholder API is available.
				if (_rotationSnapping == value) return;

				using (var scope = _instance.BeginApiScope())
				{
					if (scope.TryGetPlaceholderApi(out var placeholderApi))
					{
						placeholderApi.SetPlaceholderRotationSnapping(value ? SnapIncrementDegrees : 0);
						_rotationSnapping = value;
					}
				}
			}
		}

		public vec3 AssetTranslation
		{
			get => _assetTranslation;
			private set => SetProperty(ref _assetTranslation, value);
		}

		public vec3 AssetRotation
		{
			get => _assetRotation;
			private set => SetProperty(ref _assetRotation, value);
		}

		public float AssetScale
		{
			get => _assetScale;
			private set => SetProperty(ref _assetScale, value);
		}

		/// <summary>
		/// Replaces the given asset with a selectable placeholder and makes it the transformation
		/// base. An asset that already has a customization preview keeps its pending operation,
		/// which is redirected to the placeholder. A plain world asset is removed from the world,
		/// and a new, not yet pending transform operation is created for it.
		/// </summary>
		private void CreateTransformationPlaceholder(RendererInstanceId asset, AssetPlacementDefinition placementDefinition)
		{
			// _originalWorldState is kept from the first edit, while _preTransformationWorldState
			// is retaken each time so ClearTransformationPlaceholder can roll back this
			// placeholder alone.
			_originalWorldState ??= _world.RootInstance;
			_preTransformationWorldState = _world.RootInstance;

			PlaceholderModel placeholderModel;
			dmat4 transformation;
			// Uses the placeholderModel and transformation assigned below, so it may only be
			// called after both are set.
			RendererInstanceId PlaceholderModelInstance()
			{
				var placeholderInstanceId = GetPlaceholderInstanceId();
				try
				{
					_rendererAssetWorldState.AddPlaceholderInstance(placeholderModel, placeholderInstanceId, transformation.ToPlaceholderTransformation(), PlaceholderModelType.Selectable);
				}
				catch (Exception ex)
				{
					_logger.LogException(ex);
					throw;
				}

				return new RendererInstanceId(placeholderModel.Id, placeholderInstanceId,
					SceneEntityType.PLACEHOLDER);
			}

			using (var scope = _instance.BeginApiScope())
			{
				IEltadorPlaceholderApi placeholderApi;
				if (scope.TryGetPlaceholderApi(out placeholderApi) && scope.TryGetWorldApi(out var worldApi))
				{
					placeholderModel = GetOrCreatePlaceholderModel(placementDefinition, placeholderApi);
				}
				else
				{
					throw new EltadorNotStartedException();
				}

				var previewed = _assetPreviewController.DeactivateAssetCustomisationPreview(asset);
				if (previewed != null)
				{
					// While previewing an asset for customisation, an asset becomes a placeholder
					var placeholder = previewed.Value;
					RendererInstanceId? previewedPlaceholderInstance = null;
					EntityPath originalRemovedPath = null;
					// A geometry preview is removed from the world snapshot, local state and
					// renderer. If it has no path, the removal from the snapshot is skipped and
					// the path stays null.
					if (placeholder.Type == SceneEntityType.GEOMETRY)
					{
						try
						{
							originalRemovedPath = RemoveAssetsFromRenderer(placeholder).Single();
						}
						catch (KeyNotFoundException)
						{
						}

						_rendererAssetWorldState.RemoveAssetInstance(placeholder);
						worldApi.RemoveModelInstance((int)placeholder.ModelId, (int)placeholder.InstanceId);
					}
					else
					{
						previewedPlaceholderInstance = placeholder;
					}

					// The pending operation is replaced by a copy pointing at the placeholder, and
					// that copy becomes the transformation base.
					switch (GetPendingOperation(asset))
					{
						case PlacedAsset placedAsset:
							transformation = placedAsset.Transformation;
							var idx = _pendingChanges.IndexOf(placedAsset);

							_pendingChanges[idx] = _transformationBaseOperation = placedAsset with
							{
								RendererInstanceId = previewedPlaceholderInstance ?? PlaceholderModelInstance()
							};
							break;
						case RendererTransformOperation transformOp:
							transformation = transformOp.Transformation;
							var index = _pendingChanges.IndexOf(transformOp);

							_pendingChanges[index] = _transformationBaseOperation = transformOp with
							{
								RendererInstanceId = previewedPlaceholderInstance ?? PlaceholderModelInstance(),
								WasPlaceholder = true,
								EntityPath = transformOp.EntityPath ?? originalRemovedPath
							};
							break;
						default:
							throw new InvalidOperationException(
								"Could not find an existing operation for previewed asset.");
					}
				}
				else
				{
					// A world asset without a preview: its placeholder is created at its current
					// matrix before the asset is cut out of the world.
					var path = _eltadorView.RendererIdPathLookup[asset];
					var modelInstance = _eltadorView.Instances[path];
					if (!_rendererAssetWorldState.TryGetAssetInstance(modelInstance,
						out var instance))
					{
						_logger.LogError("Failed to get asset transformation");
						// Returns before any placeholder exists, so the transformation base is
						// left as it was.
						return;
					}

					transformation = instance.Item2;
					var placeholder = PlaceholderModelInstance();
					var placedAssetDeletionPath =
						RemoveAssetsFromRenderer(asset)
							.Single(); // Only need to compute the diff once for a newly created placeholder.

					// Creating a new placeholder instance
					_transformationBaseOperation = new RendererTransformOperation
					{
						RendererInstanceId = placeholder,
						EntityPath = placedAssetDeletionPath,
						Transformation = transformation,
						ParametricOptionsData = ((SentAssetModel)instance.Item1.Model).Customizations,
						WasPlaceholder = true
					};
				}

				RendererAssetInteractionHelper.UpdateWorld(_instance);
				_assetMouseState.SelectEntity(_transformationBaseOperation.RendererInstanceId);
				UpdateTransformation(transformation);
			}
		}

		/// <summary>
		/// A definition arriving mid-drag is queued until the transformation ends; otherwise the
		/// rebuild is queued on the UI dispatcher.
		/// </summary>
		private void AssetPlacementDefinitionProvider_AssetDefinitionLateLoaded(object sender, AssetPlacementDefinitionEventArgs e)
		{
			if (_isTransformationInProgress)
			{
				_postTransformAction += () => UpdateTransformationPlaceholder(e.Definition);
			}
			else
			{
				_eltadorUiDispatcher.InvokeAsync(() => UpdateTransformationPlaceholder(e.Definition));
			}
		}

		/// <summary>
		/// Rebuilds the renderer placeholder model for a late-loaded definition under the same id.
		/// It leaves edit mode, removes the affected instances, recreates the model with the new
		/// data, and re-adds each instance at its stored transformation. It re-enters edit mode on
		/// the single selected entity if a transform tool was active.
		/// </summary>
		private void UpdateTransformationPlaceholder(AssetPlacementDefinition definition)
		{
			if (!_rendererAssetWorldState.TryGetPlaceholderModel(new AssetModelKey(definition.VariantId, definition.Source, null),
				out var placeholder))
			{
				return;
			}
			// Includes the transformation base even when it is not yet pending; Distinct drops the
			// duplicate when it already is.
			var affectedOperations = PendingChanges
				.OfType<RendererTransformOperation>()
				.Concat(new ISpatialOperation[] { _transformationBaseOperation })
				.Distinct()
				.Where(op => op != null && op.RendererInstanceId.ModelId == placeholder.Id)
				.ToArray();

			using (var scope = _instance.BeginApiScope())
			{
				if (scope.TryGetPlaceholderApi(out var placeholderApi))
				{
					var previouslyEditMode = IsTransformTool(ActiveTool);
					if (previouslyEditMode)
					{
						placeholderApi.LeavePlaceholderEditMode();
					}

					foreach (var operation in affectedOperations)
					{
						placeholderApi.RemovePlaceholderInstance(placeholder.Id, operation.RendererInstanceId.InstanceId);
					}

					placeholderApi.RemovePlaceholderModel(placeholder.Id);
					placeholderApi.CreatePlaceholderModel(placeholder.Id, definition.ToPlaceholderData());

					foreach (var operation in affectedOperations)
					{
						placeholderApi.AddPlaceholderInstance(placeholder.Id, operation.RendererInstanceId.InstanceId, operation.Transformation.ToPlaceholderTransformation());
					}

					RendererAssetInteractionHelper.UpdateWorld(_instance);

					if (previouslyEditMode)
					{
						var selected = _assetMouseState.SelectedEntities.Single();

						placeholderApi.EnterPlaceholderEditMode(placeholder.Id, selected.InstanceId,
							ToolToPlaceholderEditKind(ActiveTool));
					}
				}
			}
		}

		private void OnTransformedEntityDeselected()
		{
			LeavePlaceholderEditMode();
			ClearTransformationPlaceholder();
		}

		/// <summary>
		/// Only sends the leave request; tool and placeholder state are untouched.
		/// </summary>
		private void LeavePlaceholderEditMode()
		{
			using (var apiScope = _instance.BeginApiScope())
			{
				if (apiScope.TryGetPlaceholderApi(out var placeholderApi))
				{
					placeholderApi.LeavePlaceholderEditMode();
				}
			}
		}

		/// <summary>
		/// Undoes the current transformation placeholder. With an uncommitted snapshot, a pending
		/// base is turned back into a customization preview, and otherwise the world is rolled
		/// back. A running drag is cancelled, and a base that never became pending is removed with
		/// the selection moved back to the original asset. AddOrUpdateTransformation nulls the
		/// snapshot, so committed edits skip the rollback.
		/// </summary>
		private void ClearTransformationPlaceholder()
		{
			void SendUpdate()
			{
				_eltadorView.SendDiffUpdate(_preTransformationWorldState, _materials.CreateSnapshot(),
					forceUpdate: false);
				_world.Set(_preTransformationWorldState);
				_preTransformationWorldState = null;
			}

			var baseOperation = _transformationBaseOperation;
			if (_preTransformationWorldState != null)
			{
				if (_transformationBaseOperation != null)
				{
					// A pending base here came from a customization preview, so it is turned back
					// into a preview instead of rolling the world back.
					var index = _pendingChanges.IndexOf(_transformationBaseOperation);
					if (index >= 0)
					{
						var previouslySelected =
							_assetMouseState.SelectedEntities.Contains(_transformationBaseOperation.RendererInstanceId);
						_preTransformationWorldState = null;
						_transformationBaseOperation = null;
						RendererInstanceId renderId;
						switch (_pendingChanges[index])
						{
							case RendererTransformOperation t:
								renderId = _assetPreviewController.ActivateAssetCustomisationPreviews(
									new[] { t.RendererInstanceId }, new[] { t.ParametricOptionsData })
									.First();
								_pendingChanges[index] = t with { RendererInstanceId = renderId };
								break;
							case PlacedAsset p:
								renderId = _assetPreviewController.ActivateAssetCustomisationPreviews(
										new[] { p.RendererInstanceId }, new[] { p.ParametricOptionsData })
									.First();
								_pendingChanges[index] = p with { RendererInstanceId = renderId };
								break;
							default:
								throw new InvalidOperationException();
						}

						// The new preview id replaces the placeholder in the selection only if the
						// placeholder was selected.
						if (previouslySelected)
						{
							_assetMouseState.SelectEntity(renderId);
						}
					}
					else
					{
						SendUpdate();
					}
				}
				else
				{
					SendUpdate();
				}
			}

			if (_isTransformationInProgress)
			{
				using (var apiScope = _instance.BeginApiScope())
				{
					if (!apiScope.TryGetPlaceholderApi(out var placeholderApi))
					{
						return;
					}

					// Uses the base captured before it may have been set to null above.
					placeholderApi.CancelCurrentPlaceholderTransformation(baseOperation.Transformation.ToFloatMat4());
				}
			}

			// A transformation base that was not committed yet is removed again
			if (_transformationBaseOperation != null &&
			    !_pendingChanges.Contains(_transformationBaseOperation))
			{
				var wasSelected =
					_assetMouseState.SelectedEntities.Contains(_transformationBaseOperation
						.RendererInstanceId);
				var transformationBaseOperation = _transformationBaseOperation;
				_transformationBaseOperation = null;

				RemovePlaceholderFromRenderer(transformationBaseOperation.RendererInstanceId);
				RendererAssetInteractionHelper.UpdateWorld(_instance);

				// Only restore selection => wasPlaceholder => renderer operation
				if (wasSelected && transformationBaseOperation is RendererTransformOperation tr &&
				    _eltadorView.Instances.TryGetValue(tr.EntityPath, out var instance))
				{
					_assetMouseState.SelectEntity(instance);
				}
			}

			OnTransformationEnded(); // only after unselecting; Renderer transformation assertion
			_transformationBaseOperation = null;
		}

		/// <summary>
		/// Switches tools if needed, then makes the selected asset the transformation base.
		/// Geometry gets a new placeholder; a placeholder uses the current base or the pending
		/// spatial operation with that id. It then selects the base and re-enters renderer edit
		/// mode with the tool's edit kind. Returns early when nothing is selected or an activation
		/// is already running.
		/// </summary>
		public void ActivateTransformationTool(AssetInteractionTool tool, RendererInstanceId? selectedAsset = null, AssetPlacementDefinition placementDefinition = null)
		{
			// Can finish current placement
			if (tool != ActiveTool)
			{
				SwitchTool(tool);
			}
			else if (selectedAsset == _transformationBaseOperation?.RendererInstanceId)
			{
				// Tool was already active 
				return;
			}

			if (selectedAsset == null || _isActivatingTransformationTool)
			{
				return;
			}

			// Set while selecting and clearing inside this method, so OnSelectedEntitiesChanged
			// and re-entrant calls do not tear the new base down.
			_isActivatingTransformationTool = true;
			try
			{
				if (selectedAsset != _transformationBaseOperation?.RendererInstanceId)
				{
					// A different target means the previous base's placeholder is undone first.
					ClearTransformationPlaceholder();
				}

				if (selectedAsset.Value.Type == SceneEntityType.GEOMETRY)
				{
					CreateTransformationPlaceholder(selectedAsset.Value, placementDefinition);
				}
				else
				{
					if (_transformationBaseOperation == null)
					{
						// Activate selection
						_transformationBaseOperation = PendingChanges
							.OfType<ISpatialOperation>().FirstOrDefault(op => op.RendererInstanceId == selectedAsset.Value);
					}

					if (_transformationBaseOperation == null)
					{
						// Unknown placeholder for unknown reasons?
						_logger.LogWarning($"Failed to activate {tool}: the target is an unrecognised placeholder.");
						return;
					}
				}

				_assetMouseState.SelectEntity(_transformationBaseOperation.RendererInstanceId);


				using (var scope = _instance.BeginApiScope())
				{
					if (scope.TryGetPlaceholderApi(out var placeholderApi))
					{
						placeholderApi.LeavePlaceholderEditMode();
						RendererAssetInteractionHelper.UpdateWorld(_instance);

						// Subscribed here and removed again in EndTransformationMode.
						_assetLibraryModeController.PlaceholderTransformationStatusChanged +=
							OnPlaceholderTransformationStatusChanged;
						placeholderApi.EnterPlaceholderEditMode(
							_transformationBaseOperation.RendererInstanceId.ModelId,
							_transformationBaseOperation.RendererInstanceId.InstanceId,
							ToolToPlaceholderEditKind(tool));
					}
				}
			}
			finally
			{
				_isActivatingTransformationTool = false;
			}
		}

		/// <summary>
		/// Throws when no base exists. BEGIN marks a drag as running. CANCEL refills the input
		/// fields from the base. END reads the placeholder's final matrix from the renderer,
		/// commits it to pending changes and refreshes the fields.
		/// </summary>
		private void OnPlaceholderTransformationStatusChanged(object sender,
			PlaceholderTransformationStatusChangedEventArgs e)
		{
			if (_transformationBaseOperation == null)
			{
				throw new InvalidOperationException("Transformation base operation does not exist.");
			}

			switch (e.Operation)
			{
				case PlaceholderTransformationOperationChange.BEGIN_TRANSFORMATION:
					OnTransformationStarted();
					break;
				case PlaceholderTransformationOperationChange.CANCEL_TRANSFORMATION:
					UpdateInputFields(_transformationBaseOperation.Transformation);
					OnTransformationEnded();
					break;
				case PlaceholderTransformationOperationChange.END_TRANSFORMATION:
					using (var scope = _instance.BeginApiScope())
					{
						if (scope.TryGetPlaceholderApi(out var placeholder))
						{
							var instanceId = e.RendererInstanceId;
							placeholder.GetPlaceholderTransformation(instanceId.ModelId, instanceId.InstanceId,
								out var transformationMatrix);
							AddOrUpdateTransformation(transformationMatrix);
							UpdateInputFields(transformationMatrix.ToDoubleMat4());
						}
					}

					OnTransformationEnded();
					break;
			}
		}

		/// <summary>
		/// Ignored while the fields are being filled from the renderer. Otherwise the renderer
		/// composes a matrix from the field values, the base operation records it, and the
		/// placeholder is moved by leaving and re-entering edit mode around the instance update.
		/// </summary>
		public void UpdateSelectedAssetTransformation(vec3 assetTranslation, vec3 assetRotation, vec3 assetScale)
		{
			if (_updatingTransformationFromRenderer)
			{
				return;
			}

			if (_transformationBaseOperation == null)
			{
				throw new InvalidOperationException("Transformation base operation does not exist.");
			}

			var instanceId = _transformationBaseOperation.RendererInstanceId;
			var newPlaceholderTransformMatrix = ComposeTransformationMatrix(assetTranslation, assetRotation, assetScale);

			// Throws when the base's placeholder model is unknown, before any pending change is
			// written.
			if (!_rendererAssetWorldState.TryGetPlaceholderModel(instanceId, out var placeholderModel))
			{
				throw new InvalidOperationException($"Placeholder for model id: {instanceId.ModelId}, instance id: {instanceId.InstanceId} not found.");
			}

			AddOrUpdateTransformation(newPlaceholderTransformMatrix);
			using (var scope = _instance.BeginApiScope())
			{
				if (scope.TryGetPlaceholderApi(out var placeholderApi))
				{
					// The model is pinned only for the duration of the instance update.
					placeholderModel.Pin();
					placeholderApi.LeavePlaceholderEditMode();
					var mat = newPlaceholderTransformMatrix.ToDoubleMat4();
					_rendererAssetWorldState.UpdatePlaceholderInstance(placeholderModel, instanceId.InstanceId, mat.ToPlaceholderTransformation());
					placeholderModel.Unpin();
				}

				RendererAssetInteractionHelper.UpdateWorld(_instance);
				placeholderApi.EnterPlaceholderEditMode(instanceId.ModelId, instanceId.InstanceId, ToolToPlaceholderEditKind(ActiveTool));
			}

			// Hover state is cleared and effects reapplied after the placeholder moves under the
			// pointer.
			_assetMouseState.ClearHoveredEntities();
			_assetMouseState.ReapplyVisualEffects();
		}

		/// <summary>
		/// Replaces the base in the pending list by index with a copy carrying the new matrix. A
		/// base that is not pending yet is cast to RendererTransformOperation and added. Either way
		/// the pre-transformation snapshot is dropped, so clearing the placeholder no longer rolls
		/// the world back.
		/// </summary>
		private void AddOrUpdateTransformation(mat4 transformation)
		{
			var doubleMat4 = transformation.ToDoubleMat4();
			var index = _pendingChanges.IndexOf(_transformationBaseOperation);
			if (index != -1)
			{
				ISpatialOperation newOperation;
				switch (_pendingChanges[index])
				{
					case RendererTransformOperation t:
						newOperation = t with { Transformation = doubleMat4 };
						break;
					case PlacedAsset p:
						newOperation = p with { Transformation = doubleMat4 };
						break;
					default:
						throw new NotImplementedException();
				}
				_transformationBaseOperation = newOperation;
				_pendingChanges[index] = _transformationBaseOperation;
			}
			else
			{
				var rendererTransformOperation = (RendererTransformOperation)_transformationBaseOperation;
				_transformationBaseOperation = rendererTransformOperation with { Transformation = doubleMat4 };
				_pendingChanges.Add(_transformationBaseOperation);
			}
			_preTransformationWorldState = null;
		}

		/// <summary>
		/// Leaves edit mode, stops listening for transformation status, and undoes the placeholder
		/// inside one API scope, ending with a world update.
		/// </summary>
		private void EndTransformationMode()
		{
			using (var apiScope = _instance.BeginApiScope())
			{
				if (apiScope.TryGetPlaceholderApi(out var placeholderApi))
				{
					placeholderApi.LeavePlaceholderEditMode();
				}

				_assetLibraryModeController.PlaceholderTransformationStatusChanged -=
					OnPlaceholderTransformationStatusChanged;

				ClearTransformationPlaceholder();
				RendererAssetInteractionHelper.UpdateWorld(_instance);
			}
		}

		/// <summary>
		/// The renderer splits the matrix into translation, rotation and scale; only the x
		/// component of scale is kept, as a single uniform value.
		/// </summary>
		private void UpdateTransformation(dmat4 transformation)
		{
			using (var scope = _instance.BeginApiScope())
			{
				if (scope.TryGetInteractionApi(out var interactionApi))
				{
					interactionApi.DecomposeTransformationMatrix(transformation.ToFloatMat4(), out var assetTranslation, out var assetRotation, out var assetScale);
					AssetTranslation = assetTranslation;
					AssetRotation = assetRotation;
					AssetScale = assetScale.x;
				}
			}
		}

		/// <summary>
		/// Throws InvalidOperationException when no interaction API is available, rather than
		/// returning a default matrix.
		/// </summary>
		public mat4 ComposeTransformationMatrix(vec3 translation, vec3 rotation, vec3 scale)
		{
			using (var scope = _instance.BeginApiScope())
			{
				if (scope.TryGetInteractionApi(out var interactionApi))
				{
					interactionApi.ComposeTransformationMatrix(translation, rotation, scale, out var transformation);
					return transformation;
				}

				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Resets the fields to identity values; the guard flag keeps the resulting handler calls
		/// from being applied to the selected asset.
		/// </summary>
		public void SetNumericInputFieldsDefaultValues()
		{
			AssetTranslation = new vec3(0, 0, 0);
			AssetRotation = new vec3(0, 0, 0);
			AssetScale = 1f;

			_updatingTransformationFromRenderer = true;
			try
			{
				InputFieldsUpdated?.Invoke(this, EventArgs.Empty);
			}
			finally
			{
				_updatingTransformationFromRenderer = false;
			}
		}
		#endregion

		/// <summary>
		/// Maps the three transform tools to renderer edit kinds; any other tool throws
		/// ArgumentException.
		/// </summary>
		private static PlaceholderEditKind ToolToPlaceholderEditKind(AssetInteractionTool tool)
		{
			return tool switch
			{
				AssetInteractionTool.Rotation => PlaceholderEditKind.ROTATION,
				AssetInteractionTool.Scale => PlaceholderEditKind.SCALE,
				AssetInteractionTool.Translation => PlaceholderEditKind.TRANSLATION,
				_ => throw new ArgumentException(nameof(tool))
			};
		}

		/// <summary>
		/// Defers HasPendingChanges handling while alive. Creating it marks the controller as
		/// inside a scope, and disposing it clears the mark and replays one Reset so bindings catch
		/// up once.
		/// </summary>
		private class PendingChangesScope : Disposable
		{
			private readonly RendererAssetInteractionController _rendererAssetInteractionController;

			public PendingChangesScope(RendererAssetInteractionController rendererAssetInteractionController)
			{
				_rendererAssetInteractionController = rendererAssetInteractionController;
				_rendererAssetInteractionController._pendingChangesScope = this;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					_rendererAssetInteractionController._pendingChangesScope = null;
					// Synchronise handlers to changes
					_rendererAssetInteractionController.OnPendingChangesChanged(this,
						new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
				}
			}
		}
	}
}
