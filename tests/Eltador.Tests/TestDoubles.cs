using System.Collections.Concurrent;
using Eltador.Cad;
using Eltador.Threading;

namespace Eltador.Tests;

/// <summary>
/// The host's message loop: one thread that runs what is posted to it, in order.
/// </summary>
internal sealed class MessageLoopThread : IOperatingSystemDispatcher, IDisposable
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;

    public MessageLoopThread()
    {
        _thread = new Thread(() =>
        {
            foreach (var action in _queue.GetConsumingEnumerable())
                action();
        }) { IsBackground = true, Name = "CAD" };
        _thread.Start();
    }

    public int ThreadId => _thread.ManagedThreadId;

    public void Invoke(Action action) => _queue.Add(action);

    public void Dispose() => _queue.CompleteAdding();
}

/// <summary>
/// A host plug-in's dispatcher, as the Archicad and Revit plug-ins derive theirs.
/// </summary>
internal sealed class HostDispatcher(IOperatingSystemDispatcher loop, CadDispatcher.DispatchMode mode, TimeSpan? blockedDetection = null)
    : CadDispatcher(loop, mode, new DispatchQueue(), new EmptyLogger(), blockedDetection);

internal sealed record HostVersion() : CadVersion(27, 1)
{
    public override string ToSemanticString() => "27.1.0";
    public override string ToInformationalString() => "TestCad 27 (build 4711)";
}

/// <summary>
/// A host plug-in's environment, as each plug-in derives its own.
/// </summary>
internal sealed class HostEnvironment(ICadDispatcher dispatcher) : CadEnvironment(dispatcher, new EmptyLogger())
{
    public override HostCad HostCad => HostCad.Archicad;
    public override string HostBrandName => "TestCad";
    public override CadVersion SemanticHostVersion => new HostVersion();
    public override nint GetHostWindowHandle() => 0;
}
