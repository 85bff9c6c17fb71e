using System;
using System.Threading;

namespace MaterialConversion
{
  /// <summary>
  /// Counts the currently open activity scopes.
  /// </summary>
  public class ActivityCounter
  {
    /// <summary>
    /// Changed only through Interlocked, so scopes may open and close on different threads.
    /// </summary>
    private int Count_;

    /// <summary>
    /// Gets a value indicating whether at least one scope is open.
    /// </summary>
    public bool IsActive
    {
      // A plain read, so it can be briefly out of date during a concurrent change.
      get { return this.Count_ > 0; }
    }

    /// <summary>
    /// Opens a scope that stays active until it is disposed.
    /// </summary>
    /// <returns>The handle closing the scope.</returns>
    public IDisposable BeginScope()
    {
      Interlocked.Increment(ref this.Count_);
      return new ScopeHandle(this);
    }

    private class ScopeHandle : DisposableBase
    {
      private readonly ActivityCounter Owner_;
      private bool Released_;

      public ScopeHandle(ActivityCounter owner)
      {
        this.Owner_ = owner;
      }

      protected override void Dispose(bool disposing)
      {
        // Guards against double disposal so one scope decrements the count only once; the flag
        // itself is not thread-safe.
        if (!this.Released_)
        {
          this.Released_ = true;
          Interlocked.Decrement(ref this.Owner_.Count_);
        }
        base.Dispose(disposing);
      }
    }
  }
}
