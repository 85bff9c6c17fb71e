/*
 * Exported model content that names an asset by Guid and its source type.
 */
using Eltador.Cad.Assets;

namespace Eltador.Cad.ExportedWorld;

public sealed record ExportedAsset : ExportedModelContent
{
    public required Guid Id { get; init; }
    public required AssetSourceType Source { get; init; }
}
