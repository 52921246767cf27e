// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Real HTTP with HttpClient. SendWebRequest starts the request; it completes in the player loop (Player.Step), so
    /// isDone, result, responseCode and the handlers change between frames, as in Unity. A frame with requests in
    /// flight waits up to its delta in real time for them, so frames keep pace with the network.
    /// timeout is in seconds (0 = none); a timeout or a failed connection gives Result.ConnectionError and
    /// responseCode 0; an HTTP status of 400 or more gives Result.ProtocolError.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        internal const string kHttpVerbGET = "GET";
        private const string kHttpVerbPOST = "POST";
        private const string kHttpVerbPUT = "PUT";
        private const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private static readonly List<UnityWebRequest> inFlight = new List<UnityWebRequest>();

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private UnityWebRequestAsyncOperation operation;
        private CancellationTokenSource cancel;
        private Task task;
        private long responseCodeValue;
        private string errorValue;
        private Result resultValue = Result.InProgress;
        private byte[] responseBody;
        private bool done;

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url)
        {
            this.url = url;
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE);
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            UploadHandlerRaw up = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(bodyData ?? ""));
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), up);
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            UploadHandlerRaw up = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? ""));
            up.contentType = contentType;
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool isDone { get { return done; } }
        public Result result { get { return resultValue; } }
        public long responseCode { get { return responseCodeValue; } }
        public string error { get { return errorValue; } }

        /// <summary>
        /// Accepts any header at any time in this stub, unlike Unity, which throws once the request
        /// has been sent. Here a header set after SendWebRequest is stored but never reaches the
        /// request, because BuildMessage has already run.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            string v;
            return responseHeaders.TryGetValue(name, out v) ? v : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be called again.");
            operation = new UnityWebRequestAsyncOperation();
            cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            HttpRequestMessage msg;
            try
            {
                msg = BuildMessage();
            }
            catch (Exception e) when (e is UriFormatException || e is InvalidOperationException || e is ArgumentException)
            {
                task = Task.CompletedTask;
                resultValue = Result.ConnectionError;
                errorValue = "Cannot resolve destination host";
                lock (inFlight) inFlight.Add(this);
                return operation;
            }
            CancellationToken token = cancel.Token;
            task = Run(msg, token);
            lock (inFlight) inFlight.Add(this);
            return operation;
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), new Uri(url));
            if (uploadHandler != null && uploadHandler.data != null)
            {
                ByteArrayContent content = new ByteArrayContent(uploadHandler.data);
                string ct = uploadHandler.contentType;
                if (!requestHeaders.ContainsKey("Content-Type")) content.Headers.ContentType = MediaTypeHeaderValue.Parse(string.IsNullOrEmpty(ct) ? "application/octet-stream" : ct);
                msg.Content = content;
            }
            foreach (KeyValuePair<string, string> h in requestHeaders)
            {
                if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                {
                    if (msg.Content == null) msg.Content = new ByteArrayContent(new byte[0]);
                    msg.Content.Headers.Remove(h.Key);
                    msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                else
                {
                    msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            return msg;
        }

        private async Task Run(HttpRequestMessage msg, CancellationToken token)
        {
            try
            {
                using (HttpResponseMessage resp = await client.SendAsync(msg, token).ConfigureAwait(false))
                {
                    byte[] body = await resp.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers)
                    {
                        responseHeaders[h.Key] = string.Join(", ", h.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers)
                    {
                        responseHeaders[h.Key] = string.Join(", ", h.Value);
                    }
                    responseCodeValue = (long)resp.StatusCode;
                    responseBody = body;
                    if (responseCodeValue >= 400)
                    {
                        resultValue = Result.ProtocolError;
                        errorValue = "HTTP/1.1 " + responseCodeValue + " " + resp.ReasonPhrase;
                    }
                    else
                    {
                        resultValue = Result.Success;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                responseCodeValue = 0;
                resultValue = Result.ConnectionError;
                errorValue = aborted ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException)
            {
                responseCodeValue = 0;
                resultValue = Result.ConnectionError;
                errorValue = "Cannot connect to destination host";
            }
            finally
            {
                msg.Dispose();
            }
        }

        private bool aborted;

        /// <summary>
        /// Private in this stub, unlike Unity, where Abort is public. Here a request can be
        /// cancelled only through Dispose or AbortAll.
        /// </summary>
        private void Abort()
        {
            aborted = true;
            if (cancel != null) cancel.Cancel();
        }

        /// <summary>Called by the player loop: waits up to the frame's delta for requests in flight, then completes the finished ones.</summary>
        internal static void CompleteFinished(float realWaitSeconds)
        {
            UnityWebRequest[] pending;
            lock (inFlight) pending = inFlight.ToArray();
            if (pending.Length == 0) return;
            bool anyDone = Array.Exists(pending, r => r.task.IsCompleted);
            if (!anyDone && realWaitSeconds > 0f)
            {
                Task[] tasks = Array.ConvertAll(pending, r => r.task);
                Task.WaitAny(tasks, TimeSpan.FromSeconds(realWaitSeconds));
            }
            foreach (UnityWebRequest r in pending)
            {
                if (!r.task.IsCompleted) continue;
                lock (inFlight) inFlight.Remove(r);
                r.Complete();
            }
        }

        internal static void AbortAll()
        {
            UnityWebRequest[] pending;
            lock (inFlight)
            {
                pending = inFlight.ToArray();
                inFlight.Clear();
            }
            foreach (UnityWebRequest r in pending)
            {
                r.Abort();
            }
        }

        private void Complete()
        {
            if (done) return;
            if (downloadHandler != null) downloadHandler.Receive(responseBody ?? new byte[0]);
            done = true;
            operation.SetDone();
        }

        public void Dispose()
        {
            if (!done && cancel != null)
            {
                aborted = true;
                cancel.Cancel();
                lock (inFlight) inFlight.Remove(this);
            }
            if (cancel != null) cancel.Dispose();
            cancel = null;
        }
    }

    /// <summary>
    /// Has no webRequest property in this stub, unlike Unity, where the operation leads back to the
    /// request that started it.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        private byte[] received;

        public byte[] data
        {
            get { return received; }
        }

        /// <summary>The body as UTF-8 text ("" before the request is done).</summary>
        public string text
        {
            get { return received == null ? "" : System.Text.Encoding.UTF8.GetString(received); }
        }

        public bool isDone
        {
            get { return received != null; }
        }

        internal virtual void Receive(byte[] body)
        {
            received = body;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Dispose frees the handler's native
        /// memory.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>Decodes the body as an image (see ImageConversion).</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D tex;

        public DownloadHandlerTexture()
        {
        }

        /// <summary>
        /// The readable flag is ignored in this stub, unlike Unity, where it decides whether
        /// scripts may read the decoded texture's pixels.
        /// </summary>
        public DownloadHandlerTexture(bool readable)
        {
        }

        public Texture2D texture
        {
            get { return tex; }
        }

        internal override void Receive(byte[] body)
        {
            base.Receive(body);
            Texture2D t = new Texture2D(2, 2);
            tex = ImageConversion.LoadImage(t, body) ? t : null;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            DownloadHandlerTexture h = www.downloadHandler as DownloadHandlerTexture;
            return h == null ? null : h.texture;
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        internal byte[] payload;

        public byte[] data
        {
            get { return payload; }
        }

        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            payload = data;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        }
    }
}
