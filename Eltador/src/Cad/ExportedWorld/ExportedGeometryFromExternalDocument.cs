/*
 * Geometry loaded from another document, carrying its file name and the materials it uses.
 * Equality extends the base geometry check with FileName and Materials. The dictionary is compared
 * with the default comparer, which for Dictionary means reference equality, so two records are
 * equal only if they share the same dictionary instance. ToString chains through both PrintMembers
 * overrides, base members first.
 */
namespace Eltador.Cad.ExportedWorld;

public sealed record ExportedGeometryFromExternalDocument : ExportedGeometry
{
    public required string FileName { get; init; }

    public required Dictionary<ExportId, WorldGraphMaterial> Materials { get; init; }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("ExportedGeometryFromExternalDocument");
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
        builder.Append("FileName = ");
        builder.Append(FileName);
        builder.Append(", Materials = ");
        // Like the faces array, the dictionary prints as its type name rather than its entries.
        builder.Append(Materials);
        return true;
    }

    /// <summary>
    /// Hash follows Equals: dictionary contributes its reference hash, not a hash of its contents.
    /// </summary>
    public override int GetHashCode() => (base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(FileName)) * -1521134295 + EqualityComparer<Dictionary<ExportId, WorldGraphMaterial>>.Default.GetHashCode(Materials);

    public bool Equals(ExportedGeometryFromExternalDocument? other) => ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<string>.Default.Equals(FileName, other.FileName) && EqualityComparer<Dictionary<ExportId, WorldGraphMaterial>>.Default.Equals(Materials, other.Materials));
}
