/*
 * Forwards site-location lookups across a remote boundary. GetSiteLocationAsync writes the
 * document reference under a method id and reads a site location from the reply.
 * OnGetSiteLocationAsync is registered for the same id in Configure: it reads the reference back,
 * asks the real implementation and writes that result. The reads on each side must stay in the
 * same order as the writes on the other.
 */
using Eltador.Cad.SiteLocations;
using Eltador.Remote;
using System.Threading.Tasks;

namespace Eltador.Cad.Remote
{
    public class RemoteCadSiteLocations : RemoteProxy<ICadSiteLocations>, ICadSiteLocations
    {
        public async Task<SiteLocation> GetSiteLocationAsync(Documents.ICadDocument document)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_SiteLocations_GetSiteLocation);
            call.Request.WriteReference(document);
            return (await call.CallAsync()).ReadSiteLocation();
        }

        private static async Task OnGetSiteLocationAsync(
            ICadSiteLocations target, RemoteBinaryReader request, RemoteBinaryWriter response
        )
        {
            var document = await request.ReadReferenceAsync<Documents.ICadDocument>();
            var siteLocation = await target.GetSiteLocationAsync(document);
            response.Write(siteLocation);
        }

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            // A plain factory is enough because the proxy carries no state of its own.
            logic.DefineType<ICadSiteLocations, RemoteCadSiteLocations>()
                .Factory()
                .Method(MethodIds.Cad_SiteLocations_GetSiteLocation, OnGetSiteLocationAsync)
                ;
        }
    }
}
