using GlmSharp;

namespace Eltador.SiteContext.Elevation;

/// <summary>
/// All information needed to reproduce the site's elevation as a triangle mesh grid.
/// </summary>
[Serializable]
public sealed record ElevationData
{
    /// <summary>
    /// The elevation mesh's vertices.
    /// </summary>
    public dvec3[] Points { get; init; }

    /// <summary>
    /// The indices for the elevation mesh's triangles.
    /// </summary>
    public int[] TriangleIndices { get; init; }

    /// <summary>
    /// Size of each cell within the grid.
    /// </summary>
    public dvec2 CellSize { get; init; }

    /// <summary>
    /// Start of the grid on its x/y plane.
    /// </summary>
    public dvec2 Start { get; init; }

    /// <summary>
    /// Number of grid cell columns.
    /// </summary>
    public int ColumnCount { get; init; }

    /// <summary>
    /// Number of grid cell rows.
    /// </summary>
    public int RowCount { get; init; }

    /// <summary>
    /// Number of cells per row of grid cells.
    /// </summary>
    public int CellStride => ColumnCount - 1;

    /// <summary>
    /// Width of the grid starting on its x plane.
    /// </summary>
    public double Width => (ColumnCount - 1) * CellSize.x;

    /// <summary>
    /// Height of the grid starting on its y plane.
    /// </summary>
    public double Height => (RowCount - 1) * CellSize.y;

    /// <summary>
    /// Bottom right corner of the grid.
    /// </summary>
    public dvec2 End => Start + new dvec2(Width, Height);

    /// <summary>
    /// Indicates whether the elevation data is empty.
    /// </summary>
    public bool IsEmpty => !TriangleIndices.Any();
}
