namespace Eltador.FileFormats
{
    /// <summary>
    /// Filename is the key under which projects store this attachment.
    /// </summary>
    public class AssetAttachment : BinaryDataContainer
    {
        public string Filename { get; }

        /// <summary>
        /// Constructor for deserialization from an asset project
        /// </summary>
        public AssetAttachment(string filename)
        {
            Filename = filename;
        }
    }
}
