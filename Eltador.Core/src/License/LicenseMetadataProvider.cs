/*
 * Collects data describing the client for license requests: machine and user name from the
 * computer stats, the product version and the host application's name. Each call to GetMetadata
 * queries all three sources afresh.
 */
using Eltador.ComputerStats;
using Eltador.License.Dto;

namespace Eltador.License
{
    public class LicenseMetadataProvider : ILicenseMetadataProvider
    {
        private readonly ComputerStatsInquirer _computerStatsInquirer;
        private readonly IProductVersionReader _productVersionReader;
        private readonly IHostVersionReader _hostVersionReader;

        public LicenseMetadataProvider(ComputerStatsInquirer computerStatsInquirer, IProductVersionReader productVersionReader, IHostVersionReader hostVersionReader)
        {
            _computerStatsInquirer = computerStatsInquirer;
            _productVersionReader = productVersionReader;
            _hostVersionReader = hostVersionReader;
        }

        public LicenseClientMetadata GetMetadata()
        {
            var computerStats = _computerStatsInquirer.GetMachineInfo();
            var eltadorVersion = _productVersionReader.ReadVersion();
            // The host application's name goes into the Cad field.
            var metadata = new LicenseClientMetadata
            {
                Cad = _hostVersionReader.HostName,
                EltadorVersion = eltadorVersion,
                MachineName = computerStats.MachineName,
                UserName = computerStats.UserName
            };
            return metadata;
        }
    }
}
