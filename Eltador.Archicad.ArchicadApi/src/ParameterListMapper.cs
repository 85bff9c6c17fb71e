/*
 * Flattens an Archicad parameter list group into name/value pairs appended to a caller's list,
 * numeric ranges first and string ranges second. Each range names a slice from Start up to End
 * (exclusive) of its group's value array. The number of values copied is taken from the last
 * range's End. A single numeric value becomes a double, a one-dimensional numeric range becomes a
 * double array, and each string in a range becomes its own pair under the range's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Archicad.ArchicadApi
{
    public static class ParameterListMapper
    {
        public static void Map(
            in API_ParameterListGroup parameterListGroup,
            List<KeyValuePair<string, object>> targetList)
        {
            // Order matters! Archicad writes numeric values first, then string values.
            ApplyNumericParameters(parameterListGroup, targetList);
            ApplyStringParameters(parameterListGroup, targetList);
        }

        private static unsafe void ApplyNumericParameters(
            in API_ParameterListGroup parameterListGroup,
            List<KeyValuePair<string, object>> targetList)
        {
            // With no ranges there is nothing to read, and the early return also keeps
            // ranges.Last() from throwing on an empty array.
            if (parameterListGroup.Numeric.RangesCount < 1)
            {
                return;
            }

            API_ParameterRange[] ranges = PointerHelper.ToArray<API_ParameterRange>(
                parameterListGroup.Numeric.Ranges,
                parameterListGroup.Numeric.RangesCount);
            // Only as many values as the last range's End are copied, so ranges [0,1) and [1,4)
            // copy 4 doubles; the last range must therefore have the largest End.
            double[] values = PointerHelper.ToArray<double>(
                parameterListGroup.Numeric.Values,
                ranges.Last().End);
            foreach (API_ParameterRange range in ranges)
            {
                ApplyNumericParameter(values, in range, targetList);
            }
        }

        private static unsafe void ApplyStringParameters(
            in API_ParameterListGroup parameterListGroup,
            List<KeyValuePair<string, object>> targetList)
        {
            if (parameterListGroup.String.RangesCount < 1)
            {
                return;
            }

            API_ParameterRange[] ranges = PointerHelper.ToArray<API_ParameterRange>(
                parameterListGroup.String.Ranges,
                parameterListGroup.String.RangesCount);
            // Sized the same way as the numeric values: the last string range's End gives the
            // number of strings copied.
            UniString[] values = PointerHelper.ToArray<UniString>(
                parameterListGroup.String.Values,
                ranges.Last().End);

            foreach (API_ParameterRange range in ranges)
            {
                ApplyStringParameter(values, in range, targetList);
            }
        }

        private static void ApplyNumericParameter(
            double[] values,
            in API_ParameterRange range,
            List<KeyValuePair<string, object>> targetList)
        {
            var rangeName = range.Name.AsString();
            switch (range.Type)
            {
                case API_RangeType.SingleValue:
                    // A single value reads only values[Start], and End is ignored.
                    targetList.Add(new KeyValuePair<string, object>(rangeName, values[range.Start]));
                    break;
                case API_RangeType.OneDimensional:
                    // End is exclusive: Start 2 and End 5 take 3 values, at indices 2 to 4.
                    int count = range.End - range.Start;
                    var valuesInRange = values.Skip(range.Start).Take(count).ToArray();
                    targetList.Add(new KeyValuePair<string, object>(rangeName, valuesInRange));
                    break;
                case API_RangeType.MultiDimensional:
                    throw new NotSupportedException("2-dimensional numeric array " + rangeName);
                default:
                    throw new ArgumentOutOfRangeException(nameof(range), $"Unhandled value {range.Type} for {rangeName}");
            }
        }

        private static void ApplyStringParameter(
            UniString[] values,
            in API_ParameterRange range,
            List<KeyValuePair<string, object>> targetList)
        {
            // Unlike the numeric path, all non-multidimensional string range types go through the
            // same code below.
            if (range.Type == API_RangeType.MultiDimensional)
            {
                throw new NotSupportedException("2-dimensional string array");
            }

            var name = range.Name.AsString();
            // Adds one pair per string, all under the same name, so a range of three strings
            // yields three entries rather than an array; an empty range adds nothing.
            targetList.AddRange(
                values.Skip(range.Start)
                    .Take(range.End - range.Start)
                    .Select(value => new KeyValuePair<string, object>(name, value.AsString())));
        }
    }
}
