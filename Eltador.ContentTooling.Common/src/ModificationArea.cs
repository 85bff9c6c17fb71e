namespace Eltador.ContentTooling.Common
{
    /// <summary>
    /// The possible areas of an Asset Project that can trigger a regeneration. 
    /// </summary>
    public enum ModificationArea
    {
        /// <summary>
        /// The place in the asset project where <see cref="AssetProject.SourceModel"/> is stored.
        /// </summary>
        SourceModel = 0,

        /// <summary>
        /// The place in the asset project where <see cref="AssetProject.CollisionModel"/> is stored.
        /// </summary>
        CollisionModel = 1,

        /// <summary>
        /// The place in the asset project where <see cref="AssetProject.ScalingFactor"/> is stored.
        /// </summary>
        ScalingFactor = 2,

        /// <summary>
        /// The place in the asset project where <see cref="AssetProject.Thumbnail"/> is stored.
        /// </summary>
        Thumbnail = 3,

        /// <summary>
        /// The place in the asset project where <see cref="AssetProject.Comment"/> is stored.
        /// </summary>
        Comment = 4,

        /// <summary>
        /// The place in the asset project where <see cref="AssetProject.Attachments"/> is stored.
        /// </summary>
        Attachment = 5,

        /// <summary>
        /// The place in the asset project where <see cref="AssetProject.EltadorAssets"/> are stored.
        /// </summary>
        Output = 6,

        /// <summary>
        /// Place for encryption setting
        /// </summary>
        Encryption = 7,

        /// <summary>
        /// The place in the asset project where <see cref="AssetProject.UpAxis"/> is stored.
        /// </summary>
        UpAxis = 8
    }
}
