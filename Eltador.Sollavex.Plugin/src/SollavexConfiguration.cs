/*
 * Reports fixed capability flags to the host: BIM is supported, while RPC, persistent material ids
 * and CAD input during export are not; the view name comes from localized resources.
 */
using Eltador.Cad;
using Eltador.Cad.Views;
using Eltador.Localization;

namespace Eltador.Sollavex.Plugin
{
    public class SollavexConfiguration : ICadConfiguration
    {
        public bool HasRpcSupport => false;
        public bool IsBimSupported => true;

        public string NameForViews
        {
            get { return Eltador.Localization.Sollavex.View_Name; }
        }
        public bool AllowCadInputDuringExport
        {
            get { return false; }
        }

        public bool AreMaterialPersistentIdsSupported => false;
    }
}
