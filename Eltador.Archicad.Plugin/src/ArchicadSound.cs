/*
 * Reports that auralization is not supported in Archicad; the placement event is declared but
 * never raised here.
 */
using System;
using Eltador.Cad.Sounds;

namespace Eltador.Archicad.Plugin
{
  public class ArchicadSound : ICadSound
  {
    #region events

    public event EventHandler<SoundSourcePlacementRequestedEventArgs> SoundSourcePlacementRequested;

    #endregion events

    #region methods

    public bool IsAuralizationSupported => false;

    #endregion methods
  }
}
