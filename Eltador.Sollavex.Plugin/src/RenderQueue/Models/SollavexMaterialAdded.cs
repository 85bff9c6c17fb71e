namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    using Eltador.Sollavex.Plugin.Api.Marshaling;
    using Eltador.Sollavex.Plugin.Models;
    using NativeMaterial = Eltador.Sollavex.Plugin.Models.NativeMaterial;

    /// <summary>
    /// Represents a material which has been added to the Sollavex scene.
    /// </summary>
    /// <param name="Id">The id of the material.</param>
    /// <param name="Name">The name of the material.</param>
    /// <param name="NativeMaterial">The native material containing the data of the Sollavex Material.</param>
    public record SollavexMaterialAdded(VgsId Id, string Name, NativeMaterial NativeMaterial);
}
