/*
 * Raises SoundSourcePlacementRequested asynchronously: the placement strategy is wrapped in event
 * arguments and the call awaits InvokeAsync on the event with this object as sender.
 * IsAuralizationSupported is fixed at true.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.Sounds;

namespace Eltador.Revit.Plugin.Sounds
{
    public class RevitSound : ICadSound
    {
        public event EventHandler<SoundSourcePlacementRequestedEventArgs> SoundSourcePlacementRequested;

        public async Task RequestSoundSourcePlacementAsync(ISoundSourcePlacementStrategy placementStrategy)
        {
            var args = new SoundSourcePlacementRequestedEventArgs
            {
                PlacementStrategy = placementStrategy
            };

            await SoundSourcePlacementRequested.InvokeAsync(this, args);
        }

        public bool IsAuralizationSupported => true;
    }
}
