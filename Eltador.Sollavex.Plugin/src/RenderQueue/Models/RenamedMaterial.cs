namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// A host material whose name changed.
    /// </summary>
    public record RenamedMaterial(string OldName, string NewName);
}
