/*
 * Raised when a download's response headers have arrived: the handler reads them and either sets
 * Cancel or chooses the Path the body is written to.
 */
using System;
using System.Net;

namespace Garvanex.Infrastructure.Web
{
    public class ResponseReceivedEventArgs : EventArgs
    {
        public ResponseReceivedEventArgs(WebResponse webResponse)
        {
            WebResponse = webResponse;
        }

        public WebResponse WebResponse { get; }

        public bool Cancel { get; set; }

        public string Path { get; set; }
    }
}
