namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    using Api.Marshaling;

    /// <summary>
    /// Represents an object which is part of the worlds graph and not a rendering object.
    /// </summary>
    /// <param name="Id">The id of the object.</param>
    /// <param name="TessellationId">The id of the tessellation.</param>
    /// <param name="ProxyData">Contains all necessary information necessary for preparing the materials.</param>
    public record SollavexObjectAdded(VgsId Id, VgsId TessellationId, ObjectProxyData ProxyData);
}
