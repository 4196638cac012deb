/*
 * Helpers for waiting on tasks: async waits that stop early on cancellation, a timed wait that
 * reports whether the task finished first, and blocking waits that rethrow the innermost exception
 * instead of an AggregateException. There is also a wait that keeps processing WinForms messages,
 * and a task that completes at the next Application.Idle.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Garvanex.Infrastructure.Extensions
{
	public static class TaskExtensions
	{
		public static async Task<T> WaitAsync<T>(this Task<T> task, CancellationToken token = default(CancellationToken))
		{
			var tcs = new TaskCompletionSource<bool>();

			using (token.Register(() => tcs.TrySetCanceled()))
			{
				// The returned task ends when either the task finishes or the token fires. The
				// awaited task itself is not cancelled, only no longer waited for.
				await Task.WhenAny(task, tcs.Task).ConfigureAwait(false);

				token.ThrowIfCancellationRequested();

				// The task has finished here, so awaiting it again yields its result or rethrows
				// its own exception.
				return await task;
			}
		}

		public static async Task WaitAsync(this Task task, CancellationToken token = default(CancellationToken))
		{
			var tcs = new TaskCompletionSource<bool>();

			using (token.Register(() => tcs.TrySetCanceled()))
			{
				await Task.WhenAny(task, tcs.Task).ConfigureAwait(false);

				token.ThrowIfCancellationRequested();

				await task;
			}
		}

		public static async Task<bool> WaitAsync(this Task task, TimeSpan timeout, CancellationToken token = default(CancellationToken))
		{
			using (var cts = CancellationTokenSource.CreateLinkedTokenSource(token))
			{
				using (Task delayTask = Task.Delay(timeout, cts.Token))
				{
					Task finishedTask = await Task.WhenAny(task, delayTask);

					// Cancelling stops the delay once the task has won. If the caller's token
					// fired, the method throws instead of reporting a timeout.
					cts.Cancel();

					token.ThrowIfCancellationRequested();

					// A faulted or cancelled task that ends before the timeout also returns true,
					// because its exception is not observed here.
					return finishedTask == task;
				}
			}
		}

		public static void WaitSync(this Task task, CancellationToken cancellationToken = default(CancellationToken))
		{
			try
			{
				task.Wait(cancellationToken);
			}
			catch (AggregateException ex)
			{
				throw ex.GetBaseException();
			}
		}

		public static T WaitSync<T>(this Task<T> task)
		{
			try
			{
				task.Wait();

				return task.Result;
			}
			catch (AggregateException ex)
			{
				throw ex.GetBaseException();
			}
		}

		public static void WaitWithDoEvents(this Task task, CancellationToken token = default(CancellationToken))
		{
			// Each pass processes queued window messages and checks the token, then loops again at
			// once without sleeping.
			while (!task.IsCompleted)
			{
				token.ThrowIfCancellationRequested();

				Application.DoEvents();
			}
		}

		public static Task<bool> WaitCompleteAsync(this Task task)
		{
			// The continuation never faults. It gives false for a faulted or cancelled task and
			// true otherwise.
			return task.ContinueWith(x => !x.IsFaulted && !x.IsCanceled);
		}

		public static async Task<bool> WithCancellationNoThrow(this Task task, CancellationToken cancellationToken)
		{
			var cancellationTcs = new TaskCompletionSource<bool>();

			using (cancellationToken.Register(() => cancellationTcs.TrySetResult(false)))
			{
				await Task.WhenAny(task, cancellationTcs.Task);

				// Returns false once the token is cancelled, even if the task also finished, and
				// does not rethrow the task's exception.
				return !cancellationToken.IsCancellationRequested;
			}
		}

		public static Task WaitApplicationIdleAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			var tcs = new TaskCompletionSource<object>();

			EventHandler handler = null;
			var registration = default(CancellationTokenRegistration);

			handler = (s, e) =>
			{
				// The handler removes itself so it runs only once, and it disposes the
				// registration so that later cancellation has no effect.
				Application.Idle -= handler;
				registration.Dispose();

				if (cancellationToken.IsCancellationRequested)
				{
					tcs.TrySetCanceled();
				}
				else
				{
					tcs.TrySetResult(null);
				}
			};

			Application.Idle += handler;

			if (cancellationToken.CanBeCanceled)
			{
				// The lambda captures the registration variable, so a handler that runs after this
				// assignment disposes the real registration. The task is cancelled if the token
				// fires before Idle.
				registration = cancellationToken.Register(() =>
				{
					Application.Idle -= handler;

					tcs.TrySetCanceled();
				});
			}

			return tcs.Task;
		}
	}
}
