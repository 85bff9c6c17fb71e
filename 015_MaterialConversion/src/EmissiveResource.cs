/*
 * Builds an emissive material whose RGB color is widened to a dvec4 with fourth component 1.0 for
 * the base, and keeps brightness read-only.
 */
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;

namespace MaterialConversion
{
    public sealed class EmissiveResource : MaterialBase
    {
        private readonly double brightness;

        public double Brightness => brightness;

        public EmissiveResource(VgsId id, string name, dvec3 color, double brightness)
            : base(id, name, new dvec4(color, 1.0))
        {
            this.brightness = brightness;
        }
    }
}
