using Eltador.Archicad.ArchicadApi;

using System;
using System.Diagnostics.CodeAnalysis;

using ArchicadInternalException = Eltador.Archicad.Plugin.Exceptions.ArchicadInternalException;

namespace Eltador.Archicad.Plugin.ViewManagement
{
	/// <summary>
	/// Preserving the view state of the application.
	/// </summary>
	[SuppressMessage("CodeQuality", "IDE0079:Remove unncessary suppression", Justification = "Depending on version of VS, the warning about required local function may or may not be present.")]
	public class ViewStatePreserver : IViewStatePreserver
	{
		/// <summary>
		/// Every scope uses this same name for its temporary view, and each snapshot is later found
		/// again by its guid.
		/// </summary>
		private const string SnapshotViewName = "Eltador_OriginalView";

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewStatePreserver"/> class.
		/// </summary>
		public ViewStatePreserver(
			IArchicadViewItemManager viewManager,
			IHostApi hostApi,
			ILogger logger)
		{
			_viewManager = viewManager;
			_hostApi = hostApi;
			_logger = logger;
		}

		/// <summary>
		/// Preserves the view state until disposed.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Generally speaking the best practice is to create both the scope and
		/// a nested using statement to avoid the need to hold onto the disposable
		/// until one of the callbacks is done executing. If that is not sufficient, 
		/// please use try-finally to release the disposable at the end of asynchronous
		/// processes to restore the view state. In the event that neither is 
		/// possible in a given context (even though that would seem surprising), 
		/// it is possible to use reference counted disposable.
		/// </para>
		/// </remarks>
		public IDisposable BeginViewportPreservationScope()
		{
			try
			{
				// Save the view
				var hostApiErrCode = _hostApi.ACWAPI_Environment_Get3DProjectionSets(
					out var projectionInfoParams);

				// Without valid projection data there is nothing to snapshot, so no view item is
				// created.
				if (hostApiErrCode != HostApiErrCode.NoError)
				{
					throw new ArchicadInternalException(hostApiErrCode, "ACWAPI_Environment_Get3DProjectionSets");
				}

				// Saving current view in a place so that we can restore it to a user view
				var originalViewItem = _viewManager.CreateViewItem(
					SnapshotViewName,
					projectionInfoParams,
					default);

				// Only the snapshot's guid is kept; it is used to restore the view and then to
				// delete the snapshot on dispose.
				return new RestoreViewportDisposable(
					_hostApi,
					_viewManager,
					_logger,
					originalViewItem.guid);
			}
			catch (InvalidOperationException e)
			{
				_logger.LogException(e);

				// A null result means nothing was preserved, so callers must tolerate null in a
				// using statement.
				return null;
			}
		}

		// Must not be a local function!
		private class RestoreViewportDisposable : IDisposable
		{
			private readonly IHostApi _hostApi;
			private readonly IArchicadViewItemManager _viewManager;
			private readonly ILogger _logger;
			private readonly Guid _restoreViewId;

			public RestoreViewportDisposable(
				IHostApi hostApi,
				IArchicadViewItemManager viewManager,
				ILogger logger,
				Guid restoreViewId)
			{
				_hostApi = hostApi;
				_viewManager = viewManager;
				_logger = logger;
				_restoreViewId = restoreViewId;
			}

			/// <inheritdoc />
			public void Dispose()
			{
				// Restore original view but make sure to always allow
				// it to move forward even if something fails.
				// Note that this makes heavy use of the observing nature
				// of the rest of the plugin.
				_hostApi.ACWAPI_Automate_GoToView(_restoreViewId);

				// A failed deletion only leaves the snapshot behind; it is logged so that Dispose
				// still completes.
				try
				{
					_viewManager.DeleteViewItem(_restoreViewId);
				}
				catch (InvalidOperationException e)
				{
					_logger.LogException(e, "Couldn't delete view snapshot.");
				}
			}
		}
	#region Dependencies

		private readonly IArchicadViewItemManager _viewManager;
		private readonly IHostApi _hostApi;
		private readonly ILogger _logger;

	#endregion Dependencies
	}
}
