/*
 * Holds a spot light's settings in a form that XML serialization reads and writes under the type
 * name SketchupSpotLight, and turns them into an ExportedSpotLight for export.
 */
using System;
using System.Xml.Serialization;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    [XmlType("SketchupSpotLight")]
    public class SerializedSpotLight : SerializedLight
    {
        public double BeamAngle { get; set; }
        

        public SerializedSpotLight()
        {
            // Defaults to a 60° beam, held in radians, about 1.047.
            BeamAngle = Calculator.DegreeToRadian (60);
        }

        public override ExportedLight ConvertToExportedLight()
        {
            // Luminosity, inherited from SerializedLight, becomes Intensity, and BeamAngle passes
            // through with no unit conversion.
            return new ExportedSpotLight
            {
                Intensity = Luminosity,
                BeamAngle = BeamAngle
            };
        }
    }
}
