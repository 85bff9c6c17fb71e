namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// A texture as it comes from the shared material model, before it is written to the host
    /// (file content or a file path).
    /// </summary>
    public interface IWriteTexture
    {
    }
}
