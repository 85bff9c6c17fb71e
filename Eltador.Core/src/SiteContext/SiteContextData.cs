using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.SiteContext.DataTypes;
using Eltador.SiteContext.Elevation;

namespace Eltador.SiteContext
{
    /// <summary>
    /// An imported site context as it is embedded in the document: the built meshes, the terrain
    /// segments and elevation they were cut from, and the streets the terrain is rebuilt around.
    /// Terrain segments are kept apart because their metadata is not serialized.
    /// </summary>
    [Serializable]
    public record SiteContextData
    {
        public SiteContext3dData[] Models { get; init; } = [];

        public SiteContextTerrainSegment[] TerrainSegments { get; init; } = [];

        public ElevationData ElevationData { get; init; }

        public SiteContextStreetData[] Streets { get; init; } = [];

        public IEnumerable<SiteContext3dData> AllData => Models.Concat(TerrainSegments);
    }
}
