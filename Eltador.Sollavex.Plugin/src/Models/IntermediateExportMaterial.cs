namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// An intermediate material with its textures ready to be handed to the renderer.
    /// </summary>
    public class IntermediateExportMaterial
    {
        public IntermediateMaterial Data { get; set; }

        public IExportTexture DiffuseTexture { get; set; }

        public IExportTexture BumpTexture { get; set; }

        public IExportTexture RoughnessTexture { get; set; }

        public IExportTexture MaskTexture { get; set; }
    }
}
