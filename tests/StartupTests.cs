/*
 * Drives the main window's startup panel through real starts of ixrelia.exe: the panel goes once
 * the server answers and the server ends with the window; an early exit or a missing program shows
 * the error, and Try again recovers.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Ixrelia.Shell.Tests;

public class StartupTests : ShellTest
{
	private static StartupPanel Panel(Form form) => form.Controls.OfType<StartupPanel>().Single();

	/// <summary>
	/// Reaches the button by a fixed path through the panel's nested controls, so it depends on
	/// StartupPanel's layout.
	/// </summary>
	private static Button Retry(Form form) =>
		Panel(form).Controls[0].Controls[0].Controls.OfType<Button>().Single(b => b.Text == "Try again");

	[Fact]
	public void PanelGoesOnceServerAnswersAndServerEndsWithWindow()
	{
		Process? server = null;
		InWindow(form =>
		{
			WaitFor(() => !Panel(form).Visible);
			server = (Process)typeof(MainForm).GetField("_server", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form);
		});
		// OnFormClosed kills the running server, so it has exited within these 5 seconds.
		Assert.True(server!.WaitForExit(5000));
	}

	[Fact]
	public void CrashShowsErrorThenTryAgainGoesOn()
	{
		Environment.SetEnvironmentVariable("IXRELIA_STUB_FAIL", "missing runtime");
		InWindow(form =>
		{
			WaitFor(() => Retry(form).Visible);
			var log = File.ReadAllText(ShellLog.LogFilePath);
			Assert.Contains("missing runtime", log);
			// The text reaches shell.log through StartServer's stream handler, and "code 1" comes
			// from Fail's exit message.
			Assert.Contains("code 1", log);

			// Cleared first, so the new process that ConnectAsync starts for the exited one
			// answers.
			Environment.SetEnvironmentVariable("IXRELIA_STUB_FAIL", null);
			Retry(form).PerformClick();
			WaitFor(() => !Panel(form).Visible);
		});
	}

	[Fact]
	public void MissingServerShowsError()
	{
		// No file exists in the fresh DataDir, so starting it throws and Fail shows the error.
		InWindow(form => WaitFor(() => Retry(form).Visible), Path.Combine(DataDir, "ixrelia.exe"));
	}
}
