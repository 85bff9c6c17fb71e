using System;
using System.Collections.Generic;

namespace Eltador.FileFormats.ExchangeableMaterials
{
  /// <summary>
  /// An unpacked material package: the material description and its texture files by file name.
  /// Positional, so callers may also deconstruct it into (material, textures).
  /// </summary>
  public record ExchangeableMaterialPackage(ExchangeableMaterial Material, Dictionary<String, Byte[]> Textures);
}
