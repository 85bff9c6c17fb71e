using Eltador.Cad.FlatWorld;

namespace Eltador.Cad.Bim;

/// <summary>
/// An element from a CAD's BIM representation.
/// </summary>
public interface IBimElement
{
    /// <summary>
    /// The name of the element.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// The category for the element.
    /// </summary>
    string CategoryName { get; }

    /// <summary>
    /// The IDs of all corresponding <see cref="IFlatWorldHandle"/> content instances,
    /// across all <see cref="IFlatWorldHandle"/>, for this <see cref="IBimElement"/>.
    /// </summary>
    FlatWorldContentInstanceId[] AssociatedInstanceIds { get; }

    /// <summary>
    /// Gets all <see cref="BimInfo"/> entries for a given <see cref="IBimElement"/>.
    /// </summary>
    Task<BimInfo[]> GetAllInfoAsync();
}
