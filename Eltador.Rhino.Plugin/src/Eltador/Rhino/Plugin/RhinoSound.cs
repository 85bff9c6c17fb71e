namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad.Sounds;

  /// <summary>
  /// Rhino has no sound sources.
  /// </summary>
  public class RhinoSound : ICadSound
  {
    public event EventHandler<SoundSourcePlacementRequestedEventArgs> SoundSourcePlacementRequested;
    public bool IsAuralizationSupported => false;
  }
}
