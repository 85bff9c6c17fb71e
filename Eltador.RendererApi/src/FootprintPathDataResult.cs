/*
 * Holds a result code plus footprint paths cut from one flat vertex array by per-path counts; the
 * failure constructor gives an empty path list.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GlmSharp;

namespace Eltador.RendererApi
{
    public class FootprintPathDataResult
    {
        public EltadorResult Result { get; }
        public IReadOnlyCollection<IReadOnlyCollection<vec2>> Paths { get; }

        public FootprintPathDataResult(EltadorResult result, uint[] numberOfVerticesPerPath, vec2[] vertices)
        {
            // Create a list of floor plans, where each floor plan is a list of vertices.
            var pathsAsList = new List<IReadOnlyCollection<vec2>>();
            int nextRange = 0;
            foreach (int numVertices in numberOfVerticesPerPath)
            {
                // For example, counts [3, 4] over 7 vertices give paths of vertices 0–2 and 3–6.
                // If the counts overrun the array, Skip and Take stop at its end and give shorter
                // or empty paths.
                pathsAsList.Add(vertices.Skip(nextRange).Take(numVertices).ToArray());
                nextRange += numVertices;
            }

            Result = result;
            Paths = pathsAsList;
        }

        public FootprintPathDataResult(EltadorResult result)
        {
            Result = result;
            Paths = new List<IReadOnlyCollection<vec2>>();
        }
    }
}
