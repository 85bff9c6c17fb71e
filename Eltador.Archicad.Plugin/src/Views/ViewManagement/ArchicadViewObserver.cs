using Eltador.Archicad.ArchicadApi;
using Eltador.Marshaling;

namespace Eltador.Archicad.Plugin.Views.ViewManagement;

public class ArchicadViewObserver : IArchicadViewObserver
{
    /// <summary>
    /// Sums every enum value into one mask. This holds only while each value is a distinct single
    /// bit.
    /// </summary>
    private static readonly API_NotifyViewEventID AllViewEvents = (API_NotifyViewEventID)Enum
        .GetValues(typeof(API_NotifyViewEventID))
        .Cast<int>()
        .Sum();

    private readonly ILogger _logger;
    private readonly IHostApi _hostApi;
    /// <summary>
    /// Held in a field so the delegate passed to native code stays alive for as long as this object
    /// does.
    /// </summary>
    private readonly HostApi.ViewEventHandlerMethod _viewEventHandler;

    public event EventHandler<ViewEventArgs>? ViewEvent;

    public ArchicadViewObserver(IHostApi hostApi, ILogger logger)
    {
        _hostApi = hostApi;
        _logger = logger;

        _viewEventHandler = OnViewEvent;

        RegisterEventHandler(_viewEventHandler);
    }

    /// <summary>
    /// The finalizer unregisters the handler for every map by passing null.
    /// </summary>
    ~ArchicadViewObserver()
    {
        RegisterEventHandler(null);
    }

    private void RegisterEventHandler(HostApi.ViewEventHandlerMethod? handler)
    {
        // The registered event handler is a callback. Archicad will try to call it regularly
        // and supply a different map id to observe every call:
        // APINavimap_LayoutBookID,
        // APINavimap_UsedViewModelID,
        // APINavimap_FolderBasedControlBarViewID
        // It will also fire duplicate events, if response to the event happens to enough overlap
        // with the first invocation:
        // "...the TeamworkPopup will be attached to the View Map and Layout Book Map, so it may
        // came events twice at some actions, like select or delete Viewpoint or Layout view."

        foreach (API_NavigatorMapID map in Enum.GetValues(typeof(API_NavigatorMapID)).Cast<API_NavigatorMapID>())
        {
            // The call sets/unsets the event handler per map id.
            // All result codes map to an error, which is only logged.
            _hostApi.ACWAPI_Notify_CatchViewEvent(AllViewEvents, map, handler);
        }
    }

    /// <summary>
    /// Runs as a host callback, so exceptions are never allowed to escape. Any subscriber failure
    /// is logged and reported to the host as an error code.
    /// </summary>
    private HostApiErrCode OnViewEvent(in API_NotifyViewEventType viewEvent)
    {
        _logger.LogDebug($"ViewEvent: {viewEvent.NotifId} - {viewEvent.MapId} - {viewEvent.ItemGuid}");

        try
        {
            // Subscribers can be called twice for one action, because the host may deliver
            // duplicate events.
            ViewEvent?.Invoke(this, new ViewEventArgs(viewEvent));
            return HostApiErrCode.NoError;
        }
        catch (Exception e)
        {
            _logger.LogException(e);
            return HostApiErrCode.APIERR_GENERAL;
        }
    }

    public class ViewEventArgs : EventArgs
    {
        public ViewEventArgs(API_NotifyViewEventType viewEvent)
        {
            ViewEvent = viewEvent;
        }

        public API_NotifyViewEventType ViewEvent { get; }
    }
}
