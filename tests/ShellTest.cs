using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixrelia.Shell.Tests;

/// <summary>
/// Gives each test its own LocalApplicationData (Mono reads XDG_DATA_HOME), so window.json and
/// shell.log of the user stay alone; the stand-in for ixrelia.exe starts well and the update feed is
/// one on this machine that does not answer, unless a test says otherwise.
/// </summary>
public abstract class ShellTest
{
	protected readonly string DataDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

	protected ShellTest()
	{
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDir);
		Environment.SetEnvironmentVariable("IXRELIA_STUB_FAIL", null);
		Environment.SetEnvironmentVariable("IXRELIA_UPDATE_FEED", "http://127.0.0.1:1/");
	}

	// Mono's Windows Forms hands every await back to the thread that first made a window, so the
	// tests' windows all live on this one thread, as the program's do on its UI thread.
	private static readonly BlockingCollection<Action> UiThread = StartUiThread();

	private static BlockingCollection<Action> StartUiThread()
	{
		var work = new BlockingCollection<Action>();
		var thread = new Thread(() =>
		{
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			foreach (var action in work.GetConsumingEnumerable())
			{
				action();
			}
		}) { IsBackground = true };
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		return work;
	}

	/// <summary>Shows a main window on the UI thread, runs the test there, then closes the window.</summary>
	internal static void InWindow(Action<MainForm> test, string? serverPath = null)
	{
		ExceptionDispatchInfo? error = null;
		using var done = new ManualResetEventSlim();
		UiThread.Add(() =>
		{
			try
			{
				using var form = new MainForm(serverPath);
				try
				{
					form.Show();
					test(form);
				}
				finally
				{
					form.Close();
				}
			}
			catch (Exception e)
			{
				error = ExceptionDispatchInfo.Capture(e);
			}
			done.Set();
		});
		done.Wait();
		error?.Throw();
	}

	protected static void WaitFor(Func<bool> done)
	{
		var until = DateTime.UtcNow.AddSeconds(30);
		while (!done())
		{
			Assert.True(DateTime.UtcNow < until, "timed out");
			Application.DoEvents();
			Thread.Sleep(20);
		}
	}
}
