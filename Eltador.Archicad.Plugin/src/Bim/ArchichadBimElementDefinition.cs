/*
 * Immutable record of one host element's GUID, name, category and the flat-world instance ids that
 * display it.
 */
using Eltador.Cad.FlatWorld;

namespace Eltador.Archicad.Plugin.Bim;

public class ArchichadBimElementDefinition
{
    public Guid Id { get; init; }
    public string Name { get; init; }
    public string CategoryName { get; init; }
    public FlatWorldContentInstanceId[] AssociatedInstanceIds { get; init; }
}
