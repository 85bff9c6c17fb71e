/*
 * Lists the three answers to a model import conflict.
 */
namespace Eltador.AssetEditing.Common.IO
{
    public enum ModelImportConflictResolution
    {
        Keep,

        Replace,

        Cancel
    }
}
