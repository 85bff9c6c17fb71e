/*
 * Formats a 4x4 double matrix as text. An exact identity match prints as "Identity"; anything else
 * prints as a grid whose cells are padded so their decimal separators line up. The table is
 * flattened so that its first index becomes the printed column. Every number is formatted with
 * NumberFormat and split around the current culture's decimal separator, and each cell is padded
 * to the widest before-part and after-part found across all cells.
 */
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Eltador.WorldExport.Dump
{
    public class GlmMatrixFormatter
    {
        public string NumberFormat { get; set; } = "G4";
        public string ColumnSeparator { get; set; } = " ";
        public string RowSeparator { get; set; } = "\n";

        public string Format(dmat4 mat)
        {
            // This is exact equality, so a matrix that differs from identity by any rounding error
            // is printed as a full grid.
            if (mat == dmat4.Identity)
            {
                return "Identity";
            }

            return MakePrettyColumnMajor(mat.Values);
        }

        internal string MakePrettyColumnMajor<T>(T[,] table)
            where T : IFormattable
        {
            var flattened =
                Array.ConvertAll(FlattenColumnMajor(table, out var rows, out var cols), n => n.ToString(NumberFormat, null));

            var sizes = MeasureCells(flattened);
            var finalSize = GetMaxCellWidth(sizes);
            // This is a capacity estimate: each cell is padded to finalSize.Total and followed by
            // one separator. For example, 16 cells of width 6 with one-character separators
            // reserve (6 + 1) * 16 = 112 characters.
            var resultBuilder = new StringBuilder((finalSize.Total + Math.Max(RowSeparator.Length, ColumnSeparator.Length)) * rows * cols);

            for (var i = 0; i < flattened.Length; i++)
            {
                var value = AlignAtDecimalSeperator(flattened[i], sizes[i], finalSize);
                resultBuilder.Append(value);
                // The row separator follows the last cell of each row and the column separator
                // follows every other cell. The trailing row separator is cut off when the string
                // is built.
                resultBuilder.Append(i % cols == cols - 1 ? RowSeparator : ColumnSeparator);
            }

            return resultBuilder.ToString(0, resultBuilder.Length - RowSeparator.Length);
        }

        class CellWidth
        {
            public int BeforeSeperator { get; set; }

            public int Seperator { get; set; }

            public int AfterSeperator { get; set; }

            public int Total => BeforeSeperator + Seperator + AfterSeperator;
        }

        private static string AlignAtDecimalSeperator(string number, CellWidth currentSize, CellWidth finalSize)
        {
            // Example: the widest parts are 2 before, 1 separator and 3 after, for a total of 6.
            // The cell "1.5" measures 1, 1, 1, so paddingLeft is 2 - 1 + 3 = 4, giving " 1.5".
            // PadRight(6) then gives " 1.5  ", which puts its separator in the same column as
            // every other cell.
            var paddingLeft = finalSize.BeforeSeperator - currentSize.BeforeSeperator + currentSize.Total;

            return number.PadLeft(paddingLeft).PadRight(finalSize.Total);
        }

        private static T[] FlattenColumnMajor<T>(T[,] table, out int rows, out int cols)
        {
            // Dimension 1 becomes the printed row count and dimension 0 the column count, so
            // table[j, i] lands in printed row i, column j.
            rows = table.GetLength(1);
            cols = table.GetLength(0);
            var result = new T[rows * cols];

            for (var j = 0; j < cols; j++)
            {
                for (var i = 0; i < rows; i++)
                {
                    result[i * cols + j] = table[j, i];
                }
            }

            return result;
        }

        private static List<CellWidth> MeasureCells(string[] numbers)
        {
            // ToString was given a null provider and so uses the current culture, which matches
            // the separator read here.
            var seperator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            var resultLookup = new List<CellWidth>(numbers.Length);
            foreach (var item in numbers)
            {
                CellWidth size = new CellWidth();

                // A cell with no separator, such as "7", yields one part and keeps Seperator and
                // AfterSeperator at zero.
                var parts = item.Split(new[] { seperator }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    size.AfterSeperator = parts[1].Length;
                    size.Seperator = seperator.Length;
                }

                size.BeforeSeperator = parts[0].Length;

                resultLookup.Add(size);
            }
            return resultLookup;
        }

        private static CellWidth GetMaxCellWidth(IEnumerable<CellWidth> cells)
        {
            var maxSize = new CellWidth();
            foreach (var size in cells)
            {
                maxSize.BeforeSeperator = Math.Max(maxSize.BeforeSeperator, size.BeforeSeperator);
                maxSize.Seperator = Math.Max(maxSize.Seperator, size.Seperator);
                maxSize.AfterSeperator = Math.Max(maxSize.AfterSeperator, size.AfterSeperator);
            }

            return maxSize;
        }
    }
}
