/*
 * Spot light variant that adds a beam angle and passes it with the luminosity into a spot light
 * definition; the angle defaults to 60 degrees, converted to radians.
 */
using System;
using System.Diagnostics.Contracts;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    public class SketchupSpotLight : SketchupLight
    {
        public SketchupSpotLight()
        {
            BeamAngle = LightEditing.AngleConverter.DegreesToRadians(60);
        }

        /// <summary>
        /// Held in radians, as the constructor default shows, so callers supplying degrees must
        /// convert first.
        /// </summary>
        public double BeamAngle { get; set; }

        public override LightEditing.LightDefinition CreateDefinition()
        {
            return new LightEditing.SpotLightDefinition
            {
                Intensity = Luminosity,
                BeamAngle = BeamAngle
            };
        }
    }
}
