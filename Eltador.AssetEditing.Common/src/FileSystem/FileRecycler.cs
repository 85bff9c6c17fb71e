/*
 * Sends a file to the Windows recycle bin instead of deleting it, showing only error dialogs.
 */
using Microsoft.VisualBasic.FileIO;

namespace Eltador.AssetEditing.Common.FileSystem
{
  public class FileRecycler : IFileRecycler
  {
    public FileRecycler()
    {
    }

    public void MoveFileToRecycleBin(string file)
    {
      Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(file, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
    }
  }
}
