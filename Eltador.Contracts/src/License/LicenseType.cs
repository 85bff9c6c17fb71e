/*
 * Lists licence types. Undefined, the first member, is the default value.
 */
namespace Eltador.License.Dto {
    public enum LicenseType {
        Undefined,
        Fixed,
        Floating,
        Trial,
        Offline,
        GracePeriod
    }
}
