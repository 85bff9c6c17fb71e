/*
 * Models hidden ground as a SiteModelMaterial subtype parallel to the ground material, with no
 * fields of its own and its own type as EqualityContract.
 */
using System;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public class SiteModelHiddenGroundMaterial : SiteModelMaterial, IEquatable<SiteModelHiddenGroundMaterial>
    {
        public const string MaterialTypeString = "SiteModelHiddenGroundMaterial";

        public SiteModelHiddenGroundMaterial()
        {
        }

        protected override Type EqualityContract => typeof(SiteModelHiddenGroundMaterial);

        public override string MaterialType => MaterialTypeString;

        public virtual bool Equals(SiteModelHiddenGroundMaterial other) => base.Equals(other);

        /// <summary>
        /// With no fields of its own to copy, a fresh default instance serves as the clone.
        /// </summary>
        public override SiteModelMaterial Clone() => new SiteModelHiddenGroundMaterial();
    }
}
