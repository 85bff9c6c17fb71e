/*
 * Holds the slot names for the front and back sides of a Rhino material as compile-time constants,
 * so callers can use them in attributes and switch cases.
 */
namespace Eltador.Rhino.Plugin
{
  public static class RhinoApiConstants
  {
    /// <summary>
    /// https://developer.rhino3d.com/api/RhinoCommon/html/T_Rhino_DocObjects_Material.htm
    /// </summary>
    public const string FrontMaterialSlotName = "front";

    /// <summary>
    /// https://developer.rhino3d.com/api/RhinoCommon/html/T_Rhino_DocObjects_Material.htm
    /// </summary>
    public const string BackMaterialSlotName = "back";
  }
}
