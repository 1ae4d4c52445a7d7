using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ixrelia.Shell;

/// <summary>
/// Best-effort check for a newer release, using a static JSON feed rather than
/// the GitHub API. Per-IP rate limits on api.github.com are low enough that
/// corporate NAT/office networks get locked out after a few checks.
/// Never surfaces an error to the user - a failed check just means no banner.
/// </summary>
internal static class UpdateCheck
{
	private static string FeedUrl =>
		Environment.GetEnvironmentVariable("IXRELIA_UPDATE_FEED") ?? "https://updates.example/windows-latest.json";

	public sealed class FeedInfo
	{
		[JsonPropertyName("version")] public string Version { get; set; } = "";
		[JsonPropertyName("url")] public string Url { get; set; } = "";
		[JsonPropertyName("notes")] public string? Notes { get; set; }
	}

	public static async Task<FeedInfo?> CheckAsync(HttpClient http)
	{
		try
		{
			using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
			using var response = await http.GetAsync(FeedUrl, cts.Token).ConfigureAwait(false);
			var json = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().ConfigureAwait(false);
			// Case-insensitive matching lets "Version" or "VERSION" in the feed still bind.
			var info = JsonSerializer.Deserialize<FeedInfo>(json,
				new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

			// A feed without a version or download link is treated as no update, not as an error.
			if (info is null || string.IsNullOrWhiteSpace(info.Version) || string.IsNullOrWhiteSpace(info.Url))
			{
				return null;
			}

			return IsNewer(info.Version, Program.AppVersion) ? info : null;
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Returns true only when a is strictly newer than b; equal versions give false.
	/// </summary>
	public static bool IsNewer(string a, string b)
	{
		var partsA = ParseSegments(a);
		var partsB = ParseSegments(b);
		var len = Math.Max(partsA.Length, partsB.Length);
		for (var i = 0; i < len; i++)
		{
			// Missing segments count as zero, so "1.2" and "1.2.0" are equal and "1.2.1" is newer
			// than "1.2".
			var x = i < partsA.Length ? partsA[i] : 0;
			var y = i < partsB.Length ? partsB[i] : 0;
			if (x != y)
			{
				return x > y;
			}
		}
		return false;
	}

	private static int[] ParseSegments(string version)
	{
		if (string.IsNullOrEmpty(version))
		{
			return Array.Empty<int>();
		}

		var parts = version.Split('.');
		var result = new int[parts.Length];
		for (var i = 0; i < parts.Length; i++)
		{
			// Non-numeric segments parse as zero, so "1.2-beta" compares like "1.0" in that
			// position.
			result[i] = int.TryParse(parts[i], out var n) ? n : 0;
		}
		return result;
	}
}
