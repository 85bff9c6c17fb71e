/*
 * Returns the first element of an untyped sequence that is a T, else default(T).
 */
using System.Collections;
using System.Linq;

namespace MaterialConversion
{
	public static class EnumerableExtensions
	{
		public static T FirstOfType<T>(this IEnumerable source)
		{
			return source.OfType<T>().FirstOrDefault();
		}
	}
}
