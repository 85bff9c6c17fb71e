using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Eltador.Cad.Materials;
using Eltador.EltadorSettings;
using Eltador.Gui.Materials.Textures.TextureSourceProvider;
using Eltador.Materials.Textures;
using TextureSource = Eltador.Materials.Textures.TextureSource;

namespace Eltador.Gui.Materials.Textures
{
    /// <summary>
    /// One texture of a material panel: the image shown, the file it came from, and how it is
    /// placed (brightness, inversion, explicit size and rotation). The slot's provider turns files
    /// into the image kind the slot shows.
    /// </summary>
    public abstract class TextureSlotBase : MaterialViewModelBase
    {
        /// <summary>
        /// Longest edge, in pixels, of an image kept for display; larger images are scaled down.
        /// </summary>
        public const int MaxDisplaySize = 1024;

        private readonly ITextureSourceProvider _sourceProvider;
        private string _filePath;
        private BitmapSource _originalImage;
        private bool _isEmbedded;
        private double _width = 1.0;
        private double _height = 1.0;
        private double _rotation;

        protected TextureSlotBase(ITextureSourceProvider sourceProvider)
        {
            _sourceProvider = sourceProvider;
            IsEnabled = CreateSetting(nameof(IsEnabled), true);
            UseExplicitTransformation = CreateSetting(nameof(UseExplicitTransformation), false);
            IsInverted = CreateSetting(nameof(IsInverted), false);
            Brightness = CreateSetting(nameof(Brightness), 100.0);
        }

        public abstract TextureSlotType SlotType { get; }

        public ICurrentSingleSetting<bool> IsEnabled { get; }

        public ICurrentSingleSetting<bool> UseExplicitTransformation { get; }

        public ICurrentSingleSetting<bool> IsInverted { get; }

        /// <summary>
        /// In percent: 100 leaves the texture as it is.
        /// </summary>
        public ICurrentSingleSetting<double> Brightness { get; }

        public string FilePath
        {
            get => _filePath;
            private set => SetProperty(ref _filePath, value);
        }

        public BitmapSource OriginalImage
        {
            get => _originalImage;
            private set
            {
                if (SetProperty(ref _originalImage, value))
                {
                    RaisePropertyChanged(nameof(HasData));
                }
            }
        }

        public bool IsEmbedded
        {
            get => _isEmbedded;
            private set => SetProperty(ref _isEmbedded, value);
        }

        public bool HasData => OriginalImage != null;

        public double Width
        {
            get => _width;
            set => SetTransformationValue(ref _width, value);
        }

        public double Height
        {
            get => _height;
            set => SetTransformationValue(ref _height, value);
        }

        public double Rotation
        {
            get => _rotation;
            set => SetTransformationValue(ref _rotation, value);
        }

        /// <summary>
        /// Where the host's material took the image from; kept so an unchanged texture is written
        /// back from the same source.
        /// </summary>
        public Cad.Materials.TextureSource OriginalTextureSource { get; set; }

        /// <summary>
        /// The video of a video texture, whose still image is <see cref="OriginalTextureSource" />.
        /// </summary>
        public FilepathTextureSource OriginalVideoSource { get; set; }

        /// <summary>
        /// Loads the file through this slot's provider (which falls back to a placeholder image
        /// when the file cannot be read).
        /// </summary>
        public void SetTexture(string filePath, bool isEmbedded)
        {
            SetTexture(_sourceProvider.GetSourceFromFile(filePath, isEmbedded));
        }

        public void SetTexture(TextureSource textureSource)
        {
            var source = textureSource ?? TextureSource.Empty;
            IsEmbedded = source.IsContentBased;
            FilePath = source.FilePath;
            OriginalImage = source.Image;
            OnChanged();
        }

        /// <summary>
        /// Takes the image of another slot, converted the way this slot shows images.
        /// </summary>
        public void SetTextureFromSlot(TextureSlotBase sourceSlot)
        {
            SetTexture(_sourceProvider.GetSourceFromTextureSlot(sourceSlot));
        }

        public void RemoveTexture()
        {
            SetTexture(TextureSource.Empty);
        }

        /// <summary>
        /// Scales an image read from a material down to <see cref="MaxDisplaySize" /> and converts
        /// it the way this slot shows images.
        /// </summary>
        public BitmapSource ProcessImageForDisplay(BitmapSource image)
        {
            if (image == null)
            {
                return null;
            }

            var longestEdge = Math.Max(image.PixelWidth, image.PixelHeight);
            if (longestEdge > MaxDisplaySize)
            {
                var scale = (double)MaxDisplaySize / longestEdge;
                image = new TransformedBitmap(image, new ScaleTransform(scale, scale));
            }

            var converted = ConvertForDisplay(image);
            if (converted.CanFreeze)
            {
                converted.Freeze();
            }

            return converted;
        }

        protected virtual BitmapSource ConvertForDisplay(BitmapSource image)
        {
            return image;
        }

        private void SetTransformationValue(ref double field, double value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (SetProperty(ref field, value, propertyName))
            {
                OnChanged();
            }
        }
    }
}
