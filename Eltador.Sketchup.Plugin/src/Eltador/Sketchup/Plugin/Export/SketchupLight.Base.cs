/*
 * Holds the base light settings shared by the exported light types: a luminosity defaulting to
 * 1000, a copy method, and a virtual factory that subclasses override to build their own
 * definition type.
 */
using System;
using System.Diagnostics.Contracts;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    public class SketchupLight
    {
        public SketchupLight()
        {
            Luminosity = 1000;
        }

        public double Luminosity { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow, so reference-typed members such as a subclass's byte array
        /// are shared between the clone and the original.
        /// </summary>
        public virtual SketchupLight Clone()
        {
            return (SketchupLight)this.MemberwiseClone();
        }

        public virtual LightEditing.LightDefinition CreateDefinition()
        {
            return new LightEditing.LightDefinition
            {
                Intensity = Luminosity
            };
        }
    }
}
