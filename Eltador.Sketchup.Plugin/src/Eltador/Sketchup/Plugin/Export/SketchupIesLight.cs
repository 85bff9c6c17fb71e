/*
 * Light that carries an IES file name and its raw bytes, and passes them together with the
 * inherited luminosity into an IES light definition.
 */
using System;
using System.Diagnostics.Contracts;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    public class SketchupIesLight : SketchupLight
    {
        public string OriginalIesFile { get; set; }
        public byte[] IesData { get; set; }

        public override LightEditing.LightDefinition CreateDefinition()
        {
            return new LightEditing.IesLightDefinition
            {
                Intensity = Luminosity,
                IesFile = OriginalIesFile,
                IesFileContent = IesData
            };
        }
    }
}
