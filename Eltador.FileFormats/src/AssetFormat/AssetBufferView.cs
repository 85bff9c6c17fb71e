using System;
using System.Collections.Immutable;

namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// BufferIndex refers to an entry of Asset.Buffers. The view covers bytes Offset to Offset + Length
/// - 1 of that buffer, so Offset 128 with Length 64 spans bytes 128 to 191. Min and Max are
/// required even for non-numerical types, so such views still need an array.
/// </summary>
[Serializable]
public record AssetBufferView
{
    /// <summary>
    /// The index of the buffer in which the buffer view resides.  
    /// </summary>
    public required int BufferIndex { get; init; }

    /// <summary>
    /// The offset within the buffer to the start of the buffer view.   
    /// </summary>
    public required long Offset { get; init; }

    /// <summary>
    /// The length of the buffer view in bytes from its starting offset. 
    /// </summary>
    public required long Length { get; init; }

    /// <summary>
    /// The type of content this buffer view contains.
    /// </summary>
    public required BufferContentType Type { get; init; }

    /// <summary>
    /// The number of elements of type <see cref="Type"/> contained in the view.
    /// </summary>
    public required long ElementCount { get; init; }

    /// <summary>
    /// For numerical data types: The lowest values found in <see cref="ElementCount"/>  of the value.
    /// Contains only 1 value for scalar data, otherwise contains <see cref="AssetFormatDefinitions.AssetVectorElementCount"/> values.
    /// For non-numerical types: Not used.
    /// </summary>
    public required double[] Min { get; init; }

    /// <summary>
    /// For numerical data types: The highest values found in <see cref="ElementCount"/>  of the value.
    /// Contains only 1 value for scalar data, otherwise contains <see cref="AssetFormatDefinitions.AssetVectorElementCount"/> values.
    /// For non-numerical types: Not used.
    /// </summary>
    public required double[] Max { get; init; }
}
