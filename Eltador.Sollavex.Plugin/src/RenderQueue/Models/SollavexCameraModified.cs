/*
 * Turns a camera update into a record whose ToString output is built by PrintMembers, which writes
 * the camera's own text between the record name and braces.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using GlmSharp;
using SollavexCamera = Eltador.Sollavex.Plugin.Models.SollavexCamera;
#pragma warning disable 1591
#nullable enable
namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// Wraps a camera update. Equality and printing depend entirely on SollavexCamera's own
    /// Equals and ToString.
    /// </summary>
    public record SollavexCameraModified(SollavexCamera Camera)
    {
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException instead of overflowing if nested printing
            // runs too deep.
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Camera = ");
            // Camera must be non-null here, or ToString throws.
            builder.Append(this.Camera.ToString());
            return true;
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SollavexCameraModified");
            stringBuilder.Append(" { ");
            // PrintMembers always returns true, so the output always reads "SollavexCameraModified
            // { Camera = X }".
            if (this.PrintMembers(stringBuilder))
                stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
    }
}
