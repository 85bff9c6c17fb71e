/*
 * Holds a raw parameter value; As<T> casts it, throwing InvalidCastException on mismatched types.
 */
namespace Eltador.Archicad.Plugin.RenderingSync.Lights;

public readonly struct Cinema4DParameter
{
  private readonly object _parameter;

  public Cinema4DParameter(object parameter) => _parameter = parameter;

  public T As<T>() => (T) _parameter;
}
