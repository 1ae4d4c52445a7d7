// Stand-in for ixrelia.exe, the local Ixrelia server: another program of this product, not part of
// this repository. It serves a small HTML page on http://127.0.0.1:N/ for the --port N it is given.
// IXRELIA_STUB_DELAY: seconds to wait before listening (a slow start).
// IXRELIA_STUB_FAIL: when set, its text goes to the error stream and the program exits with 1.
using System.Net;
using System.Text;

var fail = Environment.GetEnvironmentVariable("IXRELIA_STUB_FAIL");
if (fail is not null)
{
	Console.Error.WriteLine(fail);
	return 1;
}
Thread.Sleep(TimeSpan.FromSeconds(double.Parse(Environment.GetEnvironmentVariable("IXRELIA_STUB_DELAY") ?? "0")));

var address = $"http://127.0.0.1:{args[Array.IndexOf(args, "--port") + 1]}/";
var listener = new HttpListener();
listener.Prefixes.Add(address);
listener.Start();
Console.WriteLine($"Listening on {address}");
var page = Encoding.UTF8.GetBytes("<!DOCTYPE html><title>Ixrelia</title><p>Ixrelia is running.</p>");
while (true)
{
	var context = listener.GetContext();
	context.Response.ContentType = "text/html; charset=utf-8";
	context.Response.OutputStream.Write(page, 0, page.Length);
	context.Response.Close();
}
