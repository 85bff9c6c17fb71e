using System;
using GlmSharp;

namespace Eltador.RendererApi
{
    [TypeId(EffectType.COLOR)]
    [Serializable]
    public struct ColorEffect : IResultoEffect, ILinkedOutlineEffect
    {
        public vec4 Color
        { get; set; }

        public int OutlineWidth
        { get; set; }
    }

    [TypeId(EffectType.OUTLINE)]
    [Serializable]
    public struct OutlineEffect : IResultoEffect, ILinkedOutlineEffect
    {
        public vec4 Color
        { get; set; }

        public int OutlineWidth
        { get; set; }
    }

    [TypeId(EffectType.DESATURATED)]
    [Serializable]
    public struct DesaturatedEffect : IResultoEffect
    {
        public vec4 Color
        { get; set; }

        public float DesaturationAmount
        { get; set; }
    }
}
