namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad;

  /// <summary>
  /// What the Rhino plug-in supports of the CAD contract.
  /// </summary>
  public class RhinoConfiguration : ICadConfiguration
  {
    public bool HasRpcSupport => true;
    public bool IsBimSupported => false;
    public string NameForViews => "Named Views";
    public bool AllowCadInputDuringExport => false;
    public bool AreMaterialPersistentIdsSupported => false;
  }
}
