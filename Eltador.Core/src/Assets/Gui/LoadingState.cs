/*
 * Three serializable load states (in progress, finished and failed); LOADING is the default, zero.
 */
namespace Eltador.Assets.Gui
{
  [System.Serializable]
  public enum LoadingState
  {
    LOADING, LOADED, LOADING_FAILED
  }
}
