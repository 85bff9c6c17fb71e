/*
 * Options for GltfWriter.Write. The defaults (scale 1, Y up, no stripping, no overrides) leave the
 * geometry and materials unchanged.
 */
using System.Collections.Generic;
using Eltador.FileFormats;

namespace Eltador.AssetEditing.Gltf.Export;

public class GltfWriterConfiguration
{
   public List<GltfMaterial>? MaterialOverrides { get; set; }

   public bool StripVertexColors { get; set; }

   public bool StripLods { get; set; }

   public float ScalingFactor { get; set; } = 1.0f;

   public Axis UpAxis { get; set; } = Axis.Y;
}
