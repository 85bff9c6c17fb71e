using System;
using System.ComponentModel;
using System.Windows;
using Eltador.Gui.Licensing;
using Eltador.RendererApi;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// The window the renderer runs in (plainest form). It lives as long as the renderer: it
    /// closes when the renderer stops, and closing it stops the renderer. Its content needs a
    /// licence, so <see cref="WindowLicense"/> covers it while the licence allows none.
    /// </summary>
    [LicenseRequired]
    public class RendererWindowHost : Window
    {
        private readonly IEltadorInstance _instance;

        public RendererWindowHost(IEltadorInstance instance)
        {
            _instance = instance;
            Title = "Eltador";
            Width = 1280;
            Height = 720;
            _instance.EltadorStopped += Instance_EltadorStopped;
        }

        private void Instance_EltadorStopped(object sender, EventArgs e)
        {
            // Raised on the renderer's thread; the window belongs to the host thread.
            Dispatcher.BeginInvoke(Close);
        }

        protected override void OnClosed(EventArgs e)
        {
            _instance.EltadorStopped -= Instance_EltadorStopped;
            if (_instance.IsRunning)
            {
                _instance.Stop();
            }

            base.OnClosed(e);
        }
    }
}
