// Stand-in for Unity's UnityWebRequest (Unity is not available here): real HTTP via System.Net.Http, finished a round trip later.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler { internal byte[] data; }
    public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }

    public class DownloadHandler { public string text { get; internal set; } = ""; }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequest
    {
        public const string kHttpVerbGET = "GET", kHttpVerbPUT = "PUT";
        const int MaxSeconds = 5;
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        CancellationTokenSource cancel;
        Task<(long code, string text)> task;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; internal set; }

        public void SetRequestHeader(string name, string value) => headers.Add(new KeyValuePair<string, string>(name, value));

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            cancel = new CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? Math.Min(timeout, MaxSeconds) : MaxSeconds));
            task = Send(cancel.Token);
            var op = new UnityWebRequestAsyncOperation(this);
            FrameQueue.Add(op);
            return op;
        }

        // Any failure (no route, DNS, timeout, abort, bad URL) is a connection failure: code 0, empty text.
        async Task<(long, string)> Send(CancellationToken token)
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler?.data != null) message.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var h in headers)
                    if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                        message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var response = await client.SendAsync(message, token).ConfigureAwait(false);
                return ((long)response.StatusCode, await response.Content.ReadAsStringAsync(token).ConfigureAwait(false));
            }
            catch (Exception) { return (0, ""); }
        }

        // Called at the first frame start a round trip (RoundTripFrames) after SendWebRequest: waits for the answer
        // (bounded by the timeout) so the request always ends on that frame, whatever the speed of the network.
        internal void Finish()
        {
            var (code, text) = task.Wait(TimeSpan.FromSeconds(MaxSeconds + 1)) ? task.Result : (0L, "");
            responseCode = code;
            if (downloadHandler != null) downloadHandler.text = text;
        }

        // An aborted request ends as a connection failure and raises no completed event.
        public void Abort()
        {
            cancel?.Cancel();
            FrameQueue.Drop(op => op is UnityWebRequestAsyncOperation w && w.webRequest == this);
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        const int RoundTripFrames = 60;
        readonly int readyFrame = Time.frameCount + RoundTripFrames;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(true) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
        internal override bool Ready()
        {
            if (Time.frameCount < readyFrame) return false;
            webRequest.Finish();
            return true;
        }
    }
}
