/*
 * Return value of IPluginApi.ShouldPauseLiveSync; Running is the zero default.
 */
namespace MaterialConversion {
    public enum LiveSyncPauseState {
        Running,
        Paused,
        Pending
    }
}
