/*
 * Declares an asynchronous update-data contract. One call posts a request object and returns a
 * response. Three lookups take the same platform, release kind and target triple and return
 * release notes, a single installer or an installer collection.
 */
using System.Threading.Tasks;
using Eltador.UpdateNotifications;

namespace LicenseClient
{
    public interface ApiClientBase3
    {
        Task<Eltador.UpdateNotifications.UpdateDataResponse> PostUpdateDataAsync(Eltador.UpdateNotifications.UpdateDataRequest request);
        Task<string> GetReleaseNotesAsync(Eltador.UpdateNotifications.Platform platform, Eltador.ReleaseKind releaseKind, Eltador.UpdateNotifications.Target target);
        Task<Eltador.UpdateNotifications.Installer> GetInstallerAsync(Eltador.UpdateNotifications.Platform platform, Eltador.ReleaseKind releaseKind, Eltador.UpdateNotifications.Target target);
        Task<Eltador.UpdateNotifications.InstallerCollection> GetInstallersAsync(Eltador.UpdateNotifications.Platform platform, Eltador.ReleaseKind releaseKind, Eltador.UpdateNotifications.Target target);
    }
}
