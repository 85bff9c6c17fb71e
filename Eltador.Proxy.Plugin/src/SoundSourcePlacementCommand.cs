/*
 * Answers a CAD sound's placement requests by getting a sound file path from the selector, placing
 * the source through the request's own strategy, then reporting the command as executed.
 */
using System.Threading.Tasks;
using Eltador.Auralization;
using Eltador.Cad.Sounds;
using Eltador.Commands;

namespace Eltador.Proxy.Plugin
{
    public class SoundSourcePlacementCommand : CommandObserver
    {
        private readonly SoundFileSelector _soundFileSelector;

        public SoundSourcePlacementCommand(ICadSound sound, SoundFileSelector soundFileSelector)
        {
            _soundFileSelector = soundFileSelector;
            // The handler's task is handed to the event args instead of being awaited here.
            sound.SoundSourcePlacementRequested += (_, e) => e.AddAwaitedTask(OnSoundSourcePlacementRequestedAsync(e));
        }

        private async Task OnSoundSourcePlacementRequestedAsync(SoundSourcePlacementRequestedEventArgs e)
        {
            var soundFilesPath = _soundFileSelector.ShowOpenSoundFileDialog();
            // A null or empty path ends the request with no placement and no executed
            // notification.
            if (string.IsNullOrEmpty(soundFilesPath))
                return;
            await e.PlacementStrategy.PlaceSoundSourceAsync(soundFilesPath);
            OnCommandExecuted();
        }
    }
}
