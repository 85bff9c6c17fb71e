namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    using Eltador.Sollavex.Plugin.Api.Marshaling;

    /// <summary>
    /// SollavexTessellationModified is used to encapsulate an operation from the Sollavex standpoint.
    /// As Eltador Core operations could be different (i.e. 2 replace operations here means delete and add mesh in terms Eltador Core)
    /// </summary>
    /// <param name="Id">The Id of the tesselation that was encapsulated.</param>
    /// <param name="Subparts">The tesselation parts that were encapsulated.</param>
    public record SollavexTessellationModified(VgsId Id, TessellationSubpart[] Subparts);
}
