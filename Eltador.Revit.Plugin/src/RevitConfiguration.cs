using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Localization;

namespace Eltador.Revit.Plugin
{
    public class RevitConfiguration : ICadConfiguration
    {
        public bool HasRpcSupport => true;

        public string NameForViews => Localization.Revit.View_Name;

        public bool AllowCadInputDuringExport { get; }

        public bool IsBimSupported => true;

        /// <summary>
        /// The material parser sets no persistent ids on Revit materials.
        /// </summary>
        public bool AreMaterialPersistentIdsSupported => false;
        
        /// <summary>
        /// Input is allowed during export only before Revit 2022; from 2022 on, export blocks
        /// input.
        /// </summary>
        public RevitConfiguration(IRevitVersionInformation revitVersionInformation) =>
            // In Revit 2022 and later, it is recommended to run Eltador asynchronously, which requires an active window that prevents input.
            AllowCadInputDuringExport = revitVersionInformation.RevitVersion < RevitVersion.REVIT2022;
    }
}
