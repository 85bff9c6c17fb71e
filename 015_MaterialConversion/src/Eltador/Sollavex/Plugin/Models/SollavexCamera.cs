/*
 * Immutable, serializable camera value: eye position, forward and up vectors, a two-component view
 * plane and its distance. The constructor copies each argument into its readonly field unchanged.
 */
using System;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Models
{
    [Serializable]
    public struct SollavexCamera
    {
        public readonly dvec3 Position;
        public readonly dvec3 Forward;
        public readonly dvec3 Up;
        public readonly dvec2 ViewPlane;
        public readonly double ViewPlaneDistance;

        public SollavexCamera(dvec3 position, dvec3 forward, dvec3 up, dvec2 viewPlane, double viewPlaneDistance)
        {
            Position = position; 
            Forward = forward; 
            Up = up; 
            ViewPlane = viewPlane;
            ViewPlaneDistance = viewPlaneDistance;
        }
    }
}
