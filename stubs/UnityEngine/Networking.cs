// Stand-in for the Unity engine: WWW and UnityEngine.Networking, answered by in-process stand-in servers.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    // What a stand-in server receives.
    public sealed class WebRequestInfo
    {
        public string Url { get; internal set; }
        public string Method { get; internal set; }
        public byte[] Body { get; internal set; }
    }

    // What a stand-in server answers.
    public sealed class WebResponseInfo
    {
        public int StatusCode { get; set; } = 200;
        public byte[] Body { get; set; } = Array.Empty<byte>();

        public WebResponseInfo() { }
        public WebResponseInfo(int statusCode, byte[] body) { StatusCode = statusCode; Body = body ?? Array.Empty<byte>(); }
        public WebResponseInfo(int statusCode, string body) : this(statusCode, Encoding.UTF8.GetBytes(body ?? "")) { }
    }

    // The in-process servers that answer the game's web requests, chosen by URL prefix (the longest match wins).
    // Nothing goes over the network; a URL that no server claims fails with "Cannot resolve destination host".
    public static class StandInServers
    {
        private static readonly List<(string prefix, Func<WebRequestInfo, WebResponseInfo> handler)> s_Servers
            = new List<(string, Func<WebRequestInfo, WebResponseInfo>)>();

        public static void Register(string urlPrefix, Func<WebRequestInfo, WebResponseInfo> handler)
        {
            lock (s_Servers)
            {
                s_Servers.RemoveAll(s => s.prefix == urlPrefix);
                s_Servers.Add((urlPrefix, handler));
            }
        }

        public static void Clear()
        {
            lock (s_Servers) s_Servers.Clear();
        }

        // Returns null with an error when no server claims the URL or the server fails.
        internal static WebResponseInfo Send(string url, string method, byte[] body, out string error)
        {
            Func<WebRequestInfo, WebResponseInfo> handler = null;
            int best = -1;
            lock (s_Servers)
                foreach (var (prefix, h) in s_Servers)
                    if (url != null && url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && prefix.Length > best) { best = prefix.Length; handler = h; }
            error = null;
            if (handler == null) { error = "Cannot resolve destination host"; return null; }
            try
            {
                var response = handler(new WebRequestInfo { Url = url, Method = method, Body = body ?? Array.Empty<byte>() });
                if (response == null) { error = "Cannot connect to destination host"; return null; }
                if (response.StatusCode >= 400) error = $"HTTP/1.1 {response.StatusCode} {Reason(response.StatusCode)}";
                return response;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                error = "HTTP/1.1 500 Internal Server Error";
                return new WebResponseInfo(500, Array.Empty<byte>());
            }
        }

        internal static string Reason(int code) => code switch
        {
            400 => "Bad Request", 401 => "Unauthorized", 403 => "Forbidden", 404 => "Not Found", 500 => "Internal Server Error", _ => "Error"
        };
    }

    public class DownloadHandler
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string text => m_Data == null ? "" : Encoding.UTF8.GetString(m_Data);
        internal virtual void Receive(byte[] body) => m_Data = body;
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        internal Texture2D m_Texture;

        internal override void Receive(byte[] body)
        {
            base.Receive(body);
            m_Texture = new Texture2D(2, 2);
            m_Texture.LoadImage(body);
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.m_Texture;
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        private readonly string m_Method;
        private UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler)
        {
            this.url = url;
            m_Method = method;
            this.downloadHandler = downloadHandler;
        }

        public string url { get; }
        public DownloadHandler downloadHandler { get; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => isDone && !isNetworkError && responseCode >= 400;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandler());

        // The request reaches its stand-in server and completes on the next frame.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns the first operation; Unity's UnityWebRequest throws
            // InvalidOperationException when a request is sent again.
            if (m_Operation != null) return m_Operation;
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Pending.Add(() =>
            {
                // The body is always null here because this request has no upload handler, unlike
                // Unity's, which sends its uploadHandler's data.
                var response = StandInServers.Send(url, m_Method, null, out var err);
                error = err;
                if (response == null) isNetworkError = true;
                else
                {
                    responseCode = response.StatusCode;
                    downloadHandler?.Receive(response.Body);
                }
                isDone = true;
                m_Operation.Complete();
            });
            return m_Operation;
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas Unity's releases the request and its
        /// handlers.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture());
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    // The old web API: GET, or POST when a body is given; completes on the next frame.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private byte[] m_Bytes = Array.Empty<byte>();

        public WWW(string url) : this(url, null, "GET") { }
        public WWW(string url, byte[] postData) : this(url, postData, "POST") { }

        private WWW(string url, byte[] postData, string method)
        {
            this.url = url;
            Pending.Add(() =>
            {
                var response = StandInServers.Send(url, method, postData, out var err);
                error = err;
                if (response != null) m_Bytes = response.Body;
                isDone = true;
            });
        }

        public string url { get; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes => m_Bytes;
        public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
        public override bool keepWaiting => !isDone;
        public void Dispose() { }
    }
}
