/*
 * Lists licence feature sets. Undefined is the zero value and therefore the default.
 */
namespace Eltador.License.Dto {
    public enum LicenseFeatureSet {
        Undefined,
        Empty,
        Trial,
        Full
    }
}
