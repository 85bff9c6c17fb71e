/*
 * Lists the three choices for a conflict during model import: keep, replace or cancel.
 */
namespace Eltador.ContentTooling.Common.IO
{
    public enum ModelImportConflictResolution
    {
        Keep,
        Replace,
        Cancel
    }
}
