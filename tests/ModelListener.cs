// Test helper: a model web API on loopback that answers every request with one status and body,
// and keeps the bodies it was sent.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests
{
    public sealed class ModelListener : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Url { get; }

        public BlockingCollection<string> Requests { get; } = new BlockingCollection<string>();

        public ModelListener(int status, string answer)
        {
            // Binding port 0 makes the system pick a free port, which is read and then released so
            // that HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/score";
            // The prefix is the root, so a request to any path on this port is answered, including
            // /score.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream))
                        Requests.Add(reader.ReadToEnd());
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            // Closing stops listening, which ends the serving loop's while condition.
            listener.Close();
        }
    }
}
