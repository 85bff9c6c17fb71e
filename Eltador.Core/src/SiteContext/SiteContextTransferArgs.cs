using System.Collections.Generic;
using Eltador.SiteContext.DataTypes;
using Eltador.SiteContext.Elevation;
using GlmSharp;

namespace Eltador.SiteContext
{
    /// <summary>
    /// What the visualizer sends to the renderer: the meshes, where they are placed, the
    /// elevation they take their normals from and the items that start hidden.
    /// </summary>
    public class SiteContextTransferArgs
    {
        public IReadOnlyCollection<SiteContext3dData> Data { get; init; } = [];

        public mat4 Transformation { get; init; } = mat4.Identity;

        public ElevationData ElevationData { get; init; }

        public ISet<SiteContextMetaData> HiddenData { get; init; } = new HashSet<SiteContextMetaData>();
    }
}
