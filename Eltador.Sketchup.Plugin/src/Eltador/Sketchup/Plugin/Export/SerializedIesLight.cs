/*
 * IES light that carries the IES file name and its raw file bytes, both passed to the exported
 * light as they are.
 */
using System;
using System.Xml.Serialization;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    [XmlType("SketchupIesLight")]
    public class SerializedIesLight : SerializedLight
    {
        public string? OriginalIesFile { get; set; }
        public byte[]? IesData { get; set; }

        /// <summary>
        /// Both values may be null, and the byte array is handed over by reference rather than
        /// copied.
        /// </summary>
        public override ExportedLight ConvertToExportedLight()
        {
            return new ExportedIesLight()
            {
                Intensity = this.Luminosity,
                IesFile = this.OriginalIesFile,
                IesFileContent = this.IesData
            };
        }
    }
}
