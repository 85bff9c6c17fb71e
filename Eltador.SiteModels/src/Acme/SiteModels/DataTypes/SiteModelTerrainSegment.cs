using System;
using System.Linq;
using Acme.Base;
using Acme.Core;
using Newtonsoft.Json;

namespace Acme.SiteModels.DataTypes
{
    /// <summary>
    /// Terrain information about a segment of terrain.
    /// </summary>
    [Serializable]
    public class SiteModelTerrainSegment : SiteModel3dData
    {
        #region Fields

        /// <summary>
        /// The triangle from which this segment was extracted.
        /// </summary>
        private int  elevationTriangleIndex;

        #endregion
        /// <summary>
        /// Creates a new terrain segment. This is a special subclass which is only added because we know what type
        /// of model data to expect. Needed for JSON serialization.
        /// </summary>
        public SiteModelTerrainSegment()
        {
            // Every new segment starts with the shared SiteModelElevationMetaData.Default.
            // MetaData is marked JsonIgnore, so deserialized segments keep this value rather than
            // any metadata in the input.
            MetaData = SiteModelElevationMetaData.Default;
        }

        #region Properties

        /// <summary>
        /// The triangle from which this segment was extracted.
        /// </summary>
        public int ElevationTriangleIndex
        {
            // Any int is stored as given. A new segment holds 0 until this is set.
            get => this.elevationTriangleIndex;
            set => this.elevationTriangleIndex = value;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the metadata, this will always be set to <see cref="SiteModelElevationMetaData.Default"/>.
        /// </summary>
        [JsonIgnore]
        public override SiteModelMetaData MetaData => base.MetaData;

        #endregion
    }
}
