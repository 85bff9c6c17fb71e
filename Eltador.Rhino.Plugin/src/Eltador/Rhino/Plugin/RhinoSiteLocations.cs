/*
 * Reads a document's site location from its earth anchor point on the dispatcher.
 */
namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad.Documents;
  using Eltador.Cad.SiteLocations;

  /// <summary>
  /// The site of a document from its earth anchor point.
  /// </summary>
  public class RhinoSiteLocations : ICadSiteLocations
  {
    private readonly ICadDispatcher _dispatcher;

    public RhinoSiteLocations(ICadDispatcher dispatcher) => _dispatcher = dispatcher;

    public Task<SiteLocation> GetSiteLocationAsync(ICadDocument document) => _dispatcher.InvokeAsync(() =>
    {
      var doc = ((Documents.RhinoDocument)document).Document;
      var geoLocation = SiteLocations.SiteLocationConverter.ConvertToGeoLocation(doc.EarthAnchorPoint);
      // When the converter gives no geolocation, the result is null, not a site location holding a
      // null geolocation.
      return geoLocation == null ? null : new SiteLocation { GeoLocation = geoLocation };
    });
  }
}
