namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// An image file on disk.
    /// </summary>
    public class FilePathTexture : IWriteTexture, IExportTexture
    {
        public string Filepath { get; set; }
    }
}
