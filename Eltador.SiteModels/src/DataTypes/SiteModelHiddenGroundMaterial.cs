using System;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public record SiteModelHiddenGroundMaterial : SiteModelMaterial, IEquatable<SiteModelHiddenGroundMaterial>
    {
        public const string MaterialTypeString = "SiteModelHiddenGroundMaterial";

        public SiteModelHiddenGroundMaterial()
        {
        }

        public override string MaterialType => MaterialTypeString;
    }
}
