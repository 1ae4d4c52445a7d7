/*
 * Checks UpdateCheck against a feed served on this machine: the banner text for a newer version,
 * no result for a version that is not newer, a missing url, broken JSON or an error status, and
 * how versions compare.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Ixrelia.Shell.Tests;

public class UpdateTests : ShellTest
{
	/// <summary>Serves one answer on 127.0.0.1 and points IXRELIA_UPDATE_FEED at it.</summary>
	private static void ServeFeed(int status, string body)
	{
		var address = $"http://127.0.0.1:{MainForm.FreePort()}/";
		var listener = new HttpListener();
		listener.Prefixes.Add(address);
		listener.Start();
		// The listener answers a single request and then closes, so each served feed is good for
		// one check only.
		Task.Run(() =>
		{
			var context = listener.GetContext();
			context.Response.StatusCode = status;
			var bytes = Encoding.UTF8.GetBytes(body);
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
			listener.Close();
		});
		// The file name sits under the listener's prefix, so the request still reaches it.
		Environment.SetEnvironmentVariable("IXRELIA_UPDATE_FEED", address + "windows-latest.json");
	}

	[Fact]
	public void BannerNamesNewerVersion()
	{
		// The notes are joined to the version by " — ", as the expected text shows.
		ServeFeed(200, "{\"version\":\"99.0\",\"url\":\"http://127.0.0.1/\",\"notes\":\"Faster start\"}");
		InWindow(form =>
		{
			WaitFor(() => form.Controls.OfType<LinkLabel>().Any());
			Assert.Equal("Ixrelia 99.0 is available — Faster start", form.Controls.OfType<LinkLabel>().Single().Text);
		});
	}

	[Theory]
	[InlineData(200, "{\"version\":\"1.0.0\",\"url\":\"http://127.0.0.1/\"}")]
	[InlineData(200, "{\"version\":\"99.0\"}")]
	[InlineData(200, "{ broken")]
	[InlineData(500, "{\"version\":\"99.0\",\"url\":\"http://127.0.0.1/\"}")]
	public async Task NoUpdateWithoutNewerCompleteFeed(int status, string body)
	{
		ServeFeed(status, body);
		Assert.Null(await UpdateCheck.CheckAsync(new HttpClient()));
	}

	[Fact]
	public void IsNewerComparesNumbersWithMissingSegmentsAsZero()
	{
		// Missing segments count as zero, so 1.2 and 1.2.0 are equal either way round.
		Assert.False(UpdateCheck.IsNewer("1.2", "1.2.0"));
		Assert.False(UpdateCheck.IsNewer("1.2.0", "1.2"));
		Assert.True(UpdateCheck.IsNewer("1.2.1", "1.2"));
		// Segments compare as numbers, not text: 10 is greater than 9.
		Assert.True(UpdateCheck.IsNewer("1.10", "1.9"));
	}
}
