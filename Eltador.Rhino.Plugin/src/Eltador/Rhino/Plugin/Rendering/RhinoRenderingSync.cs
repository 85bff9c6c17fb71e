/*
 * Lets the renderer start a live link to Rhino's active document and stop it again.
 * ExportAndStartLiveSyncAsync builds a synchronized viewport and a rendering session on the
 * dispatcher and initializes the session there, which records it in the shared rendering state.
 * StopAllLiveSyncAsync finds the session only through that state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Rhino.Plugin.Documents;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>
	/// Starts the renderer on request and, when the renderer asks for it, exports the active document
	/// into its live viewport and keeps it in sync.
	/// </summary>
	public class RhinoRenderingSync : ICadRenderingSync
	{
		private readonly ICadDispatcher _dispatcher;
		private readonly RhinoDocuments _documents;
		private readonly CurrentRenderingStateProvider _stateProvider;
		private readonly Func<RhinoDocument, TableEventExportSession> _createExportSession;
		private readonly ILogger _logger;

		public RhinoRenderingSync(
			ICadDispatcher dispatcher,
			RhinoDocuments documents,
			CurrentRenderingStateProvider stateProvider,
			Func<RhinoDocument, TableEventExportSession> createExportSession,
			ILogger logger)
		{
			_dispatcher = dispatcher;
			_documents = documents;
			_stateProvider = stateProvider;
			_createExportSession = createExportSession;
			_logger = logger;
		}

		public event EventHandler<AsyncEventArgs> StartRendererRequested;

		public event EventHandler<AsyncEventArgs> OpenDocumentPanelRequested;

		public async Task RequestStartRendererAsync()
		{
			await StartRendererRequested.InvokeAsync(this, new AsyncEventArgs());
		}

		public async Task<ICadRenderingSession> ExportAndStartLiveSyncAsync(ILiveViewport viewport, CancellationToken cancellationToken)
		{
			return await _dispatcher.InvokeAsync(() =>
			{
				// Cancellation is checked once, before any work starts; after that the export runs
				// to the end.
				cancellationToken.ThrowIfCancellationRequested();
				// With no active document, the start fails with InvalidOperationException. The
				// cast assumes the active document is a RhinoDocument.
				var document = (RhinoDocument)_documents.ActiveDocument
				               ?? throw new InvalidOperationException("No active document.");
				document.VerifyAccess();
				_logger.LogInformation($"Start live sync of {document.Name}");
				// Each start wraps the renderer's viewport with its own new event queue.
				var liveViewport = new SynchronizedLiveViewport(viewport, new SynchronizedEventQueue());
				var session = new RhinoRenderingSession(
					_createExportSession(document), liveViewport, _stateProvider, _dispatcher, _createExportSession);
				session.Initialize();
				return (ICadRenderingSession)session;
			});
		}

		public Task PreselectViewForNextStartAsync(ICadView view) => Task.CompletedTask;

		public Task SetGraphicsOverrideStateAsync(bool isEnabled) => Task.CompletedTask;

		public async Task StopAllLiveSyncAsync()
		{
			// Only the one session recorded in the state is stopped; when none is running, this
			// does nothing.
			var session = _stateProvider.CurrentState.Session;
			if (session != null)
			{
				await session.StopLiveSyncAsync();
			}
		}
	}
}
