/*
 * A data contract record of one graphics adapter. Its four values are set in the constructor, and
 * the private setters let the data contract serializer fill them when reading, without running the
 * constructor.
 */
using System.Runtime.Serialization;

namespace Eltador.Gui.ClickTracking
{
    /// <summary>
    /// One graphics adapter of the machine, as reported at startup.
    /// </summary>
    [DataContract]
    public class GpuProfile
    {
        public GpuProfile(string adapterCompatibility, ulong adapterRam, string description, string driverVersion)
        {
            AdapterCompatibility = adapterCompatibility;
            AdapterRam = adapterRam;
            Description = description;
            DriverVersion = driverVersion;
        }

        [DataMember]
        public string AdapterCompatibility { get; private set; }

        [DataMember]
        public ulong AdapterRam { get; private set; }

        [DataMember]
        public string Description { get; private set; }

        [DataMember]
        public string DriverVersion { get; private set; }
    }
}
