namespace Eltador.ContentTooling.Common.FileSystem
{
    /// <summary>
    /// Simple file recycle bin-enabled deletion wrapper
    /// </summary>
    public class FileRecycler : IFileRecycler
    {
        /// <inheritdoc/>
        public void MoveFileToRecycleBin(string file)
        {
            // The file goes to the recycle bin rather than being deleted for good, and only error
            // dialogs are shown, so no confirmation prompt appears.
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(file, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
        }
    }
}
