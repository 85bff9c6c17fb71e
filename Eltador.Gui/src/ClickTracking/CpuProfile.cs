/*
 * A processor record for the data contract serializer. Its values are set in the constructor, and
 * the private setters let the serializer fill them when reading, without running the constructor.
 */
using System.Runtime.Serialization;

namespace Eltador.Gui.ClickTracking
{
    /// <summary>
    /// One processor of the machine, as reported at startup.
    /// </summary>
    [DataContract]
    public class CpuProfile
    {
        public CpuProfile(string name, string manufacturer, uint maxClockSpeed, uint numberOfCores, uint id)
        {
            Name = name;
            Manufacturer = manufacturer;
            MaxClockSpeed = maxClockSpeed;
            NumberOfCores = numberOfCores;
            Id = id;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string Manufacturer { get; private set; }

        [DataMember]
        public uint MaxClockSpeed { get; private set; }

        [DataMember]
        public uint NumberOfCores { get; private set; }

        [DataMember]
        public uint Id { get; private set; }
    }
}
