using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Ixrelia.Shell;

/// <summary>
/// The shell's main window, which opens where it was last closed. Hosting mode: it starts
/// ixrelia.exe, the local server, and keeps StartupPanel over the window until the server answers;
/// a banner at the top tells of a newer version that the update feed names.
/// </summary>
internal sealed class MainForm : Form
{
	private readonly WindowPlacement _placement = WindowPlacement.Load();
	private readonly StartupPanel _startup = new();
	private readonly HttpClient _http = new();
	private readonly string _serverPath;
	private readonly string _address;
	private Process? _server;

	public MainForm(string? serverPath = null)
	{
		_serverPath = serverPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ixrelia.exe");
		_address = $"http://127.0.0.1:{FreePort()}/";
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
		Controls.Add(_startup);
		_startup.SetRetry(() => _ = ConnectAsync());
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		_ = ConnectAsync();
		_ = ShowUpdateBannerAsync();
	}

	private async Task ShowUpdateBannerAsync()
	{
		var info = await UpdateCheck.CheckAsync(_http);
		if (info is null)
		{
			return;
		}
		var banner = new LinkLabel
		{
			Text = $"Ixrelia {info.Version} is available" + (string.IsNullOrWhiteSpace(info.Notes) ? "" : $" — {info.Notes}"),
			Dock = DockStyle.Top,
			AutoSize = true,
		};
		banner.LinkClicked += (_, _) =>
		{
			try
			{
				Process.Start(info.Url);
			}
			catch
			{
				// Not opening the download page should never affect the app itself.
			}
		};
		// Added after the fill-docked StartupPanel, so the banner takes the top and the panel the rest.
		Controls.Add(banner);
	}

	/// <summary>
	/// Dismisses the panel once the server answers; starts ixrelia.exe first unless it is already
	/// running, and shows the error when it cannot start, exits or stays silent for 60 seconds.
	/// </summary>
	private async Task ConnectAsync()
	{
		if (!await AnswersAsync())
		{
			// The window may have been closed while the address was asked.
			if (IsDisposed)
			{
				return;
			}
			_startup.ShowLoading("Opening Ixrelia…", "Starting the local server.");
			try
			{
				if (_server is null || _server.HasExited)
				{
					_server = StartServer();
				}
			}
			catch (Exception ex)
			{
				Fail($"Could not start {_serverPath}: {ex.Message}");
				return;
			}

			var until = DateTime.UtcNow.AddSeconds(60);
			while (!await AnswersAsync())
			{
				if (IsDisposed)
				{
					return;
				}
				if (_server.HasExited)
				{
					// Waiting again lets the last lines of its output reach the log first.
					_server.WaitForExit();
					Fail($"ixrelia.exe exited with code {_server.ExitCode} before it answered.");
					return;
				}
				if (DateTime.UtcNow > until)
				{
					Fail("ixrelia.exe did not answer within 60 seconds.");
					return;
				}
				await Task.Delay(250);
			}
		}
		_startup.Dismiss();
	}

	private Process StartServer()
	{
		var server = new Process
		{
			StartInfo = new ProcessStartInfo(_serverPath, $"--port {new Uri(_address).Port}")
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			},
		};
		DataReceivedEventHandler log = (_, e) =>
		{
			if (e.Data is not null)
			{
				ShellLog.Write($"ixrelia.exe: {e.Data}");
			}
		};
		server.OutputDataReceived += log;
		server.ErrorDataReceived += log;
		ShellLog.Write($"Starting {server.StartInfo.FileName} {server.StartInfo.Arguments}");
		server.Start();
		server.BeginOutputReadLine();
		server.BeginErrorReadLine();
		return server;
	}

	private async Task<bool> AnswersAsync()
	{
		try
		{
			using var response = await _http.GetAsync(_address);
			return true;
		}
		catch
		{
			return false;
		}
	}

	private void Fail(string reason)
	{
		ShellLog.Write(reason);
		_startup.ShowError("Ixrelia could not start", reason);
	}

	internal static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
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
		if (_server is { HasExited: false })
		{
			_server.Kill();
		}
		base.OnFormClosed(e);
	}
}
