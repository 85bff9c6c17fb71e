using System;
using System.Threading.Tasks;
using Eltador.EltadorSettings;
using Eltador.Hotkeys;

namespace Eltador.Host
{
    /// <summary>
    /// No system-wide hotkeys: there is no CAD window to take keys from, the renderer window gets
    /// its own key input. Claiming and releasing have nothing to do; making a hotkey throws.
    /// </summary>
    public class StandaloneHotKeyHandler : IHotKeyHandler
    {
        public IHotKey CreateHotKey(ICurrentSingleSetting<int> modifierKeys, ICurrentSingleSetting<int> pureKey)
        {
            throw new NotSupportedException();
        }

        public Task ClaimHotkeysAsync()
        {
            return Task.CompletedTask;
        }

        public Task ReleaseHotkeysAsync()
        {
            return Task.CompletedTask;
        }
    }
}
