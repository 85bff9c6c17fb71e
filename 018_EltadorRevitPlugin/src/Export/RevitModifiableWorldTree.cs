/*
 * A world tree that also holds decals; Clear resets the base tree and swaps in a new, empty decal
 * cache.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.Common;
using Eltador.WorldExport;
using Eltador.Revit.Plugin.Export.EventHandling;

namespace Eltador.Revit.Plugin.Export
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
