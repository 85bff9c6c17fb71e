/*
 * Holds six boolean hide flags and two collections of hidden items, with value equality, a
 * readable ToString and shallow cloning. Equals, GetHashCode, PrintMembers and the copy
 * constructor each handle the same eight fields, so a new field must be added to all four. The two
 * collections are compared by reference, so two instances holding distinct lists with equal
 * contents are unequal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Eltador.SiteModels
{
    [Serializable]
    public class SiteModelVisibility : IEquatable<SiteModelVisibility>
    {
        /// <summary>
        /// These backing fields are read directly by the copy constructor, Equals and GetHashCode.
        /// The properties do no checks, so null collections are accepted.
        /// </summary>
        private bool _isEverythingHidden;
        private bool _isNativeSiteHidden;
        private bool _areBuildingsHidden;
        private bool _areStreetsHidden;
        private bool _areLandmarksHidden;
        private bool _areUnknownBuildingsHidden;
        private IEnumerable<string> _hiddenBuildingGroups;
        private IEnumerable<SiteModelMetaDataKey> _hiddenElements;


        /// <summary>
        /// Starts with an empty List and an empty array, so both collections are non-null and
        /// enumerate to nothing. All flags start as false.
        /// </summary>
        public SiteModelVisibility()
        {
            HiddenElements = new List<SiteModelMetaDataKey>();
            HiddenBuildingGroups = new string[0];
        }

        /// <summary>
        /// Used by Clone to copy every field. The collections are copied by reference, so the clone
        /// and the original share the same list or array instances.
        /// </summary>
        protected SiteModelVisibility(SiteModelVisibility original)
        {
            _isEverythingHidden = original._isEverythingHidden;
            _isNativeSiteHidden = original._isNativeSiteHidden;
            _areBuildingsHidden = original._areBuildingsHidden;
            _areStreetsHidden = original._areStreetsHidden;
            _areLandmarksHidden = original._areLandmarksHidden;
            _areUnknownBuildingsHidden = original._areUnknownBuildingsHidden;
            _hiddenBuildingGroups = original._hiddenBuildingGroups;
            _hiddenElements = original._hiddenElements;
        }

        /// <summary>
        /// Equals requires both sides to report the same type here. A derived class that overrides
        /// this makes its instances unequal to plain instances, and the value also seeds the hash.
        /// </summary>
        protected virtual Type EqualityContract => typeof(SiteModelVisibility);

        public bool IsEverythingHidden
        {
            get { return _isEverythingHidden; }
            set { _isEverythingHidden = value; }
        }

        public bool IsNativeSiteHidden
        {
            get { return _isNativeSiteHidden; }
            set { _isNativeSiteHidden = value; }
        }

        public bool AreBuildingsHidden
        {
            get { return _areBuildingsHidden; }
            set { _areBuildingsHidden = value; }
        }

        public bool AreStreetsHidden
        {
            get { return _areStreetsHidden; }
            set { _areStreetsHidden = value; }
        }

        public bool AreLandmarksHidden
        {
            get { return _areLandmarksHidden; }
            set { _areLandmarksHidden = value; }
        }

        public bool AreUnknownBuildingsHidden
        {
            get { return _areUnknownBuildingsHidden; }
            set { _areUnknownBuildingsHidden = value; }
        }

        public IEnumerable<string> HiddenBuildingGroups
        {
            get { return _hiddenBuildingGroups; }
            set { _hiddenBuildingGroups = value; }
        }

        public IEnumerable<SiteModelMetaDataKey> HiddenElements
        {
            get { return _hiddenElements; }
            set { _hiddenElements = value; }
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(nameof(SiteModelVisibility));
            builder.Append(" { ");
            // PrintMembers returns true, so a space separates the last member from the closing
            // brace, as in "SiteModelVisibility { IsEverythingHidden = False, ... }".
            if (PrintMembers(builder))
            {
                builder.Append(" ");
            }
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        /// Writes each member as "Name = value", separated by commas, and returns whether anything
        /// was written. Booleans print as True or False.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append(nameof(IsEverythingHidden));
            builder.Append(" = ");
            builder.Append(IsEverythingHidden.ToString());
            builder.Append(", ");
            builder.Append(nameof(IsNativeSiteHidden));
            builder.Append(" = ");
            builder.Append(IsNativeSiteHidden.ToString());
            builder.Append(", ");
            builder.Append(nameof(AreBuildingsHidden));
            builder.Append(" = ");
            builder.Append(AreBuildingsHidden.ToString());
            builder.Append(", ");
            builder.Append(nameof(AreStreetsHidden));
            builder.Append(" = ");
            builder.Append(AreStreetsHidden.ToString());
            builder.Append(", ");
            builder.Append(nameof(AreLandmarksHidden));
            builder.Append(" = ");
            builder.Append(AreLandmarksHidden.ToString());
            builder.Append(", ");
            builder.Append(nameof(AreUnknownBuildingsHidden));
            builder.Append(" = ");
            builder.Append(AreUnknownBuildingsHidden.ToString());
            builder.Append(", ");
            builder.Append(nameof(HiddenBuildingGroups));
            builder.Append(" = ");
            // Append(object) uses the collection's own ToString, which for a List or an array
            // gives its type name, not its items. A null collection appends nothing.
            builder.Append(HiddenBuildingGroups);
            builder.Append(", ");
            builder.Append(nameof(HiddenElements));
            builder.Append(" = ");
            builder.Append(HiddenElements);
            return true;
        }

        public static bool operator !=(SiteModelVisibility left, SiteModelVisibility right)
        {
            return !(left == right);
        }

        public static bool operator ==(SiteModelVisibility left, SiteModelVisibility right)
        {
            // A null left operand equals only a null right operand. Otherwise the virtual Equals
            // decides, so derived overrides apply.
            return left is null ? right is null : left.Equals(right);
        }

        public override int GetHashCode()
        {
            // Starts from the EqualityContract hash, then folds in the eight fields that Equals
            // compares, in the same order. Each step multiplies the running hash by -1521134295
            // before adding the next field's hash. Collections hash by reference, and null
            // contributes 0.
            return (((((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_isEverythingHidden)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_isNativeSiteHidden)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_areBuildingsHidden)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_areStreetsHidden)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_areLandmarksHidden)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_areUnknownBuildingsHidden)) * -1521134295 + EqualityComparer<IEnumerable<string>>.Default.GetHashCode(_hiddenBuildingGroups)) * -1521134295 + EqualityComparer<IEnumerable<SiteModelMetaDataKey>>.Default.GetHashCode(_hiddenElements);
        }

        public override bool Equals(object obj)
        {
            // The as cast turns any argument of another type into null, which the typed overload
            // rejects.
            return Equals(obj as SiteModelVisibility);
        }

        public virtual bool Equals(SiteModelVisibility other)
        {
            // The same reference is equal at once. Otherwise other must be non-null, share
            // EqualityContract and match every flag, and both collections must be the very same
            // instances or both null.
            return ReferenceEquals(this, other) || (!(other is null) && EqualityContract == other.EqualityContract && EqualityComparer<bool>.Default.Equals(_isEverythingHidden, other._isEverythingHidden) && EqualityComparer<bool>.Default.Equals(_isNativeSiteHidden, other._isNativeSiteHidden) && EqualityComparer<bool>.Default.Equals(_areBuildingsHidden, other._areBuildingsHidden) && EqualityComparer<bool>.Default.Equals(_areStreetsHidden, other._areStreetsHidden) && EqualityComparer<bool>.Default.Equals(_areLandmarksHidden, other._areLandmarksHidden) && EqualityComparer<bool>.Default.Equals(_areUnknownBuildingsHidden, other._areUnknownBuildingsHidden) && EqualityComparer<IEnumerable<string>>.Default.Equals(_hiddenBuildingGroups, other._hiddenBuildingGroups) && EqualityComparer<IEnumerable<SiteModelMetaDataKey>>.Default.Equals(_hiddenElements, other._hiddenElements));
        }

        /// <summary>
        /// The copy is shallow: changes to a shared collection object show through both instances,
        /// but assigning a new collection to one leaves the other unchanged.
        /// </summary>
        public virtual SiteModelVisibility Clone()
        {
            return new SiteModelVisibility(this);
        }
    }
}
