/*
 * Writes texture images as files under a data directory and tracks them by a logical image name
 * built from object handles and a quality level. A SHA-256 hash of each stored file's bytes lets a
 * repeated store with identical content return the existing path without writing. Changed content
 * deletes the old file and writes a new one under a fresh unique name. `Flush` deletes every
 * tracked file, and `Dispose` releases the hasher and then flushes.
 */
namespace MaterialConversion
{
    using Eltador.Sollavex.Plugin.Models;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public sealed class TextureFileCache : DisposableBase, ITextStore
    {
        private readonly IDataPathProvider DataPathProvider;
        private readonly IFileSystem       FileManager;
        private readonly IImageConverter   TextureConverter;
        private readonly Logger            Logger;

        /// <summary>
        /// Maps a logical name from `BuildFileName` to the full path written for it.
        /// </summary>
        private readonly Dictionary<string, string> ImageNameToFileNameMap = new Dictionary<string, string>();
        private readonly FileNameSanitizer          Sanitizer = new FileNameSanitizer();
        /// <summary>
        /// Maps a written full path to the hash of the bytes written there.
        /// </summary>
        private readonly Dictionary<string, byte[]> FileNameToHashMap = new Dictionary<string, byte[]>();
        private readonly SHA256                     IntegrityMethod = SHA256.Create();
        public TextureFileCache(IDataPathProvider pDataPathProvider, IFileSystem pFileManager, IImageConverter pTextureConverter, Logger pLogger)
        {
            DataPathProvider  = pDataPathProvider;
            FileManager       = pFileManager;
            TextureConverter  = pTextureConverter;
            Logger            = pLogger;
        }

        /// <summary>
        /// Returns null for a null buffer; the name always uses the Bgra32 extension and the
        /// lower-cased quality.
        /// </summary>
        public string Read(VgsId pVsoHandle, string cvsObjectHandle, byte[] pImageBuffer, ImageQuality pStorageType)
        {
            if (pImageBuffer == null)
            {
                return null;
            }
            string imageName = BuildFileName(pVsoHandle, cvsObjectHandle, pStorageType.ToString().ToLowerInvariant(), PixelFormats.Bgra32);
            return StoreFile(pImageBuffer, imageName);
        }

        public string ReadWithFallback(VgsId vsoHandle, string cvsObjectHandle, Bitmap2 pImage, ImageQuality storageType)
        {
            if (pImage == null)
            {
                return null;
            }
            BitmapSource bitmapSource = TextureConverter.ToBitmapSource(pImage);

            string imageName = BuildFileName(vsoHandle, cvsObjectHandle, storageType.ToString().ToLowerInvariant(), bitmapSource.Format);

            // The bytes are encoded in the image format chosen for the bitmap's own pixel format,
            // so the name's extension matches the content.
            byte[] imageBytes = GetBytesFromBitmapSource(bitmapSource, ImageHelper.GetFormatForPixelFormat(bitmapSource.Format).Extension);


            return StoreFile(imageBytes, imageName);

        }

        public void Flush()
        {
            // Keys are copied with `ToList` because `RemoveImage` removes entries from this
            // dictionary during the loop.
            foreach (string pressedImageName in ImageNameToFileNameMap.Keys.ToList())
            {
                RemoveImage(pressedImageName);
            }
        }

        private static byte[] GetBytesFromBitmapSource(BitmapSource pImage, string extension)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                ImageHelper.SaveImage(pImage, extension, EncodeFlags.None, memory);
                return memory.ToArray();
            }
        }

        private string StoreFile(byte[] pImageBytes, string pImageName)
        {
            byte[] imageBytesHash = IntegrityMethod.ComputeHash(pImageBytes);

            // A hit whose stored hash equals the new one returns the same path; any other hit
            // deletes the old file first.
            if (ImageNameToFileNameMap.TryGetValue(pImageName, out string fileName))
            {
                if (FileNameToHashMap.TryGetValue(fileName, out byte[] storedHash) && storedHash.SequenceEqual(imageBytesHash))
                {
                    return fileName;
                }

                RemoveImage(pImageName);
            }

            string fileNameToStore = GenerateFileName(pImageName);
            // The file is written before either map changes, so a throwing write leaves the maps
            // as they were.
            FileManager.WriteAllBytes(fileNameToStore, pImageBytes);

            FileNameToHashMap[fileNameToStore] = imageBytesHash;
            ImageNameToFileNameMap[pImageName] = fileNameToStore;

            return fileNameToStore;
        }

        /// <summary>
        /// For example, handle "7", quality "high" and Bgra32 give "cvsTexture_7_&lt;vso
        /// id&gt;_high." followed by that format's extension.
        /// </summary>
        internal static string BuildFileName(VgsId pVsoHandle, string pCvsObjectHandle, string pStorageType, PixelFormat pFormat)
            => string.Format("cvsTexture_{0}_{1}_{2}.{3}", pCvsObjectHandle, pVsoHandle, pStorageType, ImageHelper.GetFormatForPixelFormat(pFormat).Extension);

        internal string MakeUniqueFileName(string pDirectory, string pImageName)
        {
            string fileName         = Path.GetFileNameWithoutExtension(pImageName);
            string fileExtension    = Path.GetExtension(pImageName);
            // Appends an embedded separator and a random name that carries the original extension.
            string uniqueFileName   = fileName + EmbeddedStrings.ReadString(2897) + Path.ChangeExtension(Path.GetRandomFileName(), fileExtension);

            // If the candidate exists on disk or is already tracked, the name falls back to a
            // 32-hex-digit GUID ("N" format) plus the extension, dropping the original base name.
            if (!FileManager.FileExists(Path.Combine(pDirectory, uniqueFileName))
                && !FileNameToHashMap.ContainsKey(uniqueFileName))
            {
                return uniqueFileName;
            }

            const string guidFormat = "N";
            Guid guid = Guid.NewGuid();
            return guid.ToString(guidFormat) + fileExtension;
        }

        internal HashSet<string> GetFileNames()
        {
            // Only the file-name part of each tracked path is returned.
            return new HashSet<string>(FileNameToHashMap.Keys.Select(Path.GetFileName));
        }

        private string GenerateFileName(string pImageName)
        {
            string directory = Path.Combine(DataPathProvider.GetCompanyDirectory(AppFolders.GetRoot()), EmbeddedStrings.ReadString(2903));
            // The name is first sanitized, then made unique by the sanitizer, then given a random
            // suffix; the directory is created before the path is returned, so `StoreFile` can
            // write to it.
            string uniqueImageName = FileNameSanitizer.Sanitize(pImageName);
            uniqueImageName = Sanitizer.MakeUnique(directory, uniqueImageName);
            uniqueImageName = MakeUniqueFileName(directory, uniqueImageName);
            FileManager.EnsureDirectoryExists(directory);
            
            return Path.Combine(directory, uniqueImageName);
        }

        private void RemoveImage(string pImageName)
        {
            // An unknown name is a no-op.
            if (ImageNameToFileNameMap.TryGetValue(pImageName, out string fileName))
            {
                DeleteFile(fileName);
                ImageNameToFileNameMap.Remove(pImageName);
            }
        }

        private void DeleteFile(string pFileName)
        {
            try
            {
                FileManager.DeleteFile(pFileName);
                // The hash entry is removed only after a successful delete; on `IOException` it
                // stays and the error is reported. `RemoveImage` still drops the name mapping.
                FileNameToHashMap.Remove(pFileName);
            }
            catch (IOException pException)
            {
                ExceptionReporter.Report(Logger, pException, EmbeddedStrings.ReadString(2942) + pFileName + EmbeddedStrings.ReadString(3003), LogLevel.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // `Flush` computes no hashes, so the hasher can be disposed before the files are
                // deleted.
                IntegrityMethod.Dispose();
                Flush();
            }
        }
    }
}
