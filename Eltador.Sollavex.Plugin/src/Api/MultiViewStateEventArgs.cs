using System;
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// The multi-view state of the host and the id of its active view pane.
    /// </summary>
    public class MultiViewStateEventArgs : EventArgs
    {
        public MultiViewStateEventArgs(MultiViewState multiViewState, int activeViewPaneId)
        {
            MultiViewState = multiViewState;
            ActiveViewPaneId = activeViewPaneId;
        }

        public MultiViewState MultiViewState { get; }

        public int ActiveViewPaneId { get; }
    }
}
