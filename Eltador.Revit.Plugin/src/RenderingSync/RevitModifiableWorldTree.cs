/*
 * Modifiable world tree that also holds a DecalCache; Clear clears the base tree and then assigns
 * a new DecalCache.
 */
using Eltador.Revit.Plugin.Materials.Textures;
using Eltador.WorldExport;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public class RevitModifiableWorldTree : ModifiableWorldTree, IRevitModifiableWorldTree
    {
        public override void Clear()
        {
            base.Clear();
            Decals = new DecalCache();
        }

        public DecalCache Decals { get; set; }
    }
}
