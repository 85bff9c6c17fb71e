using System;
using Eltador.EltadorSettings;
using Eltador.RendererApi;

namespace Eltador
{
    /// <summary>
    /// Whether the renderer shows its mini map (<see cref="RendererSettings.MiniMap"/>); the value
    /// is sent again each time the renderer starts.
    /// </summary>
    public class MiniMapState : ObservableObject
    {
        private readonly RendererSettingsSetter _rendererSettingsSetter;
        private bool _isEnabled;

        public MiniMapState(IEltadorInstance eltadorInstance, RendererSettingsSetter rendererSettingsSetter)
        {
            _rendererSettingsSetter = rendererSettingsSetter;
            eltadorInstance.EltadorStarted += (_, __) => _rendererSettingsSetter.Set(RendererSettings.MiniMap, _isEnabled);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (SetProperty(ref _isEnabled, value))
                {
                    _rendererSettingsSetter.Set(RendererSettings.MiniMap, value);
                }
            }
        }
    }
}
