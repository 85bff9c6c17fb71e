/*
 * Fetches a terrain grid for a bounding box from a web grid service and turns it into a triangle
 * mesh. GetElevationMeshAsync first flattens the box to an axis-aligned latitude/longitude box,
 * estimates one grid cell's size in degrees and extends the box by that amount. It then requests
 * an ESRI ASCII grid, parses it with the injected parser and converts it into ElevationData
 * relative to the extended box's center. A failed parse yields null. A non-success HTTP response
 * is logged and thrown as HttpRequestException.
 */
using System.Diagnostics.CodeAnalysis;
using Eltador.Network;
using GlmSharp;
using Newtonsoft.Json.Linq;

namespace Eltador.SiteContext.Elevation;

/// <summary>
/// Uses GMRT precision standards (100 m) to retrieve elevation data.
/// </summary>
/// <remarks>
/// See https://www.gmrt.org/services/gridServerWebServices.php
/// </remarks>
public class GmrtElevationProvider : IElevationProvider
{
    /// <summary>
    /// Service for retrieving elevation data.
    /// </summary>
    private const string GridServiceUri = "https://www.gmrt.org/services/GridServer";

    /// <summary>
    /// A valid value to assign if elevation is missing from the data.
    /// </summary>
    private const float FallbackElevation = 0f;

    /// <summary>
    /// Resolution of elevation grid.
    /// </summary>
    /// <seealso href="https://www.gmrt.org/services/mapserver/wcs-elevation?#params"/>
    private const double GridPrecisionInMeter = 100;

    /// <summary>
    /// Margin added to the grid resolution when estimating the cell size.
    /// </summary>
    /// <seealso href="https://www.gmrt.org/services/mapserver/wcs-elevation?#params"/>
    private const double GridPrecisionEpsilon = 2;

    /// <summary>
    /// Client for calling web services with http requests.
    /// </summary>
    private readonly IHttpProvider _httpProvider;

