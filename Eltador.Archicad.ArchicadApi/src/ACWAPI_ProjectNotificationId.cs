namespace Eltador.Archicad.ArchicadApi;

/// <summary>
/// Project notifications that the add-on raises beside the host's own <see cref="API_NotifyEventID"/> bits.
/// </summary>
public static class ACWAPI_ProjectNotificationId
{
    /// <summary>
    /// The host's preferences changed; the add-on sends it once its menus can be set up.
    /// </summary>
    public const API_NotifyEventID API_PrefsChangedNotification = (API_NotifyEventID)0x80000000;
}
