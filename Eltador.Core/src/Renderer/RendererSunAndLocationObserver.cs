/*
 * Re-raises the renderer's date parameter changes as DateParamsChanged events. The subscription is
 * made when the renderer starts, if its sun and location API is available, and its context is
 * disposed when the renderer stops. The TimeData from the renderer is passed unchanged into the
 * event arguments.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public class RendererSunAndLocationObserver : IRendererSunAndLocationObserver
    {
        private readonly IEltadorInstance _instance;
        private IDisposable _dateCallBackSubcriptionContext;

        public event EventHandler<DateParamsChangedEventArgs> DateParamsChanged;

        public RendererSunAndLocationObserver(IEltadorInstance instance)
        {
            _instance = instance;
            _instance.EltadorStarted += EltadorInstance_OnEltadorStarted;
            _instance.EltadorStopped += EltadorInstance_OnEltadorStopped;
        }

        private void EltadorInstance_OnEltadorStarted(object sender, EventArgs e)
        {
            using (var api = _instance.BeginApiScope())
            {
                if (api.TryGetSunAndLocationApi(out var sunAndLocationApi))
                {
                    // The context field is written only when the API exists; otherwise it keeps
                    // whatever it held before.
                    sunAndLocationApi.SubscribeToDateParamsChanged(SunAndLocationApi_OnDateParamsChanged, out _dateCallBackSubcriptionContext);
                }
            }
        }

        private void EltadorInstance_OnEltadorStopped(object sender, EventArgs e)
        {
            _dateCallBackSubcriptionContext?.Dispose();
        }

        private void SunAndLocationApi_OnDateParamsChanged(EltadorAPI.TimeData dateParams)
        {
            DateParamsChanged?.Invoke(this, new DateParamsChangedEventArgs(dateParams));
        }
    }
}
