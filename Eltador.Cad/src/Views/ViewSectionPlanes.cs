using GlmSharp;

namespace Eltador.Cad.Views;

/// <summary>
/// Represents the section-plane state of jobs.
/// </summary>
public sealed class ViewSectionPlanes
{
    /// <summary>
    /// The constructor is private so instances come only from CreateFromSectionPlanes or
    /// NoAssociatedSectionPlanes, keeping the flag and the planes consistent.
    /// </summary>
    private ViewSectionPlanes()
    {
    }

    /// <summary>
    /// Gets or sets the boolean flag that is used to inform this job that it should used the
    /// global section plane state, gathered from active annotations, or determined programmatically.
    /// </summary>
    public bool UseGlobalSectionPlanes { get; private init; }

    /// <summary>
    /// Creates a new instance of <see cref="ViewSectionPlanes"/> from the provided <paramref name="sectionPlanes"/>.
    /// </summary>
    /// <param name="sectionPlanes">The section planes.</param>
    /// <returns>The created instance.</returns>
    public static ViewSectionPlanes CreateFromSectionPlanes(params dvec4[] sectionPlanes)
    {
        // Explicit planes always switch off the global state, so SectionPlanes is honoured.
        // Calling with no arguments gives an empty array, which still means no clipping for this
        // job rather than falling back to global planes.
        return new ViewSectionPlanes
        {
            UseGlobalSectionPlanes = false,
            SectionPlanes = sectionPlanes
        };
    }

    /// <summary>
    /// Gets a boolean flag that is used to inform this render/merge job that a rendering should
    /// be requested with section planes, gathered from available annotations.
    /// </summary>
    public static ViewSectionPlanes NoAssociatedSectionPlanes { get; } = new()
        { UseGlobalSectionPlanes = true };

    /// <summary>
    /// Gets the array of section planes in consideration only if
    /// <see cref="UseGlobalSectionPlanes"/> was set to <see langword="false"/>.
    /// The xyz of each component specify a direction orthogonal to the plane pointing towards the
    /// clipping side, and w specifies the distance of the origin to the plane along this direction.
    /// </summary>
    public dvec4[] SectionPlanes { get; private init; } = [];
}
