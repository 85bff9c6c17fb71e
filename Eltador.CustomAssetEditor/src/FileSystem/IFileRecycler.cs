namespace Eltador.CustomAssetEditor.FileSystem
{
  /// <summary>
  /// Interface for a component that manages backup of a file into a recycle bin.
  /// </summary>
  public interface IFileRecycler
  {
    /// <summary>
    /// Move a file into a recycle bin.
    /// </summary>
    void MoveFileToRecycleBin(string file);
  }
}
