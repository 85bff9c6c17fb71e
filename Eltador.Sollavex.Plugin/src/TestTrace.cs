/*
 * Debug-only tracing for tests: sessions register under an id in a shared static dictionary, and
 * each added event is copied into the queue of every registered session, which a test later reads
 * as an array snapshot.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Eltador.Sollavex.Plugin;

/// <summary>
/// Trace mechanism used for testing
/// </summary>
static class TestTrace
{
    private static ConcurrentDictionary<Guid, TestTraceSession>? _sessions;

    /// <summary>
    /// Because of Conditional, calls to these methods are dropped unless the caller is compiled
    /// with DEBUG defined.
    /// </summary>
    [Conditional("DEBUG")]
    internal static void RegisterSession(Guid id, TestTraceSession session)
    {
        _sessions ??= [];

        // A duplicate id leaves the existing session in place.
        _ = _sessions.TryAdd(id, session);
    }

    [Conditional("DEBUG")]
    internal static void UnregisterSession(Guid id)
    {
        _sessions?.TryRemove(id, out _);
    }

    [Conditional("DEBUG")]
    public static void AddEvent(string tag, object @event)
    {
        // Events added before any session registers are discarded.
        if (_sessions is null)
            return;

        foreach (var (_, session) in _sessions)
            session.Add(tag, @event);
    }
}

internal class TestTraceSession : Disposable
{
    private readonly Guid _id = Guid.NewGuid();
    private readonly ConcurrentQueue<(string tag, object @event)> _events = [];

    public TestTraceSession()
    {
    }

    public (string tag, object @event)[] GetEvents()
    {
        // Returns a copy in enqueue order, so events added later do not change it.
        return _events.ToArray();
    }

    internal void Add(string tag, object @event)
    {
        _events.Enqueue((tag, @event));
    }

    protected override void Dispose(bool disposing)
    {
    }
}
