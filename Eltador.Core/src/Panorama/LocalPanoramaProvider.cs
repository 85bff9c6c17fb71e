/*
 * Stores panoramas as XML files in one directory through the file-system provider and reads them
 * back either fully or partially. Writes go through the shared XmlSerializer. Reads use a
 * hand-written streaming XmlReader loop, so metadata or the thumbnail can be read without decoding
 * the base64 image. Add and the reads both fill in a missing width, height and thumbnail from the
 * image bytes. On a read, any value filled in makes ReadAsync serialize the whole object back over
 * the same file. The public read methods differ only in the two flags they pass to ReadAsync.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using Eltador.FileSystem;

namespace Eltador.Panorama
{
    /// <summary>
    /// Provides panoramas from the local directory autostore.
    /// </summary>
    public class LocalPanoramaProvider : ILocalPanoramaProvider
    {
        /// <summary>
        /// One serializer instance is shared by Save, Add and the write-back in ReadAsync; parsing
        /// a file does not use it.
        /// </summary>
        private static readonly XmlSerializer XmlSerializer = new XmlSerializer(typeof(PanoramaData));

        /// <summary>
        /// Directory holding the panorama_N.xml files; it is created on demand by listing and Add,
        /// not by the constructor.
        /// </summary>
        private readonly string _directory;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalPanoramaProvider"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="fileSystemProvider">The file system provider.</param>
        /// <param name="directory">The directory where the panoramas are stored.</param>
        public LocalPanoramaProvider(ILogger logger, IFileSystemProvider fileSystemProvider, string directory)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
            _directory = directory;
        }

        /// <inheritdoc />
        public ICollection<string> GetPanoramaFiles()
        {
            // Ensures the directory exists before listing, so a first call on a fresh store lists
            // an empty folder; only top-level *.xml files are returned.
            _fileSystemProvider.CreateDirectory(_directory);
            return _fileSystemProvider.GetFiles(_directory, "*.xml", SearchOption.TopDirectoryOnly);
        }

        /// <inheritdoc />
        public bool PanoramaExists(string file)
        {
            // Takes a full path, not a name relative to the store directory.
            return _fileSystemProvider.Exists(file);
        }

        /// <inheritdoc />
        public async Task<PanoramaData> ReadPanoramaAsync(string panoramaFile)
        {
            // Both flags true: every element is parsed, and a missing thumbnail or resolution is
            // generated and written back.
            return await ReadAsync(panoramaFile, true, true);
        }

        /// <inheritdoc />
        public async Task<PanoramaData> ReadPanoramaMetaDataAsync(string panoramaFile)
        {
            // Both flags false: parsing stops at the ThumbnailContent element unless a stored
            // Width or Height of 0 forces the image to be read.
            return await ReadAsync(panoramaFile, false, false);
        }

        /// <inheritdoc />
        public async Task<byte[]> ReadPanoramaThumbnailAsync(string panoramaFile)
        {
            // Thumbnail wanted, image not: the returned object carries ImageContent only when a
            // zero dimension forced the image to be read.
            var panoramaData = await ReadAsync(panoramaFile, true, false);

            return panoramaData.ThumbnailContent;
        }

        /// <inheritdoc />
        public async Task<byte[]> ReadPanoramaImageAsync(string panoramaFile)
        {
            // The ThumbnailContent element is skipped, but reading continues on to ImageContent
            // because includeImage is true.
            var panoramaData = await ReadAsync(panoramaFile, false, true);

            return panoramaData.ImageContent;
        }

        /// <summary>
        /// Saves a panorama file with the given filename.
        /// </summary>
        /// <param name="file">The path to the file.</param>
        /// <param name="panorama">The panorama to save.</param>
        public void Save(string file, PanoramaData panorama)
        {
            // Writes the object as given, unlike Add: width, height and thumbnail are not
            // computed, and the serialized bytes go to the path in one WriteAllBytes call.
            using (var memStream = new MemoryStream())
            {
                XmlSerializer.Serialize(memStream, panorama);
                _fileSystemProvider.WriteAllBytes(file, memStream.ToArray());
            }
        }

        /// <inheritdoc />
        public void Delete(string file)
        {
            _fileSystemProvider.Delete(file);
        }

        /// <inheritdoc />
        public string Add(PanoramaData panorama)
        {
            // Stays null if the loop finds no free name, and that null is what the caller
            // receives.
            string newFile = null;

            using (var memStream = new MemoryStream())
            {
                // Resolution must be set before the thumbnail, because the thumbnail's decode
                // width is taken from data.Width.
                UpdateResolution(panorama);

                UpdateThumbnail(panorama);

                XmlSerializer.Serialize(memStream, panorama);

                var panoramaFile = memStream.ToArray();

                _fileSystemProvider.CreateDirectory(_directory);

                // Only bare names are compared, so the set holds e.g. panorama_1.xml and
                // panorama_3.xml; the loop then picks the lowest unused number, here 2, filling
                // gaps left by deleted files.
                var existingFiles = new HashSet<string>(_fileSystemProvider.EnumerateFiles(_directory, "panorama_*.xml", SearchOption.TopDirectoryOnly).Select(Path.GetFileName));

                for (int i = 1; i < int.MaxValue; i++)
                {
                    var fileName = string.Format("panorama_{0}.xml", i);

                    if (!existingFiles.Contains(fileName))
                    {
                        var filePath = Path.Combine(_directory, fileName);

                        // The serialized bytes go to the first free name, and the loop ends as
                        // soon as that one file has been written.
                        using (var stream = _fileSystemProvider.OpenWrite(filePath))
                        {
                            stream.Write(panoramaFile, 0, panoramaFile.Length);
                            newFile = filePath;
                            break;
                        }
                    }
                }
            }

            return newFile;
        }

        /// <summary>
        /// Decodes only enough of the image to read its pixel size. Returns true only when it
        /// overwrote Width and Height, and ReadAsync uses that result to decide on a write-back.
        /// </summary>
        private static bool UpdateResolution(PanoramaData data)
        {
            // && binds tighter than ||, so this returns early when both sizes are already positive
            // or there is no image. Example: Width 4000, Height 0 with an image present falls
            // through, and both sizes are overwritten from the image.
            if (data.Width > 0 && data.Height > 0 || data.ImageContent == null)
            {
                return false;
            }

            using (var memStream = new MemoryStream(data.ImageContent))
            {
                // DelayCreation without caching reads just what PixelWidth and PixelHeight need,
                // and both are read before the stream is disposed.
                var image = BitmapFrame.Create(memStream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                data.Width = image.PixelWidth;
                data.Height = image.PixelHeight;
                return true;
            }
        }

        /// <summary>
        /// Builds a JPEG thumbnail from ImageContent when none exists, and returns true only when a
        /// new one was produced. Any decode or encode error, including a null ImageContent, is
        /// logged and reported as false, so callers never see it thrown.
        /// </summary>
        private bool UpdateThumbnail(PanoramaData data)
        {
            if (data.ThumbnailContent != null && data.ThumbnailContent.Length > 0)
            {
                return false;
            }

            try
            {
                // resize image so that it fits in a 600 px limit
                using (var stream = new MemoryStream(data.ImageContent))
                {
                    BitmapImage resized = new BitmapImage();
                    resized.BeginInit();
                    resized.StreamSource = stream;

                    int limit = 600;
                    // Only the width is capped, so the height scales to keep the aspect ratio.
                    // Example: Width 8000 decodes at 600 px wide, and Width 400 stays 400; Width 0
                    // leaves the decoder at the image's own size.
                    resized.DecodePixelWidth = Math.Min(limit, data.Width);

                    resized.CacheOption = BitmapCacheOption.None;
                    // Without a cache the pixels are decoded lazily. That works because the
                    // encoder saves while the source stream is still open inside this using.
                    resized.EndInit();

                    var encoder = new JpegBitmapEncoder
                    {
                        Frames =
                        {
                            BitmapFrame.Create(
                                resized,
                                null,
                                new BitmapMetadata("jpg"),
                                null)
                        }
                    };

                    using (var memStream = new MemoryStream())
                    {
                        encoder.Save(memStream);

                        data.ThumbnailContent = memStream.ToArray();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the file, then fills in a missing resolution and thumbnail. When either was filled
        /// in, the whole object is serialized back over the same file, so the work is not repeated
        /// on the next read. Both updates need image bytes to return true, so a write-back only
        /// follows a read that loaded the image.
        /// </summary>
        private async Task<PanoramaData> ReadAsync(string filename, bool includeThumbnail, bool includeImage)
        {
            var data = await ReadDataFromDiskAsync(filename, includeThumbnail, includeImage);

            var needTransform = false;

            if (data.ImageContent != null && data.ImageContent.Length > 0)
            {
                needTransform = UpdateResolution(data);
            }

            if (includeThumbnail)
            {
                // Short-circuit: if the resolution was just updated, the thumbnail is not
                // generated on this call and is left for a later read with the thumbnail flag set.
                needTransform = needTransform || UpdateThumbnail(data);
            }

            if (needTransform)
            {
                using (var writeStream = new MemoryStream())
                {
                    XmlSerializer.Serialize(writeStream, data);
                    await _fileSystemProvider.WriteAllBytesAsync(filename, writeStream.ToArray());
                }
            }

            return data;
        }

        /// <summary>
        /// Streams through the XML element by element, assigning known elements into a new
        /// PanoramaData. Unknown names, such as container elements, fall through the switch and are
        /// stepped into. Elements are matched by name alone, so x, y, z, yaw, roll and pitch are
        /// taken as camera values wherever they appear.
        /// </summary>
        private async Task<PanoramaData> ReadDataFromDiskAsync(string filename, bool includeThumbnail, bool includeImage)
        {
            try
            {
                var data = new PanoramaData();

                using (var stream = _fileSystemProvider.OpenRead(filename))
                {
                    var settings = new XmlReaderSettings { IgnoreWhitespace = true, Async = true };

                    using (var reader = XmlReader.Create(stream, settings))
                    {
                        while (await reader.ReadAsync())
                        {
                            // Skips end tags, text and empty elements; an empty element has no
                            // text node for ReadStringFromElementAsync to step onto.
                            if (!reader.IsStartElement() || reader.IsEmptyElement)
                            {
                                continue;
                            }

                            switch (reader.Name)
                            {
                                case "IsStereo":
                                    data.IsStereo = XmlConvert.ToBoolean(await ReadStringFromElementAsync(reader));
                                    continue;

                                case "ProjectName":
                                    data.ProjectName = await ReadStringFromElementAsync(reader);
                                    continue;

                                case "TimeOfCreation":
                                    data.TimeOfCreation = XmlConvert.ToDateTime(await ReadStringFromElementAsync(reader), XmlDateTimeSerializationMode.RoundtripKind);
                                    continue;

                                case "ViewLink":
                                    data.ViewLink = await ReadStringFromElementAsync(reader);
                                    continue;

                                case "DeleteLink":
                                    data.DeleteLink = await ReadStringFromElementAsync(reader);
                                    continue;

                                case "ViewId":
                                    data.ViewId = await ReadStringFromElementAsync(reader);
                                    continue;

                                case "AccountPanoramaGuid":
                                    data.AccountPanoramaGuid = Guid.Parse(await ReadStringFromElementAsync(reader));
                                    continue;

                                case "Width":
                                    data.Width = XmlConvert.ToInt32(await ReadStringFromElementAsync(reader));

                                    // A stored size of 0 means the resolution has to be
                                    // recomputed, which needs the image, so image reading is
                                    // switched on even for a metadata read.
                                    if (data.Width == default(int))
                                    {
                                        includeImage = true;
                                    }

                                    continue;

                                case "Height":
                                    data.Height = XmlConvert.ToInt32(await ReadStringFromElementAsync(reader));

                                    if (data.Height == default(int))
                                    {
                                        includeImage = true;
                                    }

                                    continue;

                                case "UploadedWithTrial":
                                    data.UploadedWithTrial = XmlConvert.ToBoolean(await ReadStringFromElementAsync(reader));
                                    continue;

                                case "ImageIsRotated":
                                    data.ImageIsRotated = XmlConvert.ToBoolean(await ReadStringFromElementAsync(reader));
                                    break;

                                case "x":
                                    _ = data.Camera; // ensure Camera is created before accessing sub element
                                    data.Camera.x = XmlConvert.ToSingle(await ReadStringFromElementAsync(reader));
                                    continue;

                                case "y":
                                    _ = data.Camera; // ensure Camera is created before accessing sub element
                                    data.Camera.y = XmlConvert.ToSingle(await ReadStringFromElementAsync(reader));
                                    continue;

                                case "z":
                                    _ = data.Camera; // ensure Camera is created before accessing sub element
                                    data.Camera.z = XmlConvert.ToSingle(await ReadStringFromElementAsync(reader));
                                    continue;

                                case "yaw":
                                    _ = data.Camera; // ensure Camera is created before accessing sub element
                                    data.Camera.yaw = XmlConvert.ToSingle(await ReadStringFromElementAsync(reader));
                                    continue;

                                case "roll":
                                    _ = data.Camera; // ensure Camera is created before accessing sub element
                                    data.Camera.roll = XmlConvert.ToSingle(await ReadStringFromElementAsync(reader));
                                    continue;

                                case "pitch":
                                    _ = data.Camera; // ensure Camera is created before accessing sub element
                                    data.Camera.pitch = XmlConvert.ToSingle(await ReadStringFromElementAsync(reader));
                                    continue;

                                // The thumbnail is base64-decoded only when asked for; otherwise
                                // its text is left for the loop to step over.
                                case "ThumbnailContent":
                                    if (includeThumbnail)
                                    {
                                        data.ThumbnailContent = Convert.FromBase64String(await ReadStringFromElementAsync(reader));

                                        if (data.ThumbnailContent == null)
                                        {
                                            includeImage = true;
                                        }
                                    }

                                    // Early exit: when the image is not wanted, nothing after this
                                    // element is parsed, which saves decoding the large base64
                                    // image. Example: a metadata read with Width 2048 and Height
                                    // 1024 returns here with ImageContent still null.
                                    if (!includeImage)
                                    {
                                        return data;
                                    }

                                    continue;

                                case "ImageContent":
                                    data.ImageContent = Convert.FromBase64String(await ReadStringFromElementAsync(reader));
                                    continue;
                            }
                        }
                    }

                    return data;
                }
            }
            catch (Exception ex)
            {
                // The logged includeImage is its value at the time of failure, which a zero Width
                // or Height may have switched on; the exception is then rethrown unchanged.
                _logger.LogException(ex, $"{nameof(ReadDataFromDiskAsync)} with {nameof(includeThumbnail)} : {includeThumbnail} and {nameof(includeImage)} : {includeImage}");
                throw;
            }

        }

        /// <summary>
        /// Expects the reader on a non-empty start element. One read moves it onto the element's
        /// text node, whose value is returned, and the outer loop's next read continues from that
        /// node.
        /// </summary>
        private static async Task<string> ReadStringFromElementAsync(XmlReader reader)
        {
            await reader.ReadAsync();
            return await reader.GetValueAsync();
        }
    }
}
