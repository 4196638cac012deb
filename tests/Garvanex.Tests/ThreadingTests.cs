/*
 * Tests the Windows Forms threading helpers. RunnableApplicationContext.Run runs an async job on a
 * message loop and ends the loop once the job finishes. The Send, SendAsync and PostAsync
 * extensions run a delegate on a SynchronizationContext, and ScheduledAction merges repeated
 * requests into one run on the loop. RunLoop gives every job its own thread, with a LoopContext
 * installed before Run starts.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Garvanex.Infrastructure.Applications;
using Garvanex.Infrastructure.Bindings;
using Xunit;

[Collection("WinForms")]
public class ThreadingTests
{
    // Mono's Windows Forms context, and the quit of a loop without a main form, go to the first thread
    // that used Windows Forms; a form made on the loop's own thread stands in for both.
    class LoopContext : SynchronizationContext
    {
        public readonly Form Form = new Form();
        /// <summary>
        /// Reading Handle creates the window now, on the loop thread, so BeginInvoke and Invoke
        /// have a target from the start.
        /// </summary>
        public LoopContext() => _ = Form.Handle;
        public override void Post(SendOrPostCallback d, object state) => Form.BeginInvoke(d, state);
        public override void Send(SendOrPostCallback d, object state) => Form.Invoke(d, state);
    }

    // Runs the job on its own thread's message loop, failing if the loop does not end.
    static void RunLoop(Func<RunnableApplicationContext, Task> job)
    {
        // An exception on the loop thread is stored here and asserted after Join, so it fails the
        // test instead of escaping the thread.
        Exception error = null;
        var thread = new Thread(() =>
        {
            try
            {
                var context = new LoopContext();
                SynchronizationContext.SetSynchronizationContext(context);
                // Making the context's form the main form ties the end of the loop to a form
                // created on this same thread.
                RunnableApplicationContext.Run(ctx => { ctx.MainForm = context.Form; return job(ctx); });
            }
            catch (Exception e) { error = e; }
        });
        thread.Start();
        // The loop has 20 seconds to end; a timeout means the end of the job did not stop it.
        Assert.True(thread.Join(20000));
        Assert.Null(error);
    }

    [Fact]
    public void AsyncJobRunsOnLoopReachedFromWorkersAndLoopEndsEvenOnFault()
    {
        int loop = 0, sent = 0, posted = 0;
        RunLoop(async ctx =>
        {
            loop = Thread.CurrentThread.ManagedThreadId;
            var ui = SynchronizationContext.Current;
            // Both calls start on a pool thread. Equal ids show that Send and PostAsync ran the
            // delegate on the loop thread and carried its result back.
            sent = await Task.Run(() => ui.Send(() => Thread.CurrentThread.ManagedThreadId));
            posted = await Task.Run(() => ui.PostAsync(() => Thread.CurrentThread.ManagedThreadId));
        });
        Assert.NotEqual(0, loop);
        Assert.Equal(loop, sent);
        Assert.Equal(loop, posted);
        // A job that faults after yielding must still let the loop end. Run must not rethrow the
        // fault either, since RunLoop asserts that error stays null.
        RunLoop(async ctx => { await Task.Yield(); throw new InvalidOperationException(); });
    }

    class Closed : SynchronizationContext
    {
        /// <summary>
        /// Refuses every call with InvalidAsynchronousStateException, as a context that no longer
        /// runs would.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => throw new InvalidAsynchronousStateException();
        public override void Post(SendOrPostCallback d, object state) => throw new InvalidAsynchronousStateException();
    }

    [Fact]
    public void ExtensionsReportFaultsAndToleranceOfClosedContext()
    {
        var ctx = new SynchronizationContext();
        var error = new InvalidOperationException();
        Assert.Equal(3, ctx.PostAsync(() => 3).Result);
        // PostAsync passes the delegate's exception through its task, so Wait wraps it in an
        // AggregateException. SendAsync hands back a task that has already faulted with it.
        Assert.Same(error, Assert.Throws<AggregateException>(() => ctx.PostAsync(() => throw error).Wait()).InnerException);
        Assert.Same(error, ctx.SendAsync(() => throw error).Exception.InnerException);
        Assert.Equal(4, ctx.SendAsync(() => 4).Result);
        var closed = new Closed();
        // On the refusing context, Send returns the fallback 7 instead of throwing, and the form
        // without a result returns quietly. PostAsync instead faults its task with the refusal.
        Assert.Equal(7, closed.Send(() => 1, 7));
        closed.Send(() => throw error);
        Assert.IsType<InvalidAsynchronousStateException>(closed.PostAsync(() => 1).Exception.InnerException);
    }

    [Fact]
    public void ScheduledAndPostedActionsRunOncePerBatch()
    {
        int runs = 0, posts = 0;
        bool scheduled = false, again = true;
        Exception error = null;
        Action post = () => posts++;
        // On a bare thread with no context installed, PostOnce throws InvalidOperationException.
        var bare = new Thread(() => error = Record.Exception(() => ScheduledAction.PostOnce(post)));
        bare.Start();
        bare.Join();
        Assert.IsType<InvalidOperationException>(error);
        RunLoop(async ctx =>
        {
            var action = new ScheduledAction { Action = () => runs++ };
            // ScheduleAsync and Schedule called before the loop gets a turn fold into one pending
            // run, so Scheduled is true and runs ends at 1.
            var first = action.ScheduleAsync();
            action.Schedule();
            scheduled = action.Scheduled;
            ScheduledAction.PostOnce(post);
            // A second PostOnce of the same delegate while the first is still pending is refused
            // with false, so posts stays at 1.
            again = ScheduledAction.PostOnce(post);
            await first;
            // Dispose right after Schedule drops the pending run, since runs is still 1 after the
            // delay. ScheduleAsync then fails with ObjectDisposedException.
            action.Schedule();
            action.Dispose();
            await Task.Delay(20);
            error = await Record.ExceptionAsync(() => action.ScheduleAsync());
        });
        Assert.IsType<ObjectDisposedException>(error);
        Assert.True(scheduled);
        Assert.False(again);
        Assert.Equal(1, runs);
        Assert.Equal(1, posts);
    }
}
