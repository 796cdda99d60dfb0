// Stand-in for the ad server (console.adserver.example, image.adserver.example) and the analytics
// server, reached through http_proxy=http://127.0.0.1:PORT. A GET is answered with the file of its
// folder at the URL's path, whatever the host; a POST is recorded, printed and answered 200.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace AdServer
{
    public class AdServer
    {
        // Each request as "METHOD url" with the body of a POST after a space.
        public readonly List<string> requests = new List<string>();

        readonly HttpListener listener = new HttpListener();
        readonly string folder;

        public AdServer(int port, string folder)
        {
            this.folder = folder;
            listener.Prefixes.Add("http://+:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string line = request.HttpMethod + " " + request.Url;
                if (request.HttpMethod == "POST")
                {
                    line += " " + new StreamReader(request.InputStream).ReadToEnd();
                }
                else
                {
                    string path = Path.Combine(folder, request.Url.AbsolutePath.Trim('/'));
                    if (File.Exists(path))
                        context.Response.OutputStream.Write(File.ReadAllBytes(path));
                    else
                        context.Response.StatusCode = 404;
                }
                Console.WriteLine("AdServer: " + line);
                lock (requests)
                {
                    requests.Add(line);
                }
                context.Response.Close();
            }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8089;
            string folder = args.Length > 1 ? args[1] : "www";
            new AdServer(port, folder).Start();
            Console.WriteLine("AdServer: port " + port + ", folder " + folder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
