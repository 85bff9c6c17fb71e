namespace Eltador;

/// <summary>
/// Defines a mechanism for notifying that the certain resource is disposed of.
///
/// <p>This interface parallels the
/// <see cref="IDisposable">IDisposable/Dispose()</see> pattern as used in .NET CLR.
/// The subscriber may use this to determine when the subscription is terminated.
/// </summary>
public interface IWeakSubscriptionLifetime
{
    /// <summary>
    /// Occurs when the subscription is terminated.
    /// </summary>
    event EventHandler Terminated;
}
