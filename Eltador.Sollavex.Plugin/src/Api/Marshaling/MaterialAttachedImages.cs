using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    /// <summary>
    /// The four texture images that accompany a EltadorMaterial across interop. Each is named with
    /// a suffix when the material is unmarshaled.
    /// </summary>
    public readonly struct MaterialAttachedImages
    {
        public readonly RawFileContentImage DiffuseTexture;
        public readonly RawFileContentImage BumpTexture;
        public readonly RawFileContentImage RoughnessTexture;
        public readonly RawFileContentImage MaskTexture;

        public MaterialAttachedImages(Models.EltadorMaterial mat)
        {
            DiffuseTexture = new RawFileContentImage(mat.DiffuseTexture);
            BumpTexture = new RawFileContentImage(mat.BumpTexture);
            RoughnessTexture = new RawFileContentImage(mat.RoughnessTexture);
            MaskTexture = new RawFileContentImage(mat.MaskTexture);
        }
    }
}
