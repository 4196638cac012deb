/*
 * Runs one asynchronous job on a Windows Forms message loop. The constructor hooks
 * Application.Idle, and the first idle event unhooks itself and awaits RunAsync. When
 * ExitThreadOnCompletion is set, the loop ends afterwards whether the job finished or threw. The
 * static Run wraps a delegate in a private subclass, so callers need not derive a class of their
 * own.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Garvanex.Infrastructure.Applications
{
    public class RunnableApplicationContext : ApplicationContext
    {
        public bool ExitThreadOnCompletion { get; set; }

        protected RunnableApplicationContext()
        {
            // Starting on the first Idle event instead of in the constructor means the job begins
            // only after Application.Run is pumping messages.
            Application.Idle += OnFirstApplicationIdle;
        }

        public static void Run(Func<RunnableApplicationContext, Task> runAsyncFunc)
        {
            var context = new AnonymousStartableContext(runAsyncFunc);
            context.Run();
        }

        private async void OnFirstApplicationIdle(object sender, EventArgs e)
        {
            // Unsubscribing before the await keeps later idle events from starting the job a
            // second time.
            Application.Idle -= OnFirstApplicationIdle;
            await RunStartupPipelineAsync();
        }

        protected virtual Task RunAsync() => Task.CompletedTask;

        private async Task RunStartupPipelineAsync()
        {
            try
            {
                await RunAsync();
            }
            finally
            {
                // Placed in finally so that a job that throws still ends the message loop.
                if (ExitThreadOnCompletion)
                {
                    ExitThread();
                }
            }
        }

        public void Run()
        {
            // Must be set before Application.Run, which blocks until ExitThread ends the loop.
            ExitThreadOnCompletion = true;
            Application.Run(this);
        }

        private class AnonymousStartableContext : RunnableApplicationContext
        {
            private readonly Func<RunnableApplicationContext, Task> _runAsyncFunc;

            public AnonymousStartableContext(Func<RunnableApplicationContext, Task> runAsyncFunc)
            {
                _runAsyncFunc = runAsyncFunc;
            }

            protected override Task RunAsync() => _runAsyncFunc(this);
        }
    }
}
