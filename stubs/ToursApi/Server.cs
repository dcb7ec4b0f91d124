// Stand-in for the tours API (Main.URL): serves the files of stubs/ToursApi/data over HTTP on 127.0.0.1.
// Repeated slashes count as one, the query is ignored, a folder answers with its index.json, a missing file 404.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace ToursApi
{
    public class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string dataDir;

        Server(string dataDir) { this.dataDir = dataDir; }

        public static Server Start(int port, string dataDir = null)
        {
            var s = new Server(Path.GetFullPath(dataDir ?? Path.Combine(AppContext.BaseDirectory, "data")));
            s.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            s.listener.Start();
            new Thread(s.Loop) { IsBackground = true }.Start();
            return s;
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(c));
            }
        }

        void Serve(HttpListenerContext c)
        {
            try
            {
                var parts = c.Request.RawUrl.Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries);
                var path = dataDir;
                foreach (var p in parts)
                    path = Path.Combine(path, Uri.UnescapeDataString(p));
                if (Directory.Exists(path))
                    path = Path.Combine(path, "index.json");
                if (!File.Exists(path))
                {
                    c.Response.StatusCode = 404;
                    return;
                }
                var bytes = File.ReadAllBytes(path);
                c.Response.ContentType = ContentType(Path.GetExtension(path).ToLowerInvariant());
                c.Response.ContentLength64 = bytes.Length;
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch { }
            finally
            {
                try { c.Response.Close(); } catch { }
            }
        }

        static string ContentType(string ext)
        {
            switch (ext)
            {
                case ".json": return "application/json; charset=utf-8";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".mp3": return "audio/mpeg";
                case ".wav": return "audio/wav";
                default: return "application/octet-stream";
            }
        }

        public void Dispose()
        {
            try { listener.Close(); } catch { }
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            var s = Start(port);
            Console.WriteLine("ToursApi serving " + s.dataDir + " on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
