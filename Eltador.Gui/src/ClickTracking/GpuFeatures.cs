/*
 * A data contract record of two renderer feature flags. They are set once in the constructor, and
 * the private setters let the serializer fill them.
 */
using System.Runtime.Serialization;

namespace Eltador.Gui.ClickTracking
{
    /// <summary>
    /// The graphics features the renderer found at startup.
    /// </summary>
    [DataContract]
    public class GpuFeatures
    {
        public GpuFeatures(bool isHardwareRaytracingSupported, bool isDlssSupported)
        {
            IsHardwareRaytracingSupported = isHardwareRaytracingSupported;
            IsDlssSupported = isDlssSupported;
        }

        [DataMember]
        public bool IsHardwareRaytracingSupported { get; private set; }

        [DataMember]
        public bool IsDlssSupported { get; private set; }
    }
}
