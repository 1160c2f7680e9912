// Stand-in for the Unity engine (UnityEngine.Networking): web requests made for real with HttpClient.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
  public class DownloadHandler {
    public byte[] data { get; internal set; }
    public string text => data == null ? null : Encoding.UTF8.GetString(data);
  }

  public class UnityWebRequest {
    static readonly HttpClient client = new HttpClient();

    readonly HttpRequestMessage request;
    HttpResponseMessage response;
    public readonly DownloadHandler downloadHandler = new DownloadHandler();
    public long responseCode { get; private set; }
    public string error { get; private set; }
    public string url => request.RequestUri.ToString();

    UnityWebRequest(HttpRequestMessage request) { this.request = request; }

    public static UnityWebRequest Get(string uri) => new UnityWebRequest(new HttpRequestMessage(HttpMethod.Get, uri));
    public static UnityWebRequest Post(string uri, WWWForm form) =>
      new UnityWebRequest(new HttpRequestMessage(HttpMethod.Post, uri) {Content = new FormUrlEncodedContent(form.fields)});

    /// <summary>
    /// Content headers such as Content-Type are not in response.Headers, so they give null here,
    /// unlike Unity, which returns every response header.
    /// </summary>
    public string GetResponseHeader(string name) =>
      response != null && response.Headers.TryGetValues(name, out var values) ? string.Join(", ", values) : null;

    /// <summary>Sends the request; a failure sets error, as the engine does.</summary>
    internal async Task send() {
      try {
        response = await client.SendAsync(request);
        responseCode = (long) response.StatusCode;
        downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
        if (!response.IsSuccessStatusCode) error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
      }
      catch (Exception e) {
        error = e.Message;
      }
    }
  }
}
