/*
 * Cuts a string into consecutive pieces of at most ChunkSize characters and joins such pieces back
 * together with no separator.
 */
using System;
using System.Collections.Generic;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public static class ChunkedList
    {
        internal const int ChunkSize = 8388608;

        public static IList<string> SplitIntoChunks(string data)
        {
            if (data.Length <= ChunkSize)
            {
                return new[] { data };
            }

            List<string> chunks = new List<string>();

            // Example: a string of 2 * ChunkSize + 5 characters gives three chunks, and the last
            // one holds the final 5 characters.
            for (int i = 0; i < data.Length; i += ChunkSize)
            {
                int chunkSize = Math.Min(data.Length - i, ChunkSize);
                string chunk = data.Substring(i, chunkSize);
                chunks.Add(chunk);
            }

            return chunks.ToArray();
        }

        public static string MergeChunks(IList<string> input)
        {
            return string.Join(string.Empty, input);
        }
    }
}
