/*
 * Groups one batch of render-queue changes: a world-tree delta, the heliodons added and removed,
 * and an optional camera. All members are init-only, so a transaction is filled in by an object
 * initializer and the instance is not changed afterwards.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using SollavexCamera = Eltador.Sollavex.Plugin.Models.SollavexCamera;
#pragma warning disable 1591
#nullable enable
namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    public record RenderQueueTransaction
    {
        public SollavexWorldTreeDelta WorldTreeDelta { get; init; }

        public SollavexHeliodonAdded[] HeliodonsAdded { get; init; }

        public SollavexHeliodonRemoved[] HeliodonsRemoved { get; init; }

        public SollavexCamera? Camera { get; init; }

        protected virtual bool PrintMembers(StringBuilder builder)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("WorldTreeDelta = ");
            builder.Append((object)this.WorldTreeDelta);
            builder.Append(", HeliodonsAdded = ");
            // Arrays go through Append(object), which writes the array's type name rather than its
            // elements.
            builder.Append((object)this.HeliodonsAdded);
            builder.Append(", HeliodonsRemoved = ");
            builder.Append((object)this.HeliodonsRemoved);
            builder.Append(", Camera = ");
            builder.Append(this.Camera.ToString());
            return true;
        }

        /// <summary>
        /// Produces "RenderQueueTransaction { WorldTreeDelta = ..., HeliodonsAdded = ...,
        /// HeliodonsRemoved = ..., Camera = ... }". PrintMembers always returns true, so the space
        /// before the brace is always written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("RenderQueueTransaction");
            stringBuilder.Append(" { ");
            if (this.PrintMembers(stringBuilder))
                stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
    }
}
