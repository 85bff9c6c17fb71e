/*
 * An IBimDataProvider that reports BIM as unsupported. It answers every request with an
 * already-completed task holding an empty array, so callers never wait and never receive null.
 */
using System.Threading.Tasks;
using Eltador.Bim;

namespace Eltador.Gui.Bim
{
    public class DummyBimDataProvider : IBimDataProvider
    {
        public bool HostAppSupportsBim => false;

        public Task<BimElement[]> GetBimElementsOfActiveViewAsync()
        {
            return Task.FromResult(new BimElement[0]);
        }

        public Task<Cad.Bim.BimInfo[]> GetByIdAsync(BimElementId id)
        {
            return Task.FromResult(new Cad.Bim.BimInfo[0]);
        }
    }
}
