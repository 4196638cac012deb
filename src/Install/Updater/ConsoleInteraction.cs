/*
 * Shows update progress on a console and lets the user cancel by pressing Q. The outer class
 * forwards each report to a nested ConsoleProgress. That object's background thread polls the
 * keyboard every 100 ms and raises Cancelled, which the outer class turns into cancellation of the
 * inherited token source. Initialize must run before any Q press, because the base class creates
 * that source there. Dispose stops the thread and frees the console only once.
 */
using System;
using System.Threading;
using Garvanex.Infrastructure.CommandLine;

namespace Install.Updater
{
    public class ConsoleInteraction : Interaction
    {
        private readonly ConsoleProgress _consoleProgress;
        private bool _isDisposed;

        public ConsoleInteraction()
        {
            ConsoleHelper.InitializeConsole();
            _consoleProgress = new ConsoleProgress();
            // The handler reads CancellationTokenSource when Q is pressed, not now, so it cancels
            // whichever source the latest Initialize created.
            _consoleProgress.Cancelled += (sender, e) => CancellationTokenSource.Cancel();
        }

        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            _consoleProgress.Stop();
            ConsoleHelper.FreeConsole();
        }

        public override void Initialize()
        {
            base.Initialize();
            // Stopping first joins any worker left from an earlier Initialize, so at most one
            // keyboard poller runs at a time.
            _consoleProgress.Stop();
            _consoleProgress.Start();
        }

        public override void Report(string text)
        {
            _consoleProgress.Report(text);
        }

        public override void ReportProgress(ProgressMessage progress)
        {
            _consoleProgress.ReportProgress(progress);
        }

        private class ConsoleProgress
        {
            private readonly EventWaitHandle _isStopping = new AutoResetEvent(false);
            private readonly object _syncLock = new object();
            private readonly TimeSpan _waitInterval = TimeSpan.FromMilliseconds(100);
            private Thread _thread;

            public void Report(string text)
            {
                // The lock stops writes from different threads from interleaving with the line
                // clear. ReportProgress takes the same lock before calling here, which works
                // because the lock is reentrant on one thread.
                lock (_syncLock)
                {
                    ConsoleHelper.ClearCurrentConsoleLine();
                    Console.Write(text);
                }
            }

            public void ReportProgress(ProgressMessage progress)
            {
                lock (_syncLock)
                {
                    // Only downloading and installing messages print anything. For example, a
                    // downloading message at 42 prints "Downloading 42% ...", and every other type
                    // is ignored.
                    if (progress.MessageType == MESSAGE_TYPE.MESSAGE_TYPE_DOWNLOADING)
                    {
                        Report($"Downloading {progress.ProgressPercentage}% ...");
                    }
                    if (progress.MessageType == MESSAGE_TYPE.MESSAGE_TYPE_INSTALLING)
                    {
                        Report($"Installing {progress.ProgressPercentage}% ...");
                    }
                }
            }

            public void Start()
            {
                _thread = new Thread(Worker);
                _isStopping.Reset();
                _thread.Start();
            }

            public void Stop()
            {
                if (_thread != null && _thread.IsAlive)
                {
                    _isStopping.Set();
                    _thread.Join();
                }
            }

            private void Worker()
            {
                // WaitOne returns false after each 100 ms timeout, so the loop checks the keyboard
                // about ten times a second until Stop sets the handle. Keys other than Q are read
                // and discarded.
                while (!_isStopping.WaitOne(_waitInterval))
                {
                    if (Console.KeyAvailable)
                    {
                        var key = Console.ReadKey(true).Key;
                        if (key == ConsoleKey.Q)
                        {
                            OnCancelled();
                        }
                    }
                }
            }

            public event EventHandler Cancelled;

            protected virtual void OnCancelled()
            {
                Cancelled?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
