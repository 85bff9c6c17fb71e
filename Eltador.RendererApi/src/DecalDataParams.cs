/*
 * Copies a DecalData into the sequential struct the native renderer reads from a model's decal
 * buffer. The struct holds a material id, a run of indices and the UV coordinates of the decal's
 * four corners. FromDecal copies each field across unchanged.
 */
using System;
using System.Runtime.InteropServices;
using Eltador.RendererApi.DataModel;
using GlmSharp;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Native form of a <see cref="DecalData"/> in the decal buffer of a model's geometry.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct DecalDataParams
    {
        /// <summary>
        /// Sequential layout makes this field order the native layout, so fields must not be
        /// reordered or inserted.
        /// </summary>
        public int MaterialId;
        public int IndexStart;
        public int NumIndices;
        public vec2 TopLeftUv;
        public vec2 TopRightUv;
        public vec2 BottomLeftUv;
        public vec2 BottomRightUv;

        public static DecalDataParams FromDecal(DecalData decal)
        {
            return new DecalDataParams
            {
                MaterialId = decal.MaterialId,
                IndexStart = decal.IndexStart,
                NumIndices = decal.NumIndices,
                TopLeftUv = decal.TopLeftUv,
                TopRightUv = decal.TopRightUv,
                BottomLeftUv = decal.BottomLeftUv,
                BottomRightUv = decal.BottomRightUv
            };
        }
    }
}
