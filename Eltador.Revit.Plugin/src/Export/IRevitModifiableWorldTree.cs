/*
 * Adds a nullable, settable decal cache to the modifiable world tree.
 */
using Eltador.WorldExport;

#nullable enable
namespace Eltador.Revit.Plugin.Export
{
   public interface IRevitModifiableWorldTree : IModifiableWorldTree
   {
      DecalCache? Decals { get; set; }
   }
}
