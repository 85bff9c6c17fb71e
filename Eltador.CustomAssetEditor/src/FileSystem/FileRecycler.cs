using Microsoft.VisualBasic.FileIO;

namespace Eltador.CustomAssetEditor.FileSystem
{
  /// <summary>
  /// Class that manages backup of a file into windows recycle bin.
  /// </summary>
  public class FileRecycler : IFileRecycler
  {
    /// <summary>
    /// Move a file into the windows recycle bin. Error dialogs will be posted to users.
    /// </summary>
    public void MoveFileToRecycleBin(string file)
    {
      // Only error dialogs are shown; a user cancelling or a failure surfaces as an exception to
      // the caller, so the following save does not run.
      Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(file, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
    }
  }
}
