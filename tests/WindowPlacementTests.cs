/*
 * Checks that placement saved in window.json on closing reopens the next window at the same
 * bounds, that absent, broken or zero-size saved values fall back to 1280 by 860, and that a
 * window off every screen is not visible.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace Ixrelia.Shell.Tests;

public class WindowPlacementTests : ShellTest
{
	[Fact]
	public void NextWindowOpensWhereTheLastOneClosed()
	{
		// Closing this window saves its bounds; the next window's constructor loads them.
		InWindow(form => form.Bounds = new Rectangle(40, 50, 700, 500));
		InWindow(form => Assert.Equal(new Rectangle(40, 50, 700, 500), form.Bounds));
	}

	[Theory]
	[InlineData(null)]
	[InlineData("{ broken")]
	[InlineData("{\"X\":5,\"Y\":5,\"Width\":0,\"Height\":0}")]
	public void LoadFallsBackToDefaults(string? json)
	{
		if (json is not null)
		{
			Directory.CreateDirectory(Path.Combine(DataDir, "Ixrelia"));
			File.WriteAllText(Path.Combine(DataDir, "Ixrelia", "window.json"), json);
		}
		var placement = WindowPlacement.Load();
		Assert.Equal((1280, 860), (placement.Width, placement.Height));
	}

	[Fact]
	public void WindowOffEveryScreenIsNotVisible()
	{
		var placement = new WindowPlacement { X = -5000, Y = -5000, Width = 800, Height = 600 };
		Assert.False(placement.IsVisibleOnAnyScreen());
	}
}
