/*
 * Holds a list of triangle indices with a material id, an optional backside material id and an
 * optional LOD range. It changes the list in place: AddOffset shifts every index and
 * RevertFaceWindingOrder flips each triangle, while Clone gives an independent copy.
 */
using System.Collections.Generic;

namespace Eltador.RendererApi.DataModel
{
    public class IndexCollector
    {
        public IndexCollector(int materialId, int backsideMaterialId = -1)
        {
            MaterialId = materialId;
            BacksideMaterialId = backsideMaterialId;
        }

        public List<int> Indices { get; } = new List<int>();

        public int MaterialId { get; set; }

        public int BacksideMaterialId { get; set; }

        public uint? LodStart { get; set; }

        public uint? LodEnd { get; set; }

        public IndexCollector Clone()
        {
            var clone = new IndexCollector(MaterialId, BacksideMaterialId)
            {
                LodStart = LodStart,
                LodEnd = LodEnd
            };

            // Indices has no setter, so the clone's own list is filled. Later edits to either list
            // leave the other unchanged.
            clone.Indices.AddRange(Indices);

            return clone;
        }

        /// <summary>
        /// Adds a fixed offset to all indices
        /// </summary>
        /// <param name="offset"></param>
        public void AddOffset(int offset)
        {
            // An offset of zero would change nothing, so the loop is skipped.
            if (offset == 0)
            {
                return;
            }

            for (int i = 0; i < Indices.Count; i++)
            {
                Indices[i] += offset;
            }
        }

        /// <summary>
        /// Reverts the face winding order. This has the effect, that backfaced culling will be inverted.
        /// </summary>
        public void RevertFaceWindingOrder()
        {
            // Visits each triple by its last index and swaps it with the middle one, so 0,1,2
            // becomes 0,2,1. If Count is not a multiple of 3, the trailing indices are left as
            // they are.
            for (int i = 2; i < Indices.Count; i += 3)
            {
                int temp = Indices[i];
                Indices[i] = Indices[i - 1];
                Indices[i - 1] = temp;
            }
        }
    }
}
