using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Eltador.Revit.Plugin.EmbeddedData;

/// <summary>
/// A bundle of helper functions to deal with chunked dictionaries (= dictionaries that contain chunked entries).
/// </summary>
public static class ChunkedDictionary
{
    /// <summary>
    /// Unique identifier of a chunk definition. If an entry value starts with this tag, it holds one or more chunks.
    /// </summary>
    /// <remarks>
    /// The tag name is deliberately insane to avoid as many collisions with legitimate values as possible.
    /// </remarks>
    private const string ChunkTag = "@⌘Eltador.ValueChunkGuids⌘@";

    /// <summary>
    /// Separates different chunk guids in the chunk definition.
    /// </summary>
    /// <remarks>
    /// The separator should be as reliably unique. Plus-sign is not to be used as it is a valid character of base64.
    /// </remarks>
    private const char ChunkGuidSeparator = '|';

    /// <summary>
    /// Succeeds only when the value starts with the chunk tag and every part after it is a valid
    /// GUID; one bad part makes the whole definition invalid.
    /// </summary>
    internal static bool TryParseChunkDefinition(string definition, out Guid[] chunkGuids)
    {
        Guid GetGuid(string value)
        {
            return Guid.TryParse(value, out Guid result) ? result : Guid.Empty;
        }

        if (!definition.StartsWith(ChunkTag))
        {
            chunkGuids = null;
            return false;
        }

        chunkGuids = definition.Substring(ChunkTag.Length).Split(ChunkGuidSeparator)
            .Select(GetGuid)
            .ToArray();

        return !chunkGuids.Contains(Guid.Empty);
    }

    /// <summary>
    /// Finds chunked values in a dictionary and merges them with the corresponding chunks.
    /// </summary>
    /// <remarks>
    /// Does not clean the chunk entries. Meaning that the result will contain chunk entries and merged values.
    /// </remarks>
    public static IDictionary<Guid, string> MergeChunks(IDictionary<Guid, string> dict)
    {
        // Works on a copy so chunk entries can be removed while the input dictionary is
        // enumerated.
        var result = new Dictionary<Guid, string>(dict);

        foreach (var entry in dict)
        {
            if (TryParseChunkDefinition(entry.Value, out var chunkGuids))
            {
                var sb = new StringBuilder();
                foreach (var chunkGuid in chunkGuids)
                {
                    // Chunks are appended in the order listed in the definition; a missing chunk
                    // GUID throws KeyNotFoundException.
                    sb.Append(result[chunkGuid]);
                    // Each chunk entry is dropped once consumed, so only the merged value remains
                    // under the original key.
                    result.Remove(chunkGuid);
                }

                result[entry.Key] = sb.ToString();
            }
        }

        return result;
    }

    /// <summary>
    /// Finds chunkable values and splits them into multiple chunks.
    /// </summary>
    public static IDictionary<Guid, string> SplitIntoChunks(IDictionary<Guid, string> dict)
    {
        var result = new Dictionary<Guid, string>();

        foreach (var entry in dict)
        {
            // Every value goes through chunking; values up to the chunk size stay a single chunk
            // and are copied as is.
            var chunks = ChunkedList.SplitIntoChunks(entry.Value);
            if (chunks.Count == 1)
            {
                result[entry.Key] = chunks[0];
            }
            else
            {
                var chunkGuids = new List<Guid>();
                foreach (string chunk in chunks)
                {
                    // Fresh GUIDs on every call, so splitting the same data twice yields different
                    // chunk keys.
                    Guid chunkGuid = Guid.NewGuid();

                    chunkGuids.Add(chunkGuid);
                    result[chunkGuid] = chunk;
                }

                // The original key now holds the tag followed by the chunk GUIDs joined with '|',
                // which TryParseChunkDefinition reads back.
                result[entry.Key] = ChunkTag + string.Join(ChunkGuidSeparator.ToString(), chunkGuids);
            }
        }

        return result;
    }
}
