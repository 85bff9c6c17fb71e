/*
 * Parses a text elevation grid into an ElevationGrid: six header lines (ncols, nrows, xllcorner,
 * yllcorner, cellsize, NODATA_value) followed by one line of space-separated values per row.
 * TryParse creates a fresh ParseState for each call, so the line array and read position are never
 * shared between parses. ParseState reads the text strictly forward, with every header or row read
 * consuming one line through TryGetNextLine. Any missing line, mismatched key or unparsable number
 * makes the whole parse return false with a null grid.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Eltador.SiteModels.Elevation
{
    public class AsciiElevationGridParser
    {
        private readonly Support.ILogger _logger;

        public AsciiElevationGridParser(Support.ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns true with a fully populated grid only when all headers and all rows parse;
        /// otherwise it returns false and sets the grid to null.
        /// </summary>
        public bool TryParse(string asciiElevationGridString, out ElevationGrid elevationGrid)
        {
            var state = new ParseState(_logger);
            return state.ParseGrid(asciiElevationGridString, out elevationGrid);
        }

        /// <summary>
        /// Holds the split lines and a cursor into them for a single parse; instances are not
        /// reused, so _index starts at zero.
        /// </summary>
        private class ParseState
        {
            private readonly Support.ILogger _logger;

            private string[] _lines;
            /// <summary>
            /// Index of the next unread line; each successful TryGetNextLine advances it by one,
            /// and it never moves backwards.
            /// </summary>
            private int _index;

            public ParseState(Support.ILogger logger)
            {
                _logger = logger;
            }

            public bool ParseGrid(string asciiElevationGridString, out ElevationGrid elevationGrid)
            {
                // A null input throws here rather than returning false.
                _lines = asciiElevationGridString.Split('\n');

                // Each header call consumes one line even when it fails, and nothing skips blank
                // lines, so a blank line between headers makes the parse fail.
                if (TryParseIntValue("ncols", out var numberOfColumns))
                {
                    if (TryParseIntValue("nrows", out var numberOfRows))
                    {
                        if (TryParseDoubleValue("xllcorner", out var xllcorner))
                        {
                            if (TryParseDoubleValue("yllcorner", out var yllcorner)
                                && TryParseDoubleValue("cellsize", out var cellSize))
                            {
                                // Cell rows are read only after all six headers succeed; lines
                                // after the last expected row are never read, so trailing text is
                                // ignored.
                                if (TryParseDoubleValue("NODATA_value", out var noDataValue)
                                    && TryParseCells(numberOfRows, numberOfColumns, out var cells))
                                {
                                    elevationGrid = new ElevationGrid
                                    {
                                        NumberOfColumns = numberOfColumns,
                                        NumberOfRows = numberOfRows,
                                        XllCorner = xllcorner,
                                        YllCorner = yllcorner,
                                        CellSize = cellSize,
                                        NoDataValue = noDataValue,
                                        Cells = cells
                                    };

                                    return true;
                                }
                            }
                        }
                    }
                }

                elevationGrid = null;

                return false;
            }

            private bool TryParseDoubleValue(string name, out double result)
            {
                // Uses the en-US culture so a header such as "cellsize 2.5" reads the period as
                // the decimal separator whatever the machine's culture.
                return TryParseValue(str => double.Parse(str, new CultureInfo("en-US")), name, out result);
            }

            private bool TryParseIntValue(string name, out int result)
            {
                // Unlike the double headers, int.Parse here uses the current culture.
                return TryParseValue<int>(int.Parse, name, out result);
            }

            /// <summary>
            /// Reads exactly rows lines, each of which must hold exactly columns values; with ncols
            /// 3, the line "1.5 2 3" gives {1.5, 2, 3}, while "1.5 2" fails the whole parse.
            /// </summary>
            private bool TryParseCells(int rows, int columns, out float[][] cells)
            {
                cells = null;
                var lines = new System.Collections.Generic.List<float[]>();
                for (var i = 0; i < rows; ++i)
                {
                    var haveMoreLines = TryGetNextLine(out var line);
                    if (!haveMoreLines)
                    {
                        return false;
                    }

                    // Trimming removes leading and trailing whitespace, but values must be
                    // separated by single spaces, since every space is a split point.
                    var rowStrings = line.Trim().Split(' ');
                    if (rowStrings.Length != columns)
                    {
                        return false;
                    }

                    float[] row;
                    try
                    {
                        // A non-numeric token throws; the exception is logged and turns into a
                        // false result for the whole grid.
                        row = rowStrings.Select(str => float.Parse(str, new CultureInfo("en-US"))).ToArray();
                    }
                    catch (Exception e)
                    {
                        Support.Log2.Exception(_logger, e);
                        return false;
                    }
                    if (row.Length != columns)
                    {
                        return false;
                    }

                    lines.Add(row);
                }

                // Reversing puts the last row of the text at index 0, so rows listed top to bottom
                // as A, B, C become {C, B, A}.
                lines.Reverse();
                cells = lines.ToArray();

                return true;
            }

            /// <summary>
            /// Takes a parser delegate so the int and double headers share the line reading and
            /// identifier check; result stays at its default when false is returned.
            /// </summary>
            private bool TryParseValue<T>(Func<string, T> parse, string expectedIdentifier, out T result)
            {
                result = default(T);

                var hasNextLine = TryGetNextLine(out var line);
                if (!hasNextLine)
                {
                    return false;
                }

                // The header keys must appear in this exact order, one per line; their case is
                // ignored, so "NCOLS" is accepted.
                if (line.StartsWith(expectedIdentifier, StringComparison.OrdinalIgnoreCase))
                {
                    // Skips the identifier plus one separator character, so "cellsize 2.5" yields
                    // "2.5". A parse failure here is logged and turns into a false result.
                    try
                    {
                        // A line holding only the identifier makes Substring throw, which the
                        // catch below turns into false.
                        result = parse(line.Substring(expectedIdentifier.Length + 1));
                    }
                    catch (Exception e)
                    {
                        Support.Log2.Exception(_logger, e);
                        return false;
                    }
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Returns false with an empty string once every line has been consumed, which callers
            /// treat as truncated input.
            /// </summary>
            private bool TryGetNextLine(out string line)
            {
                if (_index >= _lines.Length)
                {
                    line = string.Empty;
                    return false;
                }

                line = _lines[_index];
                _index++;

                return true;
            }
        }
    }
}
