/*
 * Serializable value describing a panorama render: whether it is stereo, its PanoramaResolution
 * and its RenderQuality. PanoramaExportUserAction carries it, and values are assigned only in the
 * constructor.
 */
using System.Runtime.Serialization;
using Eltador.BasicTypes;

namespace Eltador.ClickTracking
{
    [DataContract]
    public struct RenderingPanoramaData
    {
        [DataMember]
        public bool IsStereo { get; private set; }
        [DataMember]
        public PanoramaResolution Resolution { get; private set; }
        [DataMember]
        public RenderQuality Quality { get; private set; }

        public RenderingPanoramaData(bool isStereo, PanoramaResolution resolution, RenderQuality quality)
        {
            IsStereo = isStereo;
            Resolution = resolution;
            Quality = quality;
        }
    }
}
