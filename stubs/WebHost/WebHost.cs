// Stand-in for xsp4, the web server that hosts part 2's example. Debian's mono-xsp4 (4.2) does
// not start under Mono 6.8: its server class names TLS types Mono.Security no longer has. This
// takes xsp4's --address, --port, --root and --nonstop, runs the site in System.Web's own
// ASP.NET runtime and answers plain HTTP GET requests through HttpListener.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Hosting;

public class WebHost : MarshalByRefObject
{
    // Runs one request in the site's application domain and returns what the page wrote.
    public string Process(string page, string query)
    {
        StringWriter output = new StringWriter();
        HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, output));
        return output.ToString();
    }

    static void Main(string[] args)
    {
        string address = "0.0.0.0", root = ".";
        int port = 8080;
        bool nonstop = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--address") address = args[++i];
            else if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--root") root = args[++i];
            else if (args[i] == "--nonstop") nonstop = true;
        }

        // The host class is loaded again in the site's domain, from the site's bin/.
        WebHost host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", Path.GetFullPath(root));
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://" + address + ":" + port + "/");
        listener.Start();
        Console.WriteLine("Listening on address: " + address + ", port: " + port + ", root: " + Path.GetFullPath(root));

        System.Threading.Thread serve = new System.Threading.Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string page = context.Request.Url.AbsolutePath.TrimStart('/');
                byte[] body = Encoding.UTF8.GetBytes(host.Process(page == "" ? "Default.aspx" : page, context.Request.Url.Query.TrimStart('?')));
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        });
        serve.IsBackground = !nonstop;
        serve.Start();
        if (!nonstop)
        {
            Console.WriteLine("Hit Return to stop the server.");
            Console.ReadLine();
        }
    }
}
