namespace Eltador.Cad.FlatWorld;

/// <summary>
/// Represents a flat world group.
/// </summary>
/// <param name="Value">The value of the group id (only for internal use).</param>
public record struct FlatWorldAssetGroupId(int Value)
{
    /// <summary>
    /// Gets the raw value of the FlatWorldAssetGroupId.
    /// </summary>
    public static implicit operator int(FlatWorldAssetGroupId id) => id.Value;

    /// <summary>
    /// Gets an id that represents no flat world group.
    /// </summary>
    public static FlatWorldAssetGroupId NoGroup => new();
}
