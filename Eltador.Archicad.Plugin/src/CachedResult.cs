using System;
using System.Runtime.ExceptionServices;

namespace Eltador.Archicad.Plugin
{
  /// <summary>
  /// Runs the calculator once and turns either outcome into a result, so a failure is stored
  /// instead of thrown.
  /// </summary>
  public static class CachedResult
  {
    #region methods

    public static CachedResult<T> CreateFrom<T>(Func<T> valueCalculator)
    {
      try
      {
        T value = valueCalculator();
        return new CachedResult<T>(value);
      }
      catch (Exception exception)
      {
        return new CachedResult<T>(exception);
      }
    }
    #endregion methods
  }

  /// <summary>
  /// Represents a cached result that can either hold a exception or a value
  /// </summary>
  /// <typeparam name="T">The type of the cached value</typeparam>
  public readonly struct CachedResult<T>
  {
    #region fields

    /// <summary>
    /// Captured with ExceptionDispatchInfo so a rethrow keeps the original stack trace; null means
    /// a value is held.
    /// </summary>
    private readonly ExceptionDispatchInfo _exception;
    private readonly T _value;

    #endregion fields

    #region constructor/destructors

    /// <summary>
    /// Constructs a cached result which represents a successfully cached value
    /// </summary>
    /// <param name="value">The value to be cached</param>
    public CachedResult(T value)
    {
      _exception = null;
      _value = value;
    }

    /// <summary>
    /// Constructs a cached result which represents an exception happened when attempting the create a value for caching
    /// </summary>
    /// <param name="exception">The exception which happened during calculation</param>
    public CachedResult(Exception exception)
    {
      _exception = ExceptionDispatchInfo.Capture(exception);
      _value = default;
    }

    #endregion constructor/destructors

    #region methods

    /// <summary>
    /// Returns a value if the cached result stores a value, otherwise it re-throws the captured exception
    /// </summary>
    /// <returns>The stored value</returns>
    public T GetValue()
    {
      // Rethrows the same captured exception every time GetValue is called; a default instance
      // holds no exception and returns default(T).
      _exception?.Throw();
      return _value;
    }
    #endregion methods
  }
}
