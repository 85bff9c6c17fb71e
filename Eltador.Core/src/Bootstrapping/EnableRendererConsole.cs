using System;
using Eltador.RendererApi;

namespace Eltador.Bootstrapping
{
    /// <summary>
    /// Turns on the renderer's console (its stdout logging) each time the renderer starts, for
    /// developers (<see cref="IProjectSettings.IsDeveloper"/>).
    /// </summary>
    public class EnableRendererConsole
    {
        private readonly IEltadorInstance _eltadorInstance;
        private readonly IProjectSettings _projectSettings;

        public EnableRendererConsole(IEltadorInstance eltadorInstance, IProjectSettings projectSettings)
        {
            _eltadorInstance = eltadorInstance;
            _projectSettings = projectSettings;
            _eltadorInstance.EltadorStarted += EltadorInstance_OnEltadorStarted;
        }

        private void EltadorInstance_OnEltadorStarted(object sender, EventArgs e)
        {
            if (!_projectSettings.IsDeveloper)
            {
                return;
            }

            using (var api = _eltadorInstance.BeginApiScope())
            {
                if (api.TryGetWindowApi(out var windowApi))
                {
                    windowApi.SetConsoleEnabled(true);
                }
            }
        }
    }
}
