using Eltador.Cad.Materials;
using Eltador.EltadorSettings;

namespace Eltador.Proxy.Plugin.Materials
{
    /// <summary>
    /// Interface for basic proxy view models.
    /// </summary>
    internal interface IProxyMaterialViewModel
    {
        /// <summary>
        /// LoadMaterial fills the settings from a material, and UpdateMaterial writes them back
        /// into one.
        /// </summary>
        void LoadMaterial(Material material);
        void UpdateMaterial(Material material);
        /// <summary>
        /// This setting tells whether the panel's material options are enabled.
        /// </summary>
        ICurrentSingleSetting<bool> IsEnabled { get; }
    }
}
