/*
 * Search scopes whose ordinal 2 matches the InUse argument used before deleting definitions.
 */
namespace Eltador.Rhino.Plugin.Assets
{
  public enum WhereToLook
  {
    OnlyTopLevel,
    TopLevelAndNestedInOtherDefinitions,
    OnlyNestedInOtherDefinitions,
  }
}
