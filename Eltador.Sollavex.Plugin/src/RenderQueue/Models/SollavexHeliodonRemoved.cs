/*
 * Identifies a heliodon to drop in a render-queue transaction by its id alone, since removal needs
 * no heliodon data. Its text form is "SollavexHeliodonRemoved { Id = ... }".
 */
using System.Runtime.CompilerServices;
using System.Text;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using GlmSharp;
#pragma warning disable 1591
#nullable enable
namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    public record SollavexHeliodonRemoved(VgsId Id)
    {
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Id = ");
            builder.Append(this.Id.ToString());
            // Always true, so ToString always adds a space before the closing brace.
            return true;
        }
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SollavexHeliodonRemoved");
            stringBuilder.Append(" { ");
            if (this.PrintMembers(stringBuilder))
                stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
    }
}
