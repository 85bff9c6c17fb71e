/*
 * Lifecycle phases from Initial through Stopped, plus Failed; Initial is the zero default.
 */
namespace MaterialConversion {
    public enum PhaseKind {
        Initial,
        Loading,
        Ready,
        Rendering,
        Paused,
        Stopping,
        Stopped,
        Failed
    }
}
