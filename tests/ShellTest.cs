using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixrelia.Shell.Tests;

/// <summary>
/// Gives each test its own LocalApplicationData (Mono reads XDG_DATA_HOME) and a Windows Forms
/// synchronization context, so window.json and shell.log of the user stay alone; the stand-in for
/// ixrelia.exe starts well unless a test says otherwise.
/// </summary>
public abstract class ShellTest
{
	protected readonly string DataDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

	protected ShellTest()
	{
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDir);
		Environment.SetEnvironmentVariable("IXRELIA_STUB_FAIL", null);
		SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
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
