using Eltador.Gui.Materials.Textures.TextureSourceProvider;
using Eltador.Materials.Textures;

namespace Eltador.Gui.Materials.Textures
{
    /// <summary>
    /// The diffuse texture slot; the only slot that may hold a video.
    /// </summary>
    public class AlbedoTextureSlot : TextureSlotBase
    {
        public AlbedoTextureSlot(AlbedoTextureSourceProvider sourceProvider) : base(sourceProvider)
        {
        }

        public override TextureSlotType SlotType => TextureSlotType.Albedo;

        public bool HoldsVideoTexture => FilePath.IsVideoTextureFile();
    }
}
