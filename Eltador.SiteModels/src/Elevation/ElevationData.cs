/*
 * Holds a triangulated elevation surface as a point array and a triangle index array, together
 * with the regular grid layout behind it: start corner, cell size and column and row counts.
 * Width, Height and End are computed from the counts and cell size on each read and are never
 * stored. Equality, hashing and ToString follow the shape of C# record members and cover every
 * field, with both arrays compared by reference. Clone is a shallow copy that shares both arrays
 * with the original.
 */
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Eltador.SiteModels.Elevation
{
    /// <summary>
    /// Serialization covers the six fields below; the derived properties hold no state.
    /// </summary>
    [Serializable]
    public sealed class ElevationData : IEquatable<ElevationData>
    {
        private dvec3[] _points;

        private int[] _triangleIndices;

        private dvec2 _cellSize;

        private dvec2 _start;

        private int _columnCount;

        private int _rowCount;

        /// <summary>
        /// Copy constructor used by Clone; the array fields are copied as references, so changing
        /// an element of Points on a clone also changes the original.
        /// </summary>
        private ElevationData(ElevationData original)
        {
            _points = original._points;
            _triangleIndices = original._triangleIndices;
            _cellSize = original._cellSize;
            _start = original._start;
            _columnCount = original._columnCount;
            _rowCount = original._rowCount;
        }

        public ElevationData() { }

        /// <summary>
        /// Always typeof(ElevationData); because the class is sealed, this part of Equals is always
        /// true and only adds a constant to the hash.
        /// </summary>
        private Type EqualityContract
            => typeof(ElevationData);

        public dvec3[] Points
        {
            get => _points;
            set => _points = value;
        }

        public int[] TriangleIndices
        {
            get => _triangleIndices;
            set => _triangleIndices = value;
        }

        public dvec2 CellSize
        {
            get => _cellSize;
            set => _cellSize = value;
        }

        public dvec2 Start
        {
            get => _start;
            set => _start = value;
        }

        public int ColumnCount
        {
            get => _columnCount;
            set => _columnCount = value;
        }

        public int RowCount
        {
            get => _rowCount;
            set => _rowCount = value;
        }

        public int CellStride
            => ColumnCount - 1;

        /// <summary>
        /// Width spans from the first to the last column of points, so five columns with a cell
        /// width of 2 give (5 - 1) * 2 = 8.
        /// </summary>
        public double Width
            => (ColumnCount - 1) * CellSize.x;

        public double Height
            => (RowCount - 1) * CellSize.y;

        /// <summary>
        /// End is the corner opposite Start; with Start (10, 20), Width 8 and Height 6, End is (18,
        /// 26).
        /// </summary>
        public dvec2 End
            => Start + new dvec2(Width, Height);

        /// <summary>
        /// Linq's Any throws when TriangleIndices is null, so the indices must be assigned first;
        /// an assigned zero-length array reports empty.
        /// </summary>
        public bool IsEmpty
            => !TriangleIndices.Any();

        /// <summary>
        /// Produces text such as "{ ElevationData {Points = ...; ... IsEmpty = False } }"; because
        /// PrintMembers reads IsEmpty, it also needs TriangleIndices to be assigned.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append($"{{ {nameof(ElevationData)}");
            builder.Append($" {{");
            if (PrintMembers(builder))
            {
                builder.Append(" ");
            }
            builder.Append($"}} }}");
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append($"{nameof(Points)} = ");
            // Appending an array prints its type name, not its contents, and the same holds for
            // TriangleIndices below.
            builder.Append(Points);
            builder.Append($"; ");
            builder.Append($"{nameof(TriangleIndices)} = ");
            builder.Append(TriangleIndices);
            builder.Append($"; ");
            builder.Append($"{nameof(CellSize)} = ");
            builder.Append(CellSize.ToString());
            builder.Append($"; ");
            builder.Append($"{nameof(Start)} = ");
            builder.Append(Start.ToString());
            builder.Append($"; ");
            builder.Append($"{nameof(ColumnCount)} = ");
            builder.Append(ColumnCount.ToString());
            builder.Append($"; ");
            builder.Append($"{nameof(RowCount)} = ");
            builder.Append(RowCount.ToString());
            builder.Append($"; ");
            builder.Append($"{nameof(CellStride)} = ");
            builder.Append(CellStride.ToString());
            builder.Append($"; ");
            builder.Append($"{nameof(Width)} = ");
            builder.Append(Width.ToString());
            builder.Append($"; ");
            builder.Append($"{nameof(Height)} = ");
            builder.Append(Height.ToString());
            builder.Append($"; ");
            builder.Append($"{nameof(End)} = ");
            builder.Append(End.ToString());
            builder.Append($"; ");
            builder.Append($"{nameof(IsEmpty)} = ");
            builder.Append(IsEmpty.ToString());
            // Always returns true, so ToString always inserts the space before the closing braces.
            return true;
        }

        public static bool operator !=(ElevationData left, ElevationData right)
        {
            return !(left == right);
        }

        public static bool operator ==(ElevationData left, ElevationData right)
        {
            // ReferenceEquals covers both-null and same-instance cases; a null left side with a
            // non-null right side gives false without calling Equals.
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public override int GetHashCode()
        {
            // Folds each field's hash in turn, multiplying the running value by -1521134295 before
            // adding the next one. Arrays hash by reference, matching Equals, so two instances
            // with equal but separate arrays usually hash differently.
            return (((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<dvec3[]>.Default.GetHashCode(_points)) * -1521134295 + EqualityComparer<int[]>.Default.GetHashCode(_triangleIndices)) * -1521134295 + EqualityComparer<dvec2>.Default.GetHashCode(_cellSize)) * -1521134295 + EqualityComparer<dvec2>.Default.GetHashCode(_start)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_columnCount)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_rowCount);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ElevationData);
        }

        /// <summary>
        /// Equal only when both arrays are the same instances and the grid fields match; a clone
        /// therefore equals its source until one of its arrays is replaced.
        /// </summary>
        public bool Equals(ElevationData other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return EqualityContract == other.EqualityContract
                && EqualityComparer<dvec3[]>.Default.Equals(_points, other._points)
                && EqualityComparer<int[]>.Default.Equals(_triangleIndices, other._triangleIndices)
                && EqualityComparer<dvec2>.Default.Equals(_cellSize, other._cellSize)
                && EqualityComparer<dvec2>.Default.Equals(_start, other._start)
                && EqualityComparer<int>.Default.Equals(_columnCount, other._columnCount)
                && EqualityComparer<int>.Default.Equals(_rowCount, other._rowCount);
        }

        /// <summary>
        /// Shallow copy made through the private copy constructor.
        /// </summary>
        public ElevationData Clone()
        {
            return new ElevationData(this);
        }
    }
}
