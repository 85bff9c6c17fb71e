/*
 * Subscribes to all Archicad project notifications at construction. It turns each one into a debug
 * log line and a ProjectEventTriggered event that carries the raw id and parameter. The handler
 * always reports success back to Archicad.
 */
using System;
using System.Linq;
using System.Text;
using Eltador.Archicad.ArchicadApi;
using Eltador.Logging;

namespace Eltador.Archicad.Plugin;

public class ArchicadProjectObserver : IArchicadProjectObserver
{
  /// <summary>
  /// All bits are set by casting -1, so the mask matches every event kind.
  /// </summary>
  private const API_NotifyEventID AllProjectEvents = unchecked((API_NotifyEventID)(-1));

  public event EventHandler<ProjectEventArgs> ProjectEventTriggered;

  private readonly IHostApi _hostApi;
  private readonly ILogger _logger;
  /// <summary>
  /// Held in a field so the delegate given to native code stays alive as long as this observer
  /// does.
  /// </summary>
  private readonly HostApi.ProjectEventHandlerMethod _projectEventHandler;

  public ArchicadProjectObserver(IHostApi hostApi, ILogger logger)
  {
    _hostApi = hostApi;
    _logger = logger;

    _projectEventHandler = OnProjectEvent;
    RegisterCallback();
  }

  private void RegisterCallback()
  {
    _hostApi.ACWAPI_Notify_CatchProjectEvent(AllProjectEvents, _projectEventHandler);
  }

  private HostApiErrCode OnProjectEvent(API_NotifyEventID notifId, int param)
  {
    StringBuilder notification = new StringBuilder();
    notification.Append($"Project event: 0x{notifId:X} (param: {param}), Flags: ");
    // Lists each enum member whose bits are all set in the id; any zero-valued member always
    // matches HasFlag.
    foreach (API_NotifyEventID flag in Enum.GetValues(typeof(API_NotifyEventID)).Cast<API_NotifyEventID>())
    {
      if (notifId.HasFlag(flag))
      {
        notification.Append($"{flag}, ");
      }
    }
    _logger.LogDebug(notification.ToString());
    ProjectEventTriggered?.Invoke(this, new ProjectEventArgs(notifId, param));
    return HostApiErrCode.NONE;
  }
}

public class ProjectEventArgs : EventArgs
{
  public ProjectEventArgs(API_NotifyEventID notifId, int param)
  {
    NotifId = notifId;
    Param = param;
  }

  public API_NotifyEventID NotifId { get; }

  public int Param { get; }
}
