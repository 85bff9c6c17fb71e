/*
 * Holds sound settings read from XML under the root SketchupSound. It also offers a shallow-copy
 * helper and a conversion to ExportedSound that copies all four fields unchanged.
 */
using System;
using System.Xml.Serialization;
using Eltador.Cad.ExportedWorld;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export
{
    /// <summary>
    /// Used to deserialize sound data from Sketchup
    /// </summary>
    [Serializable]
    [XmlRoot("SketchupSound")]
    public class SerializedSound
    {
        public double Volume { get; set; }
        public double DistanceAtFullVolume { get; set; }
        public double DistanceAtZeroVolume { get; set; }
        public string SoundFile { get; set; }
        

        /// <summary>
        /// MemberwiseClone copies every field. Here those are three doubles and an immutable
        /// string, so the copy shares no mutable state with the original.
        /// </summary>
        public virtual SerializedSound CreateShallowCopy()
        {
            return (SerializedSound)MemberwiseClone();
        }

        public ExportedSound ConvertToExportedSound()
        {
            return new ExportedSound ()
            {
                Volume = Volume,
                DistanceAtFullVolume = DistanceAtFullVolume,
                DistanceAtZeroVolume = DistanceAtZeroVolume,
                SoundFile = SoundFile
            };
        }
    }
}
