/*
 * Reads and writes a per-user and a machine-default license key string, and fetches account keys
 * asynchronously as an array.
 */
using System.Threading.Tasks;

namespace Eltador.License
{
    public interface ILicenseKeyStorage
    {
        string GetUserLicense();

        void SaveUserLicense(string licenseKey);

        string GetMachineDefaultLicense();

        void SaveMachineDefaultLicense(string licenseKey);

        Task<string[]> GetUserAccountLicensesAsync();
    }
}
