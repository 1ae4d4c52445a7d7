using System.Drawing;
using System.Windows.Forms;

namespace Ixrelia.Shell;

/// <summary>
/// The shell's main window, which opens where it was last closed.
/// </summary>
internal sealed class MainForm : Form
{
	private readonly WindowPlacement _placement = WindowPlacement.Load();

	public MainForm()
	{
		Text = "Ixrelia";
		Size = new Size(_placement.Width, _placement.Height);
		if (_placement.IsVisibleOnAnyScreen())
		{
			StartPosition = FormStartPosition.Manual;
			Location = new Point(_placement.X, _placement.Y);
		}
		if (_placement.Maximized)
		{
			WindowState = FormWindowState.Maximized;
		}
	}

	protected override void OnFormClosed(FormClosedEventArgs e)
	{
		var bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
		_placement.X = bounds.X;
		_placement.Y = bounds.Y;
		_placement.Width = bounds.Width;
		_placement.Height = bounds.Height;
		_placement.Maximized = WindowState == FormWindowState.Maximized;
		_placement.Save();
		base.OnFormClosed(e);
	}
}
