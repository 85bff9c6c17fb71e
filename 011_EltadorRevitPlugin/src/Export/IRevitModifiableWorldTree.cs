/*
 * Extends the modifiable world tree with a settable cache of decals.
 */
using Eltador.WorldExport;

namespace Eltador.Revit.Plugin.Export
{
    public interface IRevitModifiableWorldTree : IModifiableWorldTree
    {
        DecalCache Decals { get; set; }
    }
}
