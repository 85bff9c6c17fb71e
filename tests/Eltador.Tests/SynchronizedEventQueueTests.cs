namespace Eltador.Tests;

public class SynchronizedEventQueueTests
{
    [Fact]
    public async Task PublishedEventsRunInOrderAndAFailureDoesNotStopTheRest()
    {
        var queue = new SynchronizedEventQueue();
        var ran = new List<int>();
        var done = new TaskCompletionSource();

        // The first handler waits 20 ms; had handlers run concurrently, 3 would be added before 1.
        queue.Publish(async () => { await Task.Delay(20); ran.Add(1); });
        queue.Publish(() => throw new InvalidOperationException());
        queue.Publish(() => { ran.Add(3); done.SetResult(); return Task.CompletedTask; });
        queue.CompleteAdding();

        // A bounded wait turns a stuck queue into a failure instead of a hung test.
        await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal([1, 3], ran);
    }
}
