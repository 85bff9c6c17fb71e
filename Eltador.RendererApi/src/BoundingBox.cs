/*
 * Serializable value type holding two corner vectors, Min and Max.
 */
using System;
using GlmSharp;

namespace Eltador.RendererApi
{
    [Serializable]
    public struct BoundingBox
    {
        public vec3 Min
        { get; set; }

        public vec3 Max
        { get; set; }
    }
}
