/*
 * Serializable value pairing a batch rendering entry's linked-preset and favorite flags with an
 * untyped data payload; BatchRenderingImageData has the same shape but a typed image payload.
 */
using System.Runtime.Serialization;

namespace Eltador.ClickTracking
{
    [DataContract]
    public struct BatchRenderingExport
    {
        [DataMember]
        public bool UseLinkedPreset { get; private set; }
        [DataMember]
        public bool IsFavorite { get; private set; }
        [DataMember]
        public object Data { get; private set; }

        public BatchRenderingExport(bool useLinkedPreset, bool isFavorite, object data)
        {
            UseLinkedPreset = useLinkedPreset;
            IsFavorite = isFavorite;
            Data = data;
        }
    }
}
