// Stand-in for the in-house ad server (a game's server): on 127.0.0.1 it answers POST <base>/ad with
// the marker header and the folder's ad.json ("{base}" in it becomes the server's base URL), and serves
// the folder's other files by GET.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace InHouseAdServer {
  public class AdServer : IDisposable {
    readonly HttpListener listener = new HttpListener();
    readonly string folder;
    public readonly string baseUrl;
    int _requests;
    public int requests => _requests;

    public AdServer(string folder) {
      this.folder = folder;
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint) probe.LocalEndpoint).Port;
      probe.Stop();
      baseUrl = $"http://127.0.0.1:{port}";
      listener.Prefixes.Add(baseUrl + "/");
      listener.Start();
      Task.Run(serve);
    }

    async Task serve() {
      while (listener.IsListening) {
        HttpListenerContext ctx;
        try { ctx = await listener.GetContextAsync(); }
        catch (Exception) { return; }
        Interlocked.Increment(ref _requests);
        answer(ctx.Request, ctx.Response);
      }
    }

    void answer(HttpListenerRequest req, HttpListenerResponse res) {
      var path = Path.Combine(folder, req.Url.AbsolutePath.TrimStart('/'));
      byte[] body = null;
      if (req.HttpMethod == "POST" && req.Url.AbsolutePath == "/ad") {
        res.AddHeader("X-LORVAREL-AdNet", "yes");
        body = Encoding.UTF8.GetBytes(File.ReadAllText(Path.Combine(folder, "ad.json")).Replace("{base}", baseUrl));
      }
      else if (req.HttpMethod == "GET" && File.Exists(path)) body = File.ReadAllBytes(path);
      else res.StatusCode = 404;
      if (body != null) res.OutputStream.Write(body);
      res.Close();
    }

    public void Dispose() => listener.Close();
  }
}
