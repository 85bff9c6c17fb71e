using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using Acme.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Acme.SiteModels.DataTypes
{
    /// <summary>
    /// A material for the roof of a building.
    /// </summary>
    [Serializable]
    public class SiteModelRoofMaterial : SiteModelMaterial, IEquatable<SiteModelRoofMaterial>
    {
        #region Static fields

        /// <summary>
        /// A constant string representing this data type.
        /// </summary>
        public const string MaterialTypeString = "SiteModelRoofMaterial";

        #endregion

        #region Fields

        /// <summary>
        /// The type of roof covering.
        /// </summary>
        private RoofMaterialType roofMaterialType;

        /// <summary>
        /// The color of the roof.
        /// </summary>
        private Color? roofColor;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a copy of the original with this type.
        /// </summary>
        /// <param name="original">The original material.</param>
        protected SiteModelRoofMaterial(SiteModelRoofMaterial original) : base(original)
        {
            this.roofMaterialType = original.roofMaterialType;
            this.roofColor = original.roofColor;
        }

        /// <inheritdoc />
        /// <summary>
        /// Creates a new site model roof material. This is needed for JSON serialization.
        /// </summary>
        public SiteModelRoofMaterial()
        {
        }

        #endregion

        #region SiteModelData Overrides

        /// <inheritdoc />
        /// <summary>
        /// Gets the type that equality comparison requires. Every implementation of this class
        /// should override it by just returning its own type.
        /// </summary>
        protected override Type EqualityContract => typeof(SiteModelRoofMaterial);

        /// <inheritdoc />
        /// <summary>
        /// Gets the type of material this is.
        /// </summary>
        public override string MaterialType => MaterialTypeString;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the type of covering.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public RoofMaterialType RoofMaterialType
        {
            get => this.roofMaterialType;
            set => this.roofMaterialType = value;
        }

        /// <summary>
        /// Gets or sets the color of the roof if it is known.
        /// </summary>
        public Color? RoofColor
        {
            get => this.roofColor;
            set => this.roofColor = value;
        }

        #endregion

        #region Equality Members

        /// <summary>
        /// Produces text such as "SiteModelRoofMaterial { &lt;base members&gt;, RoofMaterialType =
        /// X, RoofColor = Y }". PrintMembers here always returns true, so the space before the
        /// closing brace is always written.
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
            // The base reports whether it wrote anything. The separator is added only then, so the
            // text never starts with ", ".
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append(nameof(this.RoofMaterialType));
            builder.Append(" = ");
            builder.Append(this.RoofMaterialType);
            builder.Append(", ");
            builder.Append(nameof(this.RoofColor));
            builder.Append(" = ");
            // A null colour appends nothing, leaving "RoofColor = " with an empty value.
            builder.Append(this.RoofColor);
            return true;
        }

        public static bool operator !=([CanBeNull] SiteModelRoofMaterial left, [CanBeNull] SiteModelRoofMaterial right)
        {
            return !(left == right);
        }

        public static bool operator ==([CanBeNull] SiteModelRoofMaterial left, [CanBeNull] SiteModelRoofMaterial right)
        {
            // ReferenceEquals covers both-null and same-instance. If left is null and right is
            // not, the result is false without calling Equals.
            return ReferenceEquals(left, right) || (! ReferenceEquals(left, null) && left.Equals(right));
        }

        public override int GetHashCode()
        {
            // The multiplications may overflow. Unchecked lets them wrap instead of throwing
            // OverflowException.
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.roofMaterialType.GetHashCode();
                // A null colour hashes to 0. Any field compared in Equals must also be mixed in
                // here, or equal objects could hash differently.
                hashCode = (hashCode * -1521134295) + EqualityComparer<Color?>.Default.GetHashCode(this.roofColor);
                return hashCode;
            }
        }

        [ContractAnnotation("null => false")]
        public override bool Equals(object obj)
        {
            // Anything that is not a SiteModelRoofMaterial, including null, becomes null here and
            // goes to the typed overload.
            return Equals(obj as SiteModelRoofMaterial);
        }

        [ContractAnnotation("other:null => false")]
        public sealed override bool Equals(SiteModelMaterial other)
        {
            // Sealed so that comparisons made through the base type always go through the object
            // overload and its type check.
            return Equals((object) other);
        }

        [ContractAnnotation("other:null => false")]
        public virtual bool Equals(SiteModelRoofMaterial other)
        {
            // The fields of this class are compared only after the base comparison passes. A field
            // added here must also be added to GetHashCode and PrintMembers.
            return ReferenceEquals(this, other) ||
                   (base.Equals(other) &&
                    this.roofMaterialType == other.roofMaterialType &&
                    EqualityComparer<Color?>.Default.Equals(this.roofColor, other.roofColor));
        }

        [NotNull]
        public override SiteModelMaterial Clone()
        {
            // Always returns exactly this type, so a subclass must override Clone to keep its own
            // type.
            return new SiteModelRoofMaterial(this);
        }
        #endregion
    }
}
