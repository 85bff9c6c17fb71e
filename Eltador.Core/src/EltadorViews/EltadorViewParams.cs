/*
 * Groups a view name, a source view reference and the CAD document it belongs to.
 */
using Eltador.Cad.Documents;
using Eltador.UserAccounts;

namespace Eltador.EltadorViews
{
    public class EltadorViewParams
    {
        public string ViewName { get; set; }
        public ViewReference SourceView { get; set; }
        public ICadDocument Document { get; set; }
    }
}
