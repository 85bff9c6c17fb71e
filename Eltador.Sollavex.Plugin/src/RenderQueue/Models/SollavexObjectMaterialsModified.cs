namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    using Api.Marshaling;

    /// <summary>
    /// Represents an object with modified materials which is part of the worlds graph and not a rendering object.
    /// </summary>
    /// <param name="Id">The id of the object.</param>
    /// <param name="MaterialIds">The ids of the materials.</param>
    public record SollavexObjectMaterialsModified(VgsId Id, VgsId[] MaterialIds);
}
