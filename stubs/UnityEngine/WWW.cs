// Stand-in for Unity's WWW: a real download (http(s) through HttpClient, file:// from disk) on a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly string url;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        volatile bool done;
        long received, length = -1;
        byte[] data = new byte[0];
        string failure;

        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                Task.Run(() => Finish(GetHttp()));
            else if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                Task.Run(() => Finish(GetFile()));
            else
            {
                failure = "Malformed URL: " + url;
                done = true;
            }
        }

        async Task Finish(Task work)
        {
            try { await work; }
            catch (Exception e) { failure = e.Message; }
            done = true;
        }

        async Task GetFile()
        {
            string path = url.Substring("file://".Length);
            if (!File.Exists(path)) path = Uri.UnescapeDataString(path);
            data = await File.ReadAllBytesAsync(path, cancel.Token);
        }

        async Task GetHttp()
        {
            using var answer = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
            int code = (int)answer.StatusCode;
            var found = new Dictionary<string, string>();
            found["STATUS"] = "HTTP/" + answer.Version.Major + "." + answer.Version.Minor + " " + code + " " + answer.ReasonPhrase;
            foreach (var h in answer.Headers) found[h.Key] = string.Join(", ", h.Value);
            foreach (var h in answer.Content.Headers) found[h.Key] = string.Join(", ", h.Value);
            length = answer.Content.Headers.ContentLength ?? -1;
            var body = new MemoryStream();
            using (var stream = await answer.Content.ReadAsStreamAsync(cancel.Token))
            {
                var buffer = new byte[65536];
                int n;
                while ((n = await stream.ReadAsync(buffer, cancel.Token)) > 0)
                {
                    body.Write(buffer, 0, n);
                    Interlocked.Add(ref received, n);
                }
            }
            foreach (var h in found) headers[h.Key] = h.Value;
            data = body.ToArray();
            if (code >= 400) failure = code + " " + answer.ReasonPhrase;
        }

        public bool isDone => done;

        public float progress
        {
            get
            {
                if (done) return 1f;
                long total = Interlocked.Read(ref length);
                return total > 0 ? Mathf.Min(0.99f, (float)Interlocked.Read(ref received) / total) : 0f;
            }
        }

        public string error => done ? failure : null;

        public Dictionary<string, string> responseHeaders => done ? headers : new Dictionary<string, string>();

        public byte[] bytes => done ? data : new byte[0];

        public string text
        {
            get
            {
                var b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public Texture2D texture => new Texture2D(bytes, FileName());
        /// <summary>
        /// This returns the same texture as the texture property, unlike Unity, which gives a
        /// texture whose pixel data is not kept readable.
        /// </summary>
        public Texture2D textureNonReadable => texture;
        public AudioClip audioClip => new AudioClip(FileName(), bytes);

        string FileName()
        {
            string path = url.Split('?', '#')[0];
            return Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
        }

        public void Dispose()
        {
            if (!done) cancel.Cancel();
        }
    }
}
