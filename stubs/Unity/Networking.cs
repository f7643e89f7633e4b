// Stand-in for the Unity engine's UnityEngine.Networking: UnityWebRequest does real HTTP with HttpClient on a
// task; the async operation is done when the answer is in. The self-signed certificate of a server on localhost
// is accepted (only there).
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler { internal byte[] data; }
    public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }

    public class DownloadHandler
    {
        internal volatile byte[] bytes;
        public byte[] data => bytes;
        public string text => bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes);
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : YieldInstruction
    {
        internal volatile bool isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client;
        internal static int pending;
        readonly HttpRequestMessage message;
        string contentType;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public Result result { get; private set; }
        public string error { get; private set; }

        static UnityWebRequest()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (request, cert, chain, errors) => errors == SslPolicyErrors.None
                    || request.RequestUri.Host == "localhost" || request.RequestUri.Host == "127.0.0.1"
            };
            // A request that outlasts 60 seconds fails here: HttpClient cancels it, and the catch
            // below reports a ConnectionError. Unity's own default timeout of 0 waits without
            // limit.
            client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(60) };
        }

        public UnityWebRequest(string url, string method)
        {
            message = new HttpRequestMessage(new HttpMethod(method), url);
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value)
        {
            if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = value;
            else message.Headers.TryAddWithoutValidation(name, value);
        }

        /// <summary>
        /// A second SendWebRequest on the same object does not throw here as it does in Unity.
        /// HttpClient refuses to resend the message inside the task, so the request ends as a
        /// ConnectionError.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            result = Result.InProgress;
            if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                if (contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            Interlocked.Increment(ref pending);
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await client.SendAsync(message))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync();
                        int code = (int)response.StatusCode;
                        if (downloadHandler != null) downloadHandler.bytes = body;
                        error = code >= 400 ? $"HTTP/1.1 {code} {response.ReasonPhrase}" : null;
                        result = code >= 400 ? Result.ProtocolError : Result.Success;
                    }
                }
                catch (Exception e)
                {
                    error = "Cannot connect to destination host (" + (e.InnerException ?? e).Message + ")";
                    result = Result.ConnectionError;
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                    op.isDone = true;
                }
            });
            return op;
        }

        public void Dispose() => message.Dispose();
    }
}
