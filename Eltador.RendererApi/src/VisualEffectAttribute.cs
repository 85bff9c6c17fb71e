/*
 * Attribute for structs only, allowed once per struct and not inherited, that tags the struct with
 * an EntityVisualEffects value.
 */
using System;
using GlmSharp;

namespace Eltador.RendererApi
{
    [AttributeUsage(AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
    internal sealed class VisualEffectAttribute : Attribute
    {
        public EntityVisualEffects Effect { get; }

        public VisualEffectAttribute(EntityVisualEffects effect) => Effect = effect;
    }
}
