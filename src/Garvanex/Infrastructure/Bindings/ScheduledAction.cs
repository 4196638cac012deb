/*
 * Defers work to a later turn of the caller's synchronization context. An instance coalesces
 * calls: while a run is pending, further calls return at once, and Action runs once after
 * Task.Yield unless the component was disposed meanwhile. The static PostOnce does the same for
 * any delegate, skipping one that is already in the shared pending set until its callback has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Garvanex.Infrastructure.Bindings
{
    public class ScheduledAction : Component
    {
        private static readonly HashSet<Action> Actions = new HashSet<Action>();

        private bool _disposed;

        public ScheduledAction()
        {
            Disposed += ScheduledAction_Disposed;
        }

        public Action Action { get; set; }

        public bool Scheduled { get; private set; }

        public async void Schedule()
        {
            // Awaited so that a failure is raised on the caller's context instead of being lost.
            await ScheduleAsync();
        }

        public async Task ScheduleAsync()
        {
            CheckDisposed();

            // Scheduled stays true until the action finishes, so calls made during the yield or
            // from inside the action do not queue a second run.
            if (Scheduled) return;

            Scheduled = true;

            await Task.Yield();

            // Disposal during the yield drops the run quietly instead of throwing.
            if (_disposed) return;

            try
            {
                Action?.Invoke();
            }
            finally
            {
                Scheduled = false;
            }
        }

        public static bool PostOnce(Action action)
        {
            if (SynchronizationContext.Current == null)
                throw new InvalidOperationException("Operation requires SynchronizationContext");

            // HashSet.Add returns false for a delegate already pending; delegates with the same
            // target and method are equal, so posting the same method twice before it runs queues
            // it once.
            if (!Actions.Add(action))
                return false;

            SynchronizationContext.Current.Post(Callback, action);

            return true;
        }

        private static void Callback(object o)
        {
            var action = (Action) o;

            if (SynchronizationContext.Current != null && action != null)
                action();

            // Removed only after running, so a PostOnce of the same delegate from inside it
            // returns false.
            Actions.Remove(action);
        }

        private void CheckDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(ScheduledAction));
        }

        private void ScheduledAction_Disposed(object sender, EventArgs e)
        {
            _disposed = true;
        }
    }
}
