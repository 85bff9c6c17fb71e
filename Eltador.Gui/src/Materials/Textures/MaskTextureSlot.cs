/*
 * Texture slot for transparency masks: it reports the Mask slot type and hands the given
 * MaskTextureSourceProvider to the base constructor.
 */
using System.Windows.Media.Imaging;
using Eltador.Gui.Materials.Textures.TextureSourceProvider;
using Eltador.Materials.Textures;

namespace Eltador.Gui.Materials.Textures
{
    /// <summary>
    /// The transparency mask slot; it shows masks in grayscale.
    /// </summary>
    public class MaskTextureSlot : TextureSlotBase
    {
        public MaskTextureSlot(MaskTextureSourceProvider sourceProvider) : base(sourceProvider)
        {
        }

        public override TextureSlotType SlotType => TextureSlotType.Mask;

        /// <summary>
        /// Overrides the base display conversion so the slot's preview image passes through
        /// BitmapTools.ConvertToGrayScale.
        /// </summary>
        protected override BitmapSource ConvertForDisplay(BitmapSource image) => IO.BitmapTools.ConvertToGrayScale(image);
    }
}
