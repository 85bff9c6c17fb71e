using System;
using System.Linq;
using System.Text;
using Acme.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Acme.SiteModels.DataTypes
{
    /// <summary>
    /// Material for streets.
    /// </summary>
    [Serializable]
    public class SiteModelStreetMaterial : SiteModelMaterial, IEquatable<SiteModelStreetMaterial>
    {
        #region Static fields

        /// <summary>
        /// A constant string representing this data type.
        /// </summary>
        public const string MaterialTypeString = "SiteModelStreetMaterial";

        #endregion

        #region Fields

        /// <summary>
        /// The type of surface.
        /// </summary>
        private SurfaceType surfaceType;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a copy of the original with this type.
        /// </summary>
        /// <param name="original">The original material.</param>
        protected SiteModelStreetMaterial(SiteModelStreetMaterial original) : base(original)
        {
            this.surfaceType = original.surfaceType;
        }

        /// <inheritdoc />
        /// <summary>
        /// Creates a new street material. Needed for JSON serialization.
        /// </summary>
        public SiteModelStreetMaterial()
        {
        }

        #endregion

        #region SiteModelData Overrides

        /// <inheritdoc />
        /// <summary>
        /// Gets the type that equality comparison requires. Every implementation of this class
        /// should override it by just returning its own type.
        /// </summary>
        protected override Type EqualityContract => typeof(SiteModelStreetMaterial);

        /// <inheritdoc />
        /// <summary>The type of material this is.</summary>
        public override string MaterialType => MaterialTypeString;

        #endregion

        #region Properties

        /// <summary>
        /// The texturing of the surface.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SurfaceType SurfaceType
        {
            get => this.surfaceType;
            set => this.surfaceType = value;
        }

        #endregion

        #region Equality Members

        /// <summary>
        /// Produces text such as "SiteModelStreetMaterial { &lt;base members&gt;, SurfaceType = X
        /// }". PrintMembers here always returns true, so the trailing space is always written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(MaterialTypeString);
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
            // The separator is written only when the base wrote members, which avoids a leading ",
            // ".
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append(nameof(this.SurfaceType));
            builder.Append(" = ");
            builder.Append(this.SurfaceType);
            return true;
        }

        public static bool operator !=([CanBeNull] SiteModelStreetMaterial left, [CanBeNull] SiteModelStreetMaterial right)
        {
            return !(left == right);
        }

        public static bool operator ==([CanBeNull] SiteModelStreetMaterial left, [CanBeNull] SiteModelStreetMaterial right)
        {
            // Same-instance and both-null are handled by ReferenceEquals. A null left with a
            // non-null right gives false.
            return ReferenceEquals(left, right) || (! ReferenceEquals(left, null) && left.Equals(right));
        }

        public override int GetHashCode()
        {
            // Unchecked so that overflow in the multiplication wraps instead of throwing.
            unchecked
            {
                var hashCode = base.GetHashCode();
                // Must stay in step with the fields compared in Equals, or equal materials could
                // land in different hash buckets.
                hashCode = (hashCode * -1521134295) + this.surfaceType.GetHashCode();
                return hashCode;
            }
        }

        [ContractAnnotation("null => false")]
        public override bool Equals(object obj)
        {
            // Non-street materials and null become null here and are handled by the typed
            // overload.
            return Equals(obj as SiteModelStreetMaterial);
        }

        [ContractAnnotation("other:null => false")]
        public sealed override bool Equals(SiteModelMaterial other)
        {
            // Sealed so that comparisons made through the base type always reach the type check in
            // the object overload.
            return Equals((object) other);
        }

        [ContractAnnotation("other:null => false")]
        public virtual bool Equals(SiteModelStreetMaterial other)
        {
            // surfaceType is compared only once the base comparison succeeds. New fields belong
            // here, in GetHashCode and in PrintMembers.
            return ReferenceEquals(this, other) ||
                   (base.Equals(other) && this.surfaceType == other.surfaceType);
        }

        [NotNull]
        public override SiteModelMaterial Clone()
        {
            // Always creates this exact type. A subclass must override Clone to keep its own type.
            return new SiteModelStreetMaterial(this);
        }
        #endregion
    }
}
