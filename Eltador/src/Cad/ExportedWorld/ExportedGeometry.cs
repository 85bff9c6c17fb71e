/*
 * Geometry content made of faces plus a billboard setting, with hand-written record equality that
 * compares Faces as an unordered set. Because faces compare by reference, two geometries are equal
 * when they hold the same face objects in any order. ToString and PrintMembers follow the record
 * printing pattern so derived records can append their own members after these.
 */
namespace Eltador.Cad.ExportedWorld;

public record ExportedGeometry : ExportedModelContent
{
    public required ExportedFace[] Faces { get; init; }

    public BillboardConfiguration BillboardConfiguration { get; init; }

    /// <summary>
    /// Mixes the base hash, the order-independent face hash and the billboard hash with a fixed
    /// multiplier, staying consistent with Equals below.
    /// </summary>
    public override int GetHashCode() =>
        (base.GetHashCode() * -1521134295 + ArrayBySetComparer.GetHashCode(Faces)) * -1521134295 +
        EqualityComparer<BillboardConfiguration>.Default.GetHashCode(BillboardConfiguration);

    public virtual bool Equals(ExportedGeometry? other) =>
        ReferenceEquals(this, other) || (base.Equals(other) && ArrayBySetComparer.Equals(Faces, other.Faces) && EqualityComparer<BillboardConfiguration>.Default.Equals(BillboardConfiguration, other.BillboardConfiguration));

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("ExportedGeometry");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("Faces = ");
        // Appending an array prints its type name, not the faces.
        builder.Append(Faces);
        builder.Append(", BillboardConfiguration = ");
        builder.Append(BillboardConfiguration.ToString());
        return true;
    }
}
