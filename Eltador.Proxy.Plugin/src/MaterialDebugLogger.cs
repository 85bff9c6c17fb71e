/*
 * Logs at debug level the name of each material the CAD side adds, removes or changes. The event
 * subscriptions are made in the constructor, and nothing here removes them.
 */
using Eltador.Cad.Materials;

namespace Eltador.Proxy.Plugin
{
    public class MaterialDebugLogger
    {
        public MaterialDebugLogger(ICadMaterials materials, ILogger logger)
        {
            materials.MaterialAdded += (sender, args) =>
            {
                logger.LogDebug("Material added: " + args.Material.Name);
            };
            materials.MaterialRemoved += (sender, args) =>
            {
                logger.LogDebug("Material removed: " + args.Material.Name);
            };
            materials.MaterialChanged += (sender, args) =>
            {
                logger.LogDebug("Material changed: " + args.Material.Name);
            };
        }
    }
}
