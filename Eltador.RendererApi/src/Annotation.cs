/*
 * Plain serializable value type that pairs an integer id with a position vector and a tint color
 * vector.
 */
using System;
using GlmSharp;

namespace Eltador.RendererApi
{
    [Serializable]
    public struct Annotation
    {
        public int Id;

        public vec3 Position;
        
        public vec3 TintColor;

        public Annotation(int id, vec3 position, vec3 tintColor)
        {
            Id        = id;
            Position  = position;
            TintColor = tintColor;
        }
    }
}
