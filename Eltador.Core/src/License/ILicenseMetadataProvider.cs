using Eltador.License.Dto;

namespace Eltador.License
{
    /// <summary>
    /// Provides additional general information about the client host to be transmitted to the server.
    /// </summary>
    public interface ILicenseMetadataProvider
    {
        LicenseClientMetadata GetMetadata();
    }
}
