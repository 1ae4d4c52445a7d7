using System.Windows.Forms;

namespace Ixrelia.Shell;

internal static class Program
{
	/// <summary>The version that the build file sets, as the update feed writes it ("1.0.0").</summary>
	public static string AppVersion => typeof(Program).Assembly.GetName().Version!.ToString(3);

	[STAThread]
	private static void Main()
	{
		Application.EnableVisualStyles();
		Application.Run(new MainForm());
	}
}
