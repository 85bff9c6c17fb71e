/*
 * Exposes a read-only key type and a writable licence id to implementers.
 */
namespace Eltador.License.Dto {
    public interface ILicenseKeyData {
        LicenseKeyType Type { get; }
        string LicenseId { get; set; }
    }
}
