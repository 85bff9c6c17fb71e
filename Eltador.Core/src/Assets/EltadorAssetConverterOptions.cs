/*
 * Settings for converting into an Eltador asset; each instance gets fresh package and variant ids
 * and an identity transform.
 */
using System;
using GlmSharp;

namespace Eltador.Assets
{
    [Serializable]
    public class EltadorAssetConverterOptions
    {
        /// <summary>
        /// A new Guid per instance, so two options objects never share ids unless one is set
        /// explicitly.
        /// </summary>
        public Guid AssetPackageId { get; set; } = Guid.NewGuid();

        public Guid VariantId { get; set; } = Guid.NewGuid();

        public bool CollapseMeshes { get; set; }

        public CollisionModelHandling CollisionModelHandling { get; set; }

        public mat4 Transformation { get; set; } = mat4.Identity;
    }
}
