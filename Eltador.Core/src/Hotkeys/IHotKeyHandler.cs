/*
 * Creates hot keys from two int settings and claims or releases hot keys asynchronously.
 */
using System.Threading.Tasks;

using Eltador.EltadorSettings;

namespace Eltador.Hotkeys
{
    public interface IHotKeyHandler
    {
        IHotKey CreateHotKey(ICurrentSingleSetting<int> modifierKeys, ICurrentSingleSetting<int> pureKey);

        Task ClaimHotkeysAsync();

        Task ReleaseHotkeysAsync();
    }
}
