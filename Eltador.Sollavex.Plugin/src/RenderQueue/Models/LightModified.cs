namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// Sollavex light modification.
    /// </summary>
    /// <param name="Id">Light id.</param>
    /// <param name="LightBase">Light data.</param>
    public record LightModified(VgsId Id, LightBase LightBase);
}
