/*
 * Runs one live link between a Rhino document and the renderer's viewport. Initialize does a full
 * export and pushes the world and camera. Only then does it subscribe to the export session's diff
 * events, so every later diff applies on top of a complete world. On each change the shared
 * rendering state in the state provider is replaced with a modified copy, and it names this
 * session as running until StopLiveSyncAsync clears it. Renderer requests run on the dispatcher,
 * and every export variant resends the session document's whole world.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Rhino.Plugin.Assets;
using Eltador.Rhino.Plugin.Materials;
using GlmSharp;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>
	/// The live link of one document to the renderer: the export session's diffs go to the live viewport
	/// (world diffs while live updates are enabled, the camera while camera sync is on), and asset
	/// operations from the renderer are applied to the document.
	/// </summary>
	public class RhinoRenderingSession : ICadRenderingSession
	{
		private readonly TableEventExportSession _exportSession;
		private readonly ISynchronizedLiveViewport _liveViewport;
		private readonly CurrentRenderingStateProvider _stateProvider;
		private readonly ICadDispatcher _dispatcher;
		private readonly Func<Documents.RhinoDocument, TableEventExportSession> _createExportSession;

		public RhinoRenderingSession(
			TableEventExportSession exportSession,
			ISynchronizedLiveViewport liveViewport,
			CurrentRenderingStateProvider stateProvider,
			ICadDispatcher dispatcher,
			Func<Documents.RhinoDocument, TableEventExportSession> createExportSession)
		{
			_exportSession = exportSession;
			_liveViewport = liveViewport;
			_stateProvider = stateProvider;
			_dispatcher = dispatcher;
			_createExportSession = createExportSession;
		}

		public Documents.RhinoDocument Document => _exportSession.Document;

		/// <summary>
		/// Exports the whole document and starts following it; must run on Rhino's thread.
		/// </summary>
		public void Initialize()
		{
			// The progress object is disposed before the world is sent, closing the export phase
			// ahead of SetWorld.
			using (var progress = _liveViewport.StartExport())
			{
				_exportSession.Initialize(progress);
			}

			var content = _exportSession.ViewContent;
			_liveViewport.SetWorld(content.World);
			// A document without a camera leaves the viewport's current camera in place.
			if (content.Camera != null)
			{
				_liveViewport.SetCamera(content.Camera);
			}

			_liveViewport.FinishExport();

			// Subscribing after FinishExport keeps diffs from reaching the viewport before the
			// initial world does.
			_exportSession.ExportedWorldDiffUpdate += (_, world) =>
			{
				// The flag is read for each diff, so while live updates are off, world diffs are
				// dropped rather than held back.
				if (_stateProvider.CurrentState.AreLiveUpdatesEnabled)
				{
					_liveViewport.SetWorld(new FlatWorldHandle(world, _exportSession.FlatWorldContext));
				}
			};
			_exportSession.CameraDiffUpdate += (_, camera) =>
			{
				if (_stateProvider.CurrentState.IsCameraSyncEnabled && camera != null)
				{
					_liveViewport.SetCamera(camera);
				}
			};
			_exportSession.SunPositionDiffUpdate += (_, sun) =>
			{
				if (sun != null)
				{
					_liveViewport.SetSunPosition(sun);
				}
			};
			// Any plane that is not an ExplicitSectionPlane becomes null before the conversion to
			// GlobalSectionPlanes.
			_exportSession.SectionPlaneDiffUpdate += (_, plane) =>
				_liveViewport.SetGlobalSectionPlanes((GlobalSectionPlanes)((plane as ExplicitSectionPlane)?.SectionPlane));

			// Publishing the session last means the state names it as running only after the
			// export and the subscriptions are in place.
			_stateProvider.CurrentState = _stateProvider.CurrentState with
			{
				IsRunning = true,
				Session = this,
				LiveViewport = _liveViewport,
				RenderedDocument = Document,
			};
		}

		/// <summary>
		/// Sends the active document again in full (the start command while the renderer runs).
		/// </summary>
		public Task ExecuteFullExportOnActiveDocumentAsync() => _dispatcher.InvokeAsync(() =>
		{
			// Resends the export session's current world only; the camera is not sent again.
			var content = _exportSession.ViewContent;
			using (_liveViewport.StartExport())
			{
				_liveViewport.SetWorld(content.World);
			}

			_liveViewport.FinishExport();
		});

		public Task StopLiveSyncAsync() => _dispatcher.InvokeAsync(() =>
		{
			_exportSession.Dispose();
			_stateProvider.CurrentState = _stateProvider.CurrentState with
			{
				IsRunning = false, Session = null, LiveViewport = null, RenderedDocument = null,
			};
		});

		/// <summary>
		/// The viewport, document and view arguments are ignored; every export resends this
		/// session's document.
		/// </summary>
		public Task ExportViewportAsync() => ExecuteFullExportOnActiveDocumentAsync();

		public Task ExportDocumentAsync(ICadDocument document) => ExecuteFullExportOnActiveDocumentAsync();

		public Task ExportViewAsync(ICadView view) => ExecuteFullExportOnActiveDocumentAsync();

		public Task SetReportedViewAsync(ICadView view) => Task.CompletedTask;

		public Task SetCaptureStateAsync(CaptureState captureState) => _dispatcher.InvokeAsync(() =>
		{
			_stateProvider.CurrentState = _stateProvider.CurrentState with { IsCapturing = captureState.IsCapturing };
		});

		public Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction) => _dispatcher.InvokeAsync(() =>
		{
			// Any restriction other than None marks live updates as enforced.
			_stateProvider.CurrentState = _stateProvider.CurrentState with { AreLiveUpdatesEnforced = liveUpdatesRestriction != LiveUpdatesRestriction.None };
		});

		public Task OverwriteMaterialAsync(ICadMaterial material, Material data) => _dispatcher.InvokeAsync(() =>
		{
			// The material is replaced in the export session first. Then the whole world is
			// resent, not a diff.
			_exportSession.ReplaceMaterial((IRhinoMaterial)material, data);
			_liveViewport.SetWorld(_exportSession.ViewContent.World);
		});

		/// <summary>
		/// Applies the asset operations to the document in one undo step; each operation's errors end up
		/// in its result.
		/// </summary>
		public Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int> progress, params ICadAssetOperation[] operations)
			=> _dispatcher.InvokeAsync(() =>
			{
				var doc = Document.Document;
				// The tree path context is static shared state, so it is set to this session's
				// flat world context before any operation is validated or added.
				AssetOperationTreePaths.Context = _exportSession.FlatWorldContext;
				var modificator = new AssetModificator(doc, progress);
				// The undo record is closed in the finally block, so a validation that throws
				// still ends it. The exception then leaves this method, and no results are built.
				uint undoRecord = doc.BeginUndoRecord("Eltador assets");
				System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Exception>> errors;
				try
				{
					modificator.ValidateTransformations(operations);
					modificator.AddOperations(operations);
					errors = modificator.Execute();
				}
				finally
				{
					doc.EndUndoRecord(undoRecord);
				}

				var results = new AssetOperationResult[operations.Length];
				// Errors are keyed by operation index. For three operations with errors {1: [e]},
				// the results are Success, Exception(e), Success. Two errors at one index are
				// wrapped in an AggregateException.
				for (int i = 0; i < operations.Length; i++)
				{
					results[i] = errors.TryGetValue(i, out var list)
						? AssetOperationResult.Exception(list.Count == 1 ? list[0] : new AggregateException(list))
						: AssetOperationResult.Success;
				}

				return results;
			});

		public Task<IBimElement[]> GetAllBimElementsAsync() => Task.FromResult(Array.Empty<IBimElement>());
	}
}
