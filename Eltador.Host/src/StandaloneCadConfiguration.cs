/*
 * Reports a CAD configuration with no RPC, BIM, CAD input during export or material persistent id
 * support, and an empty name for views.
 */
namespace Eltador.Host
{
    public class StandaloneCadConfiguration : Cad.ICadConfiguration
    {
        public bool HasRpcSupport => false;
        public bool IsBimSupported => false;
        public string NameForViews => string.Empty;
        public bool AllowCadInputDuringExport => false;
        public bool AreMaterialPersistentIdsSupported => false;
    }
}
