/*
 * Treats two lists as equal when they hold equal items in the same order, and hashes them so that
 * item order changes the result.
 */
namespace Eltador.Comparer
{
    using System.Collections.Generic;

    public class ListComparer<T> : IEqualityComparer<List<T>>
    {
        public int GetHashCode(List<T> list)
        {
            var total = 17;
            foreach (var item in list)
            {
                unchecked
                {
                    // Starts at 17 and folds in each item, so items hashing 1 then 2 give 17*23+1
                    // = 392, then 392*23+2 = 9018; a null item adds 0, and unchecked lets the
                    // product wrap instead of throwing.
                    total = (total * 23) + (item?.GetHashCode() ?? 0);
                }
            }

            return total;
        }

        public bool Equals(List<T> firstArray, List<T> secondArray)
        {
            // The same reference, including both being null, counts as equal before any element is
            // checked.
            if (firstArray == secondArray)
            {
                return true;
            }

            if (firstArray == null || secondArray == null || firstArray.Count != secondArray.Count)
            {
                return false;
            }

            for (var i = 0; i < firstArray.Count; i++)
            {
                // Elements are compared with object.Equals, so no custom comparer for T is
                // consulted.
                if (!object.Equals(firstArray[i], secondArray[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
