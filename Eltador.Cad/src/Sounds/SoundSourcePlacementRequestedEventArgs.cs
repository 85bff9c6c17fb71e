namespace Eltador.Cad.Sounds
{
    /// <summary>
    /// Provides data for the <see cref="IBimSoundElement.SoundSourcePlacementRequested" /> event.
    /// </summary>
    public sealed class SoundSourcePlacementRequestedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the sound source placement strategy.
        /// </summary>
        public required ISoundSourcePlacementStrategy PlacementStrategy { get; init; }
    }
}
