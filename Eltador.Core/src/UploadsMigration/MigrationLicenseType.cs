/*
 * License kinds used in migration; Undefined is first, so it is the default value.
 */
namespace Eltador.UploadsMigration
{
    public enum MigrationLicenseType
    {
        Undefined,
        Trial,
        Educational,
        NotForResale
    }
}
