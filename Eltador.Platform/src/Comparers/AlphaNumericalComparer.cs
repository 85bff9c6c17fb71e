using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Eltador.Comparers;

/// <summary>
/// This comparer can compare a mixture of string and numbers and will sort numbers in numeric order when encountered.
/// <example>
/// Example results:
/// <code>
/// Folder 10
/// Folder 2
/// Folder 1
/// </code>
/// becomes
/// <code>
/// Folder 1
/// Folder 2
/// Folder 10
/// </code>
/// </example>
/// </summary>
public class AlphaNumericalComparer : IComparer<string?>, IComparer
{

	private readonly bool _nullAtEnd;
	private readonly StringComparer _defaultComparer;

	/// <param name="culture">Culture info used for generating the string comparer</param>
	/// <param name="nullAtEnd">If true, null values will always appear at the end of the sorted sequence. Default is false,
	/// nulls will appear first.</param>
	public AlphaNumericalComparer(CultureInfo culture, bool nullAtEnd = false)
	{
		_nullAtEnd = nullAtEnd;
		// The comparison ignores case, so "abc" and "ABC" compare equal.
		_defaultComparer = StringComparer.Create(culture, true);
	}

	public int Compare(string? x, string? y)
	{
		if ( x == null || y == null )
		{
			// When both are null they compare equal; otherwise a lone null sorts last only with
			// nullAtEnd set, and the culture comparer places it first when the flag is off.
			if ( _nullAtEnd && x != y )
			{
				if ( x != null )
				{
					return -1;
				}

				return 1;
			}
			else
			{
				return _defaultComparer.Compare(x, y);
			}
		}

		// Only positions where both strings hold a digit start a numeric comparison. After the
		// numbers are removed, i resets to -1, so the scan restarts at 0 on the shortened
		// remainders.
		for ( int i = 0; i < Math.Min(x.Length, y.Length); i++ )
		{
			if ( char.IsDigit(x[i]) && char.IsDigit(y[i]) )
			{
				// first compare the part before
				int reval = _defaultComparer.Compare(x.Substring(0, i), y.Substring(0, i));
				if ( reval != 0 )
				{
					return reval; // prefix difference: bail
				}

				// consume the number part as a number and compare
				reval = CompareAndRemoveNumber(ref x, ref y, i);
				if ( reval != 0 )
				{
					return reval;
				}

				// at this point, the prefix is the same and the numbers have been removed
				// strings are shorter than before
				// restart loop
				i = -1;
			}
		}

		// no difference found, so return string compare
		return _defaultComparer.Compare(x, y);
	}

	private static int CompareAndRemoveNumber(ref string x, ref string y, int start)
	{
		int lenx = CountAdjacent(x, start, char.IsDigit);
		// Values are parsed into a double, so runs with very many digits lose precision rather
		// than overflowing. For "Folder 10" against "Folder 2", 10 > 2, so it sorts after.
		double numx = ParseConsecutiveDigits(x.Substring(start, lenx));
		x = x.Substring(start + lenx, x.Length - (start + lenx));

		int leny = CountAdjacent(y, start, char.IsDigit);
		double numy = ParseConsecutiveDigits(y.Substring(start, leny));
		y = y.Substring(start + leny, y.Length - (start + leny));

		return numx.CompareTo(numy);
	}

	/// <summary>
	/// Parses every digit in a sequential set of digits to a number. If this were executed against the string
	/// "391", it would return 391.0.
	/// </summary>
	/// <param name="str">string to parse</param>
	private static double ParseConsecutiveDigits(string str)
	{
		// GetNumericValue also handles non-ASCII digits that char.IsDigit accepts.
		return str.Aggregate<char, double>(0, (t, c) => t * 10 + char.GetNumericValue(c));
	}

	/// <summary>
	/// Counts the number of adjacent characters that match a predicate.
	/// </summary>
	private static int CountAdjacent(string s, int start, Predicate<char> predicate)
	{
		for ( int i = start; i < s.Length; i++ )
		{
			if ( !predicate(s[i]) )
			{
				return i - start;
			}
		}

		// Went to the end without failing to match predicate - return the length of the remaining string.
		return s.Length - start;
	}

	int IComparer.Compare(object? x, object? y)
	{
		return Compare((string?)x, (string?)y);
	}

}
