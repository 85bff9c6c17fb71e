/*
 * Extends the base site model material with a wall material type and an optional wall color,
 * following a record-like pattern. A protected copy constructor backs Clone. PrintMembers builds
 * on the base output so that ToString can wrap everything in the material type name and braces.
 * Equality and hashing first defer to the base, then fold in the two wall fields. Every comparison
 * entry point funnels into the virtual typed Equals.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Text;
using System.Windows.Media;

namespace Eltador.SiteModels.DataTypes
{
    /// <summary>
    /// A site model wall material provided by Eltador Backend.
    /// </summary>
    [Serializable]
    public class SiteModelWallMaterial
        : SiteModelMaterial,
        IEquatable<SiteModelWallMaterial>
    {
        /// <summary>
        /// A string identifying this material as a site model wall material.
        /// </summary>
        public const string MaterialTypeString = "SiteModelWallMaterial";

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteModelWallMaterial"/> class.
        /// </summary>
        /// <param name="original">
        /// The <see cref="SiteModelWallMaterial"/> instance to copy from.
        /// </param>
        protected SiteModelWallMaterial(SiteModelWallMaterial original)
            : base(original)
        {
            // The base constructor copies its own state first; any new wall field must also be
            // copied here, or Clone will drop it.
            WallMaterialType = original.WallMaterialType;
            WallColor = original.WallColor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteModelWallMaterial"/> class.
        /// </summary>
        public SiteModelWallMaterial()
        {
        }

        /// <inheritdoc/>
        protected override Type EqualityContract => typeof(SiteModelWallMaterial);

        /// <inheritdoc/>
        public override string MaterialType => MaterialTypeString;

        /// <inheritdoc/>
        public override SiteModelMaterial Clone() => new SiteModelWallMaterial(this);

        /// <summary>
        /// Gets or sets this material's wall material type.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public WallMaterialType WallMaterialType { get; set; }

        /// <summary>
        /// Gets or sets this material's wall color.
        /// </summary>
        public Color? WallColor { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.Append(MaterialType);

            builder.Append(" { ");
            // PrintMembers here always returns true, so the output looks like
            // "SiteModelWallMaterial { ..., WallMaterialType = X, WallColor =  }". A null color
            // prints as an empty string.
            if (PrintMembers(builder))
                builder.Append(" ");
            builder.Append("}");

            return builder.ToString();
        }

        /// <inheritdoc/>
        protected override bool PrintMembers(StringBuilder builder)
        {
            // The separator is added only when the base wrote something, so no leading comma
            // appears.
            if (base.PrintMembers(builder))
                builder.Append(", ");

            builder.Append(nameof(WallMaterialType));
            builder.Append(" = ");
            builder.Append(WallMaterialType.ToString());
            builder.Append(", ");

            builder.Append(nameof(WallColor));
            builder.Append(" = ");
            builder.Append(WallColor.ToString());

            // Returning true tells ToString to add the space before the closing brace.
            return true;
        }

        /// <inheritdoc/>
        public static bool operator !=(SiteModelWallMaterial left, SiteModelWallMaterial right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public static bool operator ==(SiteModelWallMaterial left, SiteModelWallMaterial right)
        {
            // Two nulls or the same instance are equal. A null left side gives false through the
            // null-conditional and the ?? fallback. Otherwise the typed Equals decides.
            return ReferenceEquals(left, right)
                ? true
                : left?.Equals(right) ?? false;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();

            unchecked
            {
                // Unchecked lets the multiplications wrap instead of throwing. The fields hashed
                // here must stay the same as those compared in Equals.
                hashCode = hashCode * -1521134295 + EqualityComparer<WallMaterialType>.Default.GetHashCode(WallMaterialType);
                hashCode = hashCode * -1521134295 + EqualityComparer<Color?>.Default.GetHashCode(WallColor);
            }

            return hashCode;
        }

        /// <inheritdoc/>
        public override bool Equals(object? obj)
        {
            // An object of another type becomes null through the as-cast before reaching the typed
            // overload.
            return Equals(obj as SiteModelWallMaterial);
        }

        #region IEquatable<SiteModelMaterial> Implementation

        /// <inheritdoc/>
        public sealed override bool Equals(SiteModelMaterial? other)
        {
            // Sealed, so subclasses cannot alter base-typed comparison; they override the virtual
            // typed overload instead.
            return Equals(other as SiteModelWallMaterial);
        }

        #endregion // IEquatable<SiteModelMaterial> Implementation

        #region IEquatable<SiteModelWallMaterial> Implementation

        /// <inheritdoc/>
        public virtual bool Equals(SiteModelWallMaterial? other)
        {
            // If the references differ, the base state must match before the wall type and color
            // are compared.
            return ReferenceEquals(this, other)
                ? true
                : base.Equals(other)
                && EqualityComparer<WallMaterialType>.Default.Equals(WallMaterialType, other.WallMaterialType)
                && EqualityComparer<Color?>.Default.Equals(WallColor, other.WallColor);
        }

        #endregion // IEquatable<SiteModelWallMaterial> Implementation
    }
}
