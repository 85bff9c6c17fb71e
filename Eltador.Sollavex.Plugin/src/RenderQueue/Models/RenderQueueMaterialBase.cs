/*
 * Holds the id, name and RGBA color shared by every render-queue material, and writes them as the
 * leading part of each derived record's text form.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using GlmSharp;
#pragma warning disable 1591
#nullable enable
namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    public abstract record RenderQueueMaterialBase(VgsId Id, string Name, dvec4 Color)
    {
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException instead of overflowing the stack if
            // member printing recurses too deeply.
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Id = ");
            builder.Append(this.Id.ToString());
            builder.Append(", Name = ");
            builder.Append((object)this.Name);
            builder.Append(", Color = ");
            builder.Append(this.Color.ToString());
            // Returning true tells callers that members were written, so a derived PrintMembers
            // adds ", " and ToString adds a space before the closing brace.
            return true;
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("RenderQueueMaterialBase");
            stringBuilder.Append(" { ");
            if (this.PrintMembers(stringBuilder))
                stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
    }
}
