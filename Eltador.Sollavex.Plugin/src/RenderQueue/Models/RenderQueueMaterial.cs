/*
 * Carries a textured render-queue material: diffuse, mask, bump and reflection maps with their
 * amplitudes and roughness, plus an optional native material. The maps and values are read once
 * from a modified-material value at construction. Its text form lists the base members first and
 * then each of these in a fixed order.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Models;
using NativeMaterial = Eltador.Sollavex.Plugin.Models.NativeMaterial;
using GlmSharp;
using System.Text;
#nullable enable
namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    public record RenderQueueMaterial : RenderQueueMaterialBase
    {
        private readonly BitmapTexture? _diffuse;
        private readonly BitmapTexture? _mask;
        private readonly BitmapTexture? _bump;
        private readonly double _bumpAmplitude;
        private readonly BitmapTexture? _reflection;
        private readonly double _reflectionAmplitude;
        private readonly double _reflectionRoughness;
        /// <summary>
        /// Set only by the constructor that takes a native material; the other constructor leaves
        /// it null.
        /// </summary>
        private readonly NativeMaterial? _attachedNativeMaterial;

        /// <summary>
        /// The base color comes from materialModified.Color, not from the native material, and
        /// every texture and scalar is read from materialModified here.
        /// </summary>
        public RenderQueueMaterial(VgsId id, string name, NativeMaterial nativeMaterial, SollavexMaterialModified materialModified)
            : base(id, name, materialModified.Color)
        {
            _diffuse = materialModified.Diffuse;
            _mask = materialModified.Mask;
            _bump = materialModified.Bump;
            _bumpAmplitude = materialModified.BumpAmplitude;
            _reflection = materialModified.Reflection;
            _reflectionAmplitude = materialModified.ReflectionAmplitude;
            _reflectionRoughness = materialModified.ReflectionRoughness;
            _attachedNativeMaterial = nativeMaterial;
        }
        /// <summary>
        /// Reads the same fields as the constructor above but takes no native material, so
        /// AttachedNativeMaterial stays null; a change to the field reads in one constructor must
        /// be mirrored in the other.
        /// </summary>
        public RenderQueueMaterial(VgsId id, string name, SollavexMaterialModified materialModified)
            : base(id, name, materialModified.Color)
        {
            _diffuse = materialModified.Diffuse;
            _mask = materialModified.Mask;
            _bump = materialModified.Bump;
            _bumpAmplitude = materialModified.BumpAmplitude;
            _reflection = materialModified.Reflection;
            _reflectionAmplitude = materialModified.ReflectionAmplitude;
            _reflectionRoughness = materialModified.ReflectionRoughness;
        }
        public BitmapTexture? Diffuse => _diffuse;

        public BitmapTexture? Mask => _mask;

        public BitmapTexture? Bump => _bump;

        public double BumpAmplitude => _bumpAmplitude;

        public BitmapTexture? Reflection => _reflection;

        public double ReflectionAmplitude => _reflectionAmplitude;

        public double ReflectionRoughness => _reflectionRoughness;

        public NativeMaterial? AttachedNativeMaterial => _attachedNativeMaterial;

        /// <summary>
        /// Overrides the inherited text form so the output opens with this record's own name, as in
        /// RenderQueueMaterial { Id = ..., ..., AttachedNativeMaterial = ... }.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("RenderQueueMaterial");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
                stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
                builder.Append(", ");
            builder.Append("Diffuse = ");
            // Append(object) writes nothing for null, so a missing texture shows as an empty
            // value, as in "Diffuse = , Mask = ...".
            builder.Append((object)this.Diffuse);
            builder.Append(", Mask = ");
            builder.Append((object)this.Mask);
            builder.Append(", Bump = ");
            builder.Append((object)this.Bump);
            builder.Append(", BumpAmplitude = ");
            // Doubles are formatted with the current culture, so the decimal separator can differ
            // between machines.
            builder.Append(this.BumpAmplitude.ToString());
            builder.Append(", Reflection = ");
            builder.Append((object)this.Reflection);
            builder.Append(", ReflectionAmplitude = ");
            builder.Append(this.ReflectionAmplitude.ToString());
            builder.Append(", ReflectionRoughness = ");
            builder.Append(this.ReflectionRoughness.ToString());
            builder.Append(", AttachedNativeMaterial = ");
            builder.Append((object)this.AttachedNativeMaterial);
            return true;
        }
    }
}
