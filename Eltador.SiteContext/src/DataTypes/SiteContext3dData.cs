using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// Data for representing site context data in a 3d editor.
/// </summary>
[Serializable]
public class SiteContext3dData
{
    /// <summary>
    /// Gets mesh data for generating a model based on site context data.
    /// </summary>
    public SiteContextMesh[] Meshes { get; init; }

    /// <summary>
    /// Gets meta data about the <see cref="SiteContext3dData"/>.
    /// </summary>
    [JsonConverter(typeof(SiteContextMetaDataConverter))]
    public virtual SiteContextMetaData MetaData { get; init; }
}
