/*
 * Serializable reference to one texture; File is matched against texture dictionary keys and
 * rewritten to a bare name when packing.
 */
using System;

namespace Eltador.ExchangeableMaterials
{
  [Serializable]
  public class ExchangeableMaterialTexture
  {
    public ExchangeableMaterialTexture() { }

    public String File { get; set; }

    public Single[] Transformation { get; set; }

    public Single Brightness { get; set; } = 1f;

    public Boolean IsInverted { get; set; }
  }
}
