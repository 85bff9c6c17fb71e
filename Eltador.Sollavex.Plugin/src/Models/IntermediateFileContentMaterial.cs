namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// An intermediate material with its texture content held in memory, as the host reads and writes it.
    /// </summary>
    public class IntermediateFileContentMaterial
    {
        public IntermediateMaterial Data { get; set; }

        public FileContentTexture DiffuseTexture { get; set; }

        public FileContentTexture BumpTexture { get; set; }

        public FileContentTexture RoughnessTexture { get; set; }

        public FileContentTexture MaskTexture { get; set; }
    }
}
