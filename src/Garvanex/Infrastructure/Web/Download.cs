/*
 * One HTTP GET of a file from an offset (Range header), run on a worker task. ResponseReceived
 * lets the caller cancel or choose the file; the body is written to that file from the offset,
 * with DownloadProgressChanged after each block, and DownloadCompleted always ends it with the
 * bytes written, whether it was cancelled and the exception that stopped it. A body shorter than
 * its Content-Length counts as a failed transfer.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Garvanex.Infrastructure.Web
{
    public class Download
    {
        /// <summary>
        /// Guards _request between the worker setting it and Cancel aborting it from another
        /// thread.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// volatile so the worker's read loop sees a Cancel made on another thread without taking a
        /// lock.
        /// </summary>
        private volatile bool _cancelled;
        private HttpWebRequest _request;

        public bool IgnoreCertificateErrors { get; set; }

        public event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;

        public Task Start(Uri uri, long offset)
        {
            return Task.Run(() => Run(uri, offset));
        }

        public void Cancel()
        {
            _cancelled = true;
            lock (_syncLock)
            {
                _request?.Abort();
            }
        }

        private void Run(Uri uri, long offset)
        {
            // written starts at the offset, so it counts file length rather than bytes of this
            // response: offset 1000 plus 500 bytes read gives 1500.
            var written = offset;
            var cancelled = false;
            Exception exception = null;
            try
            {
                cancelled = !Transfer(uri, offset, ref written);
            }
            catch (Exception e)
            {
                exception = e;
            }
            // A Cancel that arrives as an exception is thrown still reports as cancelled, since an
            // abort makes the request throw, and the exception is then dropped.
            cancelled |= _cancelled;
            DownloadCompleted?.Invoke(this,
                new DownloadCompletedEventArgs(written, cancelled, cancelled ? null : exception));
        }

        private bool Transfer(Uri uri, long offset, ref long written)
        {
            var request = WebRequest.CreateHttp(uri);
            request.Method = "GET";
            if (offset > 0)
                request.AddRange(offset);
            if (IgnoreCertificateErrors)
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            lock (_syncLock)
            {
                _request = request;
            }
            // The check comes after _request is published: a Cancel before that point finds no
            // request to abort, and one after it aborts this one.
            if (_cancelled)
                return false;

            using (var response = request.GetResponse())
            {
                var args = new ResponseReceivedEventArgs(response);
                ResponseReceived?.Invoke(this, args);
                // No path from the handler means nothing is written, and the run is reported as
                // cancelled.
                if (args.Cancel || args.Path == null || _cancelled)
                    return false;

                using (var input = response.GetResponseStream())
                using (var output = new FileStream(args.Path, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    // The file is cut to the offset and written from there, so bytes past it from
                    // an earlier attempt are dropped and the range reply continues the file.
                    output.SetLength(offset);
                    output.Seek(offset, SeekOrigin.Begin);
                    var buffer = new byte[8192];
                    long received = 0;
                    int count;
                    while (!_cancelled && (count = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, count);
                        received += count;
                        written += count;
                        DownloadProgressChanged?.Invoke(this,
                            new DownloadProgressChangedEventArgs(received, response.ContentLength));
                    }
                    // ContentLength is -1 when the server sends none, so only a known length is
                    // checked; for example, 300 of 500 bytes throws.
                    if (!_cancelled && response.ContentLength >= 0 && received < response.ContentLength)
                        throw new IOException($"The transfer ended after {received} of {response.ContentLength} bytes.");
                }
            }
            // A Cancel during the final read still returns false.
            return !_cancelled;
        }
    }
}
