/*
 * Options that a conversion reads: whether meshes are collapsed afterwards, how the collision
 * model is handled, whether output is encrypted, the package and variant Ids to stamp on the
 * asset, and a matrix applied to the source model.
 */
using GlmSharp;

namespace Eltador.AssetEditing.AssetConversion
{
    /// <summary>
    /// Each new instance draws fresh random package and variant Ids and starts with encryption on
    /// and the identity transformation, so callers needing the same Ids across runs must set them
    /// explicitly.
    /// </summary>
    [Serializable]
    public class EltadorAssetConverterOptions
    {
        /// <summary>
        /// A value that indicates whether the mesh collapsation should be executed as a post-processing step.
        /// </summary>
        public bool CollapseMeshes { get; set; }

        /// <summary>
        /// A value indicating if the collision model should be ignored, included in a new file, or included in the current file as a submesh.
        /// </summary>
        public CollisionModelHandling CollisionModelHandling { get; set; }

        /// <summary>
        /// A value that indicates whether the asset and all its data should be encrypted after the conversion. True by default.
        /// </summary>
        public bool Encrypt { get; set; } = true;

        /// <summary>
        /// The package Id to be set in the asset to be created.
        /// </summary>
        public Guid AssetPackageId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// The variant Id of the asset to be created.
        /// </summary>
        public Guid VariantId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// A transformation to be applied to the source model when creating the asset.
        /// </summary>
        public mat4 Transformation { get; set; } = mat4.Identity;
    }
}
