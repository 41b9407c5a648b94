using Autodesk.Revit.UI;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter.EventHandler
{
    /// <summary>
    /// Provides an IExternalEventHandler that processes queued asynchronous actions
    /// from within the Revit external event loop. Allows awaiting completion of
    /// actions that require safe execution in Revit API context.
    /// </summary>
    public sealed class AsyncEventHandler : ExternalEventHandler
    {
        /// <summary>
        /// This is a concurrent queue because RaiseAsync may be called from any thread while
        /// Execute drains it on Revit's thread.
        /// </summary>
        readonly ConcurrentQueue<(Action, TaskCompletionSource<bool>)> _queue
          = new ConcurrentQueue<(Action, TaskCompletionSource<bool>)>();

        /// <summary>
        /// Entry point executed by Revit's external event dispatcher.
        /// Dequeues and sequentially executes actions until queue empty.
        /// </summary>
        public override void Execute(UIApplication uiApplication)
        {
            // Loop until no actions remain in queue.
            while (_queue.TryDequeue(out var item))
            {
                // Everything enqueued before or during this loop runs in a single Execute call, so
                // several Raise calls may need only one pass.
                HandleTaskExecution(item);
            }
        }

        /// <summary>
        /// Executes a single action and signals its TaskCompletionSource.
        /// </summary>
        private static void HandleTaskExecution((Action action, TaskCompletionSource<bool> tcs) item)
        {
            try
            {
                item.action();
                item.tcs.SetResult(true);
            }            
            catch (Exception ex)
            {
                // A failing action faults only its own task; the loop carries on with the
                // remaining items.
                item.tcs.SetException(ex);
            }
        }

        /// <summary>
        /// Enqueues an action to be executed later within valid Revit API context.
        /// Returns a Task that completes when the action finishes (or throws).
        /// </summary>
        public async Task RaiseAsync(Action action)
        {
            // The task only completes after Revit runs Execute, so awaiting it on Revit's own
            // thread without yielding would stall.
            var tcs = new TaskCompletionSource<bool>();
            _queue.Enqueue((action, tcs));
            Raise();
            await tcs.Task;
        }
    }
}
