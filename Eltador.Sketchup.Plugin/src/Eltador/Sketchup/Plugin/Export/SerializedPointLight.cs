/*
 * Carries a point light's luminosity and emitter radius under the XML type name
 * SketchupPointLight, and turns them into an ExportedPointLight.
 */
using System;
using System.Xml.Serialization;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    [XmlType ("SketchupPointLight")]
    public class SerializedPointLight : SerializedLight
    {
        private const double DefaultLightSourceRadius = 0.0;


        public double LightSourceRadius { get; set; }


        public SerializedPointLight()
        {
            LightSourceRadius = DefaultLightSourceRadius;
        }

        /// <summary>
        /// Luminosity comes from the SerializedLight base. The radius stays 0.0 when the XML omits
        /// it, because the constructor sets it before deserialization fills fields.
        /// </summary>
        public override ExportedLight ConvertToExportedLight()
        {
            return new ExportedPointLight
            {
                Intensity = Luminosity,
                LightSourceRadius = LightSourceRadius
            };
        }
    }
}