    /// <summary>
    /// Parser for creating elevation data from a grid (ascii) structure.
    /// </summary>
    private readonly AsciiElevationGridParser _parser;
    private readonly ILogger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="GmrtElevationProvider"/> class.
    /// </summary>
    /// <param name="httpProvider">Client for calling web services with http requests.</param>
    /// <param name="parser">Parser for creating elevation data from a grid (ascii) structure.</param>
    /// <param name="logger"> Logger for use with GMRT </param>
    public GmrtElevationProvider(IHttpProvider httpProvider, AsciiElevationGridParser parser, ILogger logger)
    {
        _httpProvider = httpProvider;
        _parser = parser;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<ElevationData> GetElevationMeshAsync(BoundingBox boundingBox, CancellationToken cancellationToken)
    {
        // The rotated box's corner nodes are reduced to their min/max so that the service, which
        // takes plain latitude/longitude limits, covers the whole rotated area.
        var unrotatedBoundingBox = GetUnrotatedBoundingBox(boundingBox);
        var estimatedCellSize = EstimatedCellSize(unrotatedBoundingBox);
        var extendedBoundingBox = unrotatedBoundingBox.Extend(estimatedCellSize);
        var rawElevationGrid = await RequestElevationDataAsync(extendedBoundingBox, cancellationToken);
        // A null result here means the response was not a parseable grid, not that the request
        // failed; request failures throw before this point.
        if (!_parser.TryParse(rawElevationGrid, out var elevationGrid))
        {
            return null;
        }

        // The extended box's center is the origin for every vertex, so Start, CellSize and Points
        // all share one relative space.
        return ParseElevationGrid(extendedBoundingBox.Center, elevationGrid);
    }

    private BoundingBox GetUnrotatedBoundingBox(BoundingBox boundingBox)
    {
        var polygonNodes = boundingBox.GetPolygonNodes();
        // Node y is used as latitude and x as longitude throughout.
        var maxLat = polygonNodes.Max(c => c.y);
        var minLong = polygonNodes.Min(c => c.x);
        var maxLong = polygonNodes.Max(c => c.x);
        var minLat = polygonNodes.Min(c => c.y);

        return new BoundingBox
        {
            Top = maxLat,
            Left = minLong,
            Right = maxLong,
            Bottom = minLat,
        };
    }

    private double EstimatedCellSize(BoundingBox boundingBox)
    {
        dvec2 center = boundingBox.Center;

        // Hardcode the max precision (100m resolution)
        const double MeterPerCell = GridPrecisionInMeter + GridPrecisionEpsilon;

        // Find estimated horizontal cell size, relative from the middle point of the bounding box, i.e. "unit"
        var horizontalBearing = center.x >= 0 ? 270d : 90d;
        var horizontalUnit = CoordinateHelper.ProjectCoordinate(center, horizontalBearing, MeterPerCell);
        var horizontalCellSize = Math.Abs(center.x - horizontalUnit.x);

        // Find estimated vertical cell size, relative from the middle point of the bounding box, i.e. "unit"
        var verticalAngle = center.y >= 0 ? 180d : 0d;
        var verticalUnit = CoordinateHelper.ProjectCoordinate(center, verticalAngle, MeterPerCell);
        var verticalCellSize = Math.Abs(center.y - verticalUnit.y);

        // Return the smaller cell size
        return Math.Min(horizontalCellSize, verticalCellSize);
    }

    private async Task<string> RequestElevationDataAsync(BoundingBox boundingBox, CancellationToken cancellationToken)
    {
        // An empty parsed query string yields a collection whose ToString URL-encodes the added
        // pairs into a query.
        var query = System.Web.HttpUtility.ParseQueryString(string.Empty);
        query.Add("minlongitude", ToInvariantString(boundingBox.Left));
        query.Add("maxlongitude", ToInvariantString(boundingBox.Right));
        query.Add("minlatitude",  ToInvariantString(boundingBox.Bottom));
        query.Add("maxlatitude",  ToInvariantString(boundingBox.Top));
        query.Add("format", "esriascii");
        // The requested resolution is the same constant used in the cell-size estimate, so the
        // margin matches the grid spacing asked for.
        query.Add("mresolution", ToInvariantString(GridPrecisionInMeter));
        query.Add("layer", "topo");

        var builder = new UriBuilder(OutsideServices.GetAddress(GridServiceUri)) { Query = query.ToString() };
        var request = new HttpRequestMessage(HttpMethod.Get, builder.Uri);
        var response = await SendAndVerifyResponseAsync(request, cancellationToken);
        return await response.Content.ReadAsStringAsync();
    }

    internal static ElevationData ParseElevationGrid(dvec2 center, ElevationGrid elevationGrid)
    {
        var vertices = GetVertices(elevationGrid, center);
        var triangleIndices = GetTriangleIndices(elevationGrid);

        return new ElevationData
        {
            Points = vertices.ToArray(),
            TriangleIndices = triangleIndices.ToArray(),
            CellSize = CoordinateConverter.GeographicToRelativePosition(center, center.y + elevationGrid.CellSize, center.x + elevationGrid.CellSize, 0).xy,
            Start = CoordinateConverter.GeographicToRelativePosition(center, elevationGrid.YllCorner, elevationGrid.XllCorner, 0).xy,
            ColumnCount = elevationGrid.NumberOfColumns,
            RowCount = elevationGrid.NumberOfRows,
        };
    }

    private static List<dvec3> GetVertices(ElevationGrid elevationGrid, dvec2 center)
    {
        var vertices = new List<dvec3>();
        // Vertices are stored row by row, and row 0 lies at YllCorner, the southern edge, with
        // latitude rising per row. Index = row * NumberOfColumns + column.
        for (var rowIndex = 0; rowIndex < elevationGrid.NumberOfRows; rowIndex++)
        {
            var latitude = elevationGrid.YllCorner + (rowIndex * elevationGrid.CellSize);
            for (var columnIndex = 0; columnIndex < elevationGrid.NumberOfColumns; columnIndex++)
            {
                var longitude = elevationGrid.XllCorner + (columnIndex * elevationGrid.CellSize);
                var elevation = elevationGrid.Cells[rowIndex][columnIndex];
                // NoData cells become 0 so the mesh has no holes; such vertices sit at zero height
                // rather than being dropped.
                if (elevation == elevationGrid.NoDataValue)
                {
                    elevation = FallbackElevation;
                }

                vertices.Add(CoordinateConverter.GeographicToRelativePosition(center, latitude, longitude, elevation));
            }
        }

        return vertices;
    }

    /// <summary>
    /// Each grid cell yields two triangles and six indices, so cell (column c, row r) starts at (r
    /// * (NumberOfColumns - 1) + c) * 6, the layout ElevationInterpolator relies on.
    /// </summary>
    private static List<int> GetTriangleIndices(ElevationGrid elevationGrid)
    {
        var indices = new List<int>();
        // Loops stop one short of the counts because each cell spans a vertex and its next
        // neighbour on both axes.
        for (var rowIndex = 0; rowIndex < elevationGrid.NumberOfRows - 1; rowIndex++)
        {
            for (var columnIndex = 0; columnIndex < elevationGrid.NumberOfColumns - 1; columnIndex++)
            {
                var topIndex = GetIndex(elevationGrid, rowIndex, columnIndex);
                var bottomIndex = GetIndex(elevationGrid, rowIndex + 1, columnIndex);
                var leftIndex = GetIndex(elevationGrid, rowIndex, columnIndex + 1);
                var rightIndex = GetIndex(elevationGrid, rowIndex + 1, columnIndex + 1);
                // Example with 3 columns: cell (row 0, column 0) uses vertices 0, 1, 3 and 4,
                // giving triangles (0, 1, 3) and (1, 4, 3).
                indices.Add(topIndex);
                indices.Add(leftIndex);
                indices.Add(bottomIndex);
                indices.Add(leftIndex);
                indices.Add(rightIndex);
                indices.Add(bottomIndex);
            }
        }

        return indices;
    }

    private static int GetIndex(ElevationGrid elevationGrid, int row, int column)
    {
        return (row * elevationGrid.NumberOfColumns) + column;
    }

    /// <summary>
    /// Returns the response only for success status codes; for any other status, the message is
    /// taken from the body first.
    /// </summary>
    private async Task<HttpResponseMessage> SendAndVerifyResponseAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var response = await _httpProvider.SendAsync(request, cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync();

            string exceptionMessage;
            try
            {
                // If the body is not JSON with a usable Message field, the raw body text is used
                // as the exception message instead.
                exceptionMessage = JObject.Parse(content)["Message"].Value<string>();
            }
            catch
            {
                exceptionMessage = content;
            }

            // The log gets the full body and request URI, while the thrown exception carries only
            // the extracted message.
            _logger.LogError($"{response.StatusCode} status code when requesting {request.RequestUri}\nMessage: {content}");

            throw new HttpRequestException(exceptionMessage);
        }

        return response;
    }

    /// <summary>
    /// Invariant culture keeps a period as the decimal separator in query values whatever the
    /// current culture is.
    /// </summary>
    private static string ToInvariantString(double toBeConverted) => toBeConverted.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
