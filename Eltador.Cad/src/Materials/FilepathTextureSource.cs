namespace Eltador.Cad.Materials
{
    /// <summary>
    /// A file path texture source content.
    /// </summary>
    public sealed class FilepathTextureSource : TextureSource
    {
        /// <summary>
        /// Refers to the texture by path instead of carrying its bytes.
        /// </summary>
        public required string Filepath { get; set; }
    }
}
