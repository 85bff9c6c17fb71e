/*
 * Describes a self-lit render-queue material. It adds a brightness value to the shared id, name
 * and color, and extends the record's text form so that Brightness follows the base members.
 */
using System.Text;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using GlmSharp;
#nullable enable
namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    public record RenderQueueLuminousMaterial : RenderQueueMaterialBase
    {
        private readonly double _brightness;

        /// <summary>
        /// The RGB color gets alpha 1.0 before it reaches the base, so a color of (0.8, 0.6, 0.2)
        /// is stored as Color (0.8, 0.6, 0.2, 1.0).
        /// </summary>
        public RenderQueueLuminousMaterial(VgsId id, string name, dvec3 color, double brightness)
            : base(id, name, new dvec4(color, 1.0))
        {
            _brightness = brightness;
        }

        public double Brightness => _brightness;

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("RenderQueueLuminousMaterial");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
                stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
                builder.Append(", ");
            builder.Append("Brightness = ");
            builder.Append(Brightness.ToString());
            return true;
        }
    }
}
