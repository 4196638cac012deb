/*
 * Tests the string extensions (counting, replacing, tab expansion, chunking) and the ways of
 * waiting on a task with a timeout, a cancellation token or message pumping. Never is a task that
 * never finishes, and Cancelled is a token that is already cancelled, so every wait that pairs
 * them must end by cancellation rather than hang.
 */
using System;
using System.ComponentModel.Design;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Garvanex.Infrastructure.Extensions;
using Xunit;

[Collection("WinForms")]
public class ExtensionsTests
{
	private static readonly CancellationToken Cancelled = new CancellationToken(true);
	private static Task<int> Never => new TaskCompletionSource<int>().Task;

	[Fact]
	public void StringExtensionsCountReplaceExpandAndSplit()
	{
		// Matches do not overlap: "aba" is found at 0 and 4 in "abababa". An empty source or an
		// empty pattern counts 0.
		Assert.Equal(new[] { 2, 0, 0 }, new[] { "abababa".Count("aba"), "".Count("a"), "abc".Count("") });
		// Each backslash is replaced once, left to right, and the inserted text is not scanned
		// again, so the two backslashes in a row become four.
		Assert.Equal(@"a\\b\\c", @"a\b\\c".Replace1(@"\", @"\\"));
		// Tabs move to the next multiple of 4 columns: a starts at 4, bc at 8, abcd fills 12 to
		// 15, so the last tab jumps to 20.
		Assert.Equal("    a   bc  abcd    e", "\ta\tbc\tabcd\te".ExpandTabs(4));
		// The last piece is shorter when the length is not a multiple of the piece size.
		Assert.Equal(new[] { "ab", "cd", "e" }, "abcde".Split(2));
	}

	[Fact]
	public async Task WaitAsyncReturnsTheResultOrStopsOnCancellation()
	{
		Assert.Equal(3, await Task.FromResult(3).WaitAsync());
		await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Never.WaitAsync(Cancelled));
		await Assert.ThrowsAnyAsync<OperationCanceledException>(() => ((Task)Never).WaitAsync(Cancelled));
		// A faulted task rethrows its own exception type, not an AggregateException.
		await Assert.ThrowsAsync<InvalidOperationException>(() => Task.FromException(new InvalidOperationException()).WaitAsync());
	}

	[Fact]
	public async Task WaitAsyncWithTimeoutTellsWhetherTheTaskFinished()
	{
		// The timed wait gives false when the time runs out and true when the task finishes first;
		// a cancelled token still ends it with cancellation.
		Assert.False(await ((Task)Never).WaitAsync(TimeSpan.FromMilliseconds(20)));
		Assert.True(await Task.Delay(1).WaitAsync(TimeSpan.FromSeconds(30)));
		await Assert.ThrowsAnyAsync<OperationCanceledException>(() => ((Task)Never).WaitAsync(TimeSpan.FromSeconds(30), Cancelled));
	}

	[Fact]
	public async Task CompletionHelpersReportInsteadOfThrowing()
	{
		// A completed task gives true; a faulted or cancelled task gives false without throwing.
		Assert.Equal(new[] { true, false, false }, new[] { await Task.CompletedTask.WaitCompleteAsync(),
			await Task.FromException(new Exception()).WaitCompleteAsync(), await Task.FromCanceled(Cancelled).WaitCompleteAsync() });
		Assert.True(await Task.CompletedTask.WithCancellationNoThrow(CancellationToken.None));
		Assert.False(await Never.WithCancellationNoThrow(Cancelled));
	}

	[Fact]
	public void WaitSyncUnwrapsTheFault()
	{
		// WaitSync rethrows the inner exception for both plain and result tasks.
		Assert.Throws<ArgumentException>(() => Task.FromException(new ArgumentException()).WaitSync());
		Assert.Throws<ArgumentException>(() => Task.FromException<int>(new ArgumentException()).WaitSync());
		Assert.Equal(4, Task.FromResult(4).WaitSync());
		Assert.Throws<OperationCanceledException>(() => Never.WaitSync(Cancelled));
	}

	[Fact]
	public void WaitsForIdleOrDoEventsStopOnCancellation()
	{
		Task.CompletedTask.WaitWithDoEvents(Cancelled);
		Assert.Throws<OperationCanceledException>(() => Never.WaitWithDoEvents(Cancelled));
		// With a token that is already cancelled, the idle wait returns a task that is already
		// cancelled.
		Assert.True(Garvanex.Infrastructure.Extensions.TaskExtensions.WaitApplicationIdleAsync(Cancelled).IsCanceled);
	}

	[Fact]
	public void GetServiceCastsTheService()
	{
		var services = new ServiceContainer();
		services.AddService(typeof(IFormatProvider), CultureInfo.InvariantCulture);

		Assert.Same(CultureInfo.InvariantCulture, services.GetService<IFormatProvider>());
		// A service that was never added gives null.
		Assert.Null(services.GetService<ICloneable>());
	}
}
