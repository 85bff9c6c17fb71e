/*
 * Sends sun, location and time settings to the renderer's sun-and-location API. Sending is skipped
 * while live updates are off, unless the caller overrides that. Each call opens its own API scope
 * and does nothing if the API cannot be obtained.
 */
using Eltador.Renderer;
using Eltador.WorldTransfer;

namespace Eltador.RendererApi
{
    public class SunSettingsUpdater
    {
        private readonly IEltadorInstance _eltadorInstance;
        private readonly ILiveUpdatesState _liveUpdatesState;

        public SunSettingsUpdater(IEltadorInstance eltadorInstance, ILiveUpdatesState liveUpdatesState)
        {
            _eltadorInstance = eltadorInstance;
            _liveUpdatesState = liveUpdatesState;
        }

        /// <summary>
        /// Null settings are ignored. Passing true for ignoreLiveUpdateState sends even while live
        /// updates are off.
        /// </summary>
        public void SendSunAndLocation(SunAndLocationSettings sunPosition, bool ignoreLiveUpdateState = false)
        {
            if (sunPosition == null)
            {
                return;
            }

            if (!ignoreLiveUpdateState && !_liveUpdatesState.LiveUpdatesEnabled)
            {
                return;
            }

            // Declared with using var, so the scope is disposed when the method returns, after the
            // send.
            using var apiScope = _eltadorInstance.BeginApiScope();
            if (apiScope.TryGetSunAndLocationApi(out var api))
            {
                SendSunAndLocationSettings(api, sunPosition);
            }
        }

        public void SendTimeData(EltadorAPI.TimeData timeData, bool ignoreLiveUpdateState = false)
        {
            if (!ignoreLiveUpdateState && !_liveUpdatesState.LiveUpdatesEnabled)
            {
                return;
            }

            using var apiScope = _eltadorInstance.BeginApiScope();
            if (apiScope.TryGetSunAndLocationApi(out var api))
            {
                api.SetFullDate(ref timeData);
            }
        }

        /// <summary>
        /// Picks the first case that applies. Full time data wins, and nothing else is sent. Next,
        /// location and explicit sun are sent together. Otherwise location and date/time are each
        /// sent if present. Example: Location set, ExplicitSun null and DateTime set gives
        /// SetProjectLocation and then SetDateAndTime. If all are null, nothing is sent.
        /// </summary>
        private static void SendSunAndLocationSettings(IEltadorSunAndLocationApi api, SunAndLocationSettings sunPosition)
        {
            if (sunPosition.FullTimeData.HasValue)
            {
                // A ref argument cannot take a property value such as Nullable.Value, so the value
                // is copied into a local first.
                var timeData = sunPosition.FullTimeData.Value;
                api.SetFullDate(ref timeData);
                return;
            }

            if (sunPosition.Location != null && sunPosition.ExplicitSun != null)
            {
                api.SetExplicitSun(sunPosition.Location, sunPosition.ExplicitSun);
                return;
            }

            if (sunPosition.Location != null)
            {
                api.SetProjectLocation(sunPosition.Location);
            }

            if (sunPosition.DateTime != null)
            {
                api.SetDateAndTime(sunPosition.DateTime.Value);
            }
        }
    }
}
