/*
 * Supplies the site location of a CAD document by running the read through the dispatcher. It
 * combines latitude, longitude and north angle from the parser with the model elevation.
 */
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.SiteLocations;
using Eltador.Revit.Plugin.Documents;
using Eltador.Threading;

namespace Eltador.Revit.Plugin.SiteLocations
{
	public class RevitSiteLocations : ICadSiteLocations
	{
		private readonly ModelLocationParser _modelLocationParser;

		private readonly ICadDispatcher _dispatcher;


		public RevitSiteLocations(
			ModelLocationParser modelLocationParser,
			ICadDispatcher dispatcher)
		{
			_modelLocationParser = modelLocationParser;
			_dispatcher = dispatcher;
		}


		public Task<SiteLocation> GetSiteLocationAsync(ICadDocument document)
		{
			return _dispatcher.InvokeAsync(() => GetSiteLocation(document));
		}

		private SiteLocation GetSiteLocation(ICadDocument document)
		{
			// Any document that is not a RevitDocument throws InvalidCastException here, and
			// VerifyAccess runs before any Revit data is read.
			var revitDocument = (RevitDocument)document;
			revitDocument.VerifyAccess();
			var siteLocation = RevitMultiVersion.GetSiteLocation(
				revitDocument.Document.ActiveProjectLocation);
			return new SiteLocation
			{
				GeoLocation = _modelLocationParser.Parse(siteLocation),
				Elevation = _modelLocationParser.GetModelElevation(revitDocument.Document)
			};
		}
	}
}
