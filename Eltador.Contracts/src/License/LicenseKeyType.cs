/*
 * Lists key kinds with explicit numbers. Unknown, with value zero, is the default.
 */
namespace Eltador.License.Dto {
    public enum LicenseKeyType {
        Unknown = 0,
        LicenseKey = 1,
        SessionKey = 2,
        OfflineKey = 3,
        GracePeriodToken = 4
    }
}
