/*
 * Base interaction whose report and dispose hooks do nothing until a subclass overrides them.
 * Initialize must run before CancellationToken is read, because it creates the source that the
 * property reads. Calling Initialize again replaces that source, so tokens taken earlier stay tied
 * to the old one.
 */
using System;
using System.Threading;

namespace Install.Updater
{
    public class Interaction : IDisposable
    {
        protected CancellationTokenSource CancellationTokenSource;

        public CancellationToken CancellationToken
        {
            get { return CancellationTokenSource.Token; }
        }

        public virtual void Dispose()
        {
        }

        public virtual void Initialize()
        {
            CancellationTokenSource = new CancellationTokenSource();
        }

        public virtual void Report(string text)
        {
        }

        public virtual void ReportProgress(ProgressMessage progress)
        {
        }

        public virtual event EventHandler<FailedEventArgs> Failed;

        protected virtual void OnFailed(FailedEventArgs e)
        {
            Failed?.Invoke(this, e);
        }

        public class FailedEventArgs : EventArgs
        {
            public FailedEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }
    }
}
