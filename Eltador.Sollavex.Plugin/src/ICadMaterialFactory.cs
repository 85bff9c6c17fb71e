/*
 * Creates a CAD material in a document from a material entry.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin
{
    public interface ICadMaterialFactory
    {
        ICadMaterial CreateMaterial(ICadDocument document, MaterialEntry materialEntry);
    }
}
