using System.Drawing;
using System.Windows.Forms;

namespace Ixrelia.Shell;

/// <summary>
/// In-window motion shown over the WebView while ixrelia.exe is still starting
/// the local server, and replaced by a retry affordance if it crashed. Hosting
/// mode spawns ixrelia.exe at app launch, so a backend that is slow (cold antivirus
/// scan) or broken (missing runtime) used to leave the user staring at a frozen,
/// white window with no indication of what to do.
///
/// This is a plain topmost panel rather than a separate overlay window: the
/// WebView2 control is a child HWND, so a WinForms control docked over it always
/// paints on top of it, with no Z-order or airspace juggling.
/// </summary>
internal sealed class StartupPanel : Panel
{
	private readonly Label _title;
	private readonly Label _detail;
	private readonly Label _logHint;
	private readonly Button _retry;
	private readonly System.Windows.Forms.Timer _elapsedTimer;
	private Action? _onRetry;
	private readonly DateTime _shownAt = DateTime.UtcNow;

	public enum Kind
	{
		Loading,
		Error,
	}

	public StartupPanel()
	{
		Dock = DockStyle.Fill;
		BackColor = Color.White;
		Padding = new Padding(24);

		var stack = new FlowLayoutPanel
		{
			FlowDirection = FlowDirection.TopDown,
			WrapContents = false,
			AutoSize = true,
			Anchor = AnchorStyles.None,
		};

		var host = new Panel { Dock = DockStyle.Fill };
		host.Controls.Add(stack);
		Controls.Add(host);

		_title = new Label
		{
			Text = "Opening Ixrelia…",
			Font = new Font("Segoe UI", 13f, FontStyle.Regular),
			ForeColor = Color.FromArgb(30, 30, 32),
			AutoSize = true,
			TextAlign = ContentAlignment.MiddleCenter,
			Margin = new Padding(3, 0, 3, 4),
			MaximumSize = new Size(560, 0),
		};

		_detail = new Label
		{
			Text = "",
			Font = new Font("Segoe UI", 9.5f),
			ForeColor = Color.FromArgb(90, 90, 95),
			AutoSize = true,
			TextAlign = ContentAlignment.MiddleCenter,
			Margin = new Padding(3, 0, 3, 8),
			MaximumSize = new Size(560, 0),
		};

		_logHint = new Label
		{
			Text = "",
			Font = new Font("Segoe UI", 8.5f),
			ForeColor = Color.FromArgb(130, 130, 136),
			AutoSize = true,
			TextAlign = ContentAlignment.MiddleCenter,
			Margin = new Padding(3, 0, 3, 14),
			MaximumSize = new Size(560, 0),
		};

		_retry = new Button
		{
			Text = "Try again",
			Visible = false,
			AutoSize = true,
			Anchor = AnchorStyles.None,
			Margin = new Padding(3, 0, 3, 0),
		};
		// Reads _onRetry at click time, so SetRetry may be called before or after the panel is
		// shown; with no action set the click does nothing.
		_retry.Click += (_, _) => _onRetry?.Invoke();

		stack.Controls.Add(_title);
		stack.Controls.Add(_detail);
		stack.Controls.Add(_logHint);
		stack.Controls.Add(_retry);

		// The stack is centred by hand because it is AutoSize with Anchor None inside a plain
		// panel, so nothing else recentres it on resize.
		host.Resize += (_, _) => CenterStack(host, stack);

		// If ixrelia.exe stalls without crashing (cold antivirus scan), say so
		// rather than just looking busy forever. Purely cosmetic.
		_elapsedTimer = new System.Windows.Forms.Timer { Interval = 1000 };
		_elapsedTimer.Tick += (_, _) =>
		{
			// Ticks keep coming after the panel is hidden by Visible = false or switched to the
			// error state, so skip them rather than overwrite the error detail.
			if (!Visible || _retry.Visible)
			{
				return;
			}

			// Elapsed time is measured from construction, not from the last ShowLoading, so
			// calling ShowLoading again does not reset the count.
			var elapsed = (int)(DateTime.UtcNow - _shownAt).TotalSeconds;
			// Updating only on multiples of five keeps the text steady; at 1s ticks it shows 5s,
			// 10s, 15s, and from 30s on also appends the log path.
			if (elapsed > 0 && elapsed % 5 == 0)
			{
				_detail.Text = $"Still starting up — {elapsed}s" +
					(elapsed >= 30 ? $" (details: {ShellLog.LogFilePath})" : "");
			}
		};
		_elapsedTimer.Start();
	}

	private static void CenterStack(Control host, Control stack)
	{
		// Clamping to zero keeps the title pinned at the top-left instead of scrolling off when
		// the host is smaller than the stack.
		stack.Location = new Point(
			Math.Max(0, (host.ClientSize.Width - stack.PreferredSize.Width) / 2),
			Math.Max(0, (host.ClientSize.Height - stack.PreferredSize.Height) / 2));
	}

	public void ShowLoading(string title, string detail)
	{
		_title.Text = title;
		_detail.Text = detail;
		_logHint.Text = "";
		_retry.Visible = false;
		Visible = true;
		// BringToFront keeps the panel above the docked WebView, which shares the same parent.
		BringToFront();
	}

	public void ShowError(string title, string detail)
	{
		_title.Text = title;
		_detail.Text = detail;
		_logHint.Text = $"Details are logged to:\n{ShellLog.LogFilePath}";
		_retry.Visible = true;
		Visible = true;
		BringToFront();
		// Stopping here keeps the tick handler from touching _detail again; a later ShowLoading
		// does not restart the timer.
		_elapsedTimer.Stop();
	}

	/// <summary>
	/// Action invoked when the user presses "Try again". Typically re-checks
	/// whether ixrelia.exe came up on its own (likely a false alarm from a slow
	/// first start) and reloads the page if so.
	/// </summary>
	public void SetRetry(Action onRetry) => _onRetry = onRetry;

	public void Dismiss()
	{
		_elapsedTimer.Stop();
		Visible = false;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			_elapsedTimer.Dispose();
		}
		base.Dispose(disposing);
	}
}
