/*
 * Four block kinds; Normal, being first, is the enum's default value.
 */
namespace Eltador.BimTrack.Integration
{
    public enum LicenseStatusBlockType
    {
        Normal,
        NoLicence,
        Link,
        LicenseState
    }
}
