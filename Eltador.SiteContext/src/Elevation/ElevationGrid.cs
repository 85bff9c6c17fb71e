using System.Diagnostics.CodeAnalysis;

namespace Eltador.SiteContext.Elevation;

/// <summary>
/// Square grid that depicts the elevation of a specific area.
/// </summary>
/// <remarks>
/// - Representation: ESRI ASCII grid with 2D array for elevation cells
/// - See also https://support.esri.com/en-us/gis-dictionary/ascii-grid-format and https://en.wikipedia.org/wiki/Esri_grid
/// </remarks>
public class ElevationGrid
{
    /// <summary>
    /// Gets the number of columns within the elevation grid.
    /// </summary>
    public int NumberOfColumns { get; init; }

    /// <summary>
    /// Gets the number of rows within the elevation grid.
    /// </summary>
    public int NumberOfRows { get; init; }

    /// <summary>
    /// Gets the lower left corner X coordinate.
    /// </summary>
    public double XllCorner { get; init; }

    /// <summary>
    /// Gets the lower left corner Y coordinate.
    /// </summary>
    public double YllCorner { get; init; }

    /// <summary>
    /// Gets the (square) cell size of the elevation grid.
    /// </summary>
    public double CellSize { get; init; }

    /// <summary>
    /// Gets the NoDataValue, to represent empty/nonexistent cells in the grid.
    /// </summary>
    public double NoDataValue { get; init; }

    /// <summary>
    /// Gets the elevation data of the grid.
    /// </summary>
    public float[][] Cells { get; init; }
}
