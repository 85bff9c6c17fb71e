using System;
using System.ComponentModel;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.SiteContext
{
    /// <summary>
    /// Site context mode. While it is enabled the visualizer keeps the terrain split into
    /// triangles that can be picked; the mode ends when the renderer stops.
    /// </summary>
    public class SiteContextModeState : BaseApplicationModeState
    {
        public override GuiMode GuiMode => GuiMode.SiteContext;

        public SiteContextModeState(IEltadorInstance instance, IRendererActiveDocumentObserver rendererActiveDocumentObserver)
            : base(rendererActiveDocumentObserver)
        {
            instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped);
            // An empty name listens to every property of the observer.
            PropertyChangedEventManager.AddHandler(rendererActiveDocumentObserver, RendererActiveDocumentObserver_OnPropertyChanged, string.Empty);
        }

        private void EltadorInstance_OnStopped(object sender, EventArgs e)
        {
            ResetState();
        }

        private void RendererActiveDocumentObserver_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }
    }
}
