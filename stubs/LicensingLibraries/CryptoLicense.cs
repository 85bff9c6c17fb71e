// Stands in for LogicNP CryptoLicensing's CryptoLicense, the licence object the core's ICryptoLicenseWrapper names.
// The library is not served: nothing of it is called, and this stand-in holds and validates no key.
namespace LogicNP.CryptoLicensing
{
    public class CryptoLicense
    {
    }
}
