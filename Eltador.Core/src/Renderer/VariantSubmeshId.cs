/*
 * Value-type key naming one submesh by its variant GUID, mesh index and submesh index, with
 * equality over all three parts.
 */
using System;

namespace Eltador.Renderer
{
    public struct VariantSubmeshId
    {
        public Guid Variant { get; }
        public int Mesh { get; }
        public int Submesh { get; }

        public VariantSubmeshId(Guid variant, int mesh, int submesh)
        {
            Variant = variant;
            Mesh = mesh;
            Submesh = submesh;
        }

        public override string ToString()
        {
            // Prints the parts from innermost to outermost, e.g. "2 <- 1 <- <guid>".
            return $"{Submesh} <- {Mesh} <- {Variant}";
        }

        public override bool Equals(object obj)
        {
            if (obj is VariantSubmeshId id)
            {
                return id.Variant == Variant && id.Mesh == Mesh && id.Submesh == Submesh;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // XOR mixes the parts, so (g, 1, 2) and (g, 2, 1) share a hash code; Equals still
            // tells them apart.
            return Variant.GetHashCode() ^ Mesh ^ Submesh;
        }

        public static bool operator ==(VariantSubmeshId left, VariantSubmeshId right)
        {
            // Goes through Equals(object), so each comparison boxes the right operand.
            return left.Equals(right);
        }

        public static bool operator !=(VariantSubmeshId left, VariantSubmeshId right)
        {
            return !(left == right);
        }
    }
}
