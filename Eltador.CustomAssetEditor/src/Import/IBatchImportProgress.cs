/*
 * Reports batch import progress: a read-only total and a writable processed count.
 */
namespace Eltador.CustomAssetEditor.Import
{
    public interface IBatchImportProgress
    {
        int Total { get; }
        int Processed { get; set; }
    }
}
