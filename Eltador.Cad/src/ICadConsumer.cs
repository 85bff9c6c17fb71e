namespace Eltador.Cad;

/// <summary>
/// Implemented by the rendering side and driven by the host. StartupAsync runs once the ICad is
/// ready, and ShutdownAsync asks the consumer to drop every reference taken from it.
/// </summary>
public interface ICadConsumer
{
    /// <summary>
    /// Called when the <see cref="ICadConsumer"/> with a corresponding <see cref="ICad"/> API
    /// for the CAD, for which this <see cref="ICadConsumer"/> is responsible, has been asynchronously
    /// initialized, and is ready to use.
    /// </summary>
    Task StartupAsync(ICad cad);

    /// <summary>
    /// Called when the <see cref="ICadConsumer"/> should gracefully release all references
    /// to the <see cref="ICad"/> and its children, and start shutdown procedures.
    /// </summary>
    Task ShutdownAsync(ConsumerShutdownReason reason);
}
