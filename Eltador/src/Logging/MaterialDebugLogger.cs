/*
 * Writes a debug log entry whenever a material is added, removed or changed, naming the material
 * concerned.
 */
using Eltador.Cad.Materials;

namespace Eltador.Logging;

public class MaterialDebugLogger
{
  public MaterialDebugLogger(ICadMaterials materials, ILogger logger)
  {
    materials.MaterialAdded += (_, args) => {
      logger.LogDebug("Material added: " + args.Material.Name);
    };

    materials.MaterialRemoved += (_, args) => {
      logger.LogDebug("Material removed: " + args.Material.Name);
    };

    materials.MaterialChanged += (_, args) => {
      logger.LogDebug("Material changed: " + args.Material.Name);
    };
  }
}
