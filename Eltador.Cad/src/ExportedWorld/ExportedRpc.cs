using GlmSharp;

namespace Eltador.Cad.ExportedWorld;

/// <summary>
/// An RPC content item, identified by its RPC id, which the renderer replaces by an asset.
/// </summary>
public sealed record ExportedRpc : ExportedModelContent
{
    public string Guid { get; init; }
    public float HeightInFeet { get; init; }

    /// <summary>
    /// Set when the RPC is not to be fitted to its bounding box.
    /// </summary>
    public bool IgnoreFitAabb { get; set; }

    /// <summary>
    /// Gets or sets the size of the bounding box of the RPC.
    /// </summary>
    public vec3 BbSize { get; set; }
}
