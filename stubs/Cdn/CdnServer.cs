// Stand-in for the game's download server, which can't be had here: serves the files of one folder
// over HTTP on 127.0.0.1. GET sends the whole file (200) or, for "Range: bytes=N-", the rest of it
// (206 with Content-Range); HEAD sends only Content-Length; a missing file is 404.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Rensanix.GameLauncher.Stubs
{
    public class CdnServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        public string Url { get; }

        // The Range header of the last GET, so a caller can see that a download was resumed
        public string? LastRange { get; private set; }

        public CdnServer(string folder, int port)
        {
            _folder = folder;
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = Path.Combine(_folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
                if (!File.Exists(path))
                {
                    response.StatusCode = 404;
                    return;
                }

                using var file = File.OpenRead(path);
                var range = context.Request.Headers["Range"];
                long from = 0;
                if (context.Request.HttpMethod == "GET")
                {
                    LastRange = range;
                }
                if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
                {
                    from = long.Parse(range.Substring(6, range.Length - 7));
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", $"bytes {from}-{file.Length - 1}/{file.Length}");
                }
                response.ContentLength64 = file.Length - from;
                if (context.Request.HttpMethod == "GET")
                {
                    file.Position = from;
                    file.CopyTo(response.OutputStream);
                }
            }
            catch (Exception)
            {
                // The client went away; nothing to answer
            }
            finally
            {
                response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        // Cdn.exe <folder> <port>: serves the folder until the process is ended
        private static void Main(string[] args)
        {
            using var server = new CdnServer(args[0], int.Parse(args[1]));
            Console.WriteLine($"Serving {args[0]} at {server.Url}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
