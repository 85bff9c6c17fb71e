/*
 * Describes an asset to place, with its mesh passed as raw pointers to vertices and triangle
 * indices, each pointer paired with a size field.
 */
using System;
using System.Runtime.InteropServices;
using Eltador.Cad.Assets;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct PlaceableAsset
    {
        public readonly Guid Id;
        [MarshalAs(UnmanagedType.LPWStr)]
        public readonly string Name;
        /// <summary>
        /// The struct only holds these pointers and does not copy or own the memory, so the buffers
        /// must stay valid for as long as the struct is read.
        /// </summary>
        public readonly unsafe vec3* Vertices;
        public readonly int VerticesSize;
        public readonly unsafe int* TriangleIndices;
        public readonly int TriangleIndicesSize;
        public readonly AssetSourceType SourceType;

        public unsafe PlaceableAsset(
            Guid id,
            string name,
            vec3* vertices, int verticesSize,
            int* triangleIndices, int triangleIndicesSize,
            AssetSourceType sourceType)
        {
            Id = id;
            Name = name;
            Vertices = vertices;
            VerticesSize = verticesSize;
            TriangleIndices = triangleIndices;
            TriangleIndicesSize = triangleIndicesSize;
            SourceType = sourceType;
        }
    }
}
