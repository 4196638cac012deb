/*
 * Event data that carries an exception; the constructor rejects null, so handlers can rely on
 * Exception being non-null.
 */
using System;

namespace Garvanex.Infrastructure.Applications
{
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; }

        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        }
    }
}
