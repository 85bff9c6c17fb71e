/*
 * Fixed SketchUp capability flags: no RPC, no BIM, no CAD input during export and no persistent
 * material ids. The name used for views comes from localized resources.
 */
using Eltador.Cad;
using Eltador.Localization;

namespace Eltador.Sketchup.Plugin
{
    public class SketchupConfiguration : ICadConfiguration
    {
        public bool HasRpcSupport => false;

        public bool IsBimSupported => false;

        public string NameForViews => SketchUp.View_Name;

        public bool AllowCadInputDuringExport => false;

        public bool AreMaterialPersistentIdsSupported => false;
    }
}
