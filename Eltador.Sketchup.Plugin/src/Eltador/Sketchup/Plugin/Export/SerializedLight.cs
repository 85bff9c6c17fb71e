/*
 * Base light holding a luminosity that defaults to 1000, which subtypes extend and map to their
 * own exported light types.
 */
using System;
using System.Xml.Serialization;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    [XmlType("SketchupLight")]
    public class SerializedLight
    {
        public double Luminosity { get; set; }

        public SerializedLight()
        {
            this.Luminosity = 1000;
        }

        /// <summary>
        /// MemberwiseClone keeps the runtime subtype and its fields, but arrays such as IES data
        /// stay shared with the original.
        /// </summary>
        public virtual SerializedLight CreateShallowCopy()
        {
            return (SerializedLight)this.MemberwiseClone();
        }

        public virtual ExportedLight ConvertToExportedLight()
        {
            return new ExportedLight() { Intensity = this.Luminosity };
        }
    }
}
