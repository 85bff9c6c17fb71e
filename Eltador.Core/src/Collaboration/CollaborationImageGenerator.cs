using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Eltador.Collaboration
{
    /// <summary>
    /// Decodes and encodes issue images and builds their thumbnails. Images are stored as PNG.
    /// </summary>
    public static class CollaborationImageGenerator
    {
        /// <summary>
        /// Thumbnails are scaled down to fit this size in both directions; smaller images are kept.
        /// </summary>
        private const double ThumbnailSize = 256;

        public static byte[] CreateThumbnailData(byte[] imageData)
        {
            return EncodeImageResource(CreateThumbnail(Decode(imageData)));
        }

        /// <summary>
        /// Continuation of a resource load; the state tells whether the preview data (true) or the
        /// full image (false) is decoded. No data gives null.
        /// </summary>
        public static BitmapSource DecodeImageResource(Task<CollaborationResourceData> resourceTask, object isThumbnail)
        {
            var resource = resourceTask.Result;
            var data = isThumbnail is true ? resource.PreviewData : resource.Data;
            return data == null ? null : Decode(data);
        }

        public static BitmapSource CreateThumbnailImage(Task<BitmapSource> imageTask)
        {
            var image = imageTask.Result;
            return image == null ? null : CreateThumbnail(image);
        }

        public static byte[] EncodeImageResource(BitmapSource image)
        {
            if (image == null)
            {
                return null;
            }

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        private static BitmapSource Decode(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        private static BitmapSource CreateThumbnail(BitmapSource image)
        {
            var scale = Math.Min(1.0, Math.Min(ThumbnailSize / image.PixelWidth, ThumbnailSize / image.PixelHeight));
            if (scale >= 1.0)
            {
                return image;
            }

            var thumbnail = new TransformedBitmap(image, new ScaleTransform(scale, scale));
            thumbnail.Freeze();
            return thumbnail;
        }
    }
}
