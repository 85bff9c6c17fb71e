using LibRuby;
using System.Collections.Concurrent;

namespace Eltador.Ruby.Tests;

/// <summary>
/// Ruby is started on one dedicated thread and may only be called from it, so every test hands its
/// Ruby work to Run. RubyApi.Initialize gets the API table filled from libruby.
/// </summary>
public sealed class RubyFixture : IDisposable
{
    private readonly BlockingCollection<Action> _work = new();

    public RubyFixture()
    {
        var thread = new Thread(() => { foreach (var work in _work.GetConsumingEnumerable()) work(); }, 16 << 20) { IsBackground = true, Name = "Ruby" };
        thread.Start();
        Run(() => RubyApi.Initialize(LibRubyApi.Start(), Log.Add));
    }

    public List<string> Log { get; } = new();

    public T Run<T>(Func<T> work)
    {
        var done = new TaskCompletionSource<T>();
        _work.Add(() =>
        {
            try { done.SetResult(work()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Run(Action work) => Run(() => { work(); return 0; });

    public void Dispose() => _work.CompleteAdding();
}
