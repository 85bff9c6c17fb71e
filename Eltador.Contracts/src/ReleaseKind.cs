/*
 * Distinguishes alpha builds from releases. Alpha is the zero value and therefore the default.
 */
namespace Eltador {
    public enum ReleaseKind {
        Alpha,
        Release
    }
}
