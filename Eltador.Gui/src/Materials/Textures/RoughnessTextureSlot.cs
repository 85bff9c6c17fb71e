/*
 * Roughness slot whose display images are shown in grayscale; the base class first scales an image
 * down, then calls this slot's conversion.
 */
using System.Windows.Media.Imaging;
using Eltador.Gui.Materials.Textures.TextureSourceProvider;
using Eltador.Materials.Textures;

namespace Eltador.Gui.Materials.Textures
{
    /// <summary>
    /// The roughness map slot; it shows roughness maps in grayscale.
    /// </summary>
    public class RoughnessTextureSlot : TextureSlotBase
    {
        public RoughnessTextureSlot(RoughnessTextureSourceProvider sourceProvider) : base(sourceProvider)
        {
        }

        public override TextureSlotType SlotType => TextureSlotType.Roughness;

        /// <summary>
        /// Runs after scaling to at most 1024 pixels on the longest edge, so grayscale conversion
        /// handles the smaller image; the base then freezes the result when possible.
        /// </summary>
        protected override BitmapSource ConvertForDisplay(BitmapSource image) => IO.BitmapTools.ConvertToGrayScale(image);
    }
}
