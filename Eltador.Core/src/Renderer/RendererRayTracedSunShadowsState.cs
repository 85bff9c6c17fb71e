/*
 * Reports whether ray-traced sun shadows are available, starting as true. When the renderer
 * reports any status other than ON, the flag becomes false, both the shadow denoiser and the
 * ray-traced sun shadow settings are switched off and the general settings are saved, which
 * repeats for every such report. A renderer stop sets the flag back to true; the stop handler is
 * attached as a weak event handler and the status handler as a normal one.
 */
using System;
using Eltador.EltadorSettings;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public class RendererRayTracedSunShadowsState : ObservableObject, IRendererRayTracedSunShadowsState
    {
        private bool _isAvailable = true;
        private readonly ISettingsDataProvider _settingsDataProvider;

        public bool IsAvailable
        {
            get { return _isAvailable; }
            private set { SetProperty(ref _isAvailable, value); }
        }


        public RendererRayTracedSunShadowsState(IEltadorInstance instance, ISettingsDataProvider settingsDataProvider)
        {
            _settingsDataProvider = settingsDataProvider;
            instance.OnRayTracedSunShadowsStatusChanged += OnRayTracedSunShadowsStatusChanged;
            instance.AddStoppedWeakEventHandler(EltadorInstance_OnEltadorStopped);
        }

        private void OnRayTracedSunShadowsStatusChanged(object sender, RayTracedSunShadowsStatusChangeEventArgs e)
        {
            IsAvailable = e.StatusChange == RayTracedSunShadowStatusChange.ON;

            // This is a bit late because the default would be toggled on the default value of second startup.
            // We do it anyway to show the correct value in the options.
            if (!IsAvailable)
            {
                _settingsDataProvider.CurrentSettingsData.SetValue<Setting.UseNvidiaShadowDenoiser, bool>(false);
                _settingsDataProvider.CurrentSettingsData.SetValue<Setting.UseRaytracedSunShadows, bool>(false);
                _settingsDataProvider.SaveGeneralSettings();
            }
        }

        private void EltadorInstance_OnEltadorStopped(object sender, EventArgs e)
        {
            IsAvailable = true;
        }
    }
}
