/*
 * Lists the three ways a conversion can treat a collision model: leave it out, embed it in the
 * converted file, or provide it as a separate file.
 */
namespace Eltador.AssetEditing.AssetConversion
{
    public enum CollisionModelHandling
    {
        /// <summary>
        /// Do not include (or generate) a collision model
        /// </summary>
        None,

        /// <summary>
        /// Include a collision model in the current file
        /// </summary>
        CurrentFile,

        /// <summary>
        /// Include a separate file which will serve as the collision model
        /// </summary>
        AccompanyingFile
    }
}
