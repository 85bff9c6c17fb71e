/*
 * Tells the core that SketchUp supports auralization and declares the sound-source placement
 * request event.
 */
using Eltador.Cad.Sounds;
using System;

namespace Eltador.Sketchup.Plugin;

public class SketchupSound : ICadSound
{
    public bool IsAuralizationSupported => true;

    public event EventHandler<SoundSourcePlacementRequestedEventArgs>? SoundSourcePlacementRequested;
}
