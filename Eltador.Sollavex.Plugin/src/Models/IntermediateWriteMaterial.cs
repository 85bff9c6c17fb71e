namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// An intermediate material with its textures as they come from the shared material model, before they are written to the host.
    /// </summary>
    public class IntermediateWriteMaterial
    {
        public IntermediateMaterial Data { get; set; }

        public IWriteTexture DiffuseTexture { get; set; }

        public IWriteTexture BumpTexture { get; set; }

        public IWriteTexture RoughnessTexture { get; set; }

        public IWriteTexture MaskTexture { get; set; }
    }
}
