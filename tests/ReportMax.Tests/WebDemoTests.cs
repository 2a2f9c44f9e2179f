using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

// Part 2's example: the site in examples/ReportMaxWebDemo, served on the loopback address by the
// web server stand-in in its bin/ (built with the solution), answers with the report's pages.
public class WebDemoTests
{
    [Fact]
    public void ServesTheReportsPagesWithItsData()
    {
        string root = Path.GetDirectoryName(typeof(WebDemoTests).Assembly.Location);
        while (!File.Exists(Path.Combine(root, "ReportMax.sln"))) root = Path.GetDirectoryName(root);
        string site = Path.Combine(root, "examples", "ReportMaxWebDemo");
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();

        Process server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" --address 127.0.0.1 --port {1} --root \"{2}\" --nonstop", Path.Combine(site, "bin", "WebHost.exe"), port, site)) { UseShellExecute = false });
        try
        {
            string html = null;
            for (int i = 0; i < 60 && html == null; i++)
            {
                try { html = new WebClient().DownloadString("http://127.0.0.1:" + port + "/Default.aspx"); }
                catch (WebException) { System.Threading.Thread.Sleep(1000); }
            }
            Assert.NotNull(html);
            string[] pages = html.Split(new[] { "class=\"rmwvpage\"" }, StringSplitOptions.None).Skip(1).ToArray();
            Assert.Equal(2, pages.Length);
            // group header at 0.5in, details at 1in and 4in, page number at 3.6in (96 dpi, 3px inside)
            Assert.Matches("left:51px;top:139px;[^>]*>\\s*Alder&nbsp;Ltd", pages[0]);
            Assert.Matches("left:99px;top:175px;[^>]*>\\s*Bolts\\s*<", pages[0]);
            Assert.Matches("left:387px;top:175px;[^>]*>\\s*10.0\\s*<", pages[0]);
            Assert.Matches("left:349px;top:972px;[^>]*>\\s*2\\s*<", pages[1]);
            Assert.Contains("Cedar&nbsp;Inc", pages[1]);
        }
        finally
        {
            server.Kill();
        }
    }
}
