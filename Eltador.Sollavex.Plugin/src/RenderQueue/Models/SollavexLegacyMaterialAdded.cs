namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    using Api.Marshaling;

    /// <summary>
    /// Represents a legacy material which has been added to the Sollavex scene.
    /// </summary>
    /// <param name="Id">The id of the material.</param>
    /// <param name="Name">The name of the material.</param>
    public record SollavexLegacyMaterialAdded(VgsId Id, string Name);
}
