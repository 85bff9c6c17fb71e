namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public enum LiveSyncPauseReason
    {
        /// <summary>
        /// None is 0 and the default; the others only occur during multi-view.
        /// </summary>
        None,                // LiveSync active
        In2DView,            // Inactive due to 2D view during multi-view operation
        NotInUnifiedView     // Inactive due to not in unified view during multi-view operation
    }
}
