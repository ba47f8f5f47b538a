// Stand-in for UnityWebRequest: real HTTP through HttpClient, sent when SendWebRequest is called
// (inside the frame loop), so the operation is done when it is yielded. The setting (environment
// variable) UNITY_WEB_ORIGINS maps origins to loopback ones, as
// "https://api.github.com=http://127.0.0.1:5000;https://other=http://127.0.0.1:5001". A request that
// is left pointing beyond this machine is not sent: it fails as an unreachable host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient Client = new HttpClient();
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public string url { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        /// <summary>
        /// Blocks until the response has arrived and returns an operation that is already done; in
        /// Unity the call returns at once and the request completes on later frames.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Send();
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        private void Send()
        {
            if (!Uri.TryCreate(MapOrigin(url), UriKind.Absolute, out Uri target) || !target.IsLoopback)
            {
                result = Result.ConnectionError;
                error = "Cannot resolve destination host";
                return;
            }
            using var message = new HttpRequestMessage(HttpMethod.Get, target);
            foreach (KeyValuePair<string, string> header in headers)
            {
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            try
            {
                using HttpResponseMessage response = Client.Send(message);
                using var body = new MemoryStream();
                response.Content.ReadAsStream().CopyTo(body);
                downloadHandler.data = body.ToArray();
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                error = response.IsSuccessStatusCode ? null : $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (HttpRequestException)
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
        }

        private static string MapOrigin(string uri)
        {
            foreach (string entry in (Environment.GetEnvironmentVariable("UNITY_WEB_ORIGINS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] origins = entry.Split('=', 2);
                if (origins.Length == 2 && uri != null && uri.StartsWith(origins[0], StringComparison.OrdinalIgnoreCase))
                {
                    return origins[1] + uri.Substring(origins[0].Length);
                }
            }
            return uri;
        }

        /// <summary>
        /// Empty here; in Unity, Dispose releases the request's native resources and its handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }
}
