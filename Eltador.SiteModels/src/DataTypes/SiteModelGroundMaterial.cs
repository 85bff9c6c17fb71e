using System;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public record SiteModelGroundMaterial : SiteModelMaterial, IEquatable<SiteModelGroundMaterial>
    {
        public const string MaterialTypeString = "SiteModelGroundMaterial";

        public SiteModelGroundMaterial()
        {
        }

        public override string MaterialType => MaterialTypeString;
    }
}
