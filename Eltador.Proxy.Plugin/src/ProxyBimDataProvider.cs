/*
 * Supplies BIM element data by asking the current rendering session for its BIM elements and
 * converting each one into a BimElement whose Id wraps the original element. A later lookup by id
 * unwraps that element and asks it for its info, so ids must come from this conversion. BIM
 * support is read from the CAD configuration.
 */
using Eltador.Cad.FlatWorld;
using Eltador.Bim;
using Eltador.Cad;
using Eltador.WorldExport;
using GlmSharp;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.Proxy.Plugin
{
    public class ProxyBimDataProvider : IBimDataProvider
    {
        private readonly ICadConfiguration _cadConfig;
        private readonly CurrentRenderingSessionProvider _currentRenderingSession;

        public bool HostAppSupportsBim => _cadConfig.IsBimSupported;

        public ProxyBimDataProvider(ICadConfiguration cadConfig, CurrentRenderingSessionProvider currentRenderingSession)
        {
            _cadConfig = cadConfig;
            _currentRenderingSession = currentRenderingSession;
        }

        public async Task<BimElement[]> GetBimElementsOfActiveViewAsync()
        {
            if (_cadConfig.IsBimSupported)
            {
                var session = _currentRenderingSession.CurrentSession;
                if (session != null)
                {
                    return (await session.GetAllBimElementsAsync()).Select(ConvertIBimElement).ToArray();
                }
            }

            // An empty array, not null, when BIM is unsupported or no rendering session is active.
            return Array.Empty<BimElement>();
        }

        public async Task<Cad.Bim.BimInfo[]> GetByIdAsync(BimElementId id)
        {
            // The explicit cast fails at run time unless the id was built from an IBimElement, as
            // ConvertIBimElement does.
            var element = (Cad.Bim.IBimElement)id.Id;
            return  await element.GetAllInfoAsync();
        }

        private static BimElement ConvertIBimElement(Cad.Bim.IBimElement bimElement)
        {
            return new BimElement
            {     
                CategoryName = bimElement.CategoryName,
                Name = bimElement.Name, 
                EntityPaths = bimElement.AssociatedInstanceIds.Select(FlatWorldConverterToExportedWorld.ToEntityPath).ToArray(), 
                Id = new BimElementId(bimElement)
            };
        }
    }
}
