using System.Windows.Media.Imaging;
using Eltador.EltadorSettings;
using Eltador.Gui.Materials.Textures;
using Eltador.Gui.Materials.Textures.TextureSourceProvider;
using Eltador.Materials.Textures;
using Eltador.RendererApi;

namespace Eltador.Gui.Materials
{
    /// <summary>
    /// The height slot (in the materials namespace, where its callers take it from) (bump, normal or displacement map, as <see cref="BumpMapType" /> says);
    /// it shows its image in grayscale.
    /// </summary>
    public class BumpTextureSlot : TextureSlotBase
    {
        public BumpTextureSlot(BumpTextureSourceProvider sourceProvider) : base(sourceProvider)
        {
            BumpMapType = CreateSetting(nameof(BumpMapType), BumpMapKind.BUMP);
        }

        public override TextureSlotType SlotType => TextureSlotType.Bump;

        public ICurrentSingleSetting<BumpMapKind> BumpMapType { get; }

        protected override BitmapSource ConvertForDisplay(BitmapSource image) => IO.BitmapTools.ConvertToGrayScale(image);
    }
}
