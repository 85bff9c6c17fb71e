using System.Threading.Tasks;
using Eltador.Cad.Materials;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// The host's materials, plus the requests the toolbar commands raise to open the material
    /// dialogs.
    /// </summary>
    public interface ISollavexMaterials : ICadMaterials
    {
        Task RaiseOpenMaterialEditorRequestedAsync();

        Task RaiseOpenMaterialLibraryRequestedAsync();
    }
}
