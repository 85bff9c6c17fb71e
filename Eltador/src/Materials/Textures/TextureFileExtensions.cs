/*
 * Sorts file paths into image textures and video textures by extension, using two fixed lists of
 * dotted extensions. Both checks turn away null or empty paths before calling Path.GetExtension,
 * and both ignore case. HasSupportedExtension accepts a path that matches either list.
 */
namespace Eltador.Materials.Textures
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public static class TextureFileExtensions
    {
        /// <summary>
        /// Entries include the leading dot so they can be compared with Path.GetExtension.
        /// </summary>
        public static readonly IReadOnlyCollection<string> ImageFileExtensions =
        [
            ".bmp",
            ".jpg",
            ".jpeg",
            ".png",
            ".tga",
        ];

        /// <summary>
        /// Video files are also supported textures, because HasSupportedExtension checks this list
        /// after the image list.
        /// </summary>
        public static readonly IReadOnlyCollection<string> VideoTextureFileExtensions =
        [
            ".mp4",
            ".mpg",
            ".m2v",
            ".3gp",
            ".avi",
            ".mov",
            ".mkv",
        ];

        /// <summary>
        /// Compared case-insensitively, so ".MP4" matches.
        /// </summary>
        public static bool IsVideoTextureFile(this string filePath)
        {
            // Path.GetExtension returns an empty string for a path such as "texture", which has no
            // dot, and that empty string matches no entry, so the result is false.
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            return VideoTextureFileExtensions.Contains(Path.GetExtension(filePath), System.StringComparer.InvariantCultureIgnoreCase);
        }

        public static bool HasSupportedExtension(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            // Only the part after the last dot is taken, so "clip.final.MOV" gives ".MOV". That
            // misses the image list and then matches ".mov" in the video list.
            var extension = Path.GetExtension(filePath);
            return ImageFileExtensions.Contains(extension, System.StringComparer.InvariantCultureIgnoreCase) || VideoTextureFileExtensions.Contains(extension, System.StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
