using System.Collections.Generic;
using System.Linq;

namespace Eltador.Revit.Plugin.EmbeddedData;

/// <summary>
/// A bundle of helper functions to deal with chunked lists.
/// </summary>
public static class ChunkedList
{
    /// <summary>
    /// Maximum length of a single chunk.
    /// </summary>
    internal const int ChunkSize = 8 * 1024 * 1024 /* 8 MiB */;

    /// <summary>
    /// Splits a string into multiple chunks if necessary.
    /// </summary>
    /// <remarks>
    /// The size limitations apply to the block as a whole, not the individual items.
    /// </remarks>
    public static IList<string> SplitIntoChunks(string data)
    {
        // A null string throws here; an empty string returns one empty chunk.
        if (data.Length <= ChunkSize)
        {
            return new[] { data };
        }

        var chunks = new List<string>();
        for (var pos = 0; pos < data.Length; pos += ChunkSize)
        {
            // The last chunk takes the remainder, e.g. 20 MiB of data yields chunks of 8, 8 and 4
            // MiB.
            int chunkSize = System.Math.Min(data.Length - pos, ChunkSize);
            string chunk = data.Substring(pos, chunkSize);

            chunks.Add(chunk);
        }

        return chunks.ToArray();
    }

    /// <summary>
    /// Concatenates in list order; the order must match the split to restore the original string.
    /// </summary>
    public static string MergeChunks(IList<string> input)
    {
        return string.Join(string.Empty, input);
    }
}
