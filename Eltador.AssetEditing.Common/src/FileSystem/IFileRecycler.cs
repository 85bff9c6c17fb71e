/*
 * Declares one operation that moves a given file to the recycle bin.
 */
using JetBrains.Annotations;

namespace Eltador.AssetEditing.Common.FileSystem
{
    public interface IFileRecycler
    {
        void MoveFileToRecycleBin(string file);
    }
}
