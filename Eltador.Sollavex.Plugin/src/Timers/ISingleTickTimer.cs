using System;

namespace Eltador.Sollavex.Plugin.Timers
{
  /// <summary>
  /// Represents a class similar to System.Windows.Threading.DispatcherTimer whose Tick event occurs after a specified time interval.
  /// 
  /// The timer is stopped after the first tick and can be restarted via Restart().
  /// </summary>
  public interface ISingleTickTimer : IDisposable
  {
    /// <summary>
    /// Raised at most once per Restart; the timer then stops until restarted.
    /// </summary>
    event EventHandler<SingleTickTimerEventArgs> Tick;

    /// <summary>
    /// Starts the timer with the given delay.
    /// </summary>
    void Restart(TimeSpan delay);
    void Stop();
  }
}
