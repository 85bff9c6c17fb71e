/*
 * Declares three serializable effect-parameter structs, each tagged with an EntityVisualEffects
 * value via the VisualEffect attribute. ColorEffect and OutlineEffect carry identical Color and
 * OutlineWidth properties and both implement IOutlineVisualEffect, while DesaturatedEffect pairs a
 * Color with a DesaturationAmount.
 */
using System;
using GlmSharp;

namespace Eltador.RendererApi
{
    [VisualEffect(EntityVisualEffects.COLOR)]
    [Serializable]
    public struct ColorEffect : IVisualEffect, IOutlineVisualEffect
    {
        public vec4 Color
        { get; set; }

        public int OutlineWidth
        { get; set; }
    }

    [VisualEffect(EntityVisualEffects.OUTLINE)]
    [Serializable]
    public struct OutlineEffect : IVisualEffect, IOutlineVisualEffect
    {
        public vec4 Color
        { get; set; }

        public int OutlineWidth
        { get; set; }
    }

    [VisualEffect(EntityVisualEffects.DESATURATED)]
    [Serializable]
    public struct DesaturatedEffect : IVisualEffect
    {
        public vec4 Color
        { get; set; }

        public float DesaturationAmount
        { get; set; }
    }
}
