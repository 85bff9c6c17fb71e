namespace Eltador.ContentTooling.Common.FileSystem
{
    /// <summary>
    /// Provides interaction with Windows file recycle bin
    /// </summary>
    public interface IFileRecycler
    {
        /// <summary>
        /// Move given file to recycle bin
        /// </summary>
        /// <param name="file">Path to file</param>
        void MoveFileToRecycleBin(string file);
    }
}
