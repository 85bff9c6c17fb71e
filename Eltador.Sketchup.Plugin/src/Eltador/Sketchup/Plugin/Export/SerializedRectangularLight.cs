/*
 * Holds a rectangular light's size in inches, defaulting to 0.2 m per side, and converts it to an
 * ExportedRectangularLight expressed in meters.
 */
using System;
using System.Xml.Serialization;
using Eltador.Cad.ExportedWorld;
using Eltador.UnitConversion;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    [XmlType ("SketchupRectangularLight")]
    public class SerializedRectangularLight : SerializedLight
    {
        public double Width { get; set; }

        public double Length { get; set; }


        public SerializedRectangularLight()
        {
            // Values are stored in inches, so 0.2 m becomes about 7.87 in here and converts back
            // to 0.2 m on export.
            Width = LengthUnitConverter.MeterToInch (0.2);
            Length = LengthUnitConverter.MeterToInch (0.2);
        }

        public override ExportedLight ConvertToExportedLight ()
        {
            return new ExportedRectangularLight
            {
                Intensity = Luminosity,
                Width = LengthUnitConverter.InchToMeter (Length),
                Length = LengthUnitConverter.InchToMeter (Width)
            };
        }
    }
}
