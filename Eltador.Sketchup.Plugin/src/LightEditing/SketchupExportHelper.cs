/*
 * Loads texture images for export and reshapes pixel data to suit each texture slot; it also holds
 * an optional field-of-view override for a camera. TextureImageLoader checks the file system
 * before decoding, substitutes a bundled placeholder image for a missing file, and turns mask and
 * specular slots into single-channel images. CameraOverrides derives its two-point-perspective
 * answer from whether a field of view is set.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.SketchupApi.Interfaces.DocumentElements.ComponentElements;
using Eltador.Sketchup.SketchupApi.Interfaces.DocumentElements.MaterialElements;

namespace LightEditing
{
    public class TextureImageLoader
    {
        private readonly IImageLoader ImageLoader;
        private readonly IFileCopier ImageHelper;
        private readonly IFileSystem FileSystem;
        private readonly InstallationLayout Layout;

        public TextureImageLoader(IImageLoader imageLoader, IFileCopier imageHelper, IFileSystem fileSystem, InstallationLayout layout)
        {
            this.ImageLoader = imageLoader;
            this.ImageHelper = imageHelper;
            this.FileSystem = fileSystem;
            this.Layout = layout;
        }

        public BitmapSource LoadImageOrDefault(string filepath, SketchupTextureSlot slot)
        {
            var texture = LoadImage(filepath, slot);
            // The albedo fallback applies only to masks, and only when LoadImage returns null. The
            // same path is loaded again as plain colour and converted to 8-bit grey, so brightness
            // stands in for the absent alpha.
            if (texture == null && slot == SketchupTextureSlot.MASK)
            {
                texture = LoadImage(filepath, SketchupTextureSlot.ALBEDO);
                texture = new FormatConvertedBitmap(texture, PixelFormats.Gray8, null, 0.0);
            }
            return texture;
        }
        public BitmapSource LoadImage(string filepath, SketchupTextureSlot slot)
        {
            if (!FileSystem.Exists(filepath))
            {
                // A missing file returns the placeholder unchanged, skipping the slot conversions
                // below. The using block closes the stream once loading returns.
                var defaultTexturePath = Path.Combine(Layout.RootPath, Constants.UiDir, Constants.ImageDir, Constants.ExportDir, "DefaultTextures", "missing-texture.bmp");
                using (var defaultMemStream = FileSystem.OpenRead(defaultTexturePath))
                {
                    return BitmapStreamLoader.Load(defaultMemStream);
                }
            }

            var converted = ImageLoader.LoadImage(filepath);

            // Masks keep only the alpha channel, and both specular slots become 8-bit greyscale
            // with no palette. Every other slot returns the decoded image unchanged.
            switch (slot)
            {
                case SketchupTextureSlot.MASK: return ImageHelper.ExtractAlphaChannel(converted);
                case SketchupTextureSlot.SPECULARCOLOR:
                case SketchupTextureSlot.SPECULAR: return new FormatConvertedBitmap(converted, PixelFormats.Gray8, null, 0.0);
            }

            return converted;
        }
    }

    public class CameraOverrides : ViewModelBase, IPerspectiveSettings, INotifyPropertyChanged
    {
        public double? OverwrittenFieldOfView
        {
            get { return overwrittenFieldOfView; }
            set { UpdateValue(ref overwrittenFieldOfView, value); }
        }
        public bool? OverwrittenTwoPointPerspective
        {
            // This reads as false whenever a field of view is overridden and null otherwise. The
            // setter always throws, so the value can only be read.
            get { return overwrittenFieldOfView != null ? (bool?)false : null; }
            set { throw new InvalidOperationException(); }
        }

        private double? overwrittenFieldOfView;
    }
}
