/*
 * End of a download: BytesWritten is the length of the file written so far (offset included), so
 * a later download can resume from it; Exception is set when the transfer failed.
 */
using System;

namespace Garvanex.Infrastructure.Web
{
    public class DownloadCompletedEventArgs : EventArgs
    {
        public DownloadCompletedEventArgs(long bytesWritten, bool cancelled, Exception exception)
        {
            BytesWritten = bytesWritten;
            Cancelled = cancelled;
            Exception = exception;
        }

        public long BytesWritten { get; }

        public bool Cancelled { get; }

        public Exception Exception { get; }
    }
}
