/*
 * Reports fixed Revit capabilities to the CAD layer. Only AllowCadInputDuringExport varies: it is
 * true when the Revit version value, cast to int, is below 7.
 */
using Eltador.Cad;
using Eltador.Localization;

namespace Eltador.Revit.Plugin
{
    public class RevitConfiguration : ICadConfiguration
    {
        public bool HasRpcSupport => true;

        public string NameForViews => Eltador.Localization.Revit.View_Name;

        public bool AllowCadInputDuringExport { get; }

        public bool IsBimSupported => true;

        public RevitConfiguration(IRevitVersionInformation revitVersionInformation)
        {
            AllowCadInputDuringExport = (int) revitVersionInformation.RevitVersion < 7;
        }
    }
}
