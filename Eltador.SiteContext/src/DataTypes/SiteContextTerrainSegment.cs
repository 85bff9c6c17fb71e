using JetBrains.Annotations;
using Newtonsoft.Json;
using System;

namespace Eltador.SiteContext.DataTypes
{
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility",
        Justification = "We want that Json.NET can naively serialize our properties")]
    [PublicAPI]
    public class SiteContextTerrainSegment : SiteContext3dData
    {
        /// <summary>
        /// Index of the terrain segment triangle holding the elevation information of the segment
        /// </summary>
        public int ElevationTriangleIndex { get; init; }

        /// <summary>
        /// Starts out as ElevationMetaData.Default
        /// </summary>
        [JsonIgnore]
        public override SiteContextMetaData MetaData => base.MetaData;

        /// <summary>
        /// MetaData is JsonIgnore'd, so the constructor is the only place it is set: new and
        /// deserialized segments alike keep the shared elevation default.
        /// </summary>
        public SiteContextTerrainSegment()
        {
            base.MetaData = SiteContextElevationMetaData.Default;
        }
    }
}
