namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// A texture that can be handed to the renderer as an image source (file content, bitmap or
    /// file path).
    /// </summary>
    public interface IExportTexture
    {
    }
}
