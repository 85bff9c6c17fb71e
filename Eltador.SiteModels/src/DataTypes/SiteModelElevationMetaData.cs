/*
 * Elevation metadata with a private constructor, so outside code gets the shared Default instance,
 * which has Id 1000, and its fixed type tag.
 */
using System;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public record SiteModelElevationMetaData : SiteModelMetaData, IEquatable<SiteModelElevationMetaData>
    {
        public const string MetaDataTypeString = "SiteModelElevationMetaData";

        /// <summary>
        /// The instance is built once, when the type is first used, and the same object is returned
        /// on every read.
        /// </summary>
        public static SiteModelElevationMetaData Default { get; } = new SiteModelElevationMetaData();

        private SiteModelElevationMetaData()
        {
            Id = 1000;
        }

        public override string MetaDataType => MetaDataTypeString;
    }
}
