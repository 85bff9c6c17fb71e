using System;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Interface for application events.
    /// </summary>
    /// 
    /// <remarks>
    /// As a rule of thumb, an event should be part of this interface if:
    /// A) The event is not available outside of a SollaVex worksession.
    /// B) The event requires Sollavex' worksession to be ongoing when being fired 
    /// (i.e. while loading a document)
    /// </remarks>
    public interface IWrappedApplicationEvents
    {
        /// <summary>
        /// Called after app shutdown.
        /// </summary>
        /// 
        /// <remarks>
        /// Use this method for the final operations related to app shutdown.
        /// </remarks>
        event EventHandler ApplicationShutdown;

        /// <summary>
        /// Event is called after updating pending.
        /// </summary>
        /// 
        /// <remarks>
        /// Use this event to update native data.
        /// </remarks>
        event EventHandler AfterPendingUpdate;

        /// <summary>
        /// Undocumented event, raised through the application delegate container.
        /// </summary>
        event EventHandler Edit;

        /// <summary>
        /// Raised when a synchronization with a worksharing server has finished. This does
        /// not apply to local synchronization.
        /// </summary>
        event EventHandler WorksharingRefreshed;
    }
}
