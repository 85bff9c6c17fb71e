/*
 * Looks up the site location of a document, which may be null.
 */
using Eltador.Cad.Documents;

namespace Eltador.Cad.SiteLocations;

public interface ICadSiteLocations
{
    Task<SiteLocation?> GetSiteLocationAsync(ICadDocument document);
}
