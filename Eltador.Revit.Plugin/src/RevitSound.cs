/*
 * Wraps the given placement strategy in event args and raises SoundSourcePlacementRequested
 * through InvokeAsync. Auralization is reported as supported in every case.
 */
using Eltador.Cad;
using Eltador.Cad.Sounds;

namespace Eltador.Revit.Plugin;

public class RevitSound : ICadSound
{
    public event EventHandler<SoundSourcePlacementRequestedEventArgs> SoundSourcePlacementRequested;

    public async Task RequestSoundSourcePlacementAsync(ISoundSourcePlacementStrategy placementStrategy)
    {
        var eventArgs = new SoundSourcePlacementRequestedEventArgs { PlacementStrategy = placementStrategy };
        await SoundSourcePlacementRequested.InvokeAsync(this, eventArgs);
    }

    public bool IsAuralizationSupported => true;
}
