/*
 * Subscribes one handler to every view notification on every navigator map at construction and
 * raises each notification as the ViewEvent event. The handler delegate is stored in a field, and
 * the finalizer re-registers null for every map. Exceptions thrown by subscribers are logged and
 * reported back as a general error code.
 */
using Eltador.Archicad.ArchicadApi;

using System;
using System.Linq;

namespace Eltador.Archicad.Plugin.ViewManagement
{
	public class ArchicadViewObserver : IArchicadViewObserver
	{
		public ArchicadViewObserver(IHostApi hostApi, ILogger logger)
		{
			_hostApi = hostApi;
			_logger = logger;
			// Keeps this exact delegate instance referenced for as long as the observer lives.
			_viewEventHandler = OnViewEvent;
			RegisterEventHandler(_viewEventHandler);
		}

		~ArchicadViewObserver() => RegisterEventHandler(null);

		public class ViewEventArgs : EventArgs
		{
			public ViewEventArgs(API_NotifyViewEventType viewEvent)
			{
				ViewEvent = viewEvent;
			}

			public API_NotifyViewEventType ViewEvent { get; }
		}

		/// <inheritdoc />
		public event EventHandler<ViewEventArgs> ViewEvent;

		private void RegisterEventHandler(
			HostApi.ViewEventHandlerMethod handler)
		{
			// The same all-events mask and handler are registered once per map value.
			foreach (var map in Enum.GetValues(typeof(API_NavigatorMapID)).Cast<API_NavigatorMapID>())
			{
				_hostApi.ACWAPI_Notify_CatchViewEvent(AllViewEvents, map, handler);
			}
		}

		private HostApiErrCode OnViewEvent(
			ref API_NotifyViewEventType viewEvent)
		{
			// Logged before dispatch, so the notification is recorded even if a subscriber throws.
			_logger.LogDebug($"ViewEvent: {viewEvent.NotifId} - {viewEvent.MapId} - {viewEvent.ItemGuid}");

			try
			{
				// With no subscribers nothing is invoked and NoError is still returned.
				ViewEvent?.Invoke(this, new ViewEventArgs(viewEvent));
				return HostApiErrCode.NoError;
			}
			catch (Exception e)
			{
				_logger.LogException(e);
				return HostApiErrCode.GeneralError;
			}
		}

		#region Config Values

		// Everything that we care about. Events are just a bitmask, sadly.
		// This is the only subscription model that Archicad has.
		private static readonly API_NotifyViewEventID AllViewEvents =
			(API_NotifyViewEventID) Enum.GetValues(typeof(API_NotifyViewEventID)).Cast<int>().Sum();

		#endregion Config Values
	#region Dependencies

		private readonly ILogger _logger;
		private readonly IHostApi _hostApi;
		private readonly HostApi.ViewEventHandlerMethod _viewEventHandler;

	#endregion Dependencies
	}
}
