using Eltador.Cad;

namespace Eltador.Archicad.Plugin
{
  /// <summary>
  /// Fixed capability flags for this host: no RPC support, BIM supported, and CAD input blocked
  /// while an export runs.
  /// </summary>
  public class ArchicadConfiguration : ICadConfiguration
  {
    #region properties

    public bool HasRpcSupport => false;

    public bool IsBimSupported => true;

    public string NameForViews => Localization.Archicad.View_Name;

    public bool AllowCadInputDuringExport => false;

    // Exported materials are identified by name only; no persistent id is written.
    public bool AreMaterialPersistentIdsSupported => false;

    #endregion properties
  }
}
