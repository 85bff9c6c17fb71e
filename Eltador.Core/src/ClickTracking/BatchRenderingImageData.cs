/*
 * Serializable value pairing a batch rendering entry's linked-preset and favorite flags with the
 * RenderingImageData describing its output image; values are set in the constructor and read-only
 * from outside.
 */
using System.Runtime.Serialization;

namespace Eltador.ClickTracking
{
    [DataContract]
    public struct BatchRenderingImageData
    {
        [DataMember]
        public bool UseLinkedPreset { get; private set; }
        [DataMember]
        public bool IsFavorite { get; private set; }
        [DataMember]
        public RenderingImageData Data { get; private set; }

        public BatchRenderingImageData(bool useLinkedPreset, bool isFavorite, RenderingImageData data)
        {
            UseLinkedPreset = useLinkedPreset;
            IsFavorite = isFavorite;
            Data = data;
        }
    }
}
