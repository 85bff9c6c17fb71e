/*
 * Extends the modifiable world tree with a settable, nullable decal cache.
 */
using Eltador.Revit.Plugin.Materials.Textures;
using Eltador.WorldExport;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public interface IRevitModifiableWorldTree : IModifiableWorldTree
    {
        DecalCache? Decals { get; set; }
    }
}
