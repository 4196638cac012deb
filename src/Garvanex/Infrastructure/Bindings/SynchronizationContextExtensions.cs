/*
 * Runs a delegate on a synchronization context and reports the outcome. The PostAsync forms queue
 * it with Post and return a task completed by its result or exception; the SendAsync forms do the
 * same through the blocking Send. The plain Send forms block until the delegate has run and
 * swallow only InvalidAsynchronousStateException, raised when the target thread no longer exists.
 * In the task-returning forms, an exception thrown by Post or Send itself faults the task instead
 * of escaping.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Garvanex.Infrastructure.Bindings
{
    public static class SynchronizationContextExtensions
    {
        public static Task<TResult> PostAsync<TResult>(this SynchronizationContext synchronizationContext, Func<TResult> func)
        {
            // Completed from inside the posted callback, so awaiting the task waits for the
            // delegate's outcome and not just the queuing.
            var tcs = new TaskCompletionSource<TResult>();

            try
            {
                synchronizationContext.Post(_ =>
                {
                    try
                    {
                        tcs.TrySetResult(func());
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                }, null);
            }
            catch (Exception ex)
            {
                // Post failed and the callback will never run, so the task is faulted here or it
                // would never complete.
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        public static Task PostAsync(this SynchronizationContext synchronizationContext, Action action)
        {
            var tcs = new TaskCompletionSource<bool>();

            try
            {
                synchronizationContext.Post(_ =>
                {
                    try
                    {
                        action();

                        tcs.TrySetResult(true);
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                }, null);
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        public static void Send(this SynchronizationContext synchronizationContext, Action action)
        {
            try
            {
                // Blocks until action has run on the context; any exception other than the one
                // caught reaches the caller.
                synchronizationContext.Send(_ => action(), null);
            }
            catch (InvalidAsynchronousStateException)
            {
                
            }
        }

        public static TResult Send<TResult>(this SynchronizationContext synchronizationContext, Func<TResult> func, TResult result = default(TResult))
        {
            try
            {
                synchronizationContext.Send(_ => 
                {
                    // result starts as the supplied default and is overwritten only if func runs.
                    // Example: Send(() => 42, -1) returns -1 when the target thread is gone.
                    result = func();
                }, null);
            }
            catch (InvalidAsynchronousStateException)
            {

            }

            return result;            
        }

        public static Task SendAsync(this SynchronizationContext synchronizationContext, Action action)
        {
            var tcs = new TaskCompletionSource<bool>();

            try
            {
                // Send waits for the delegate, so the task is normally finished when returned; its
                // use is to deliver exceptions as a faulted task rather than as throws.
                synchronizationContext.Send(_ =>
                {
                    try
                    {
                        action();

                        tcs.TrySetResult(true);
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                }, null);
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        public static Task<TResult> SendAsync<TResult>(this SynchronizationContext synchronizationContext, Func<TResult> func)
        {
            var tcs = new TaskCompletionSource<TResult>();

            try
            {
                synchronizationContext.Send(_ =>
                {
                    try
                    {
                        tcs.TrySetResult(func());
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                }, null);
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }
    }
}
