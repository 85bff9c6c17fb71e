namespace Eltador.Cad.Sounds;

/// <summary>
/// Host hooks for auralization and sound-source placement.
/// </summary>
public interface ICadSound
{
    /// <summary>
    /// Asks the host to initiate the information flow for placing a sound source. The plugin does not need to take action on its own, but can offer support for transferring information relevant for positioning the sound source.
    /// </summary>
    event EventHandler<SoundSourcePlacementRequestedEventArgs>? SoundSourcePlacementRequested;

    /// <summary>
    /// Does not change while a CAD session is active. Only supported if events are also supported.
    /// </summary>
    /// <seealso cref="SoundSourcePlacementRequested"/>
    bool IsAuralizationSupported { get; }
}
