using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;

namespace Ixrelia.Shell;

internal sealed class WindowPlacement
{
	public int X { get; set; }
	public int Y { get; set; }
	public int Width { get; set; }
	public int Height { get; set; }
	public bool Maximized { get; set; }

	private static string StateFile =>
		Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			"Ixrelia",
			"window.json");

	public static WindowPlacement Load()
	{
		try
		{
			if (File.Exists(StateFile))
			{
				var json = File.ReadAllText(StateFile);
				var loaded = JsonSerializer.Deserialize<WindowPlacement>(json);
				// A zero or negative size means a damaged or hand-edited file, so fall back to
				// defaults instead.
				if (loaded is not null && loaded.Width > 0 && loaded.Height > 0)
				{
					return loaded;
				}
			}
		}
		catch
		{
			// Fall back to defaults; the state file is advisory.
		}

		// Position stays 0,0 here; callers should check IsVisibleOnAnyScreen before applying it.
		return new WindowPlacement { Width = 1280, Height = 860 };
	}

	public void Save()
	{
		try
		{
			var dir = Path.GetDirectoryName(StateFile);
			if (!string.IsNullOrEmpty(dir))
			{
				// Creates the folder on first save, since Load never creates it.
				Directory.CreateDirectory(dir);
			}
			File.WriteAllText(StateFile, JsonSerializer.Serialize(this));
		}
		catch
		{
			// Failing to persist window state should never affect the app itself.
		}
	}

	/// <summary>
	/// Guards against opening on a monitor that's since been unplugged - WinForms
	/// itself doesn't handle that, leaving the window off-screen and unreachable.
	/// </summary>
	public bool IsVisibleOnAnyScreen()
	{
		return Screen.AllScreens.Any(screen =>
		{
			var area = screen.WorkingArea;
			// Counts as visible if any part overlaps a working area, not only when fully
			// contained; right and bottom edges are exclusive.
			return X + Width > area.Left && X < area.Right && Y + Height > area.Top && Y < area.Bottom;
		});
	}
}
