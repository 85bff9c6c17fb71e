/*
 * The root of the material hierarchy. Its only data is the abstract MaterialType tag that the JSON
 * converter switches on. Equality and hashing depend solely on EqualityContract, which each
 * subclass overrides with its own type. As a result, two materials are equal exactly when they are
 * of the same subclass. ToString and PrintMembers form a chain that subclasses extend.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public abstract class SiteModelMaterial : IEquatable<SiteModelMaterial>
    {
        public abstract string MaterialType { get; }
        
        /// <summary>
        /// Subclasses implement this through their protected copy constructor, so the result keeps
        /// the runtime type.
        /// </summary>
        public abstract SiteModelMaterial Clone();

        protected SiteModelMaterial(SiteModelMaterial original)
        {
        }
        
        protected SiteModelMaterial()
        {
        }

        protected virtual Type EqualityContract
        {
            get => typeof(SiteModelMaterial);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(nameof(SiteModelMaterial)).Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The true return tells ToString that members were written, so it adds a space before the
        /// closing brace.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append(nameof(MaterialType));
            builder.Append(" = ");
            builder.Append(MaterialType);
            return true;
        }

        public static bool operator ==(SiteModelMaterial left, SiteModelMaterial right) => ReferenceEquals(left, right) || (left?.Equals(right) ?? false);
        
        public static bool operator !=(SiteModelMaterial left, SiteModelMaterial right) => !(left == right);

        /// <summary>
        /// Hashes only the type, matching Equals, which compares nothing else.
        /// </summary>
        public override int GetHashCode() => EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract);

        public override bool Equals(object obj) => Equals(obj as SiteModelMaterial);

        public virtual bool Equals(SiteModelMaterial other) => ReferenceEquals(this, other) || (other != null && this.EqualityContract == other.EqualityContract);
    }
}
