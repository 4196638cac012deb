/*
 * Progress of a download: bytes received in this response so far and the response's content
 * length (what remains of the file when the download started from an offset).
 */
using System;

namespace Garvanex.Infrastructure.Web
{
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(long totalBytesReceived, long contentLength)
        {
            TotalBytesReceived = totalBytesReceived;
            ContentLength = contentLength;
        }

        public long TotalBytesReceived { get; }

        public long ContentLength { get; }
    }
}
