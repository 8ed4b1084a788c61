// Stand-in for Unity's UnityWebRequest: the real transfer on HttpClient, off the main thread, with the
// bytes counted as they arrive.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly string url;
        private long received;

        public DownloadHandler downloadHandler { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);
        private long responseCode;
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public string error { get; private set; }

        internal UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandler());
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
            Task.Run(() => Transfer(operation));
            return operation;
        }

        private async Task Transfer(UnityWebRequestAsyncOperation operation)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellation.Token))
                using (Stream body = await response.Content.ReadAsStreamAsync(cancellation.Token))
                using (MemoryStream buffer = new MemoryStream())
                {
                    responseCode = (long)response.StatusCode;
                    long? length = response.Content.Headers.ContentLength;
                    byte[] chunk = new byte[16384];
                    int count;
                    while ((count = await body.ReadAsync(chunk, cancellation.Token)) > 0)
                    {
                        buffer.Write(chunk, 0, count);
                        Interlocked.Add(ref received, count);
                        operation.progress = length > 0 ? (float)buffer.Length / length.Value : 0.5f;
                    }
                    downloadHandler.data = buffer.ToArray();
                    if (isHttpError)
                    {
                        error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                    }
                }
            }
            catch (Exception ex)
            {
                isNetworkError = true;
                error = cancellation.IsCancellationRequested ? "Request aborted" : ex.Message;
            }
            operation.progress = 1f;
            operation.isDone = true;
        }

        public void Abort()
        {
            cancellation.Cancel();
        }

        public void Dispose()
        {
            cancellation.Cancel();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>A Texture2D from the downloaded PNG; data that is no PNG throws.</summary>
        public static Texture2D GetContent(UnityWebRequest www)
        {
            return Texture2D.FromPng(www.downloadHandler.data);
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandlerTexture());
        }
    }
}
