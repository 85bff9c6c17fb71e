using System.Collections.Generic;
using System.Globalization;

namespace Eltador.SiteContext.Elevation;

/// <summary>
/// Reads the six header lines in fixed order, then nrows lines of ncols space-separated values.
/// </summary>
public class AsciiElevationGridParser
{
    /*
    The header takes this form:

    NCOLS xxx
    NROWS xxx
    XLLCORNER xxx
    YLLCORNER xxx
    CELLSIZE xxx
    NODATA_VALUE xxx

    The illustration below shows the relationships between world coordinate space (xMin, xMax, yMin, yMax) and raster space.Both spaces are measured in ‘double’ (floating point) space.The terms ‘left’, ‘right’, ‘top’, and ‘bottom’ are used to refer to edges of the CELLS, not the CENTERS of the cells. The raster has a cellsize which is the width and height of a pixel.

    In the case of ascii grids, the xLLCorner and yLLCorner are the left bottom of the grid, and are therefore xMin respectivly yMin.
    */


    private readonly ILogger _logger;

    public AsciiElevationGridParser(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// A fresh session per call keeps no line cursor between calls, so one parser can be reused.
    /// </summary>
    public bool TryParse(string asciiElevationGridString, out ElevationGrid? elevationGrid)
    {
        var session = new AsciiElevationGridParserSession(_logger);
        return session.TryParse(asciiElevationGridString, out elevationGrid);
    }

    private class AsciiElevationGridParserSession
    {
        private readonly ILogger _logger;
        private string[] _lines;
        private int _nextLineIndex;

        public AsciiElevationGridParserSession(ILogger logger)
        {
            _logger = logger;
        }

        public bool TryParse(string asciiElevationGridString, out ElevationGrid? elevationGrid)
        {
            // Split on '\n' alone; a trailing '\r' is tolerated because the number parsers accept
            // trailing white space and data rows are trimmed.
            _lines = asciiElevationGridString.Split('\n');

            // Keys must appear in exactly this order, one per line; their case is ignored.
            // The first failure stops the chain.
            if (TryParseInteger("ncols", out var ncols) &&
                TryParseInteger("nrows", out var nrows) &&
                TryParseDouble("xllcorner", out var xllcorner) &&
                TryParseDouble("yllcorner", out var yllcorner) &&
                TryParseDouble("cellsize", out var cellsize) &&
                TryParseDouble("nodata_value", out var nodataValue) &&
                TryParseFloatArray(nrows, ncols, out var cells))
            {
                elevationGrid = new ElevationGrid
                {
                    NumberOfColumns = ncols,
                    NumberOfRows =nrows,
                    XllCorner = xllcorner,
                    YllCorner = yllcorner,
                    CellSize = cellsize,
                    NoDataValue = nodataValue,
                    Cells = cells
                };

                return true;
            }

            elevationGrid = default;
            return false;
        }

        private bool TryParseDouble(string key, out double value)
        {
            // en-US gives a dot decimal separator whatever the machine culture.
            return TryParse(x => double.Parse(x, new CultureInfo("en-us")), key, out value);
        }

        private bool TryParseInteger(string key, out int value)
        {
            return TryParse(int.Parse, key, out value);
        }

        private bool TryParseFloatArray(int numberOfRows, int numberOfColumns, out float[][] values)
        {
            values = null;
            var list = new List<float[]>();

            try
            {
                for (var i = 0; i < numberOfRows; i++)
                {
                    if (!TryGetNextLine(out var line))
                    {
                        return false;
                    }

                    // Values must be separated by single spaces; repeated spaces create empty
                    // entries that fail the column count or the float parse.
                    var split = line.Trim().Split(' ');
                    if (split.Length != numberOfColumns)
                    {
                        return false;
                    }
                    var floatRow = split.Select(x => float.Parse(x, new CultureInfo("en-us"))).ToArray();

                    if (floatRow.Length != numberOfColumns)
                    {
                        return false;
                    }
                    list.Add(floatRow);

                }
            }
            catch (Exception e)
            {
                _logger.LogException(e);
                return false;
            }

            //first row in file represents y = p.NumberOfRows-1. Reverse list to get correct order
            list.Reverse();
            // After the reversal, values[0] is the bottom row at YllCorner, and values[r][c] lies
            // r cells up and c cells right of the lower-left corner.
            values = list.ToArray();
            return true;
        }

        private bool TryParse<T>(Func<string, T> converter, string key, out T value)
        {
            value = default;
            if (!TryGetNextLine(out var line))
            {
                return false;
            }

            // The value starts one character after the key, e.g. "ncols 4" gives "4"; a key
            // missing from its expected line fails the whole parse.
            if (line.StartsWith(key, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    value = converter(line.Substring(key.Length + 1));
                }
                catch (Exception e)
                {
                    _logger.LogException(e);
                    value = default;
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// One cursor is shared by header and data, so lines are consumed strictly in sequence and
        /// any lines after the last row are ignored.
        /// </summary>
        private bool TryGetNextLine(out string nextLine)
        {
            if (_nextLineIndex >= _lines.Length)
            {
                nextLine = string.Empty;
                return false;
            }

            nextLine = _lines[_nextLineIndex];
            _nextLineIndex++;

            return true;
        }
    }
}
