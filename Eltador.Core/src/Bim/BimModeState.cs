using System;
using System.ComponentModel;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.Bim
{
    /// <summary>
    /// The BIM mode: the renderer's selection mode is on, so a picked element shows its BIM data.
    /// The mode ends when the renderer stops.
    /// </summary>
    public class BimModeState : BaseApplicationModeState
    {
        private readonly IEltadorInstance _instance;

        public override GuiMode GuiMode => GuiMode.Bim;

        public BimModeState(IEltadorInstance instance, IRendererActiveDocumentObserver rendererActiveDocumentObserver)
            : base(rendererActiveDocumentObserver)
        {
            _instance = instance;

            // Weak handlers keep these sources from holding this state alive.
            _instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped);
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

        protected override bool OnTryEnable()
        {
            return TrySetSelectionModeEnabled(true);
        }

        protected override bool OnTryDisable()
        {
            return TrySetSelectionModeEnabled(false);
        }

        private bool TrySetSelectionModeEnabled(bool enabled)
        {
            using (var apiScope = _instance.BeginApiScope())
            {
                return apiScope.TryGetSelectionApi(out var selectionApi)
                       && selectionApi.SetSelectionModeEnabled(enabled) != EltadorResult.GENERIC_ERROR;
            }
        }
    }
}
