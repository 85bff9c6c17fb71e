/*
 * Moves textures between material data and editor texture slots in both directions, and keeps
 * track of where a slot's image came from. LoadIntoSlot, which has image and video overloads,
 * clears the slot, copies transformation, inversion and brightness, sets the displayed image
 * according to the source kind, and records the original sources. ExtractTextureFrom later
 * rebuilds an image or video texture from those recorded sources and the slot's current settings.
 * BindTo subscribes OnTextureChanged to a slot's OriginalImage so that user edits replace the
 * recorded sources, and _isLoading suppresses that handler while a load changes the image itself.
 * _slot is one field per loader, not per slot; it is stamped on every extracted texture.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;
using Eltador.Cad.Materials;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.FileSystem;
using Eltador.Gui.Materials.Textures;
using Eltador.IO;
using Eltador.Materials;
using Eltador.Materials.ExchangeableExport;
using Eltador.Materials.Textures;
using TextureSource = Eltador.Materials.Textures.TextureSource;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyTextureSlotLoader
    {
        private readonly IExchangeableMaterialExporter _materialExporter;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IImageLoader _imageLoader;
        /// <summary>
        /// Null until the first image load that carries a slot, video load or user edit; image
        /// loads copy it from the texture, and video loads and edits set Default.
        /// </summary>
        private SlotSource? _slot;
        /// <summary>
        /// Set only for the duration of a LoadIntoSlot call, so that OnTextureChanged ignores the
        /// image changes the load itself makes.
        /// </summary>
        private bool _isLoading;

        public ProxyTextureSlotLoader(IExchangeableMaterialExporter materialExporter, IFileSystemProvider fileSystemProvider, IImageLoader imageLoader)
        {
            _fileSystemProvider = fileSystemProvider;
            _imageLoader = imageLoader;
            _materialExporter = materialExporter;
        }

        public void LoadIntoSlot(ImageTexture imageTexture, TextureSlotBase targetSlot)
        {
            // The finally block below resets both the flag and the slot's loading state, even when
            // an unsupported source throws.
            targetSlot.BeginLoading();
            _isLoading = true;

            try
            {
                // Sources are cleared before anything else, so a null texture or a throw leaves
                // the slot without stale sources from an earlier texture.
                targetSlot.OriginalTextureSource = null;
                targetSlot.OriginalVideoSource = null;

                targetSlot.RemoveTexture();
                targetSlot.UseExplicitTransformation.SerializedValue = false;

                // For a null texture the slot stays empty with implicit transformation, and _slot
                // keeps its previous value.
                if (imageTexture is null)
                {
                    return;
                }

                // Only an explicit transformation is decomposed into width, height and rotation;
                // any other kind keeps the false set above.
                if (imageTexture.Transformation is ExplicitTransformation transformation)
                {
                    targetSlot.UseExplicitTransformation.SerializedValue = true;

                    var decomposed = TextureTransformationHelper.DecomposeTransformation(transformation);
                    targetSlot.Width = decomposed.Width;
                    targetSlot.Height = decomposed.Height;
                    targetSlot.Rotation = decomposed.RotationAngle;
                }

                targetSlot.IsInverted.SerializedValue = imageTexture.IsInverted;
                // The material stores brightness as a fraction and the slot as a percentage, so
                // 0.75 becomes 75; ExtractTextureFrom divides by 100 again.
                targetSlot.Brightness.SerializedValue = imageTexture.Brightness * 100;

                switch (imageTexture.ImageSource)
                {
                    // Content and bitmap sources are decoded here and scaled for display, while a
                    // file path is handed to the slot to load itself.
                    case FileContentTextureSource fileContentSource:
                        var bitmap = Eltador.IO.BitmapTools.Load(fileContentSource.Content);
                        var scaledAndConvertedImage = targetSlot.ProcessImageForDisplay(bitmap);
                        var textureSource = new TextureSource(fileContentSource.FilenameHint, scaledAndConvertedImage, isContentBased: true);

                        targetSlot.SetTexture(textureSource);
                        break;

                    case Cad.Materials.BitmapTextureSource bitmapSource:
                        var csBitmap = TextureConverter.ToBitmapSource(bitmapSource);
                        var scaledAndConvertedBmp = targetSlot.ProcessImageForDisplay(csBitmap);
                        var bmpTextureSource = new TextureSource(bitmapSource.FilenameHint, scaledAndConvertedBmp, isContentBased: true);

                        targetSlot.SetTexture(bmpTextureSource);
                        break;

                    case FilepathTextureSource filepathSource:
                        targetSlot.SetTexture(filepathSource.Filepath, false);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(imageTexture.ImageSource));
                }

                // Recorded only after the image was set successfully; on a throw, the sources stay
                // null from the start of the load.
                targetSlot.OriginalTextureSource = imageTexture.ImageSource;
                _slot = imageTexture.Slot;
            }
            finally
            {
                _isLoading = false;
                targetSlot.EndLoading();
            }
        }

        public void LoadIntoSlot(VideoTexture videoTexture, AlbedoTextureSlot targetSlot)
        {
            targetSlot.BeginLoading();
            _isLoading = true;

            try
            {
                targetSlot.OriginalTextureSource = null;
                targetSlot.OriginalVideoSource = null;

                // Video loads always reset the slot source to Default, whereas image loads take it
                // from the texture.
                _slot = SlotSource.Default;
                targetSlot.RemoveTexture();

                // This overload sets the flag in both branches because, unlike the image overload,
                // it does not reset it beforehand.
                if (videoTexture.Transformation is ExplicitTransformation transformation)
                {
                    targetSlot.UseExplicitTransformation.SerializedValue = true;

                    var decomposed = TextureTransformationHelper.DecomposeTransformation(transformation);
                    targetSlot.Width = decomposed.Width;
                    targetSlot.Height = decomposed.Height;
                    targetSlot.Rotation = decomposed.RotationAngle;
                }
                else
                {
                    targetSlot.UseExplicitTransformation.SerializedValue = false;
                }

                targetSlot.IsInverted.SerializedValue = videoTexture.IsInverted;
                // The material stores brightness as a fraction and the slot as a percentage.
                targetSlot.Brightness.SerializedValue = videoTexture.Brightness * 100;

                switch (videoTexture.ThumbnailSource)
                {
                    case FileContentTextureSource fileContentSource:
                        var thumbnailBitmapSource = Eltador.IO.BitmapTools.Load(fileContentSource.Content);
                        // The video's path becomes the texture name while the thumbnail supplies
                        // the shown image; content-based is false here.
                        var videoSource = new TextureSource(videoTexture.VideoSource.Filepath, thumbnailBitmapSource, isContentBased: false);

                        targetSlot.SetTexture(videoSource);
                        targetSlot.OriginalTextureSource = videoTexture.ThumbnailSource;
                        targetSlot.OriginalVideoSource = videoTexture.VideoSource;

                        break;

                    case Cad.Materials.BitmapTextureSource bitmapSource:
                        var thumbnailBitmap = TextureConverter.ToBitmapSource(bitmapSource);
                        var textureSource = new TextureSource(videoTexture.VideoSource.Filepath, thumbnailBitmap, isContentBased: false);

                        targetSlot.SetTexture(textureSource);
                        targetSlot.OriginalTextureSource = videoTexture.ThumbnailSource;
                        targetSlot.OriginalVideoSource = videoTexture.VideoSource;

                        break;

                    case FilepathTextureSource filepathSource:
                        // If the thumbnail file loads, it is shown. Otherwise the slot loads the
                        // video path itself, and its resulting original image is saved as a PNG
                        // that becomes the recorded thumbnail source.
                        if (!_imageLoader.TryLoadImage(filepathSource.Filepath, out var bitmap))
                        {
                            LoadVideoThumbnailIntoOriginalImage(targetSlot, videoTexture.VideoSource.Filepath);

                            targetSlot.OriginalTextureSource = WriteOriginalImageIntoTextureDirectory(targetSlot);
                            targetSlot.OriginalVideoSource = videoTexture.VideoSource;
                        }
                        else
                        {
                            targetSlot.SetTexture(
                                new TextureSource(videoTexture.VideoSource.Filepath, bitmap,
                                    isContentBased: false));
                            targetSlot.OriginalTextureSource = videoTexture.ThumbnailSource;
                            targetSlot.OriginalVideoSource = videoTexture.VideoSource;
                        }

                        break;

                    // With no thumbnail at all, the same fallback produces and saves a thumbnail
                    // from the slot's own load of the video path.
                    case null:
                        LoadVideoThumbnailIntoOriginalImage(targetSlot, videoTexture.VideoSource.Filepath);

                        targetSlot.OriginalTextureSource = WriteOriginalImageIntoTextureDirectory(targetSlot);
                        targetSlot.OriginalVideoSource = videoTexture.VideoSource;

                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(videoTexture), "Invalid thumbnail source");
                }
            }
            finally
            {
                _isLoading = false;
                targetSlot.EndLoading();
            }
        }

        /// <summary>
        /// Returns null for a disabled slot or an empty file path; otherwise a recorded video
        /// source decides between a video texture and an image texture.
        /// </summary>
        public Texture ExtractTextureFrom(TextureSlotBase originSlot)
        {
            if (!originSlot.IsEnabled.ActiveValue || string.IsNullOrEmpty(originSlot.FilePath))
            {
                return null;
            }

            Texture texture;

            if (originSlot.OriginalVideoSource == null)
            {
                texture = new ImageTexture
                {
                    ImageSource = originSlot.OriginalTextureSource,
                    Transformation = MaterialConstants.TextureTransformationFallback
                };
            }
            else
            {
                texture = new VideoTexture
                {
                    ThumbnailSource = originSlot.OriginalTextureSource,
                    VideoSource = originSlot.OriginalVideoSource,
                    Transformation = MaterialConstants.TextureTransformationFallback
                };
            }

            texture.Slot = _slot;
            // Dividing by 100 reverses the percentage set in LoadIntoSlot.
            texture.Brightness = originSlot.Brightness.ActiveValue / 100;
            texture.IsInverted = originSlot.IsInverted.ActiveValue;

            // The fallback transformation set in the initializers is always replaced here: by
            // width, height and rotation recombined when explicit, otherwise by an implicit
            // transformation.
            if (originSlot.UseExplicitTransformation.ActiveValue)
            {
                texture.Transformation = (ExplicitTransformation)TextureTransformationHelper.GetTransformationDouble(
                    originSlot.Width,
                    originSlot.Height,
                    originSlot.Rotation);
            }
            else
            {
                texture.Transformation = new ImplicitTransformation();
            }

            return texture;
        }

        /// <summary>
        /// Handles user changes of the slot image; a cleared image drops both sources, any new
        /// image is read with the default channels.
        /// </summary>
        private void OnTextureChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes made by LoadIntoSlot are ignored, because that method records the correct
            // sources itself.
            if (_isLoading)
            {
                return;
            }

            TextureSlotBase slot = (TextureSlotBase)sender;
            if (slot.OriginalImage == null)
            {
                slot.OriginalTextureSource = null;
                slot.OriginalVideoSource = null;
            }
            else
            {
                // For an albedo slot holding video, the current image is saved as a PNG thumbnail
                // and the slot's file path becomes the video source; any other slot records its
                // file path as the image source.
                if (slot is AlbedoTextureSlot albedoSlot && albedoSlot.HoldsVideoTexture)
                {
                    slot.OriginalTextureSource = WriteOriginalImageIntoTextureDirectory(slot);
                    slot.OriginalVideoSource = new FilepathTextureSource
                    {
                        Filepath = slot.FilePath
                    };
                    _slot = SlotSource.Default;
                }
                else
                {
                    slot.OriginalTextureSource = new FilepathTextureSource
                    {
                        Filepath = slot.FilePath
                    };
                    slot.OriginalVideoSource = null;
                    _slot = SlotSource.Default;
                }
            }
        }

        /// <summary>
        /// The slot loads the video path as its texture; the resulting OriginalImage is what
        /// WriteOriginalImageIntoTextureDirectory then saves.
        /// </summary>
        private void LoadVideoThumbnailIntoOriginalImage(TextureSlotBase textureSlot, string videoFilepath)
        {
            textureSlot.SetTexture(videoFilepath, false);
        }

        private FilepathTextureSource WriteOriginalImageIntoTextureDirectory(TextureSlotBase textureSlot)
        {
            var originalImageBytes = textureSlot.OriginalImage.ToByteArray();
            // The slot's file name keeps its base name and takes the PNG extension; for a file
            // named clip.mp4 the base name clip is kept.
            var filename = Path.ChangeExtension(Path.GetFileName(textureSlot.FilePath), FileFormat.Png.Extension);

            // The path is derived from the imported-textures folder, the file name and the image
            // bytes; only the path is used, and the hash is discarded.
            var pathToTexture = ExchangeableMaterialTextureFilesHelper.GetTexturePathAndHash(
                _materialExporter.ImportedTexturesPath,
                filename,
                originalImageBytes).Item1;

            // The directory is created first so that writing does not fail on a folder that does
            // not exist yet.
            _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(pathToTexture));
            _fileSystemProvider.WriteAllBytes(pathToTexture, originalImageBytes);

            return new FilepathTextureSource
            {
                Filepath = pathToTexture
            };
        }

        /// <summary>
        /// Uses WPF's weak event manager, filtered to OriginalImage changes, so the slot's event
        /// does not hold the loader alive.
        /// </summary>
        public void BindTo(TextureSlotBase textureSlot)
        {
            PropertyChangedEventManager.AddHandler(
                textureSlot,
                OnTextureChanged,
                nameof(textureSlot.OriginalImage));
        }
    }
}
