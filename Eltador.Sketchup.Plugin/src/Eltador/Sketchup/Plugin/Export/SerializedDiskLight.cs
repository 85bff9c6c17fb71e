/*
 * Disk-shaped light whose radius is kept in inches while stored and turned into meters when
 * exported.
 */
using System;
using System.Xml.Serialization;
using Eltador.Cad.ExportedWorld;
using Eltador.UnitConversion;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    [XmlType("SketchupDiskLight")]
    public class SerializedDiskLight : SerializedLight
    {
        public double LightSourceRadius { get; set; }

        /// <summary>
        /// The default radius of 0.3 m is stored as about 11.81 inches.
        /// </summary>
        public SerializedDiskLight()
            : base()
        {
            this.LightSourceRadius = LengthUnitConverter.MeterToInch(0.3);
        }

        /// <summary>
        /// Luminosity becomes the exported intensity, and the radius goes back to meters.
        /// </summary>
        public override ExportedLight ConvertToExportedLight()
        {
            return new ExportedDiskLight()
            {
                Intensity = this.Luminosity,
                LightSourceRadius = LengthUnitConverter.InchToMeter(this.LightSourceRadius)
            };
        }
    }
}
