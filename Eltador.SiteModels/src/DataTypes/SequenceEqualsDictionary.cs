/*
 * Dictionary whose Equals compares its key-value pairs instead of its reference, so records
 * holding one, such as building metadata translations, compare by content.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public class SequenceEqualsDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public SequenceEqualsDictionary()
        {
        }

        public SequenceEqualsDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }

        public override bool Equals(object obj)
        {
            // Matching counts plus no pair of this missing from obj means both hold the same
            // pairs, since keys are unique; {a:1,b:2} equals {b:2,a:1}.
            return obj is SequenceEqualsDictionary<TKey, TValue> dict && Count == dict.Count && !this.Except(dict).Any();
        }

        public override int GetHashCode()
        {
            // Equal dictionaries always have equal Count, so this hash agrees with Equals, but
            // every dictionary of the same size collides.
            return Count;
        }
    }
}
