/*
 * Models the ground material as a SiteModelMaterial subtype with no fields of its own, identified
 * by a constant type string.
 */
using System;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public class SiteModelGroundMaterial : SiteModelMaterial, IEquatable<SiteModelGroundMaterial>
    {
        public const string MaterialTypeString = "SiteModelGroundMaterial";

        public SiteModelGroundMaterial()
        {
        }

        protected override Type EqualityContract => typeof(SiteModelGroundMaterial);

        public override string MaterialType => MaterialTypeString;

        /// <summary>
        /// Equality is left wholly to the base, since this class adds no state to compare.
        /// </summary>
        public virtual bool Equals(SiteModelGroundMaterial other) => base.Equals(other);

        public override SiteModelMaterial Clone() => new SiteModelGroundMaterial();
    }
}
