/*
 * Supplies the site location of a Revit document to the shared CAD layer. The async call hands the
 * work to the Revit API dispatcher. There the document is cast to RevitDocument and its access
 * verified, and the active project location becomes a geolocation plus the model elevation.
 */
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.SiteLocations;
using Eltador.Revit.Plugin.Revit;
using Eltador.Revit.Plugin.SiteLocations;
using SiteLocation = Eltador.Cad.SiteLocations.SiteLocation;

namespace Eltador.Revit.Plugin.Export
{
    public class RevitSiteLocations : ICadSiteLocations
    {
        private readonly ModelLocationParser _modelLocationParser;
        private readonly IRevitApiDispatcher _apiDispatcher;

        public RevitSiteLocations(ModelLocationParser modelLocationParser, IRevitApiDispatcher apiDispatcher)
        {
            _modelLocationParser = modelLocationParser;
            _apiDispatcher = apiDispatcher;
        }

        public Task<SiteLocation> GetSiteLocationAsync(ICadDocument document) => _apiDispatcher.InvokeAsync(() => GetSiteLocation(document), DispatchSource.External);

        private SiteLocation GetSiteLocation(ICadDocument document)
        {
            // Any ICadDocument that isn't a RevitDocument makes this cast throw
            // InvalidCastException.
            RevitDocument revitDocument = (RevitDocument)document;
            revitDocument.VerifyAccess();
            var siteLocation = RevitMultiVersion.GetSiteLocation(revitDocument.Document.ActiveProjectLocation);
            return new SiteLocation { GeoLocation = _modelLocationParser.Parse(siteLocation), Elevation = _modelLocationParser.GetModelElevation(revitDocument.Document) };
        }
    }
}
