/*
 * Works out the site location of a SketchUp document on the CAD dispatcher. A model that is not
 * georeferenced yields a default SiteLocation. Otherwise the geo location is parsed from the
 * model's shadow info, and the elevation is the lowest point of the visible top-level drawing
 * elements, converted to meters.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.SiteLocations;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.Sketchup.Plugin;

public class SketchupSiteLocations : ICadSiteLocations
{
    private readonly ICadDispatcher _dispatcher;
    private readonly SketchupShadowInfoParser _shadowInfoParser;

    public SketchupSiteLocations(ICadDispatcher dispatcher, SketchupShadowInfoParser shadowInfoParser)
    {
        _dispatcher = dispatcher;
        _shadowInfoParser = shadowInfoParser;
    }

    public Task<SiteLocation> GetSiteLocationAsync(ICadDocument document)
    {
        return _dispatcher.InvokeAsync(() =>
        {
            SketchupDocument sketchupDocument = (SketchupDocument)document;
            sketchupDocument.VerifyAccess();
            IModel doc = sketchupDocument.Model;
            // Without georeferencing there is no real-world position, so an empty SiteLocation is
            // returned.
            if(!doc.IsGeoreferenced)
                return new SiteLocation();

            // Ids of the location snapshot and terrain layers; elements on these layers are left
            // out of the elevation.
            var badLayers = doc.Layers.GetAllLayers().Where(x => x.Name is "Location Snapshot" or "Location Terrain").Select(x => x.Id).ToList();
            // Lowest bottom z over the visible top-level elements; with no such element it falls
            // back to 0, giving an elevation of 0.
            double minZ = doc.Entities.ToArray()
                .OfType<IDrawingElement>()
                .Where(x => x.IsVisible && !badLayers.Contains(x.Layer.Id))
                .Select(x => x.Bounds.Item1.z)
                .DefaultIfEmpty(0d)
                .Min();
            // Example: a minZ of -100 inches gives an elevation of -2.54 m.
            return new SiteLocation()
            {
                GeoLocation = _shadowInfoParser.ParseGeoLocation(doc.ShadowInfo),
                Elevation = 0.0254 * minZ // From Inch to Meter
            };
        });
    }
}
