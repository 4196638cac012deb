/*
 * The interaction with the VMS server: each new progress of a message type is sent to the update
 * service; a reply with ACTION_CANCEL cancels the token, and a send that fails raises Failed.
 * ReportProgress(null) ends a run of progress, so the next run's first value is sent again.
 */
using System;

namespace Install.Updater
{
    public class WebInteraction : Interaction
    {
        private readonly object _syncLock = new object();
        private readonly Uri _uri;
        private ProgressMessage _last;

        public WebInteraction(Uri uri)
        {
            _uri = uri;
        }

        public override void ReportProgress(ProgressMessage progress)
        {
            lock (_syncLock)
            {
                if (progress != null && _last != null && _last.MessageType == progress.MessageType &&
                    _last.ProgressPercentage == progress.ProgressPercentage)
                    return;
                _last = progress;
                if (progress == null)
                    return;
                try
                {
                    using (var response = Helpers.SendMessage(_uri, progress.MessageType, CancellationToken,
                        progress: progress.ProgressPercentage, messageText: progress.ProgressText))
                    {
                        if (response.GetActionType() == ACTION.ACTION_CANCEL)
                            CancellationTokenSource.Cancel();
                    }
                }
                catch (Exception e)
                {
                    Helpers.Log($"ReportProgress failed {e.Message}");
                    OnFailed(new FailedEventArgs(e));
                }
            }
        }
    }
}
