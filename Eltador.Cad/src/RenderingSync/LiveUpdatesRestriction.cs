using Eltador.Cad.Materials;

namespace Eltador.Cad.RenderingSync;

/// <summary>
/// Degree to which the host limits live propagation of material edits.
/// </summary>
public enum LiveUpdatesRestriction
{
    /// <summary>
    /// No capabilities are restricted.
    /// </summary>
    None,
    /// <summary>
    /// No live updates are possible in the CAD application.
    /// </summary>
    Disabled,
    /// <summary>
    /// The CAD application only applies changes to its rendering representation after a call to <see cref="ICadMaterial.WriteAsync"/>.
    /// </summary>
    Enforced
}
