using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Cad.Documents;
using Eltador.Cad.SiteLocations;
using Eltador.Threading;

namespace Eltador.Archicad.Plugin.SiteLocations;

/// <summary>
/// Reads the project location of the open project from the host, on the host's dispatcher.
/// </summary>
public class ArchicadSiteLocations : ICadSiteLocations
{
    private readonly IHostApi _hostApi;
    private readonly ICadDispatcher _dispatcher;

    public ArchicadSiteLocations(IHostApi hostApi, ICadDispatcher dispatcher)
    {
        _hostApi = hostApi;
        _dispatcher = dispatcher;
    }

    /// <summary>
    /// Archicad has one open project, so the document only names which one is asked for.
    /// </summary>
    public Task<SiteLocation?> GetSiteLocationAsync(ICadDocument document) =>
        _dispatcher.InvokeAsync<SiteLocation?>(() =>
        {
            var errCode = _hostApi.ACWAPI_Environment_GetPlaceSets(out var placeInfo);
            if (errCode != HostApiErrCode.NoError)
            {
                throw new ArchicadInternalException(errCode, nameof(IHostApi.ACWAPI_Environment_GetPlaceSets));
            }

            return new SiteLocation
            {
                GeoLocation = ArchicadPlaceInfoConverter.ConvertToGeoLocation(placeInfo),
                Elevation = placeInfo.elevation
            };
        }, DispatchSource.Internal);
}
