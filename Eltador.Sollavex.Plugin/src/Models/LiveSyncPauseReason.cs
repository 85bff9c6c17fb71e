namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// Describes the reason why LiveSync is paused
    /// </summary>
    public enum LiveSyncPauseReason
    {
        /// <summary>
        /// None means LiveSync is not paused; the other values give the reason.
        /// </summary>
        None = 0,
        In2DView = 1,
        NotInUnifiedView = 2
    }
}
