/*
 * A serializable set of grass settings for an exchangeable material: the texture type, a height
 * and its variation.
 */
using System;

namespace Eltador.FileFormats.ExchangeableMaterials
{
  [Serializable]
  public class ExchangeableGrassParameters
  {
    public ExchangeableGrassParameters() { }

    public ExchangeableGrassTextureType GrassTextureType { get; set; }

    public float GrassHeight { get; set; }

    public float GrassHeightVariation { get; set; }
  }
}
