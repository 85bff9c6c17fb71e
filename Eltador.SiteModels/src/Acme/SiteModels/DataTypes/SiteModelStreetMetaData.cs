using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Acme.Core;

namespace Acme.SiteModels.DataTypes
{
    /// <summary>
    /// Metadata related to a street model, what the OSM ID is, what the street name is.
    /// </summary>
    [Serializable]
    public class SiteModelStreetMetaData : SiteModelMetaData, IEquatable<SiteModelStreetMetaData>
    {
        #region Static fields

        /// <summary>
        /// A constant string representing this data type.
        /// </summary>
        public const string MetaDataTypeString = "SiteModelStreetMetaData";

        #endregion

        #region Fields

        /// <summary>
        /// The name of the street.
        /// </summary>
        private string name;

        /// <summary>
        /// The localized name of the street.
        /// </summary>
        private SequenceEqualsDictionary<CultureInfo, string> nameTranslations;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a copy of the original metadata.
        /// </summary>
        /// <param name="original">The original metadata.</param>
        protected SiteModelStreetMetaData(SiteModelStreetMetaData original) : base(original)
        {
            this.name = original.name;
            // Only the reference is copied. The copy and the original share one translation
            // dictionary, so changes made through either are seen by both.
            this.nameTranslations = original.nameTranslations;
        }

        /// <inheritdoc />
        /// <summary>
        /// Creates metadata for streets. Needed for JSON serialization.
        /// </summary>
        public SiteModelStreetMetaData()
        {
        }

        #endregion

        #region SiteModelData Overrides

        /// <inheritdoc />
        /// <summary>
        /// Gets the type that equality comparison requires. Every implementation of this class
        /// should override it by just returning its own type.
        /// </summary>
        protected override Type EqualityContract => typeof(SiteModelStreetMetaData);

        /// <inheritdoc />
        /// <summary>
        /// A string by which to weakly retype this data.
        /// </summary>
        public override string MetaDataType => MetaDataTypeString;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the street, if one is known.
        /// </summary>
        public string Name
        {
            get => this.name;
            set => this.name = value;
        }

        /// <summary>
        /// Gets the localizations of the name of the street (key is the culture info), if any are known.
        /// </summary>
        public SequenceEqualsDictionary<CultureInfo, string> NameTranslations
        {
            get => this.nameTranslations;
            set => this.nameTranslations = value;
        }

        #endregion

        #region Equality Members

        /// <summary>
        /// Produces text such as "SiteModelStreetMetaData { &lt;base members&gt;, Name = X,
        /// NameTranslations = Y }". The trailing space is always written because PrintMembers
        /// returns true.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(MetaDataTypeString);
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }

            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected override bool PrintMembers(StringBuilder builder)
        {
            // The comma is written only when the base wrote something, so the text never begins
            // with ", ".
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append(nameof(this.Name));
            builder.Append(" = ");
            builder.Append(this.Name);
            builder.Append(", ");
            builder.Append(nameof(this.NameTranslations));
            builder.Append(" = ");
            // The dictionary is written using its own ToString. A null Name or NameTranslations
            // appends nothing after " = ".
            builder.Append(this.NameTranslations);
            return true;
        }

        public static bool operator !=([CanBeNull] SiteModelStreetMetaData left,
                                       [CanBeNull] SiteModelStreetMetaData right)
        {
            return !(left == right);
        }

        public static bool operator ==([CanBeNull] SiteModelStreetMetaData left,
                                       [CanBeNull] SiteModelStreetMetaData right)
        {
            // Both-null and same-instance are equal. A null left with a non-null right is unequal
            // without calling Equals.
            return ReferenceEquals(left, right) || (! ReferenceEquals(left, null) && left.Equals(right));
        }

        public override int GetHashCode()
        {
            // Unchecked so that overflowing multiplications wrap rather than throw.
            unchecked
            {
                var hashCode = base.GetHashCode();
                // A null name hashes to 0.
                hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.name);
                // Relies on the dictionary's own GetHashCode, which must agree with its Equals for
                // hash-based lookups of this metadata to work.
                hashCode = (hashCode * -1521134295) +
                           EqualityComparer<SequenceEqualsDictionary<CultureInfo, string>>.Default.GetHashCode(
                               this.nameTranslations);
                return hashCode;
            }
        }

        [ContractAnnotation("null => false")]
        public override bool Equals(object obj)
        {
            // Other metadata types and null become null here and are handled by the typed
            // overload.
            return Equals(obj as SiteModelStreetMetaData);
        }

        [ContractAnnotation("other:null => false")]
        public sealed override bool Equals(SiteModelMetaData other)
        {
            // Sealed so that base-typed comparisons always pass through the type check in the
            // object overload.
            return Equals((object) other);
        }

        [ContractAnnotation("other:null => false")]
        public virtual bool Equals(SiteModelStreetMetaData other)
        {
            // String == is ordinal and case-sensitive, so names that differ only in case are
            // unequal. A null name equals only another null name.
            return ReferenceEquals(this, other) ||
                   (base.Equals(other) && this.name == other.name &&
                    EqualityComparer<SequenceEqualsDictionary<CultureInfo, string>>.Default.Equals(
                        this.nameTranslations, other.nameTranslations));
        }

        [NotNull]
        public override SiteModelMetaData Clone()
        {
            // Shallow copy: the clone shares NameTranslations with this instance.
            return new SiteModelStreetMetaData(this);
        }
        #endregion
    }
}
