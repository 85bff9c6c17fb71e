/*
 * Fetches a topography elevation grid from the GMRT GridServer for a bounding box and turns it
 * into a triangle mesh placed relative to a center point. GetElevationMeshAsync squares the box up
 * to its polygon extremes and pads it by a distance derived from the center. It then requests an
 * ASCII grid through the injected HttpDataProvider and parses it with AsciiElevationGridParser.
 * Finally it builds one point per grid cell plus two triangles per cell quad. A failed HTTP status
 * is logged and thrown as HttpRequestException, while a body that cannot be parsed makes the
 * result null.
 */
using Eltador.Core;
using GlmSharp;
using Newtonsoft.Json.Linq;
using Support;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Eltador.SiteModels.Elevation
{
    public class GmrtElevationProvider : IElevationProvider
    {
        #region Fields

        private const string MapServerBaseUrl = "https://www.gmrt.org/services/GridServer";
        private const float DefaultHeight = 0f;
        private const double DefaultResolution = 100d;
        private const double DefaultPrecision = 2d;

        private readonly HttpDataProvider _httpProvider;
        private readonly AsciiElevationGridParser _asciiElevationGridParser;
        private readonly ILogger _logger;

        #endregion Fields

        #region Constructors

        public GmrtElevationProvider(HttpDataProvider httpProvider, AsciiElevationGridParser parser, ILogger logger)
        {
            _httpProvider = httpProvider;
            _asciiElevationGridParser = parser;
            _logger = logger;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// The origin for every relative position is the center of the padded query box, not of the
        /// caller's box. A parse failure returns null, and HTTP failures surface as exceptions from
        /// SendRequestAsync.
        /// </summary>
        public async Task<ElevationData> GetElevationMeshAsync(BoundingBox boundingBox, CancellationToken cancellationToken)
        {
            var gridBoundingBox = GetGridBoundingBox(boundingBox);
            var extensionDistance = GetExtensionDistance(gridBoundingBox);

            var queryBoundingBox = gridBoundingBox.Extend(extensionDistance);

            var rawContent = await GetRawMeshFromServer(queryBoundingBox, cancellationToken);

            if (!_asciiElevationGridParser.TryParse(rawContent, out var elevationGrid))
            {
                return null;
            }

            var elevationData = BuildElevationData(queryBoundingBox.Center, elevationGrid);

            return elevationData;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Min and max over all polygon nodes give an axis-aligned box that covers every node
        /// whatever their order; x feeds Left/Right (longitude in the query) and y feeds Top/Bottom
        /// (latitude).
        /// </summary>
        private BoundingBox GetGridBoundingBox(BoundingBox bounds)
        {
            var boundsPolygon = bounds.GetPolygonNodes();
            var top = boundsPolygon.Max(node => node.y);
            var left = boundsPolygon.Min(node => node.x);
            var right = boundsPolygon.Max(node => node.x);
            var bottom = boundsPolygon.Min(node => node.y);

            var boundingBox = new BoundingBox
            {
                Top = top,
                Left = left,
                Right = right,
                Bottom = bottom
            };

            return boundingBox;
        }

        /// <summary>
        /// Projects the center the fixed distance of 102 along a horizontal and a vertical bearing
        /// and measures the coordinate change of each. The smaller of the two changes becomes the
        /// padding passed to Extend. The bearing flips on the sign of the center coordinate, but
        /// only the absolute difference is kept.
        /// </summary>
        private double GetExtensionDistance(BoundingBox boundingBox)
        {
            var center = boundingBox.Center;

            var distance = 102d;
            var leftBearing = center.x >= 0 ? 270d : 90d;
            var leftNode = CoordinateHelper.ProjectCoordinate(center, leftBearing, distance);
            var horizontalDistance = Math.Abs(center.x - leftNode.x);
            var verticalBearing = center.y >= 0 ? 180d : 0d;
            var topNode = CoordinateHelper.ProjectCoordinate(center, verticalBearing, distance);
            var verticalDistance = Math.Abs(center.y - topNode.y);
            var result = Math.Min(horizontalDistance, verticalDistance);

            return result;
        }

        private async Task<string> GetRawMeshFromServer(BoundingBox boundingBox, CancellationToken cancellationToken)
        {
            // An empty parsed collection is used because its ToString URL-encodes the added pairs
            // into a query string.
            var parameters = HttpUtility.ParseQueryString(string.Empty);

            parameters.Add("minlongitude", FormatAsciiArg(boundingBox.Left));
            parameters.Add("maxlongitude", FormatAsciiArg(boundingBox.Right));
            parameters.Add("minlatitude", FormatAsciiArg(boundingBox.Bottom));
            parameters.Add("maxlatitude", FormatAsciiArg(boundingBox.Top));

            parameters.Add("format", "ascii");
            // The resolution of 100 is sent as the text "100" through the invariant formatter.
            parameters.Add("resolution", FormatAsciiArg(DefaultResolution));

            parameters.Add("layer", "topo");

            var uriBuilder = new UriBuilder(MapServerBaseUrl)
            {
                Query = parameters.ToString()
            };

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
            var response = await SendRequestAsync(requestMessage, cancellationToken);

            // This is reached only for success codes, because SendRequestAsync throws on any other
            // status.
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Being static and internal, this can turn an already parsed grid into mesh data without
        /// any network call. CellSize is the relative offset of one cell step in both axes from the
        /// origin. Start is the grid's lower-left corner relative to the same origin. The converter
        /// takes latitude before longitude.
        /// </summary>
        internal static ElevationData BuildElevationData(dvec2 origin, ElevationGrid asciiGrid)
        {
            var points = BuildPoints(asciiGrid, origin);
            var triangles = BuildTrianglesIndices(asciiGrid);

            var elevationData = new ElevationData
            {
                Points = points.ToArray(),
                TriangleIndices = triangles.ToArray(),
                CellSize = CoordinateConverter.GeographicToRelativePosition(origin, origin.y + asciiGrid.CellSize, origin.x + asciiGrid.CellSize).xy,
                Start = CoordinateConverter.GeographicToRelativePosition(origin, asciiGrid.YllCorner, asciiGrid.XllCorner).xy,
                ColumnCount = asciiGrid.NumberOfColumns,
                RowCount = asciiGrid.NumberOfRows
            };

            return elevationData;
        }

        private static System.Collections.Generic.List<dvec3> BuildPoints(ElevationGrid asciiGrid, dvec2 origin)
        {
            var points = new System.Collections.Generic.List<dvec3>();

            for (int row = 0; row < asciiGrid.NumberOfRows; row++)
            {
                // Row 0 sits at YllCorner, and each later row of Cells is placed one CellSize
                // higher in latitude.
                var rowValue = asciiGrid.YllCorner + (row * asciiGrid.CellSize);

                for (int column = 0; column < asciiGrid.NumberOfColumns; column++)
                {
                    var columnValue = asciiGrid.XllCorner + (column * asciiGrid.CellSize);
                    // The no-data check below is an exact float equality against the grid's marker
                    // value.
                    var height = asciiGrid.Cells[row][column];

                    // No data, default to 0
                    if (height == asciiGrid.NoDataValue)
                    {
                        height = DefaultHeight;
                    }

                    // Points are appended row by row, so a point's list index is row *
                    // NumberOfColumns + column, which GetIndex relies on.
                    points.Add(CoordinateConverter.GeographicToRelativePosition(origin, rowValue, columnValue, height));
                }
            }

            return points;
        }

        /// <summary>
        /// Each cell bounded by four neighbouring points yields two triangles, giving
        /// (rows-1)*(columns-1)*6 indices. A grid with fewer than two rows or columns yields none.
        /// For example, with 3 columns, the cell at row 0, column 0 has x0y0=0, x1y0=1, x0y1=3 and
        /// x1y1=4. It emits (0,1,3) and (1,4,3).
        /// </summary>
        private static System.Collections.Generic.List<int> BuildTrianglesIndices(ElevationGrid asciiGrid)
        {
            var result = new System.Collections.Generic.List<int>();

            for (int row = 0; row < asciiGrid.NumberOfRows - 1; row++)
            {
                for (int column = 0; column < asciiGrid.NumberOfColumns - 1; column++)
                {
                    var x0y0 = GetIndex(asciiGrid, row, column);
                    var x0y1 = GetIndex(asciiGrid, row + 1, column);
                    var x1y0 = GetIndex(asciiGrid, row, column + 1);
                    var x1y1 = GetIndex(asciiGrid, row + 1, column + 1);

                    result.Add(x0y0);
                    result.Add(x1y0);
                    result.Add(x0y1);

                    result.Add(x1y0);
                    result.Add(x1y1);
                    result.Add(x0y1);
                }
            }

            return result;
        }

        private static int GetIndex(ElevationGrid asciiGrid, int row, int column)
        {
            return (row * asciiGrid.NumberOfColumns) + column;
        }

        /// <summary>
        /// For a non-success status, the error text is the "dump" field of a JSON body when one can
        /// be read. If parsing or reading it fails, the empty catch leaves the raw body as the
        /// message. The log line always carries the raw body.
        /// </summary>
        private async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage requestMessage, CancellationToken cancellationToken)
        {
            var response = await _httpProvider.SendAsync(requestMessage, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                var error = content;
                try
                {
                    var obj = JObject.Parse(content);
                    error = obj["dump"].Value<string>();
                }
                catch { }

                _logger.TryLogError($"Failed to fetch raw ascii elevation with HTTP code {response.StatusCode} for the request {requestMessage.RequestUri} with message {content}");
                throw new HttpRequestException(error);
            }

            return response;
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the thread culture, so
        /// -12.5 is sent as "-12.5" and not "-12,5".
        /// </summary>
        private static string FormatAsciiArg(double value)
        {
            var result = value.ToString(CultureInfo.InvariantCulture);

            return result;
        }

        #endregion Private Methods
    }
}
