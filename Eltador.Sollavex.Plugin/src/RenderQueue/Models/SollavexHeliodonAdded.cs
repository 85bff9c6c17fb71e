/*
 * Pairs the id of a newly added heliodon with its heliodon data for a render-queue transaction,
 * and prints both as "SollavexHeliodonAdded { Id = ..., Heliodon = ... }".
 */
using System.Runtime.CompilerServices;
using System.Text;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;
#pragma warning disable 1591
#nullable enable
namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    public record SollavexHeliodonAdded(VgsId Id, SollavexHeliodon Heliodon)
    {
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            // Guards against runaway recursion if the heliodon's own text form prints further
            // records.
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Id = ");
            builder.Append(this.Id.ToString());
            builder.Append(", Heliodon = ");
            // Append(object) uses the heliodon's own ToString and writes nothing if Heliodon is
            // null.
            builder.Append((object)this.Heliodon);
            return true;
        }
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SollavexHeliodonAdded");
            stringBuilder.Append(" { ");
            if (this.PrintMembers(stringBuilder))
                stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
    }
}
