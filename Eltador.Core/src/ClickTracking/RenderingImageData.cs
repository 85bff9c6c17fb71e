/*
 * Serializable value describing a rendered image: format name, file size, resolution as a
 * System.Drawing.Size, render quality and whether it is layered. Both single-rendering export
 * actions and batch entries carry it.
 */
using System.Drawing;
using System.Runtime.Serialization;
using Eltador.BasicTypes;

namespace Eltador.ClickTracking
{
    [DataContract]
    public struct RenderingImageData
    {
        [DataMember]
        public string FileFormat { get; private set; }
        [DataMember]
        public long FileSize { get; private set; }
        [DataMember]
        public Size Resolution { get; private set; }
        [DataMember]
        public RenderQuality Quality { get; private set; }
        [DataMember]
        public bool IsLayered { get; private set; }

        /// <summary>
        /// All five values are stored exactly as given; nothing is validated, so an empty format or
        /// a zero size is kept.
        /// </summary>
        public RenderingImageData(string fileFormat, long fileSize, Size resolution, RenderQuality quality, bool isLayered)
        {
            FileFormat = fileFormat;
            FileSize = fileSize;
            Resolution = resolution;
            Quality = quality;
            IsLayered = isLayered;
        }
    }
}
