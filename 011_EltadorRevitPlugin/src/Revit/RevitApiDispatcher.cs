/*
 * Runs work on Revit's API thread by queuing actions and raising one external event whose handler
 * drains the queue, completing each caller's task. While ExecuteFromApiContext runs, calls go
 * straight to the calling thread's dispatcher inside a nested message loop instead of waiting for
 * the event. A two-second timer armed by external requests reports queued work that is not picked
 * up. ApiAccessAvailable fires as each action is dequeued, and long-running scopes keep that timer
 * from being armed.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Eltador.Revit.Plugin.Revit
{
   public class RevitApiDispatcher : Disposable, IExternalEventHandler, IRevitApiDispatcher
   {
      public event EventHandler BlockedApiAccessDetected;
      public event EventHandler ApiAccessAvailable;
      
      /// <summary>
      /// How long an external request may wait unserved before BlockedApiAccessDetected fires.
      /// </summary>
      private static readonly TimeSpan BlockedApiAccessDetectionTime = TimeSpan.FromSeconds(2);

      private readonly ExternalEvent _event;
      private readonly ILogger _logger;
      private readonly Dispatcher _dispatcher;
      private readonly Queue<Action> _actions = new Queue<Action>();
      private readonly object _lock = new object();
      /// <summary>
      /// Count of open long-running scopes; while above zero, no blocked-access timer is armed.
      /// </summary>
      private int _numLongRunningScopes;
      private Timer _apiBlockedTimer;
      /// <summary>
      /// True from an accepted Raise until the handler finds the queue empty, so any enqueue after
      /// that raises again.
      /// </summary>
      private bool _isRaised;
      /// <summary>
      /// Non-null only during ExecuteFromApiContext, and then InvokeAsync bypasses the queue.
      /// </summary>
      private ApiContext _apiContext;

      /// <summary>
      /// Counts the work started in API context that is still running and keeps a nested frame
      /// pumping until the count reaches zero; for example, the async function plus two invoked
      /// actions count 3, and the frame ends after all three finish, even if the function finishes
      /// first.
      /// </summary>
      private class ApiContext
      {
         private readonly RevitApiDispatcher _revitApiDispatcher;
         private readonly Dispatcher _dispatcher;
         private readonly DispatcherFrame _dispatcherFrame;
         private int _numRunning;

         public ApiContext(RevitApiDispatcher revitApiDispatcher)
         {
            _revitApiDispatcher = revitApiDispatcher;
            _dispatcher = Dispatcher.CurrentDispatcher;
            _dispatcherFrame = new DispatcherFrame();
         }

         public Task<T> InvokeAsync<T>(Func<T> action)
         {
            Interlocked.Increment(ref _numRunning);
            var task = _dispatcher.InvokeAsync(action).Task;
            task.ContinueWith(t => Release());
            return task;
         }

         public void RunToCompletion(Func<Task> asyncFunction)
         {
            Interlocked.Increment(ref _numRunning);
            var task = asyncFunction();
            task.ContinueWith(t => Release());
            // Pumps messages on this thread until Release drops the count to zero, so actions sent
            // to this dispatcher run while the caller blocks.
            Dispatcher.PushFrame(_dispatcherFrame);
            // Rethrows any exception from the async function once the frame has ended.
            task.GetAwaiter().GetResult();
         }

         private void Release()
         {
            lock (_revitApiDispatcher._lock)
            {
               if (Interlocked.Decrement(ref _numRunning) == 0)
               {
                  _revitApiDispatcher._apiContext = null;
                  _dispatcherFrame.Continue = false;
               }
            }
         }
      }

      private class LongRunningScope : IDisposable
      {
         private readonly RevitApiDispatcher _owner;

         public LongRunningScope(RevitApiDispatcher owner)
         {
            _owner = owner;
            lock (_owner._lock)
            {
               _owner._numLongRunningScopes++;
               // Only the first open scope clears a timer that is already running.
               if (_owner._numLongRunningScopes == 1)
                  _owner.ClearApiBlockedTimer();
            }
         }

         public void Dispose()
         {
            lock (_owner._lock)
            {
               _owner._numLongRunningScopes--;
            }
         }
      }

      public RevitApiDispatcher(ILogger logger)
      {
         _logger = logger;
         _event = ExternalEvent.Create(this);
         _dispatcher = Dispatcher.CurrentDispatcher;
      }

      public IDisposable EnterLongRunningScope()
      {
         return new LongRunningScope(this);
      }

      public Task InvokeAsync(Action action, DispatchSource dispatchSource)
      {
         return InvokeAsync<object>(() => { action(); return null; }, dispatchSource);
      }

      public Task<T> InvokeAsync<T>(Func<T> action, DispatchSource dispatchSource)
      {
         lock (_lock)
         {
            if (_apiContext != null)
               return _apiContext.InvokeAsync(action);

            // Only an external request, with no timer running and no open long-running scope, arms
            // the one-shot timer.
            if (dispatchSource == DispatchSource.External && _apiBlockedTimer == null && _numLongRunningScopes == 0)
               _apiBlockedTimer = new Timer(OnBlockedApiAccessDetected, action, BlockedApiAccessDetectionTime, Timeout.InfiniteTimeSpan);

            var tcs = new TaskCompletionSource<T>();
            _actions.Enqueue(
               () =>
               {
                  try
                  {
                     var result = action();
                     tcs.SetResult(result);
                  }
                  catch (Exception e)
                  {
                     tcs.SetException(e);
                  }
               });
            // Raising under the lock keeps _isRaised in step with the handler's empty-queue check.
            RaiseIfNecessary();
            return tcs.Task;
         }
      }

      /// <summary>
      /// Must be called on the thread that created this dispatcher; VerifyAccess throws otherwise.
      /// </summary>
      public void ExecuteFromApiContext(Func<Task> asyncFunction)
      {
         _dispatcher.VerifyAccess();
         lock (_lock)
         {
            _apiContext = new ApiContext(this);
         }

         try
         {
            _apiContext.RunToCompletion(asyncFunction);
         }
         finally
         {
            lock (_lock)
            {
               _apiContext = null;
            }
         }
      }

      void IExternalEventHandler.Execute(UIApplication app)
      {
         while (true)
         {
            Action action;
            // Dequeues under the lock but runs each action outside it, so other threads can
            // enqueue meanwhile and this loop picks those items up.
            lock (_lock)
            {
               if (_actions.Count == 0)
               {
                  _isRaised = false;
                  break;
               }

               action = _actions.Dequeue();
               // Any dequeue counts as access being available and cancels the blocked-access
               // timer.
               OnApiAccessAvailable();
            }

            try
            {
               action();
            }
            catch (Exception e)
            {
               _logger.LogException(e, "Error during external event");
            }
         }
      }

      string IExternalEventHandler.GetName()
      {
         return nameof(RevitApiDispatcher);
      }

      private void RaiseIfNecessary()
      {
         if (!_isRaised)
         {
            var result = _event.Raise();
            if (result == ExternalEventRequest.Accepted)
               _isRaised = true;
            else
               throw new Exception($"Event could not be raised: {result.ToString()}");
         }
      }

      /// <summary>
      /// Timer callbacks run on a thread-pool thread, so subscribers are called off the Revit
      /// thread.
      /// </summary>
      private void OnBlockedApiAccessDetected(object state)
      {
         ClearApiBlockedTimer();
         BlockedApiAccessDetected?.Invoke(this, EventArgs.Empty);
      }

      private void OnApiAccessAvailable()
      {
         ClearApiBlockedTimer();
         ApiAccessAvailable?.Invoke(this, EventArgs.Empty);
      }

      private void ClearApiBlockedTimer()
      {
         lock (_lock)
         {
            if (_apiBlockedTimer != null)
            {
               _apiBlockedTimer.Dispose();
               _apiBlockedTimer = null;
            }
         }
      }

      protected override void Dispose(bool disposing)
      {
         ClearApiBlockedTimer();
      }
   }
}
