/*
 * A concrete material with no fields of its own. It exists so that the JSON converter can map its
 * type tag to a distinct class, and so that equality can tell it apart from other material kinds.
 * Equality, hashing and printing all defer to SiteModelMaterial, which compares only
 * EqualityContract. As a result, any two landmark materials are equal and hash alike.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public class SiteModelLandmarkMaterial : SiteModelMaterial, IEquatable<SiteModelLandmarkMaterial>
    {
        /// <summary>
        /// The JSON converter's case label must match this value exactly, because ReadJson picks
        /// the class by comparing the MaterialType string.
        /// </summary>
        public const string MaterialTypeString = "SiteModelLandmarkMaterial";

        protected SiteModelLandmarkMaterial(SiteModelLandmarkMaterial original)
            : base(original)
        {
        }
        
        public SiteModelLandmarkMaterial()
        {
        }

        /// <summary>
        /// Because this returns the subclass type, a landmark material is never equal to a material
        /// of another subclass, even though neither has fields.
        /// </summary>
        protected override Type EqualityContract
        {
            get => typeof(SiteModelLandmarkMaterial);
        }

        public override string MaterialType => SiteModelLandmarkMaterial.MaterialTypeString;

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(nameof(SiteModelLandmarkMaterial)).Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Only the base's "MaterialType = SiteModelLandmarkMaterial" is printed, so ToString
        /// yields "SiteModelLandmarkMaterial { MaterialType = SiteModelLandmarkMaterial }".
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder) => base.PrintMembers(builder);

        public override int GetHashCode() => base.GetHashCode();
        
        /// <summary>
        /// Two null operands are equal through ReferenceEquals; a null left with a non-null right
        /// gives false without calling Equals.
        /// </summary>
        public static bool operator ==(SiteModelLandmarkMaterial left, SiteModelLandmarkMaterial right) => ReferenceEquals(left, right) || (left?.Equals(right) ?? false);
        
        public static bool operator !=(SiteModelLandmarkMaterial left, SiteModelLandmarkMaterial right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as SiteModelLandmarkMaterial);

        /// <summary>
        /// Sealed so that any SiteModelMaterial-typed comparison funnels through the "as" cast,
        /// where a different subclass becomes null and compares false.
        /// </summary>
        public sealed override bool Equals(SiteModelMaterial other) => Equals((object)other);

        public virtual bool Equals(SiteModelLandmarkMaterial other) => ReferenceEquals(this, other) || base.Equals(other);

        public override SiteModelMaterial Clone() => new SiteModelLandmarkMaterial(this);
    }
}
