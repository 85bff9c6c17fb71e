/*
 * Turns a navigation method on or off in the renderer by writing its disable setting: available
 * writes "0", unavailable writes "1". Methods other than teleport and look-around throw
 * NotSupportedException before any API is touched, and if the settings API is missing nothing is
 * written.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public static class RendererNavigationController
    {
        public static void SetNavigationMethodAvailability(IEltadorApiScope apiScope, RendererNavigationMethod navigationMethod, bool available)
        {
            string settingName;
            switch (navigationMethod)
            {
                case RendererNavigationMethod.Teleport:
                    settingName = "sp_disableTeleport";
                    break;
                case RendererNavigationMethod.Lookaround:
                    settingName = "sp_disableLookaround";
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (apiScope.TryGetSettingsApi(out var settingsApi))
            {
                settingsApi.SetSettingsValue(settingName, available ? "0" : "1");
            }
        }
    }
}
