// Stand-in for the game's update server and the New Relic Insights collector: an HttpListener on
// 127.0.0.1 that serves the files of a folder and records each POSTed body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UpdateServer
{
    public class UpdateServer : IDisposable
    {
        public class ReceivedPost
        {
            public string Path;
            public string InsertKey;
            public string Body;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly List<ReceivedPost> posts = new List<ReceivedPost>();

        public string Root { get; }
        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        /// <summary>Port 0 takes a free one.</summary>
        public UpdateServer(string root, int port = 0)
        {
            Root = root;
            Port = port != 0 ? port : FreePort();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>The POSTs received so far.</summary>
        public ReceivedPost[] Posts
        {
            get
            {
                lock (posts)
                {
                    return posts.ToArray();
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"Error: {ex.Message}");
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            if (request.HttpMethod == "POST")
            {
                string body = new StreamReader(request.InputStream).ReadToEnd();
                Console.WriteLine($"POST {path} {body.Replace('\n', ' ')}");
                lock (posts)
                {
                    posts.Add(new ReceivedPost() { Path = path, InsertKey = request.Headers["X-Insert-Key"], Body = body });
                }
                return;
            }
            string file = Path.Combine(Root, path.TrimStart('/'));
            if (!File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return;
            }
            byte[] data = File.ReadAllBytes(file);
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
