/*
 * Lets a Guid-to-string map hold values longer than ChunkedList.ChunkSize. SplitIntoChunks moves
 * each oversized value into entries under new Guids and leaves ChunkTag plus those Guids, joined
 * by ChunkGuidSeparator, under the original key. MergeChunks recognises such definitions, joins
 * the listed entries in order and removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public static class ChunkedDictionary
    {
        private const string ChunkTag = "@⌘Eltador.ValueChunkGuids⌘@";
        private const char ChunkGuidSeparator = '|';

        /// <summary>
        /// Returns false when the tag is missing, and also when any listed part is not a Guid.
        /// GetGuid maps every unparseable part to Guid.Empty, including the empty part left after a
        /// trailing separator.
        /// </summary>
        internal static bool TryParseChunkDefinition(string definition, out Guid[] chunkGuids)
        {
            static Guid GetGuid(string value) => Guid.TryParse(value, out Guid guid) ? guid : Guid.Empty;

            if (!definition.StartsWith(ChunkTag))
            {
                chunkGuids = null;
                return false;
            }
            chunkGuids = definition.Substring(ChunkTag.Length)
                                   .Split(ChunkGuidSeparator)
                                   .Select(GetGuid)
                                   .ToArray();

            return !chunkGuids.Contains(Guid.Empty);
        }

        public static IDictionary<Guid, string> MergeChunks(IDictionary<Guid, string> dict)
        {
            // The input is copied so chunk entries can be removed while the original is
            // enumerated. A definition naming a Guid that is absent from the map throws
            // KeyNotFoundException at the lookup below.
            Dictionary<Guid, string> mergedDict = new Dictionary<Guid, string>(dict);
            foreach (KeyValuePair<Guid, string> kvp in dict)
            {
                if (TryParseChunkDefinition(kvp.Value, out Guid[] chunkGuids))
                {
                    StringBuilder mergedValue = new StringBuilder();
                    foreach (Guid valueChunkGuid in chunkGuids)
                    {
                        mergedValue.Append(mergedDict[valueChunkGuid]);
                        mergedDict.Remove(valueChunkGuid);
                    }

                    mergedDict[kvp.Key] = mergedValue.ToString();
                }
            }

            return mergedDict;
        }

        public static IDictionary<Guid, string> SplitIntoChunks(IDictionary<Guid, string> dict)
        {
            Dictionary<Guid, string> chunkedDict = new Dictionary<Guid, string>();
            foreach (KeyValuePair<Guid, string> kvp in dict)
            {
                // A value of at most ChunkSize characters comes back as a single chunk and is
                // stored unchanged under its own key. This includes an empty string.
                IList<string> chunks = ChunkedList.SplitIntoChunks(kvp.Value);
                if (chunks.Count == 1)
                {
                    chunkedDict[kvp.Key] = chunks[0];
                }
                else
                {
                    // Each chunk gets a new random Guid, so splitting the same value twice gives
                    // different keys. The order of chunkGuids is the order in which MergeChunks
                    // joins the chunks.
                    List<Guid> chunkGuids = new List<Guid>();
                    foreach (string chunk in chunks)
                    {
                        Guid chunkGuid = Guid.NewGuid();
                        chunkGuids.Add(chunkGuid);
                        chunkedDict[chunkGuid] = chunk;
                    }

                    chunkedDict[kvp.Key] = $"{ChunkTag}{string.Join(ChunkGuidSeparator.ToString(), chunkGuids)}";
                }
            }

            return chunkedDict;
        }
    }
}
