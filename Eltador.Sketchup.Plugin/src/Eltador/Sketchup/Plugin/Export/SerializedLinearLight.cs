/*
 * Linear light whose length is kept in inches while stored and turned into meters on export.
 */
using System;
using System.Xml.Serialization;
using Eltador.Cad.ExportedWorld;
using Eltador.UnitConversion;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    [XmlType("SketchupLinearLight")]
    public class SerializedLinearLight : SerializedLight
    {
        public double Length { get; set; }

        /// <summary>
        /// The default length of 0.3 m is stored as about 11.81 inches.
        /// </summary>
        public SerializedLinearLight()
            : base()
        {
            this.Length = LengthUnitConverter.MeterToInch(0.3);
        }

        /// <summary>
        /// Luminosity becomes the exported intensity, and the length goes back to meters.
        /// </summary>
        public override ExportedLight ConvertToExportedLight()
        {
            return new ExportedLinearLight()
            {
                Intensity = this.Luminosity,
                Length = LengthUnitConverter.InchToMeter(this.Length)
            };
        }
    }
}
