/*
 * Plain holder for a parsed text elevation grid: size, lower-left corner, square cell size,
 * no-data marker, and cell values as one float array per row.
 */
namespace Eltador.SiteModels.Elevation
{
	public class ElevationGrid
	{
        private int _numberOfColumns;
        private int _numberOfRows;
        private double _xllCorner;
        private double _yllCorner;
        private double _cellSize;
        private double _noDataValue;
        /// <summary>
        /// Nothing here checks that Cells matches NumberOfRows and NumberOfColumns;
        /// AsciiElevationGridParser fills it with exactly that many rows and values, last text row
        /// first.
        /// </summary>
        private float[][] _cells;

        public ElevationGrid() { }

        public int NumberOfColumns
		{
			get => _numberOfColumns;
            set => _numberOfColumns = value;
		}

		public int NumberOfRows
		{
			get => _numberOfRows;
            set => _numberOfRows = value;
		}

		public double XllCorner
		{
			get => _xllCorner;
            set => _xllCorner = value;
		}

		public double YllCorner
		{
            get => _yllCorner;
            set => _yllCorner = value;
		}

		public double CellSize
		{
            get => _cellSize;
            set => _cellSize = value;
		}

		public double NoDataValue
		{
			get => _noDataValue;
            set => _noDataValue = value;
		}

		public float[][] Cells
		{
			get => _cells;
            set => _cells = value;
		}
    }
}
