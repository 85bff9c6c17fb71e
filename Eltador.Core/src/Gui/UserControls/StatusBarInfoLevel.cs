/*
 * Three serializable status bar levels, numbered 0 to 2 in the order declared; INFO is the
 * default.
 */
namespace Eltador.Gui.UserControls
{
  [System.Serializable]
  public enum StatusBarInfoLevel
  {
    INFO, WARNING, ERROR
  }
}
