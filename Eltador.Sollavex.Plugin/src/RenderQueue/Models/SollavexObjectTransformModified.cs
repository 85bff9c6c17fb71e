namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    using Api.Marshaling;
    using GlmSharp;

    /// <summary>
    /// The transform of an object has been modified and should be synchronized.
    /// </summary>
    /// <param name="Id">The id of the object.</param>
    /// <param name="Transform">The new object transform.</param>
    public record SollavexObjectTransformModified(VgsId Id, dmat4 Transform);
}
