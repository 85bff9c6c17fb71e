/*
 * A model definition: one content item plus child instances placed inside it. Equality is by
 * reference, so Distinct and dictionaries treat each object separately.
 */
using System.Runtime.CompilerServices;

namespace Eltador.Cad.ExportedWorld;

public sealed record ExportedModelDefinition
{
    public ExportId Id { get; init; }

    public ExportedModelContent Content { get; init; }

    public ExportedModelInstance[] SubInstances { get; init; } = [];

    public bool Equals(ExportedModelDefinition? other) => ReferenceEquals(this, other);

    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
}
