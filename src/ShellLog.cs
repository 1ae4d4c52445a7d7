using System.IO;

namespace Ixrelia.Shell;

/// <summary>
/// The shell's own log, shell.log beside window.json; StartupPanel points the user at it.
/// </summary>
internal static class ShellLog
{
	private static readonly object Gate = new();

	public static string LogFilePath =>
		Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			"Ixrelia",
			"shell.log");

	public static void Write(string message)
	{
		try
		{
			// Lines come from the UI thread and from ixrelia.exe's output and error streams at once.
			lock (Gate)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath)!);
				File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
			}
		}
		catch
		{
			// Failing to log should never affect the app itself.
		}
	}
}
